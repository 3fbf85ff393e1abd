/*
 * Reads Revit floor and wall geometry and turns it into node ID lists, corner points and opening
 * spans for a structural model. FindFloorOpening and FindOuterLoop take each solid of an element
 * and pick a face with GetTopFace. They turn that face's edge loops into curves with
 * GetCurveArrayFromEdgeArary and map curve points to node IDs with RevitExtensions against a
 * caller-supplied node list. Loop 0 is read as the outer boundary and any later loops as holes.
 * Hole ID strings are reordered by ClockAntiClockWise, which sorts their points and maps them back
 * to IDs. GetWallOpenings casts a ray along a wall's location curve and pairs the surface hits
 * into start/end spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using SkyCivAPI.Models;
using NorteTec.Models;
using NorteTec.Util;
using ElleTro;
using ElleTro.Extensions;
using Autodesk.Revit.DB.Structure;

namespace NorteTec.Extensions
{
    public static class FloorExtensions
    {
        internal const double _eps = 1e-9;

        /// <summary>
        /// Returns one comma-separated node ID string per inner loop of a solid's top face, or null
        /// when the element is not a Floor or no solid's top face has more than one loop. It throws
        /// NotSupportedException when a solid yields no top face or its top face has no edge loops.
        /// uniqueNodeStr and HoleXYZDict are declared outside the solid loop, so they keep entries
        /// from earlier solids when later ones are read.
        /// </summary>
        public static string[] FindFloorOpening(this Autodesk.Revit.DB.Element element, List<Node> nodes) {
            String tempUniqueIDString = "";
            string[] temp = null;
            List<string> uniqueNodeStr = new List<string>();
            // Maps each node ID to the first point that produced it, across all holes;
            // ClockAntiClockWise uses it to turn IDs back into coordinates.
            Dictionary<int, XYZ> HoleXYZDict = new Dictionary<int, XYZ>();
            var floor = element as Autodesk.Revit.DB.Floor;
            if (floor!=null)
            {
                var geoElement = floor.get_Geometry(new Options());
                foreach (GeometryObject gob in geoElement)
                {
                    var solid = gob as Solid;
                    if (solid == null)
                        continue;

                    PlanarFace topFace = GetTopFace(solid);

                    if (topFace == null)
                        throw (new NotSupportedException("Floor does not have top face"));

                    if (topFace.EdgeLoops.IsEmpty)
                        throw (new NotSupportedException("Floor top face does not have edges"));

                    var outerEdges = GetCurveArrayFromEdgeArary(topFace.EdgeLoops.get_Item(0));

                    StringBuilder uniqueNodeHolesString = new StringBuilder();

                    if (topFace.EdgeLoops.Size > 1)
                    {
                        //For faces with holes
                        for (int i = 1; i < topFace.EdgeLoops.Size; i++)
                        {
                            var loop = topFace.EdgeLoops.get_Item(i);

                            // Holds the IDs for this hole only. Each curve adds both of its
                            // endpoints, so a corner shared by two curves appears twice until
                            // Distinct removes it below.
                            StringBuilder uniqueNodeHolesStr = new StringBuilder("");

                            //chech if edge face is ClockWise
                            bool isCounterClockWise = false;
                            // Guards the index into the curve-loop list. When it is out of range,
                            // isCounterClockWise stays false and the loop is still read.
                            // Orientation is judged against the face normal taken at UV.Zero.
                            if (i < topFace.GetEdgesAsCurveLoops().Count)
                            {
                                isCounterClockWise = topFace.GetEdgesAsCurveLoops()[i].IsCounterclockwise(topFace.ComputeNormal(UV.Zero));
                            }

                            //hole are AntiClockWise we need to re order it clockewise.
                            if (isCounterClockWise == false)
                            {
                                // Only loops that are not counterclockwise against the normal get
                                // their IDs collected; counterclockwise loops leave this hole's
                                // builder empty.
                                var holeCurve = GetCurveArrayFromEdgeArary(loop);

                                if (holeCurve != null)
                                {
                                    for (int j = 0; j < holeCurve.Size; j++)
                                    {
                                        var curve = holeCurve[j];
                                        XYZ StartPoint = curve.GetEndPoint(0);
                                        // Both endpoints are looked up by exact coordinates in the
                                        // node list, so hole corners must already exist as nodes.
                                        int id = RevitExtensions.findID(StartPoint.X, StartPoint.Y, StartPoint.Z, nodes);
                                        uniqueNodeHolesString.Append(id).Append(",");
                                        uniqueNodeHolesStr.Append(id).Append(",");
                                        if (!HoleXYZDict.ContainsKey(id))
                                        {
                                            HoleXYZDict.Add(id, StartPoint);
                                        }

                                        XYZ EndPoint = curve.GetEndPoint(1);
                                        id = RevitExtensions.findID(EndPoint.X, EndPoint.Y, EndPoint.Z, nodes);
                                        uniqueNodeHolesString.Append(id).Append(",");
                                        uniqueNodeHolesStr.Append(id).Append(",");
                                        if (!HoleXYZDict.ContainsKey(id))
                                        {
                                            HoleXYZDict.Add(id, EndPoint);
                                        }
                                    }
                                }
                            }
                            // Added even when the loop was skipped, so uniqueNodeStr has one entry
                            // per inner loop, and such an entry is an empty string.
                            uniqueNodeStr.Add(uniqueNodeHolesStr.ToString());
                        }

                        //Make node ids unique.
                        temp = new string[uniqueNodeStr.Count];
                        int count = 0;

                        foreach (string st in uniqueNodeStr)
                        {
                            // Example: "12,15,15,18,18,12," splits into 12,15,15,18,18,12 plus an
                            // empty tail. Distinct keeps 12,15,18 and the empty tail, the filter
                            // drops the empty text, and the join gives "12,15,18". The first-seen
                            // order is kept.
                            List<string> rev = st.ToLower().Split(',').Distinct().Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                            tempUniqueIDString = string.Join(",", rev);

                            if (tempUniqueIDString.EndsWith(","))
                            {
                                tempUniqueIDString = tempUniqueIDString.Substring(0, tempUniqueIDString.LastIndexOf(","));
                            }
                            // The deduplicated IDs are reordered by the geometry of their points
                            // rather than by edge order.
                            temp[count] = ClockAntiClockWise(tempUniqueIDString, HoleXYZDict);
                            count++;
                        }
                    }
                }
            }
            return temp;
        }

        public static XYZ FindCentroid(List<XYZ> points)
        {
            return NodeUtil.FindCentroid(points);
        }

        /// <summary>
        /// Sorts the points as a closed shape, which ClockAntiClockWise relies on to order a hole's
        /// corners.
        /// </summary>
        public static List<XYZ> SortVertices(List<XYZ> points)
        {
            return NodeUtil.SortVertices(points, ShapeType.CLOSED_SHAPE, null);
        }

        /// <summary>
        /// Example: Math.PI / 2 radians gives (180 / π) · π/2 = 90 degrees.
        /// </summary>
        public static double ToDegrees(double radians)
        {
            double degrees = (180 / Math.PI) * radians;
            return (degrees);
        }
        /// <summary>
        /// Parses the IDs, looks up their points in HoleXYZDict, sorts the points, and writes the
        /// IDs back in sorted order. The result has no trailing comma, and it is an empty string
        /// when no point was added.
        /// </summary>
        private static String ClockAntiClockWise(String uniqueNodeString, Dictionary<int, XYZ> HoleXYZDict)
        {
            List<XYZ> XYZList = new List<XYZ>();
            string[] s = uniqueNodeString.Split(',');
            int XYZid = 0;
            foreach (string nodeN in s)
            {
                // A token that fails to parse leaves XYZid at 0, and an ID missing from the
                // dictionary adds a null point, because TryGetValue sets the out value to default.
                int.TryParse(nodeN, out XYZid);
                XYZ xyz;
                HoleXYZDict.TryGetValue(XYZid, out xyz);
                XYZList.Add(xyz);
            }

            if (XYZList.Any())
                XYZList = SortVertices(XYZList);

            StringBuilder sb = new StringBuilder("");
            foreach (XYZ nodeIter in XYZList)
            {
                // Finds the ID by a linear scan comparing the stored values with ==. When no entry
                // matches, FirstOrDefault yields a default pair whose key is 0.
                int id = HoleXYZDict.FirstOrDefault(x => x.Value == nodeIter).Key;
                sb.Append(id).Append(",");
            }

            string nodeStr = "";
            // Strips the single trailing comma. With no points, nodeStr stays empty.
            if (sb.ToString().EndsWith(","))
            {
                nodeStr = sb.ToString().Substring(0, sb.ToString().LastIndexOf(","));
            }

            return nodeStr;
        }

        /// <summary>
        /// Converts the edges to curves in loop order, which keeps the start and end points of
        /// consecutive curves chained.
        /// </summary>
        private static CurveArray GetCurveArrayFromEdgeArary(EdgeArray edgeArray)
        {
            var curveArray = new CurveArray();
            foreach (Edge e in edgeArray)
            {

                var curve = e.AsCurve();
                curveArray.Append(curve);
            }
            return curveArray;
        }

        /// <summary>
        /// Picks a planar face whose normal, rounded to 2 decimals, is within 0.1 of +Z; when
        /// several match, the last one wins. Example: a normal of (0.004, 0, 0.99996) rounds to (0,
        /// 0, 1) and matches. If nothing matches, the first face is returned as a PlanarFace, which
        /// is null if that face is not planar. The result is also null when the solid has no faces.
        /// </summary>
        public static PlanarFace GetTopFace(Solid solid)
        {
            PlanarFace topFace = null;
            var faces = solid.Faces;
            foreach (Face face in faces)
            {
                var planarFace = face as PlanarFace;
                if (planarFace == null)
                    continue;

                var normal = new XYZ(
                    Math.Round(planarFace.FaceNormal.X, 2),
                    Math.Round(planarFace.FaceNormal.Y, 2),
                    Math.Round(planarFace.FaceNormal.Z, 2)
                    );

                if (normal.IsAlmostEqualTo(XYZ.BasisZ, 0.1))
                {
                    topFace = planarFace;
                }
            }

            if (topFace == null && !faces.IsEmpty)
                return faces.get_Item(0) as PlanarFace;
            else
                return topFace;
        }

        /// <summary>
        /// Collects corner points of the element's analytical panel, with openings left out, and
        /// returns an empty list when no analytical element is found. The panel is found through
        /// the analytical-to-physical association manager and stays null if there is no association
        /// or the associated element is not an AnalyticalPanel. That null panel is still passed to
        /// GetCurveLoopsWithoutOpening.
        /// </summary>
        public static List<XYZ> surfaceMinusOpenings(this Autodesk.Revit.DB.Element surface)
        {
            Autodesk.Revit.DB.Document doc = surface.Document;
            AnalyticalElement analyticalElem = BaseUtil.GetAnalyticalModel(doc, surface);

            List<XYZ> xyzPoints = new List<XYZ>();
            if (analyticalElem != null)
            {
                //Get default Curveloops.
                AnalyticalPanel analyticalPanel = null;
                AnalyticalToPhysicalAssociationManager associationManager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
                if (associationManager != null)
                {
                    var associatedElemID = associationManager.GetAssociatedElementId(surface.Id);
                    if (associatedElemID != ElementId.InvalidElementId)
                    {
                        var associatedElem = doc.GetElement(associatedElemID);
                        if (associatedElem != null)
                        {
                            if (associatedElem is AnalyticalPanel)
                            {
                                analyticalPanel = (associatedElem as AnalyticalPanel);
                            }
                        }
                    }
                }

                IList<CurveLoop> analyticalCurveLoops = BaseUtil.GetCurveLoopsWithoutOpening(doc, analyticalPanel);
                if (analyticalCurveLoops != null && analyticalCurveLoops.Count > 0)
                {
                    foreach (CurveLoop loops in analyticalCurveLoops)
                    {
                        foreach (Curve curve in loops)
                        {
                            Line line = curve as Line;
                            // Only straight segments contribute, each by its start point, so arc
                            // segments add no corner.
                            if (line != null)
                            {
                                XYZ aNodeSrt = line.GetEndPoint(0);
                                xyzPoints.Add(aNodeSrt);
                            }
                        }
                    }
                }
            }

            List<XYZ> xyzDecimal = new List<XYZ>();
            foreach (XYZ node in xyzPoints)
            {
                // Rounds each coordinate to 5 decimals, for example 1.2345678 becomes 1.23457.
                xyzDecimal.Add(new XYZ(Math.Round(node.X, 5), Math.Round(node.Y, 5), Math.Round(node.Z, 5)));
            }

            return xyzDecimal;
        }

        /// <summary>
        /// Returns consecutive pairs of ray hit points along the wall as Start/End spans, scaled to
        /// meters when the export unit system is METRIC. The wall needs a LocationCurve and a
        /// Level, because both are cast and dereferenced.
        /// </summary>
        public static List<WallOpening2d> GetWallOpenings(this Wall wall, Autodesk.Revit.DB.View3D view)
        {
            double toM = 1d;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                toM = BaseUtil.GetConversionUnit("Meters", "from");
            }

            var wallLevel = wall.Document.GetElement(wall.LevelId) as Level;
            var levelHeight = wallLevel.Elevation;
            var curve = (wall.Location as LocationCurve).Curve;
            XYZ p1 = curve.GetEndPoint(0);
            XYZ p2 = curve.GetEndPoint(1);
            XYZ dir = (p2 - p1);
            double wallLength = dir.GetLength();
            dir = dir.Normalize();
            UV dirXY = (0.1) * new UV(dir.X, dir.Y);
            // The ray origin is moved 0.1 back from the curve start against the wall direction and
            // raised 0.1 above the level elevation, so that it begins just outside the wall's
            // start face.
            XYZ PointOnWall = new XYZ(p1.X - dirXY.U, p1.Y - dirXY.V, levelHeight + 0.1);
            //reference intersector to get hits, just in wanted height
            var surfaceHits = new ReferenceIntersector(wall.Id, FindReferenceTarget.Face, view).Find(PointOnWall, dir);
            // Keeps only face hits within wallLength + 0.2 of the shifted origin, which is the 0.1
            // back-offset plus a 0.1 margin. The hits are ordered by distance so that the pairing
            // below follows the wall.
            var wallOpenings = surfaceHits
                .Where(r => IsSurface(r.GetReference()))
                .Where(r => r.Proximity < wallLength + 0.1 + 0.1)
                .OrderBy(r => r.Proximity);
            //remove dupes
            var points = new List<XYZ>(wallOpenings.Select(r => r.GetReference().GlobalPoint).Distinct(new XyzEqualityComparer()) );

            //add start and end points, accounting for the 0.1 factor and revit round off
            XYZ pz = p1 + 0.1 * XYZ.BasisZ;
            // If the first hit sits at the wall start raised 0.1, every hit equal to it is
            // removed; otherwise p1 is put at the front. The end of the wall is handled the same
            // way with p2.
            if (points.Count > 0 && NodeUtil.IsEqual(points[0], pz))
            {
                points.RemoveAll(p => NodeUtil.IsEqual(p, pz));
            }
            else
            {
                points.Insert(0, p1);
            }
            pz = p2 + 0.1*XYZ.BasisZ;
            if (NodeUtil.IsEqual(points.Last(), pz))
            {
                points.RemoveAll(p => NodeUtil.IsEqual(p, pz));
            }
            else
            {
                points.Add(p2);
            }

            // Points are paired (0,1), (2,3) and so on; an odd final point is dropped. Example:
            // [p1, a, b, p2] gives the spans p1→a and b→p2.
            int nPoints = points.Count;
            List<WallOpening2d> output = new List<WallOpening2d>(nPoints/2);
            for (int i = 0; (i + 1) < nPoints; i+= 2)
            {
                output.Add(new WallOpening2d() { Start = points[i]*toM, End = points[i + 1]*toM });
            }
            return output;
        }
        
        internal static bool IsEven(int i)
        {
            return i % 2 == 0;
        }

        /// <summary>
        /// True only for surface references, which filters out edge and other reference types among
        /// the hits.
        /// </summary>
        internal static bool IsSurface(Reference r)
        {
            return ElementReferenceType.REFERENCE_TYPE_SURFACE == r.ElementReferenceType;
        }

        /// <summary>
        /// Returns the node IDs of loop 0 of a Floor's or Wall's top face, and null when the
        /// element is neither or GetTopFace returns null. A Line contributes its Origin and an Arc
        /// its Center, and each is added only if a node exists there. idList is replaced for every
        /// solid, so only the last solid's loop is returned. Wall IDs are deduplicated, while floor
        /// IDs may repeat.
        /// </summary>
        public static List<int> FindOuterLoop(this Autodesk.Revit.DB.Element element, List<Node> nodes)
        {
            List<int> idList = null;
            var floor = element as Autodesk.Revit.DB.Floor;
            if (floor != null)
            {
                var geoElement = floor.get_Geometry(new Options());
                foreach (GeometryObject gob in geoElement)
                {
                    var solid = gob as Solid;
                    if (solid == null)
                        continue;

                    PlanarFace topFace = GetTopFace(solid);
                    if (topFace == null)
                        return null;

                    if (topFace.EdgeLoops.IsEmpty)
                        throw (new NotSupportedException("Floor top face does not have edges"));

                    var outerEdges = GetCurveArrayFromEdgeArary(topFace.EdgeLoops.get_Item(0));
                    idList = new List<int>();
                    foreach (object obj in outerEdges)
                    {
                        if (obj is Line)
                        {
                            var line = obj as Line;
                            XYZ sp = line.Origin;
                            if (RevitExtensions.containsID(sp.X, sp.Y, sp.Z, nodes))
                            {
                                int id = RevitExtensions.findID(sp.X, sp.Y, sp.Z, nodes);
                                idList.Add(id);
                            }

                        }
                        if (obj is Arc)
                        {
                            var arc = obj as Arc;
                            XYZ center = arc.Center;
                            if (RevitExtensions.containsID(center.X, center.Y, center.Z, nodes))
                            {
                                int id = RevitExtensions.findID(center.X, center.Y, center.Z, nodes);
                                idList.Add(id);
                            }
                        }
                    }
                }

            }
            else
            {
                var wall = element as Autodesk.Revit.DB.Wall;
                if (wall != null)
                {
                    var geoElement = wall.get_Geometry(new Options());
                    foreach (GeometryObject gob in geoElement)
                    {
                        var solid = gob as Solid;
                        if (solid == null)
                            continue;

                        PlanarFace topFace = GetTopFace(solid);
                        if (topFace == null)
                            return null;

                        if (topFace.EdgeLoops.IsEmpty)
                            throw (new NotSupportedException("Wall top face does not have edges"));

                        var outerEdges = GetCurveArrayFromEdgeArary(topFace.EdgeLoops.get_Item(0));
                        idList = new List<int>();
                        foreach (object obj in outerEdges)
                        {
                            if (obj is Line)
                            {
                                var line = obj as Line;
                                XYZ sp = line.Origin;
                                if (RevitExtensions.containsID(sp.X, sp.Y, sp.Z, nodes))
                                {
                                    int id = RevitExtensions.findID(sp.X, sp.Y, sp.Z, nodes);
                                    if (!idList.Contains(id))
                                    {
                                        idList.Add(id);
                                    }
                                }

                            }
                            if (obj is Arc)
                            {
                                var arc = obj as Arc;
                                XYZ center = arc.Center;
                                if (RevitExtensions.containsID(center.X, center.Y, center.Z, nodes))
                                {
                                    int id = RevitExtensions.findID(center.X, center.Y, center.Z, nodes);
                                    if (!idList.Contains(id))
                                    {
                                        idList.Add(id);
                                    }
                                }
                            }
                        }
                    }
                }


            }
            return idList;
        }

        /// <summary>
        /// Collects planar faces of the wall's solids whose generating element IDs include
        /// openingId, meaning faces that the opening cut or created.
        /// </summary>
        public static List<PlanarFace> GetWallOpeningPlanarFaces(Wall wall, ElementId openingId)
        {
            List<PlanarFace> wallPlanarFaces = new List<PlanarFace>();
            //Solid collection
            List<Solid> wallSolidFaceList = new List<Solid>();

            //get Solids from wall
            Options wallGeomOptions = wall.Document.Application.Create.NewGeometryOptions();
            if (wallGeomOptions != null)
            {
                GeometryElement wallGeomElem = wall.get_Geometry(wallGeomOptions);
                if (wallGeomElem != null)
                {
                    foreach (GeometryObject gO in wallGeomElem)
                    {
                        if (gO is Solid)
                        {
                            wallSolidFaceList.Add(gO as Solid);
                        }
                    }
                }
            }
            //Get planer face of opening, height is ignored
            foreach (Solid solid in wallSolidFaceList)
            {
                foreach (Face solidFace in solid.Faces)
                {
                    if (solidFace is PlanarFace)
                    {
                        if (wall.GetGeneratingElementIds(solidFace).Any(x => x == openingId))
                        {
                            wallPlanarFaces.Add(solidFace as PlanarFace);
                        }
                    }
                }
            }

            return wallPlanarFaces;
        }

        /// <summary>
        /// Collects planar faces having any generating element ID other than openingId. A face
        /// generated by both the wall and the opening is therefore still included.
        /// </summary>
        public static List<PlanarFace> GetWallPlanarFaces(Wall wall, ElementId openingId)
        {
            List<PlanarFace> wallPlanarFaces = new List<PlanarFace>();
            //Solid collection
            List<Solid> wallSolidFaceList = new List<Solid>();

            //get Solids from wall
            Options wallGeomOptions = wall.Document.Application.Create.NewGeometryOptions();
            if (wallGeomOptions != null)
            {
                GeometryElement wallGeomElem = wall.get_Geometry(wallGeomOptions);
                if (wallGeomElem != null)
                {
                    foreach (GeometryObject gO in wallGeomElem)
                    {
                        if (gO is Solid)
                        {
                            wallSolidFaceList.Add(gO as Solid);
                        }
                    }
                }
            }
            //Get wall planer faces
            foreach (Solid solid in wallSolidFaceList)
            {
                foreach (Face solidFace in solid.Faces)
                {
                    if (solidFace is PlanarFace)
                    {
                        if (wall.GetGeneratingElementIds(solidFace).Any(x => x != openingId))
                        {
                            wallPlanarFaces.Add(solidFace as PlanarFace);
                        }
                    }
                }
            }
            return wallPlanarFaces;
        }

        /// <summary>
        /// Delegates the coplanarity check of a plate's comma-separated node string to PlateUtil.
        /// </summary>
        public static bool IsPlatePointsInSamePlane(this string plateNodesStr, List<SkyCivAPI.Models.Node> nodes)
        {
            return PlateUtil.IsPlatePointsInSamePlane(plateNodesStr, nodes);
        }
    }

    /// <summary>
    /// Lets Distinct merge points that NodeUtil.IsEqual treats as the same, instead of comparing
    /// references.
    /// </summary>
    internal class XyzEqualityComparer : IEqualityComparer<XYZ>
    {
        public bool Equals(XYZ a, XYZ b)
        {
            return NodeUtil.IsEqual(a, b);
        }

        /// <summary>
        /// Distinct groups by hash before calling Equals, so two points merge only when their
        /// PointString values also match.
        /// </summary>
        public int GetHashCode(XYZ a)
        {
            return NodeUtil.PointString(a).GetHashCode();
        }
    }
}
