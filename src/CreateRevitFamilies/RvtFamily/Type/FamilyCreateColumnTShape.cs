/*
 * Builds a Revit column family with a T-shaped cross-section from a dynamic section description
 * and saves it as an .rfa file. Execute reads four dimensions from the first polygon, then, inside
 * one transaction on the family document, moves reference planes to the profile's bounding box,
 * extrudes the profile, locks its top and bottom faces to the reference levels, adds length
 * parameters and labels dimensions with them. The pts and points fields are filled by
 * AddReferencePlanes and read by CreateProfileTShape, so the planes must be placed before the
 * solid is made. AddDimensions finds planes and parameters by the names that earlier steps gave
 * them, so it must run last.
 */
using Autodesk.Revit.DB;
using CreateRevitFamilies.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CreateRevitFamilies.RvtFamily.Type
{
    public class FamilyCreateColumnTShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        /// <summary>
        /// Application and document handles, taken from the creation model each time Execute runs;
        /// _fDoc is the family document that every edit and lookup goes to.
        /// </summary>
        Autodesk.Revit.ApplicationServices.Application _rvtApp;
        Autodesk.Revit.DB.Document _rvtDoc;
        Autodesk.Revit.DB.Document _fDoc;
        /// <summary>
        /// These four dimensions are stored after mmToFeet conversion and are later used both to
        /// place the offset planes and as the starting values of the family parameters.
        /// </summary>
        double h;     // Height of the T-shape
        double TFw;   // Total Flange Width (horizontal width of the flange)
        double TFt;   // Total Flange Thickness (vertical height of the flange)
        double Wt;    // Web Thickness
        /// <summary>
        /// Holds the same profile points as points, in the same order, copied by
        /// AddReferencePlanes; CreateProfileTShape takes its count from here and its coordinates
        /// from points.
        /// </summary>
        XYZ[] pts;
        List<XYZ> points;

        /// <summary>
        /// The conversion factor is computed here from the unit system, before Execute runs,
        /// because CreateSolid divides by ConversionFactor when it rounds the offset of the solid.
        /// </summary>
        public FamilyCreateColumnTShape(string unit_system, string family_name) 
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }


        /// <summary>
        /// Builds the T-shaped column family in the family document and saves it next to the project file.
        /// </summary>
        /// <param name="familyCreationModel"></param>
        /// <returns></returns>
        public Autodesk.Revit.UI.Result Execute(CreateRevitFamilies.Models.FamilyCreationModel familyCreationModel)
        {
            _rvtApp = familyCreationModel.RevitApp;
            _rvtDoc = familyCreationModel.RevitDoc;
            _fDoc = familyCreationModel.FamilyDoc;
            dynamic section = familyCreationModel.Section;
            _rvtDoc = _rvtDoc;
            _fDoc = _fDoc;
            FamilyDoc = _fDoc;
            var rfaFileName = new List<string>();
            var rfaFilePath = "";
            var fileName = FamilyName;
            // The output path is the project file's directory, a backslash, the family name and
            // ".rfa"; for example, a family named "TCol" is saved as "<project folder>\TCol.rfa".
            rfaFilePath = System.IO.Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + fileName + ".rfa";
            // All the changes below happen inside this one transaction, and SaveAs is called only
            // after Commit, when no transaction is open on the family document.
            Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(_fDoc, "Create Sectional Family");
            transaction.Start();
            // Each dimension is read from the first polygon's "dimensions" entry as a millimetre
            // "value". They must be set before AddReferencePlanes, which uses TFt, TFw and Wt to
            // place the offset planes.
            TFw = mmToFeet(section.aux["polygons"][0]["dimensions"]["TFw"]["value"].Value);
            TFt = mmToFeet(section.aux["polygons"][0]["dimensions"]["TFt"]["value"].Value);
            Wt = mmToFeet(section.aux["polygons"][0]["dimensions"]["Wt"]["value"].Value);
            h = mmToFeet(section.aux["polygons"][0]["dimensions"]["h"]["value"].Value);
            // The order matters: the planes and the point list come first, the solid depends on
            // the points, the alignments need the solid, and the labelled dimensions need both the
            // named planes and the parameters.
            AddReferencePlanes(section);
            var extrudeA = CreateSolid(section);
            AddAlignments(extrudeA);
            AddParameters(section);
            AddDimensions();
            transaction.Commit();
            _fDoc.SaveAs(rfaFilePath, new SaveAsOptions { OverwriteExistingFile = true });
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Moves the template's named reference planes onto the edges and centre lines of the
        /// profile's bounding box and adds three named offset planes: one for the flange underside
        /// and two for the web sides. Every plane is created in the "Lower Ref. Level" plan view.
        /// </summary>
        void AddReferencePlanes(dynamic section)
        {
            dynamic poly = section.aux;


            Autodesk.Revit.DB.View view = findElement(typeof(ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;
            points = new List<XYZ>();
            // Collects the points of every polygon, keeping only those tagged "regular" or
            // "filletStartEnd" and dropping any other tag. Each point is converted from
            // millimetres, laid on z = 0 and kept in input order, because that order is the order
            // of the profile's edges.
            foreach (var y in poly["polygons"])
            {
                foreach (var pt in y["points_centroid_shifted"])
                {
                    if (pt[2] == "regular" || pt[2] == "filletStartEnd")
                    {
                        points.Add(new XYZ(mmToFeet(pt[0].Value), mmToFeet(pt[1].Value), 0));
                    }
                }
            }
            this.pts = points.ToArray();
            // The bounding box of the kept points drives every plane below; if no point was kept,
            // Min and Max throw InvalidOperationException.
            double bottomY = pts.Select(p => p.Y).Min(); // Minimum Y
            double topY = pts.Select(p => p.Y).Max();    // Maximum Y
            double leftX = pts.Select(p => p.X).Min();   // Minimum X
            double rightX = pts.Select(p => p.X).Max();  // Maximum X


            //RP-Center (Front/Back)
            ReferencePlane refPlane = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            XYZ bubble = new XYZ(refPlane.BubbleEnd.X, (bottomY + topY) / 2, refPlane.BubbleEnd.Z);
            XYZ free = new XYZ(refPlane.FreeEnd.X, (bottomY + topY) / 2, refPlane.FreeEnd.Z);
            _fDoc.Delete(refPlane.Id);
            // XYZ.BasisZ is the cut vector, so the new plane is vertical and shows as a line
            // through the bubble and free ends in the plan view.
            refPlane = _fDoc.FamilyCreate.NewReferencePlane(bubble, free, XYZ.BasisZ, view);
            refPlane.Name = "Center (Front/Back)";

            //RP-Center (Left/Right)
            ReferencePlane refPlane2 = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;
            XYZ bubble2 = new XYZ((leftX + rightX) / 2, refPlane2.BubbleEnd.Y, refPlane2.BubbleEnd.Z);
            XYZ free2 = new XYZ((leftX + rightX) / 2, refPlane2.FreeEnd.Y, refPlane2.FreeEnd.Z);
            _fDoc.Delete(refPlane2.Id);
            refPlane2 = _fDoc.FamilyCreate.NewReferencePlane(bubble2, free2, XYZ.BasisZ, view);
            refPlane2.Name = "Center (Left/Right)";

            //RP-Back
            ReferencePlane refPlaneBack = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            XYZ bubbleBack = new XYZ(refPlaneBack.BubbleEnd.X, topY, refPlaneBack.BubbleEnd.Z);
            XYZ freeBack = new XYZ(refPlaneBack.FreeEnd.X, topY, refPlaneBack.FreeEnd.Z);
            _fDoc.Delete(refPlaneBack.Id);
            refPlaneBack = _fDoc.FamilyCreate.NewReferencePlane(bubbleBack, freeBack, XYZ.BasisZ, view);
            refPlaneBack.Name = "Back";


            // RP-Front and a ReferencePlane at the flange thickness below Back
            ReferencePlane refPlaneFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            // Front is kept and moved in place by resetting its end points, so its identity stays
            // the same; CreateSolid and AddDimensions later read its Y from here.
            refPlaneFront.BubbleEnd = new XYZ(refPlaneFront.BubbleEnd.X, bottomY, refPlaneFront.BubbleEnd.Z);
            refPlaneFront.FreeEnd = new XYZ(refPlaneFront.FreeEnd.X, bottomY, refPlaneFront.FreeEnd.Z);
            // OffsetH is Back shifted down by the flange thickness, marking the underside of the
            // flange; for example, topY = 1.0 ft and TFt = 0.5 ft place it at Y = 0.5 ft.
            XYZ webBubble = new XYZ(refPlaneBack.BubbleEnd.X, refPlaneBack.BubbleEnd.Y - TFt, refPlaneBack.BubbleEnd.Z);
            XYZ webEnd = new XYZ(refPlaneBack.FreeEnd.X, refPlaneBack.FreeEnd.Y - TFt, refPlaneBack.FreeEnd.Z);
            _fDoc.FamilyCreate.NewReferencePlane(webBubble, webEnd, XYZ.BasisZ, view).Name = "OffsetH";

            //RP-Left
            ReferencePlane refPlaneLeft = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            XYZ bubbleLeft = new XYZ(leftX, refPlaneLeft.BubbleEnd.Y, refPlaneLeft.BubbleEnd.Z);
            XYZ freeLeft = new XYZ(leftX, refPlaneLeft.FreeEnd.Y, refPlaneLeft.FreeEnd.Z);
            _fDoc.Delete(refPlaneLeft.Id);
            refPlaneLeft = _fDoc.FamilyCreate.NewReferencePlane(bubbleLeft, freeLeft, XYZ.BasisZ, view);
            refPlaneLeft.Name = "Left";

            ReferencePlane refPlaneRight = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            XYZ bubbleRight = new XYZ(rightX, refPlaneRight.BubbleEnd.Y, refPlaneRight.BubbleEnd.Z);
            XYZ freeRight = new XYZ(rightX, refPlaneRight.FreeEnd.Y, refPlaneRight.FreeEnd.Z);
            _fDoc.Delete(refPlaneRight.Id);
            refPlaneRight = _fDoc.FamilyCreate.NewReferencePlane(bubbleRight, freeRight, XYZ.BasisZ, view);
            refPlaneRight.Name = "Right";

            // V offset reference planes
            XYZ bubbleV1 = new XYZ(leftX + TFw / 2 - Wt / 2, refPlaneLeft.BubbleEnd.Y, refPlaneLeft.BubbleEnd.Z);
            XYZ freeV1 = new XYZ(leftX + TFw / 2 - Wt / 2, refPlaneLeft.FreeEnd.Y, refPlaneLeft.FreeEnd.Z);
            _fDoc.FamilyCreate.NewReferencePlane(bubbleV1, freeV1, XYZ.BasisZ, view).Name = "OffsetV1";

            XYZ bubbleV2 = new XYZ(leftX + TFw / 2 + Wt / 2, refPlaneLeft.BubbleEnd.Y, refPlaneLeft.BubbleEnd.Z);
            XYZ freeV2 = new XYZ(leftX + TFw / 2 + Wt / 2, refPlaneLeft.FreeEnd.Y, refPlaneLeft.FreeEnd.Z);
            _fDoc.FamilyCreate.NewReferencePlane(bubbleV2, freeV2, XYZ.BasisZ, view).Name = "OffsetV2";


        }

        /// <summary>
        /// Extrudes the closed profile from a sketch plane built on the plane named "Reference
        /// Plane". It then moves the solid along Y so that its lowest edge lines up with the Front
        /// plane, and returns the extrusion for AddAlignments.
        /// </summary>
        Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray arr = CreateProfileTShape(section);
            ReferencePlane refPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            SketchPlane gSketch = SketchPlane.Create(_fDoc, refPlane.GetPlane());
            // The extrusion depth is 4000 in metric and 157.4803 otherwise, passed through
            // ConvertValue with the same unit handling as the rest of the class.
            double height = ConvertValue(UnitSystem == "metric" ? 4000.0 : 157.4803, 0);
            bool isSolid = true;
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(isSolid, arr, gSketch, height);
            var ownerViewId = pBox.OwnerViewId;
            var elemView = _fDoc.GetElement(ownerViewId) as View;
            // This measures the distance from the solid's bounding-box minimum Y, taken in its
            // owner view, to the Front plane's Y. A positive result means the solid's edge lies
            // behind Front.
            var minY = pBox.get_BoundingBox(elemView).Min[1] - (findElement(typeof(ReferencePlane), "Front") as ReferencePlane).BubbleEnd.Y;
            // The offset is divided by ConversionFactor and rounded to two decimals before
            // ConvertValue is applied again, so the shift is snapped to two decimals in the user's
            // units. The solid is then moved by the negative of it.
            minY = Math.Round(minY / ConversionFactor, 2);
            XYZ translate = new XYZ(0, -ConvertValue(minY, 0), 0);
            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, translate);
            return pBox;
        }
        /// <summary>
        /// Turns the point list into a single closed loop of straight edges. Each point is joined
        /// to the one before it, and at i = 0 the previous index wraps to count - 1; with 8 points,
        /// for example, the first edge runs from point 7 to point 0.
        /// </summary>
        CurveArrArray CreateProfileTShape(dynamic section)
        {
            CurveArray curvearray = _rvtApp.Create.NewCurveArray();
            int count = pts.Count();
            for (int i = 0; i < count; i++)
            {
                int previous = (i == 0) ? (count - 1) : (i - 1);
                try
                {
                    // Line.CreateBound throws when the two points are too close together. In that
                    // case the exception is written to the console and that edge is left out of
                    // the loop.
                    curvearray.Append(Line.CreateBound(points[previous], points[i]));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            CurveArrArray curve_arrs = _rvtApp.Create.NewCurveArrArray();
            curve_arrs.Append(curvearray);
            return curve_arrs;
        }
        /// <summary>
        /// In the Front view, this locks the extrusion's top face (normal +Z) to "Upper Ref Level"
        /// and its bottom face (normal -Z) to "Lower Ref. Level", so the column height follows the
        /// levels. If findFace finds no face and returns null, reading its Reference throws.
        /// </summary>
        void AddAlignments(Extrusion pBox)
        {
            Autodesk.Revit.DB.View view = findElement(typeof(Autodesk.Revit.DB.View), "Front") as Autodesk.Revit.DB.View;
            Autodesk.Revit.DB.Level level = findElement(typeof(Level), "Upper Ref Level") as Autodesk.Revit.DB.Level;
            Reference r = level.GetPlaneReference();
            Autodesk.Revit.DB.PlanarFace f = findFace(pBox, new XYZ(0.0, 0.0, 1.0));
            _fDoc.FamilyCreate.NewAlignment(view, r, f.Reference);
            Autodesk.Revit.DB.Level level2 = findElement(typeof(Level), "Lower Ref. Level") as Autodesk.Revit.DB.Level;
            Reference r2 = level2.GetPlaneReference();
            Autodesk.Revit.DB.PlanarFace f2 = findFace(pBox, new XYZ(0.0, 0.0, -1.0));
            _fDoc.FamilyCreate.NewAlignment(view, r2, f2.Reference);
        }
        /// <summary>
        /// Adds TFt, TFw, Wt and h as type parameters (the false argument), of the Length spec, in
        /// the Geometry group. They start at the values read in Execute, which are already in feet,
        /// the unit FamilyManager.Set uses for lengths.
        /// </summary>
        void AddParameters(dynamic section)
        {
            FamilyParameter TFtParameter = _fDoc.FamilyManager.AddParameter("TFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter TFwParameter = _fDoc.FamilyManager.AddParameter("TFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter WtParameter = _fDoc.FamilyManager.AddParameter("Wt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter hParameter = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);


            _fDoc.FamilyManager.Set(TFtParameter, TFt);
            _fDoc.FamilyManager.Set(TFwParameter, TFw);
            _fDoc.FamilyManager.Set(WtParameter, Wt);
            _fDoc.FamilyManager.Set(hParameter, h);

        }
        /// <summary>
        /// Creates three dimensions in the lower-level plan and labels them with parameters so that
        /// they drive the planes: Left to Right as TFw, Back to OffsetH as TFt, and Front to Back
        /// as h. The planes are found by the names set in AddReferencePlanes, and the labels need
        /// the parameters from AddParameters, because get_Parameter returns null for a name that
        /// doesn't exist.
        /// </summary>
        void AddDimensions()
        {
            Autodesk.Revit.DB.View plan = findElement(typeof(ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;
            ReferencePlane rpLeft = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane rpRight = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane rpFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane rpBack = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane offsetV1 = findElement(typeof(ReferencePlane), "OffsetV1") as ReferencePlane;
            ReferencePlane offsetV2 = findElement(typeof(ReferencePlane), "OffsetV2") as ReferencePlane;
            ReferencePlane offsetH = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;
            // Each dimension line runs between the free ends of its two planes; only the two plane
            // references in the ReferenceArray set what is measured.
            var start = rpLeft.FreeEnd;
            var end = rpRight.FreeEnd;
            Line line = Line.CreateBound(start, end);
            ReferenceArray arr = new ReferenceArray();
            arr.Append(rpLeft.GetReference());
            arr.Append(rpRight.GetReference());
            Autodesk.Revit.DB.Dimension dimension = _fDoc.FamilyCreate.NewDimension(plan, line, arr);
            FamilyParameter TFwLbl = _fDoc.FamilyManager.get_Parameter("TFw");
            dimension.FamilyLabel = TFwLbl;

            start = rpBack.FreeEnd;
            end = offsetH.FreeEnd;
            line = Line.CreateBound(start, end);
            arr = new ReferenceArray();
            arr.Append(rpBack.GetReference());
            arr.Append(offsetH.GetReference());
            Autodesk.Revit.DB.Dimension dimTFt = _fDoc.FamilyCreate.NewDimension(plan, line, arr);
            FamilyParameter TFtLbl = _fDoc.FamilyManager.get_Parameter("TFt");
            dimTFt.FamilyLabel = TFtLbl;

            start = rpFront.FreeEnd;
            end = rpBack.FreeEnd;
            line = Line.CreateBound(start, end);
            arr = new ReferenceArray();
            arr.Append(rpFront.GetReference());
            arr.Append(rpBack.GetReference());
            Autodesk.Revit.DB.Dimension dimH = _fDoc.FamilyCreate.NewDimension(plan, line, arr);
            FamilyParameter hLbl = _fDoc.FamilyManager.get_Parameter("h");
            dimH.FamilyLabel = hLbl;

        }
        void addTypes()
        {
            addType("600x900", 600, 900, 150, 225);//mm
            addType("1000x300", 1000, 300, 250, 75);//mm
            addType("600x600", 600, 600, 150, 150);//mm
        }
        void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager famMgr = _rvtDoc.FamilyManager;
            famMgr.NewType(name);

            // Change width
            FamilyParameter wPara = famMgr.get_Parameter("Width");
            double wValue = mmToFeet(w);
            if (wPara != null)
            {
                famMgr.Set(wPara, wValue);
            }

            // Change Depth
            FamilyParameter dPara = famMgr.get_Parameter("Depth");
            double dValue = mmToFeet(d);
            if (dPara != null)
            {
                famMgr.Set(dPara, dValue);
            }

            // Change Tw
            FamilyParameter twPara = famMgr.get_Parameter("Tw");
            double twValue = mmToFeet(tw);
            if (twPara != null)
            {
                famMgr.Set(twPara, twValue);
            }
            // Change Td
            FamilyParameter tdPara = famMgr.get_Parameter("Td");
            double tdValue = mmToFeet(td);
            if (tdPara != null)
            {
                famMgr.Set(tdPara, tdValue);
            }
        }
        void addType(string name, double w, double d)
        {
            FamilyManager famMgr = _fDoc.FamilyManager;
            famMgr.NewType(name);

            // Change width
            FamilyParameter wPara = famMgr.get_Parameter("Width");
            double wValue = mmToFeet(w);
            if (wPara != null)
            {
                famMgr.Set(wPara, wValue);
            }

            // Change Depth
            FamilyParameter dPara = famMgr.get_Parameter("Depth");
            double dValue = mmToFeet(d);
            if (dPara != null)
            {
                famMgr.Set(dPara, dValue);
            }
        }
        PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            // find element's geometry
            Options opt = new Options();
            opt.ComputeReferences = true;
            GeometryElement geoElement = pBox.get_Geometry(opt);

            // iterate geometry to find face with normal
            foreach (GeometryObject geoObject in geoElement)
            {
                if (geoObject is Solid)
                {
                    Solid solid = geoObject as Solid;
                    foreach (Face face in solid.Faces)
                    {
                        PlanarFace planeFace = face as PlanarFace;
                        if (planeFace != null)
                        {
                            if (planeFace.FaceNormal.IsAlmostEqualTo(normal))
                            {
                                var starta = refPlane.BubbleEnd;
                                var enda = refPlane.FreeEnd;
                                Line line = Line.CreateBound(starta, enda);

                                // Intersect the reference plane with the face
                                SetComparisonResult result = planeFace.Intersect(line);
                                if (result == SetComparisonResult.Overlap)
                                {
                                    return planeFace;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Looks for a face with ComputeReferences enabled, so the returned face has a Reference
        /// that NewAlignment can use. It skips non-solid geometry and non-planar faces, returns the
        /// first planar face whose normal almost equals the given one, and returns null when there
        /// is no such face.
        /// </summary>
        PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            // find element's geometry
            Options opt = new Options();
            opt.ComputeReferences = true;
            GeometryElement geoElement = pBox.get_Geometry(opt);

            // iterate geometry to find face with normal
            foreach (GeometryObject geoObject in geoElement)
            {
                if (geoObject is Solid)
                {
                    Solid solid = geoObject as Solid;
                    foreach (Face face in solid.Faces)
                    {
                        PlanarFace planeFace = face as PlanarFace;
                        if (planeFace != null)
                        {
                            if (planeFace.FaceNormal.IsAlmostEqualTo(normal))
                            {
                                return planeFace;
                            }
                        }
                    }
                }
            }
            return null;
        }




    }
}
