/*
 * Builds a C-shaped column family inside a Revit family document from a section description held
 * in a dynamic object. Execute reads six dimensions from the first polygon and converts them.
 * Then, inside one transaction, it moves the template's reference planes to the section's bounding
 * box and adds two offset planes. It extrudes the profile from the same point list, aligns the top
 * and bottom faces to the reference levels, and adds and sets length parameters. It also
 * dimensions the planes with those parameters as labels. The fields pts, points and the six
 * dimensions are shared state filled by Execute and AddReferencePlanes, so CreateSolid and
 * AddDimensions depend on that order, and the family is finally saved next to the project file.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Windows;
using ClosedXML.Excel;
using Autodesk.Revit.Exceptions;
using Color = Autodesk.Revit.DB.Color;
using Line = Autodesk.Revit.DB.Line;
using Element = Autodesk.Revit.DB.Element;
#endregion
namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Plane and face lookups go through the base class's findElement by type and name, so every
    /// plane recreated here keeps its template name for later lookups to succeed.
    /// </summary>
    public class FamilyCreateColumnCShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        private Document _rvtDoc;
        private Document _fDoc;
        /// <summary>
        /// The six section dimensions, already converted by ConvertValue in Execute;
        /// AddReferencePlanes uses TFt and Wt for the offset planes, and AddParameters writes all
        /// six as parameter values.
        /// </summary>
        private double h;
        private double TFw;
        private double TFt;
        private double Wt;
        private double BFt;
        private double BFw;
        /// <summary>
        /// pts and points hold the same filtered profile points; pts supplies the count in
        /// CreateProfileCShape while points is indexed to build the edges.
        /// </summary>
        private XYZ[] pts;
        private List<XYZ> points = null;

        /// <summary>
        /// The conversion factor is computed here, so ConvertValue works for any later call on this
        /// instance.
        /// </summary>
        public FamilyCreateColumnCShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);

        }
        /// <summary>
        /// Only the model's FamilyDoc is edited; the project document is used only to locate the
        /// folder where the finished family is saved.
        /// </summary>
        public Result Execute(Models.FamilyCreationModel familyCreationModel)
        {
            _rvtApp = familyCreationModel.RevitApp;
            _rvtDoc = familyCreationModel.RevitDoc;
            _fDoc = familyCreationModel.FamilyDoc;
            dynamic section = familyCreationModel.Section;
            FamilyDoc = _fDoc;
            List<string> Messages = new List<string>();
            // Set File Name
            var family_name = FamilyName;
            // The saved file sits beside the project file and is named after the family, e.g.
            // folder D and name F give D\F.rfa.
            string path = Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + family_name + ".rfa";
            // Start Revit Transaction
            Transaction transaction = new Transaction(_fDoc, "Create Sectional Family");
            // Every element change below needs this open transaction, and SaveAs runs only after
            // Commit so the saved file contains the committed geometry.
            transaction.Start();
            var aux = section.aux;
            var polygons = aux["polygons"];
            // Only the first polygon's dimensions are read, while AddReferencePlanes gathers
            // points from every polygon.
            var dimensions = polygons[0]["dimensions"];
            TFw = ConvertValue(dimensions["TFw"]["value"].Value);
            TFt = ConvertValue(dimensions["TFt"]["value"].Value);
            BFw = ConvertValue(dimensions["BFw"]["value"].Value);
            BFt = ConvertValue(dimensions["BFt"]["value"].Value);
            h = ConvertValue(dimensions["h"]["value"].Value);
            Wt = ConvertValue(dimensions["Wt"]["value"].Value);
            // AddReferencePlanes must run before CreateSolid because it fills the point list the
            // profile is built from.
            AddReferencePlanes(section);
            Extrusion extrusion = CreateSolid(section);
            AddAlignments(extrusion);
            AddParameters(section);
            //// Add dimentions
            AddDimensions();
            transaction.Commit();
            // OverwriteExistingFile replaces any family file already at that path instead of
            // failing.
            _fDoc.SaveAs(path, new SaveAsOptions { OverwriteExistingFile = true });
            return Result.Succeeded;
        }
        /// <summary>
        /// Bounds are taken over the filtered points, and each template plane is deleted and
        /// recreated at the new position, reusing its old bubble and free ends for the unchanged
        /// coordinates.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            var aux = section.aux;
            var polygons = aux["polygons"];
            var dimensions = polygons[0]["dimensions"];
            points = new List<XYZ>();
            foreach (var shape in aux["polygons"])
            {
                foreach (var point in shape["points_centroid_shifted"])
                {
                    // Only points tagged "regular" or "filletStartEnd" are kept; any other tag is
                    // skipped, so those points never reach the profile or the bounds.
                    if (!(point[2] == "regular" || point[2] == "filletStartEnd"))
                        continue;
                    points.Add(new XYZ(ConvertValue(point[0].Value), ConvertValue(point[1].Value), 0));
                }
            }
            pts = points.ToArray();
            // Enumerable.Min and Max throw on an empty sequence, so at least one point must pass
            // the tag filter.
            double minY = pts.Select(p => p.Y).Min();
            double maxY = pts.Select(p => p.Y).Max();
            double minX = pts.Select(p => p.X).Min();
            double maxX = pts.Select(p => p.X).Max();
            ReferencePlane refPlane;
            View view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            // Left-to-right centerline
            refPlane = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            // The front/back centre plane runs at the Y midpoint, e.g. minY -150 and maxY 150 give
            // Y 0.
            var l_start = new XYZ(refPlane.BubbleEnd.X, (minY + maxY) / 2, refPlane.BubbleEnd.Z);
            var l_end = new XYZ(refPlane.FreeEnd.X, (minY + maxY) / 2, refPlane.FreeEnd.Z);
            _fDoc.Delete(refPlane.Id);
            refPlane = _fDoc.FamilyCreate.NewReferencePlane(l_start, l_end, XYZ.BasisZ, view);
            refPlane.Name = "Center (Front/Back)";
            // Front-to-back centerline
            refPlane = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;
            var f_start = new XYZ((minX + maxX) / 2, refPlane.BubbleEnd.Y, refPlane.BubbleEnd.Z);
            var f_end = new XYZ((minX + maxX) / 2, refPlane.FreeEnd.Y, refPlane.FreeEnd.Z);
            _fDoc.Delete(refPlane.Id);
            refPlane = _fDoc.FamilyCreate.NewReferencePlane(f_start, f_end, XYZ.BasisZ, view);
            refPlane.Name = "Center (Left/Right)";
            // Back
            refPlane = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            var back_start = new XYZ(refPlane.BubbleEnd.X, maxY, refPlane.BubbleEnd.Z);
            var back_end = new XYZ(refPlane.FreeEnd.X, maxY, refPlane.FreeEnd.Z);
            _fDoc.Delete(refPlane.Id);
            refPlane = _fDoc.FamilyCreate.NewReferencePlane(back_start, back_end, XYZ.BasisZ, view);
            refPlane.Name = "Back";
            // Front
            refPlane = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            // Front is the one template plane moved in place by resetting its ends to minY rather
            // than deleted and recreated.
            refPlane.BubbleEnd = new XYZ(refPlane.BubbleEnd.X, minY, refPlane.BubbleEnd.Z);
            refPlane.FreeEnd = new XYZ(refPlane.FreeEnd.X, minY, refPlane.FreeEnd.Z);
            // Offset from Back (CShape)
            var front_start = new XYZ(back_start.X, (back_start.Y - (TFt)), back_start.Z);
            var front_end= new XYZ(back_end.X, (back_end.Y - (TFt)), back_end.Z);
            var refPlane_h = _fDoc.FamilyCreate.NewReferencePlane(front_start, front_end, XYZ.BasisZ, view);
            refPlane_h.Name = "OffsetH";
            // Left
            refPlane = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            var leftPlane_start = new XYZ(minX, refPlane.BubbleEnd.Y, refPlane.BubbleEnd.Z);
            var leftPlane_end = new XYZ(minX, refPlane.FreeEnd.Y, refPlane.FreeEnd.Z);
            _fDoc.Delete(refPlane.Id);
            refPlane = _fDoc.FamilyCreate.NewReferencePlane(leftPlane_start, leftPlane_end, XYZ.BasisZ, view);
            refPlane.Name = "Left";
            // Right
            refPlane = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            var rightPlane_start = new XYZ(maxX, refPlane.BubbleEnd.Y, refPlane.BubbleEnd.Z);
            var rightPlane_end = new XYZ(maxX, refPlane.FreeEnd.Y, refPlane.FreeEnd.Z);
            _fDoc.Delete(refPlane.Id);
            refPlane = _fDoc.FamilyCreate.NewReferencePlane(rightPlane_start, rightPlane_end, XYZ.BasisZ, view);
            refPlane.Name = "Right";
            // Left (CShape)
            var left_start = new XYZ((leftPlane_start.X + Wt), leftPlane_start.Y, leftPlane_start.Z);
            var left_end = new XYZ((leftPlane_end.X + Wt), leftPlane_end.Y, leftPlane_end.Z);
            var refPlane_v = _fDoc.FamilyCreate.NewReferencePlane(left_start, left_end, XYZ.BasisZ, view);
            refPlane_v.Name = "OffsetV";

        }
        /// <summary>
        /// The profile is extruded on the sketch plane of the plane named "Reference Plane", then
        /// shifted along Y so its bounding box meets the Front plane.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {
            
            // Profile
            CurveArrArray profile = CreateProfileCShape(section);
            // Get lower refernece plane
            ReferencePlane lowerRefPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            // Create a sketch plane
            SketchPlane sketch = SketchPlane.Create(_fDoc, lowerRefPlane.GetPlane());
            // Profile height
            var depth = ConvertValue(UnitSystem == "metric" ? 4000 : 157.4803, 0);
            // The first argument of NewExtrusion selects a solid rather than a void, so true
            // produces a solid extrusion.
            bool bRefDirIsReversed = true;
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(bRefDirIsReversed, profile, sketch, depth);
            ElementId ownerViewId = pBox.OwnerViewId;
            View ownerView = (View)_fDoc.GetElement(ownerViewId);
            // Get Y-distance from the Front plane
            double bb = pBox.get_BoundingBox(ownerView).Min.Y - (findElement(typeof(ReferencePlane), "Front") as ReferencePlane).BubbleEnd.Y;
            bb = (Math.Round((bb / ConversionFactor), 2));
            var centroid_point = section["aux"]["centroid_point"];
            XYZ move_part = new XYZ(0, -ConvertValue(bb, 0), 0);
            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, move_part);
            return pBox;
        }
        /// <summary>
        /// Each point is joined to the one before it, with point 0 joined to the last, which closes
        /// the loop; for four points the edges are 3→0, 0→1, 1→2, 2→3.
        /// </summary>
        private CurveArrArray CreateProfileCShape(dynamic section)
        {
            
            // Define the points that will be the corners of the profile
            int n = pts.Count();
            CurveArray profile = _rvtApp.Create.NewCurveArray();
            for (int i = 0; i < n; i++)
            {
                int j;
                if (i == 0) { j = n - 1; } else { j = i - 1; }
                
                try
                {
                    // Line.CreateBound throws when two consecutive points coincide or are too
                    // close; that edge is then only written to the console and left out of the
                    // profile.
                    profile.Append(Line.CreateBound(points[j], points[i]));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            CurveArrArray profiles = _rvtApp.Create.NewCurveArrArray();
            profiles.Append(profile);
            return profiles;



        }

        /// <summary>
        /// Aligning the top face to Upper Ref Level and the bottom face to Lower Ref. Level in the
        /// Front view makes the column height follow those levels.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {
            View frontView = findElement(typeof(View), "Front") as View;
            var upref = (findElement(typeof(Level), "Upper Ref Level") as Level).GetPlaneReference();
            var topFaceRef = findFace(pBox, new XYZ(0, 0, 1)).Reference;
            _fDoc.FamilyCreate.NewAlignment(frontView, upref, topFaceRef);

            var lowerRef = (findElement(typeof(Level), "Lower Ref. Level") as Level).GetPlaneReference();
            var bottomFaceRef = findFace(pBox, new XYZ(0, 0, -1)).Reference;
            _fDoc.FamilyCreate.NewAlignment(frontView, lowerRef, bottomFaceRef);
            var view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

        }
        /// <summary>
        /// The six parameters are type parameters (isInstance false) of length spec in the Geometry
        /// group, each set on the current type to the converted value read in Execute.
        /// </summary>
        private void AddParameters(dynamic section)
        {
            // Add type parameters

            FamilyParameter TFt_parameter = this._fDoc.FamilyManager.AddParameter("TFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter TFw_parameter = this._fDoc.FamilyManager.AddParameter("TFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter Wt_parameter = this._fDoc.FamilyManager.AddParameter("Wt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter h_parameter = this._fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter BFt_parameter = this._fDoc.FamilyManager.AddParameter("BFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter BFw_parameter = this._fDoc.FamilyManager.AddParameter("BFw", GroupTypeId.Geometry, SpecTypeId.Length, false);

            _fDoc.FamilyManager.Set(TFt_parameter, TFt);
            _fDoc.FamilyManager.Set(TFw_parameter, TFw);
            _fDoc.FamilyManager.Set(Wt_parameter, Wt);
            _fDoc.FamilyManager.Set(h_parameter, h);
            _fDoc.FamilyManager.Set(BFt_parameter, BFt);
            _fDoc.FamilyManager.Set(BFw_parameter, BFw);
            
        }
        /// <summary>
        /// Three dimensions are placed in the Lower Ref. Level plan, each drawn between the free
        /// ends of two planes and labelled with a parameter added by AddParameters, so this must
        /// run after AddParameters.
        /// </summary>
        private void AddDimensions()
        {
            View view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane leftPlane = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane rightPlane = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane frontPlane = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane backPlane = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane pRefPlaneV = findElement(typeof(ReferencePlane), "OffsetV") as ReferencePlane;
            ReferencePlane pRefPlanH = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;
            // The Left–Right spacing, which equals maxX minus minX from AddReferencePlanes, is
            // labelled with TFw.
            XYZ ptL = leftPlane.FreeEnd;
            XYZ ptR = rightPlane.FreeEnd;
            Line line = Autodesk.Revit.DB.Line.CreateBound(ptL, ptR);
            ReferenceArray linesHorizontal = new ReferenceArray();
            linesHorizontal.Append(leftPlane.GetReference());
            linesHorizontal.Append(rightPlane.GetReference());
            Dimension dim = _fDoc.FamilyCreate.NewDimension(view, line, linesHorizontal);
            FamilyParameter fParameter = _fDoc.FamilyManager.get_Parameter("TFw");
            dim.FamilyLabel = fParameter;

            // Back to OffsetH is labelled TFt, matching the TFt offset used when OffsetH was
            // created.
            XYZ ptB = backPlane.FreeEnd;
            ptR = pRefPlanH.FreeEnd;
            Line line2 = Autodesk.Revit.DB.Line.CreateBound(ptB, ptR);
            ReferenceArray linesHorizontal2 = new ReferenceArray();
            linesHorizontal2.Append(backPlane.GetReference());
            linesHorizontal2.Append(pRefPlanH.GetReference());
            Dimension dim2 = _fDoc.FamilyCreate.NewDimension(view, line2, linesHorizontal2);
            FamilyParameter fParameter_tft = _fDoc.FamilyManager.get_Parameter("TFt");
            dim2.FamilyLabel = fParameter_tft;

            // The Front–Back spacing, which equals maxY minus minY, is labelled with h.
            XYZ ptF = frontPlane.FreeEnd;
            ptB = backPlane.FreeEnd;
            Line line3 = Autodesk.Revit.DB.Line.CreateBound(ptF, ptB);
            ReferenceArray refLineV = new ReferenceArray();
            refLineV.Append(frontPlane.GetReference());
            refLineV.Append(backPlane.GetReference());
            Dimension dim3 = _fDoc.FamilyCreate.NewDimension(view, line3, refLineV);
            FamilyParameter fParameter_h = _fDoc.FamilyManager.get_Parameter("h");
            dim3.FamilyLabel = fParameter_h;
        }
        /// <summary>
        /// Each type gets a name and four values passed through ConvertValue with a second argument
        /// of 0.
        /// </summary>
        private void addTypes()
        {


            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }
        /// <summary>
        /// This overload works on _rvtDoc's FamilyManager, whereas the two-value overload uses
        /// _fDoc's.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager manager = _rvtDoc.FamilyManager;
            // NewType makes the new type current, so the Set calls below apply to it; each of the
            // four parameters is set only if a parameter with that name exists, and missing ones
            // are skipped without error.
            manager.NewType(name);
            // Get the parameter of family type
            FamilyParameter fpWidth = manager.get_Parameter("Width");
            double width = ConvertValue(w, 0);
            if (fpWidth != null)
            {
                manager.Set(fpWidth, width);
            }
            FamilyParameter fpDepth = manager.get_Parameter("Depth");
            double depth = ConvertValue(d, 0);
            if (fpDepth != null)
            {
                manager.Set(fpDepth, depth);
            }
            FamilyParameter fpTw = manager.get_Parameter("Tw");
            double tw_ = ConvertValue(tw, 0);
            if (fpTw != null)
            {
                manager.Set(fpTw, tw_);
            }
            FamilyParameter fpTd = manager.get_Parameter("Td");
            double td_ = ConvertValue(td, 0);
            if (fpTd != null)
            {
                manager.Set(fpTd, td_);
            }
        }
        private void addType(string name, double w, double d)
        {
            FamilyManager manager = _fDoc.FamilyManager;
            manager.NewType(name);
            // Get the parameter of family type
            FamilyParameter fpWidth = manager.get_Parameter("Width");
            double width = ConvertValue(w, 0);
            if (fpWidth != null)
            {
                manager.Set(fpWidth, width);
            }
            FamilyParameter fpDepth = manager.get_Parameter("Depth");
            double depth = ConvertValue(d, 0);
            if (fpDepth != null)
            {
                manager.Set(fpDepth, depth);
            }

        }
        /// <summary>
        /// Among planar faces whose normal matches, returns the first one for which the line
        /// between the reference plane's bubble and free ends gives Subset from Face.Intersect;
        /// otherwise returns null.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Options options = new Options();
            // Without ComputeReferences the faces carry no Reference, which the alignment calls in
            // AddAlignments need.
            options.ComputeReferences = true;
            GeometryElement geomElem = pBox.get_Geometry(options);
            foreach (GeometryObject obj in geomElem)
            {
                if (obj is Solid)
                {
                    Solid solid = obj as Solid;
                    foreach (Face currFace in solid.Faces)
                    {
                        PlanarFace face = currFace as PlanarFace;
                        if (face != null && face.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            XYZ bubble = refPlane.BubbleEnd;
                            XYZ free = refPlane.FreeEnd;
                            Line line = Line.CreateBound(bubble, free);
                            if (face.Intersect(line) == SetComparisonResult.Subset)
                            {
                                return face;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first planar face whose normal is almost equal to the given one, or null if
        /// none matches; for an extrusion along Z, +Z and −Z each pick a single cap face.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options options = new Options();
            options.ComputeReferences = true;
            GeometryElement geomElem = pBox.get_Geometry(options);
            foreach (GeometryObject obj in geomElem)
            {
                if (obj is Solid)
                {
                    Solid solid = obj as Solid;
                    foreach (Face currFace in solid.Faces)
                    {
                        PlanarFace face = currFace as PlanarFace;
                        if (face != null && face.FaceNormal.IsAlmostEqualTo(normal))
                        {

                                return face;
                            
                        }
                    }
                }
            }
            return null;
        }


    }
}
