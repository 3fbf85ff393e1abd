/*
 * Builds an I-shaped column family inside a Revit family document from a section description and
 * saves it as an .rfa file. Execute drives the work inside one transaction, and the calls must run
 * in this order. AddReferencePlanes reads the outline points into the shared points/pts fields and
 * moves the template's named reference planes to the outline's bounds. CreateSolid extrudes that
 * outline. AddAlignments locks the solid's top and bottom faces to the levels. AddParameters and
 * AddDimensions then add the flange and height parameters and the labelled dimensions between the
 * planes, all found again by name.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Documents;

namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Builds and saves an I-shaped column family, using the conversion helpers, unit system,
    /// family name and element lookups of FamilyCreateColumnBaseShape.
    /// </summary>
    public class FamilyCreateColumnIShape: FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        /// <summary>
        /// Set from the model in Execute. Only CreateProfileIShape uses it, to create the curve
        /// arrays.
        /// </summary>
        Autodesk.Revit.ApplicationServices.Application _rvtApp = null;
        /// <summary>
        /// Set from the model in Execute. Its PathName gives the folder the family is saved to, and
        /// the four-argument addType reads its FamilyManager.
        /// </summary>
        Autodesk.Revit.DB.Document _rvtDoc = null;

        /// <summary>
        /// The family document that every element, parameter and dimension here is created in.
        /// </summary>
        Autodesk.Revit.DB.Document _fDoc = null;

        /// <summary>
        /// Section sizes, already passed through ConvertValue. BFt and BFw only copy TFt and TFw;
        /// nothing reads them here.
        /// </summary>
        double h, TFw, TFt,BFw,BFt,Wt;

        /// <summary>
        /// Array copy of points. CreateProfileIShape takes its count from pts but reads the points
        /// themselves from points, so both must hold the same list.
        /// </summary>
        XYZ[] pts;
        List<XYZ> points = null;
        /// <summary>
        /// CalculateConversionFactor runs here so that every later ConvertValue call uses the
        /// factor for this unit system.
        /// </summary>
        public FamilyCreateColumnIShape(string unit_system, string family_name) : base()
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }

        /// <summary>
        /// Fills the shared fields from the model, then builds the whole family in one transaction
        /// and saves it. Any exception is written to the console and rethrown, so Succeeded is
        /// returned only when every step, including the save, has worked.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(FamilyCreationModel familyCreationModel)
        {
            Console.WriteLine("FamilyCreateColumnIShape:Execute method");

            try {
                _rvtApp = familyCreationModel.RevitApp;
                _rvtDoc = familyCreationModel.RevitDoc;
                _fDoc = familyCreationModel.FamilyDoc;
                FamilyDoc = familyCreationModel.FamilyDoc;

                dynamic aux = familyCreationModel.Section;
                List<string> warnings = new List<string>();

                // All element changes below must happen between Start and Commit. The commit comes
                // before SaveAs.
                Transaction transaction = new Transaction(_fDoc, "Create Sectional Family");
                transaction.Start();

                // The named sizes come from the first polygon only, while AddReferencePlanes reads
                // outline points from every polygon.
                var dimensions = aux["aux"]["polygons"][0]["dimensions"];

                #region Data needed to use for revit family

                TFt = ConvertValue(dimensions["TFt"]["value"].Value);
                TFw = ConvertValue(dimensions["TFw"]["value"].Value);
                // The bottom flange takes the top flange values; the section's bottom flange sizes
                // are not read.
                BFt = TFt;
                BFw = TFw;
                h = ConvertValue(dimensions["h"]["value"].Value);
                Wt = ConvertValue(dimensions["Wt"]["value"].Value);
                // Must run before CreateSolid, because it fills points/pts and sets the Front and
                // Back planes that the solid is later offset and dimensioned against.
                AddReferencePlanes(familyCreationModel.Section);

                #endregion Data needed to use for revit family
                
                Extrusion pBox = CreateSolid(familyCreationModel.Section); 
                AddAlignments(pBox);
                // Must come before AddDimensions, which looks these parameters up by name to label
                // the dimensions.
                AddParameters(familyCreationModel.Section);
                AddDimensions();
                transaction.Commit();
                string path;
                string filename = FamilyName;
                // The .rfa goes into the project document's folder, named after FamilyName.
                // OverwriteExistingFile replaces any file already there.
                path = Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + filename + ".rfa";
                Console.WriteLine("FamilyCreateColumnIShape:Done with Processing, now saving. " + path);
                SaveAsOptions opts = new SaveAsOptions();
                opts.OverwriteExistingFile = true;
              
                _fDoc.SaveAs(path, opts);
               
            }
            catch (Exception e)
            {
                Console.WriteLine("Problem in FamilyCreateColumnIShape ");

                Console.WriteLine(e.StackTrace + "::" + e.Message);
                throw;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

       

        /// <summary>
        /// Gathers the outline points, then moves the template's reference planes to the outline's
        /// bounds and adds two flange-offset planes. For example, with x from -100 to 100, y from
        /// -150 to 150 and TFt 20: Left goes to -100, Right to 100, Center (Left/Right) to 0, Front
        /// to -150, Back to 150, OffsetH-Front to -130 and OffsetH-Back to 130.
        /// </summary>
        void AddReferencePlanes(dynamic section)
        {
            dynamic aux = section.aux;
            var polygons = aux["polygons"];
            var dimensions = polygons[0]["dimensions"];
            points = new List<XYZ>();

            // Points from all polygons are appended to one list in input order, and that order
            // becomes the order of the profile edges.
            foreach (var poly in aux["polygons"])
            {
                foreach (var point in poly["points_centroid_shifted"])
                {
                    // Only points tagged "regular" or "filletStartEnd" become outline vertices;
                    // points with any other tag are left out.
                    if (!(point[2] == "regular" || point[2] == "filletStartEnd"))
                    {
                        continue;
                    }
                    points.Add(new XYZ(ConvertValue(point[0].Value), ConvertValue(point[1].Value), 0));
                }
            }

            pts = points.ToArray();

            // These bounds set where the planes go. An empty point list makes Min and Max throw,
            // and Execute catches and rethrows that.
            var yMin = pts.Select(p => p.Y).Min();
            var yMax = pts.Select(p => p.Y).Max();
            var xMin = pts.Select(p => p.X).Min();
            var xMax = pts.Select(p => p.X).Max();

            Autodesk.Revit.DB.View refLevel = findElement(typeof(Autodesk.Revit.DB.ViewPlan), "Lower Ref. Level") as View;

            XYZ p1, p2;
            ReferencePlane plane;
            // Center (Front/Back
            plane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            // Keeps the plane's X and Z ends and moves only its Y to the middle of the outline.
            p1 = new XYZ(plane.BubbleEnd.X, (yMax + yMin) / 2, plane.BubbleEnd.Z);
            p2 = new XYZ(plane.FreeEnd.X, (yMax + yMin) / 2, plane.FreeEnd.Z);
            // The old plane is deleted and a new one with the same name is made at the new place,
            // so later lookups by name find the new plane.
            _fDoc.Delete(plane.Id);
            plane = _fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, refLevel);
            plane.Name = "Center (Front/Back)";

            // Center (Left/Right)
            plane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Center (Left/Right)") as ReferencePlane;
            p1 = new XYZ((xMax + xMin) / 2, plane.BubbleEnd.Y, plane.BubbleEnd.Z);
            p2 = new XYZ((xMax + xMin) / 2, plane.FreeEnd.Y, plane.FreeEnd.Z);
            _fDoc.Delete(plane.Id);
            plane = _fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, refLevel);
            plane.Name = "Center (Left/Right)";

            // Back plane 
            plane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as ReferencePlane;
            p1 = new XYZ(plane.BubbleEnd.X, yMax, plane.BubbleEnd.Z);
            p2 = new XYZ(plane.FreeEnd.X, yMax, plane.FreeEnd.Z);
            _fDoc.Delete(plane.Id);
            plane = _fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, refLevel);
            plane.Name = "Back";
            ReferencePlane backPlane = plane;

            // Front plane 
            plane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as ReferencePlane;
            // Front is moved in place by resetting both ends, not deleted and remade, so the same
            // element stays in the document.
            plane.BubbleEnd = new XYZ(plane.BubbleEnd.X, yMin, plane.BubbleEnd.Z);
            plane.FreeEnd = new XYZ(plane.FreeEnd.X, yMin, plane.FreeEnd.Z);

            // Offset Up and Down from the Reference planes
            p1 = new XYZ(plane.BubbleEnd.X, plane.BubbleEnd.Y+TFt, plane.BubbleEnd.Z);
            p2 = new XYZ(plane.FreeEnd.X, plane.FreeEnd.Y + TFt, plane.FreeEnd.Z);
            var newplane = _fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, refLevel);
            newplane.Name = "OffsetH-Front";

            // OffsetH-Back lies TFt inward (toward -Y) from the new Back plane.
            p1 = new XYZ(backPlane.BubbleEnd.X, backPlane.BubbleEnd.Y - TFt, backPlane.BubbleEnd.Z);
            p2 = new XYZ(backPlane.FreeEnd.X, backPlane.FreeEnd.Y - TFt, backPlane.FreeEnd.Z);
            newplane = _fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, refLevel);
            newplane.Name = "OffsetH-Back";



            // Left plane 
            plane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as ReferencePlane;
            p1 = new XYZ(xMin, plane.BubbleEnd.Y, plane.BubbleEnd.Z);
            p2 = new XYZ(xMin, plane.FreeEnd.Y, plane.FreeEnd.Z);
            _fDoc.Delete(plane.Id);
            plane = _fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, refLevel);
            plane.Name = "Left";

            // Right plane 
            plane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as ReferencePlane;
            p1 = new XYZ(xMax, plane.BubbleEnd.Y, plane.BubbleEnd.Z);
            p2 = new XYZ(xMax, plane.FreeEnd.Y, plane.FreeEnd.Z);
            _fDoc.Delete(plane.Id);
            plane = _fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, refLevel);
            plane.Name = "Right";

            
        }

        /// <summary>
        /// Extrudes the outline from the sketch plane of the plane named "Reference Plane", then
        /// shifts the solid along Y using the gap between its bounding box and the Front plane.
        /// </summary>
        Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray profile = CreateProfileIShape(section);

            ReferencePlane refPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;

            SketchPlane sketchPlane = SketchPlane.Create(_fDoc, refPlane.GetPlane());
            // A fixed length that does not depend on h. Only the exact string "metric" picks 4000;
            // any other unit system picks the second value. Both go through ConvertValue.
            double length = ConvertValue( UnitSystem == "metric" ? 4000 : 157.4803);
            bool isSolid = true;
            Extrusion solid = _fDoc.FamilyCreate.NewExtrusion(isSolid, profile, sketchPlane, length);

            ReferencePlane center_b = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;

            var yMin = pts.Select(p => p.Y).Min();
            var yMax = pts.Select(p => p.Y).Max();
            var xMin = pts.Select(p => p.X).Min();
            var xMax = pts.Select(p => p.X).Max();

            
            //Align section with host object(ex: beam)
            var view_id = ((solid.OwnerViewId));
            // The bounding box below is read in the view that owns the solid.
            Autodesk.Revit.DB.View view = (Autodesk.Revit.DB.View)_fDoc.GetElement(view_id);

            //Offset ratio
            double depthOffsetRatio = solid.get_BoundingBox(view).Min.Y - (findElement(typeof(ReferencePlane), "Front") as ReferencePlane).BubbleEnd.Y;
            depthOffsetRatio = Math.Round((depthOffsetRatio / ConversionFactor),2);

            var centroid = section["aux"]["centroid_point"];

            // Moving by the negated gap brings the solid's minimum Y toward the Front plane,
            // within the rounding above.
            XYZ offset = new XYZ(0, -ConvertValue(depthOffsetRatio), 0);
            ElementTransformUtils.MoveElement(_fDoc, solid.Id, offset);

            return solid;
        }

        /// <summary>
        /// Joins the points into one closed loop by drawing a line from each point's predecessor to
        /// it, with the first point closing back from the last. For points A, B, C this gives C→A,
        /// A→B and B→C.
        /// </summary>
        CurveArrArray CreateProfileIShape(dynamic section)
        {
            CurveArray curveArray = _rvtApp.Create.NewCurveArray();
            var pointsCount = pts.Count();
            for (int i = 0; i < pointsCount; i++)
            {
                var prev = i == 0 ? pointsCount - 1 : i - 1;
                try
                {
                    Line linex = Line.CreateBound(points[prev], points[i]);
                    curveArray.Append(linex);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            CurveArrArray AMList = _rvtApp.Create.NewCurveArrArray();
            AMList.Append(curveArray);

            return AMList;
        }

        /// <summary>
        /// Aligns the solid's top and bottom faces to the upper and lower levels in the view named
        /// "Front", so the extrusion's height follows those levels.
        /// </summary>
        void AddAlignments(Extrusion pBox)
        {
            View front = findElement(typeof(Autodesk.Revit.DB.View), "Front") as View;

            //Aligning top of box with Upper Ref Level
            Reference topRefLevel = (findElement(typeof(Autodesk.Revit.DB.Level), "Upper Ref Level") as Level).GetPlaneReference();
            // The face is picked by its outward normal (+Z for the top). If no face matches,
            // findFace returns null and reading Reference throws.
            Reference top = (findFace(pBox, new XYZ(0, 0, 1)) as Face).Reference;
            _fDoc.FamilyCreate.NewAlignment(front, topRefLevel, top);

            //Aligning bottom of box with Lower Ref. Level
            Reference bottomRefLevel = (findElement(typeof(Autodesk.Revit.DB.Level), "Lower Ref. Level") as Level).GetPlaneReference();
            Reference bottom = (findFace(pBox, new XYZ(0, 0, -1)) as Face).Reference;
            _fDoc.FamilyCreate.NewAlignment(front, bottomRefLevel, bottom);

            findElement(typeof(ViewPlan), "Lower Ref. Level");

            ReferencePlane refRight = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane refLeft = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane refFront = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane refBack = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane refOffsetBack = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetH-Back") as ReferencePlane;
            ReferencePlane refOffsetFront = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetH-Front") as ReferencePlane;

            // Only the top and bottom alignments above are created. These face lookups are not
            // used afterwards.
            PlanarFace right = findFace(pBox, new XYZ(1, 0, 0), refRight);
            PlanarFace left = findFace(pBox, new XYZ(-1, 0, 0));
            PlanarFace front_thickness = findFace(pBox, new XYZ(0, -1, 0));
            PlanarFace back = findFace(pBox, new XYZ(0, 1, 0), refBack);

            PlanarFace offsetBack_thickness = findFace(pBox, new XYZ(1, 0, 0), refOffsetBack);
            PlanarFace offsetFront_thickness = findFace(pBox, new XYZ(0, 1, 0), refOffsetFront);

        }

        /// <summary>
        /// Adds TFt, Wt, TFw and h as Length type parameters in the Geometry group, each set to its
        /// converted section value. A parameter that already exists is left as it is and its value
        /// is not updated.
        /// </summary>
        void AddParameters(dynamic section)
        {
            if (_fDoc.FamilyManager.get_Parameter("TFt") == null)
            {
                FamilyParameter TFtParameter = _fDoc.FamilyManager.AddParameter("TFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(TFtParameter, TFt);
            }

            if (_fDoc.FamilyManager.get_Parameter("Wt") == null)
            {
                FamilyParameter WtParameter = _fDoc.FamilyManager.AddParameter("Wt", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(WtParameter, Wt);
            }

            if (_fDoc.FamilyManager.get_Parameter("TFw") == null)
            {
                FamilyParameter TFwParameter = _fDoc.FamilyManager.AddParameter("TFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(TFwParameter, TFw);
            }

            if (_fDoc.FamilyManager.get_Parameter("h") == null) {
                FamilyParameter hParameter = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(hParameter, h);
            }
            
        }

        /// <summary>
        /// In the "Lower Ref. Level" plan view, adds three dimensions between pairs of named planes
        /// and labels each with a family parameter, so the parameters drive the plane spacing.
        /// Front to OffsetH-Front is labelled TFt, Left to Right is labelled TFw, and Front to Back
        /// is labelled h.
        /// </summary>
        void AddDimensions()
        {
            View front = findElement(typeof(Autodesk.Revit.DB.ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane refLeft = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane refRight = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane refFront = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane refBack = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane refOffsetBack = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetH-Back") as ReferencePlane;
            ReferencePlane refOffsetFront = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetH-Front") as ReferencePlane;

            //TFt 
            XYZ p1 = refFront.FreeEnd;            
            XYZ p2 = refOffsetFront.FreeEnd;
            Line line = Line.CreateBound(p1, p2);
            ReferenceArray ra = new ReferenceArray();
            ra.Append(refFront.GetReference());
            ra.Append(refOffsetFront.GetReference());
            Dimension dim = _fDoc.FamilyCreate.NewDimension(front, line, ra);
            FamilyParameter parameter = _fDoc.FamilyManager.get_Parameter("TFt");
            dim.FamilyLabel = parameter;

            //TFw
            p1 = refLeft.FreeEnd;
            p2 = refRight.FreeEnd;
            line = Line.CreateBound(p1, p2);
            ra = new ReferenceArray();
            ra.Append(refLeft.GetReference());
            ra.Append(refRight.GetReference());
            dim = _fDoc.FamilyCreate.NewDimension(front, line, ra);
            FamilyParameter parameter1 = _fDoc.FamilyManager.get_Parameter("TFw");
            dim.FamilyLabel = parameter1;

            //h 
            p1 = refFront.FreeEnd;
            p2 = refBack.FreeEnd;
            line = Line.CreateBound(p1, p2);
            ra = new ReferenceArray();
            ra.Append(refFront.GetReference());
            ra.Append(refBack.GetReference());
            dim = _fDoc.FamilyCreate.NewDimension(front, line, ra);
            FamilyParameter parameter2 = _fDoc.FamilyManager.get_Parameter("h");
            dim.FamilyLabel = parameter2;
        }

        /// <summary>
        /// Adds three preset types with fixed width, depth and thickness numbers, each passed
        /// through ConvertValue in addType.
        /// </summary>
        void addTypes()
        {
            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);

        }

        /// <summary>
        /// Creates a type named name through the project document's FamilyManager and sets Width,
        /// Depth, Tw and Td on it. NewType makes the new type current, so the Set calls that follow
        /// apply to it. Any of those parameters that is absent is skipped.
        /// </summary>
        void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager manager = _rvtDoc.FamilyManager;
            FamilyType type = manager.NewType(name);
            FamilyParameter family_parameter_Width = manager.get_Parameter("Width");
            double width = ConvertValue(w);
            if (family_parameter_Width != null)
            {
                manager.Set(family_parameter_Width, width);
            }
            FamilyParameter family_parameter_Depth = manager.get_Parameter("Depth");
            double depth = ConvertValue(d);
            if (family_parameter_Depth != null)
            {
                manager.Set(family_parameter_Depth, depth);
            }

            FamilyParameter family_parameter_Tw = manager.get_Parameter("Tw");
            double thick_w = ConvertValue(tw);
            if (family_parameter_Tw != null)
            {
                manager.Set(family_parameter_Tw, thick_w);
            }
            FamilyParameter family_parameter_Td = manager.get_Parameter("Td");
            double thick_d = ConvertValue(td);
            if (family_parameter_Td != null)
            {
                manager.Set(family_parameter_Td, thick_d);
            }

        }

        /// <summary>
        /// Like the four-argument overload, but it works on the family document and sets only Width
        /// and Depth.
        /// </summary>
        void addType(string name, double w, double d)
        {
            FamilyManager manager = _fDoc.FamilyManager;
            FamilyType type = manager.NewType(name);
            FamilyParameter family_parameter_Width = manager.get_Parameter("Width");
            double width = ConvertValue(w);
            if (family_parameter_Width != null)
            {
                manager.Set(family_parameter_Width, width);
            }
            FamilyParameter family_parameter_Depth = manager.get_Parameter("Depth");
            double depth = ConvertValue(d);
            if (family_parameter_Depth != null)
            {
                manager.Set(family_parameter_Depth, depth);
            }

        }

        /// <summary>
        /// Returns the first planar face of the extrusion whose normal matches and for which
        /// Intersect with the line between the plane's bubble and free ends returns Superset. It
        /// returns null when no face passes. ComputeReferences is set so that the returned faces
        /// carry references.
        /// </summary>
        PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Options opts = new Options();
            opts.ComputeReferences = true;

            foreach (GeometryObject geoB in pBox.get_Geometry(opts))
            {
                if (geoB is Solid)

                    foreach (Face face in (geoB as Solid).Faces)
                    {
                        PlanarFace pf = face as PlanarFace;
                        if (pf == null) continue;

                        if (pf.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            var bubbleEnd = refPlane.BubbleEnd;
                            var freeEnd = refPlane.FreeEnd;

                            Line refLine  = Line.CreateBound(bubbleEnd, freeEnd);

                            if (pf.Intersect(refLine) == SetComparisonResult.Superset) {
                                return (pf );
                            }
                        }
                    }
            }
            return null;
        }

        /// <summary>
        /// Returns the first planar face whose normal is almost equal to normal, or null if there
        /// is none. Faces that are not planar are skipped. ComputeReferences is set so that the
        /// face's Reference can be used in alignments.
        /// </summary>
        PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options opts = new Options();
            opts.ComputeReferences = true;

            foreach (GeometryObject geoB in pBox.get_Geometry(opts))
            {
                if (geoB is Solid)

                    foreach (Face face in (geoB as Solid).Faces)
                    {
                        PlanarFace pf = face as PlanarFace;
                        if (pf == null) continue;

                        if (pf.FaceNormal.IsAlmostEqualTo(normal))
                            return pf;
                    }
            }
            return null;
        }

    }
}
