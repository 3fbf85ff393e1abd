/*
 * Builds and saves a Revit column family whose section is a hollow circular tube, using an outer
 * diameter D and a wall thickness t read from a section description. Execute opens one transaction
 * on the family document and runs fixed steps in order. It moves the reference planes to the
 * tube's extents, extrudes a two-loop ring profile, locks the solid's top and bottom faces to the
 * reference levels, adds D and t type parameters, and labels dimensions with them. D and t live in
 * fields, so they must be read before any step runs. After commit, the family is saved as an .rfa
 * beside the project file, replacing any file of that name.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Document = Autodesk.Revit.DB.Document;
using Application = Autodesk.Revit.ApplicationServices.Application;


namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Manual transaction mode means the command handles its own transactions, which Execute does
    /// by opening and committing one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FamilyCreateColumnCHSShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        /// <summary>
        /// Application whose Create factory builds the CurveArrArray that holds the profile loops.
        /// </summary>
        Application _rvtApp;
        /// <summary>
        /// Project document. Execute reads only its PathName, which fixes the folder the .rfa is
        /// saved to. The five-argument addType uses its FamilyManager.
        /// </summary>
        Document _rvtDoc;
        /// <summary>
        /// Family document that every geometry, parameter and dimension step edits.
        /// </summary>
        Document _fDoc;
        /// <summary>
        /// Outer diameter in internal length units after ConvertValue. Execute sets it, and the
        /// plane, profile and parameter steps read it.
        /// </summary>
        double D;
        /// <summary>
        /// Wall thickness in the same units. Execute must reach it as this.t because a local
        /// Transaction there is also named t.
        /// </summary>
        double t;
        /// <summary>
        /// Array copy of points: the circle centre and its four axis extremes, used only for min
        /// and max extents.
        /// </summary>
        XYZ[] pts;
        List<XYZ> points;

        /// <summary>
        /// The unit system is stored and passed to CalculateConversionFactor before any
        /// ConvertValue call made in Execute.
        /// </summary>
        public FamilyCreateColumnCHSShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }

        public Result Execute(FamilyCreationModel familyCreationModel)
        {
            _rvtApp = familyCreationModel.RevitApp;
            _rvtDoc = familyCreationModel.RevitDoc;
            _fDoc = familyCreationModel.FamilyDoc;
            var section = familyCreationModel.Section;

            FamilyDoc = _fDoc;

            List<string> types = new List<string>();
            string filename = FamilyName;

            string filepath = System.IO.Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + filename + ".rfa";
            Transaction t = new Transaction(_fDoc, "Create Sectional Family");
            t.Start();
            var aux = section.aux;
            var polygons = aux["polygons"];
            var dimensions = polygons[0]["dimensions"];
            // D and t come from the first polygon's dimensions, each under a "value" key, and are
            // converted before every later step reads them.
            D = ConvertValue(dimensions["D"]["value"].Value);
            this.t = ConvertValue(dimensions["t"]["value"].Value);
            // Order matters: planes must exist before CreateSolid measures against Front, the
            // solid before its faces are aligned, and the parameters before AddDimensions looks
            // them up by name.
            AddReferencePlanes(section);
            Extrusion pBox = CreateSolid(section);
            AddAlignments(pBox);
            AddParameters(section);
            AddDimensions();
            t.Commit();
            // Saving follows Commit so the file holds the committed changes, and
            // OverwriteExistingFile replaces an earlier .rfa of the same name.
            _fDoc.SaveAs(filepath, new SaveAsOptions { OverwriteExistingFile = true });
            return Result.Succeeded;
        }

        private void AddReferencePlanes(dynamic section)
        {
            var aux = section.aux;
            var polygons = aux["polygons"];
            var dimensions = polygons[0]["dimensions"];

            // Extents come from the centre and the four points at ±D/2 on each axis. For D = 0.5,
            // minX = minY = -0.25 and maxX = maxY = 0.25.
            points = new List<XYZ>();
            var p1 = new XYZ(0.0, 0.0, 0);
            var p11 = new XYZ(D / 2, 0.0, 0);
            var p2 = new XYZ(-D / 2, 0, 0);
            var p3 = new XYZ(0, D / 2, 0);
            var p4 = new XYZ(0, -D / 2, 0);

            points.Add(p1);
            points.Add(p11);
            points.Add(p2);
            points.Add(p4);
            points.Add(p3);

            this.pts = this.points.ToArray();


            var minY = this.pts.Select(p => p.Y).Min();
            var maxY = this.pts.Select(p => p.Y).Max();
            var minX = this.pts.Select(p => p.X).Min();
            var maxX = this.pts.Select(p => p.X).Max();

            View view_level = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            //// BACK
            ReferencePlane back = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;

            // Back keeps its old X and Z ends but is rebuilt at maxY, the top of the circle. The
            // old plane is deleted before the new one is named Back, so only one plane carries
            // that name.
            XYZ bpoint1 = new XYZ(back.BubbleEnd.X, maxY, back.BubbleEnd.Z);
            XYZ bpoint2 = new XYZ(back.FreeEnd.X, maxY, back.FreeEnd.Z);
            _fDoc.Delete(back.Id);
            back = _fDoc.FamilyCreate.NewReferencePlane(bpoint1, bpoint2, XYZ.BasisZ, view_level);
            back.Name = "Back";

            ReferencePlane front = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;

            // Front is moved in place rather than rebuilt, by setting both of its ends to minY.
            front.BubbleEnd = new XYZ(front.BubbleEnd.X, minY, front.BubbleEnd.Z);
            front.FreeEnd = new XYZ(front.FreeEnd.X, minY, front.FreeEnd.Z);

            // OffsetH is the new Back shifted by t toward the centre, marking the inner wall. With
            // Back at Y 0.25 and t 0.05, it lies at Y 0.20. It must come after Back is recreated
            // because it copies the new ends.
            XYZ bpoint11 = new XYZ(back.BubbleEnd.X, back.BubbleEnd.Y - t, back.BubbleEnd.Z);
            XYZ bpoint22 = new XYZ(back.FreeEnd.X, back.FreeEnd.Y - t, back.FreeEnd.Z);
            ReferencePlane row1 = _fDoc.FamilyCreate.NewReferencePlane(bpoint11, bpoint22, XYZ.BasisZ, view_level);
            row1.Name = "OffsetH";

            //// LEFT
            ReferencePlane left = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            // Left and Right are rebuilt the same way as Back, at minX and maxX respectively,
            // keeping their own Y and Z ends.
            XYZ lpoint1 = new XYZ(minX, left.BubbleEnd.Y, left.BubbleEnd.Z);
            XYZ lpoint2 = new XYZ(minX, left.FreeEnd.Y, left.FreeEnd.Z);
            _fDoc.Delete(left.Id);
            left = _fDoc.FamilyCreate.NewReferencePlane(lpoint1, lpoint2, XYZ.BasisZ, view_level);
            left.Name = "Left";

            //// RIGHT
            ReferencePlane right = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            XYZ rpoint1 = new XYZ(maxX, right.BubbleEnd.Y, right.BubbleEnd.Z);
            XYZ rpoint2 = new XYZ(maxX, right.FreeEnd.Y, right.FreeEnd.Z);
            _fDoc.Delete(right.Id);
            right = _fDoc.FamilyCreate.NewReferencePlane(rpoint1, rpoint2, XYZ.BasisZ, view_level);
            right.Name = "Right";

        }

        private Extrusion CreateSolid(dynamic section)
        {
            // The ring profile is built around the origin, so it is centred between the planes
            // that AddReferencePlanes placed.
            CurveArrArray profile = createProfileCHSShape(section);
            ReferencePlane planeLevel = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;

            // The sketch plane comes from the plane named "Reference Plane", which sets where the
            // extrusion starts.
            SketchPlane sPlane = SketchPlane.Create(_fDoc, planeLevel.GetPlane());

            // Height is 4000 in metric and 157.4803 otherwise, the same length in inches. It is
            // passed through ConvertValue with a second argument of 0.
            double height = ConvertValue(UnitSystem == "metric" ? 4000 : 157.4803, 0);
            bool directionH = true;
            // Passing true makes a solid extrusion, and the hole comes from the profile's inner
            // loop.
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(directionH, profile, sPlane, height);

            var centroid_point = section.aux["centroid_point"];
            var ownerViewToDimension = _fDoc.GetElement(pBox.OwnerViewId) as View;

            // dimY is the gap between the solid's lowest Y in its owner view and the Front plane.
            // Front was set to -D/2, so this is normally near zero. Moving the solid by minus the
            // gap puts its front edge on Front.
            double dimY = pBox.get_BoundingBox(ownerViewToDimension).Min.Y - (findElement(typeof(ReferencePlane), "Front") as ReferencePlane).BubbleEnd.Y;
            // Only in metric is the gap scaled by ConversionFactor and rounded to two decimals.
            // Both branches then pass it through ConvertValue.
            if (UnitSystem.ToLower() == "metric")
            {
                dimY = Math.Round(dimY * ConversionFactor, 2);
            }

            var translation = new XYZ(0, -ConvertValue(dimY), 0);

            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, translation);
            return pBox;
        }

        /// <summary>
        /// Each loop is a full circle made from two half arcs, because Arc.Create takes two ends
        /// and a point on the arc. The first arc runs from (-r,0) to (r,0) through (0,r), and the
        /// second returns through (0,-r).
        /// </summary>
        private CurveArrArray createProfileCHSShape(dynamic section)
        {
            CurveArray curveArrayOuterCircle = new CurveArray();
            var D = this.D;

            XYZ p1 = new XYZ(0.0, 0.0, 0);
            var p2 = new XYZ(D / 2, 0.0, 0);
            var p3 = new XYZ(-D / 2, 0, 0);
            var p4 = new XYZ(0, D / 2, 0);
            var p5 = new XYZ(0, -D / 2, 0);

            Autodesk.Revit.DB.Arc curveOuterCircle_1 = Autodesk.Revit.DB.Arc.Create(p3, p2, p4);
            Autodesk.Revit.DB.Arc curveOuterCircle_2 = Autodesk.Revit.DB.Arc.Create(p2, p3, p5);

            curveArrayOuterCircle.Append(curveOuterCircle_1);
            curveArrayOuterCircle.Append(curveOuterCircle_2);

            // Inner radius is (D - 2t)/2, so D 0.5 and t 0.05 give 0.2. t must be below D/2 for
            // this loop to have a positive radius.
            CurveArray curveArrayInnerCircle = new CurveArray();
            var th = this.t;
            p2 = new XYZ((D - 2 * th) / 2, 0.0, 0);
            p3 = new XYZ(-(D - 2 * th) / 2, 0, 0);
            p4 = new XYZ(0, (D - 2 * th) / 2, 0);
            p5 = new XYZ(0, -(D - 2 * th) / 2, 0);

            curveOuterCircle_1 = Autodesk.Revit.DB.Arc.Create(p3, p2, p4);
            curveOuterCircle_2 = Autodesk.Revit.DB.Arc.Create(p2, p3, p5);

            curveArrayInnerCircle.Append(curveOuterCircle_1);
            curveArrayInnerCircle.Append(curveOuterCircle_2);

            // Putting the outer and inner loops in one CurveArrArray makes the extrusion a hollow
            // tube.
            CurveArrArray profileLoops = _rvtApp.Create.NewCurveArrArray();
            profileLoops.Append(curveArrayOuterCircle);
            profileLoops.Append(curveArrayInnerCircle);

            return profileLoops;
        }


        /// <summary>
        /// Locks the extrusion's top face to Upper Ref Level and its bottom face to Lower Ref.
        /// Level in the Front view, so the solid's height follows the levels.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {
            View view_level = findElement(typeof(View), "Front") as View;

            Level levelTop = findElement(typeof(Level), "Upper Ref Level") as Level;
            Reference refLvlTop = levelTop.GetPlaneReference();

            Face faceTop = findFace(pBox, new XYZ(0.0, 0.0, 1.0));
            Reference refFaceTop = faceTop.Reference;
            Level levelBottom = findElement(typeof(Level), "Lower Ref. Level") as Level;
            Reference refLvlBottom = levelBottom.GetPlaneReference();
            // Faces are found by their outward normals, +Z and -Z. The tube's end caps are its
            // only planar faces with those normals.
            Face faceBottom = findFace(pBox, new XYZ(0.0, 0.0, -1.0));
            Reference refFaceBottom = faceBottom.Reference;

            // A failed alignment is written to the console and swallowed, so the transaction still
            // commits without that lock.
            try
            {
                _fDoc.FamilyCreate.NewAlignment(view_level, refLvlTop, refFaceTop);
                _fDoc.FamilyCreate.NewAlignment(view_level, refLvlBottom, refFaceBottom);
            }
            catch (Exception)
            {
                Console.WriteLine("Problem in creating new alignments");
            }

            findElement(typeof(ViewPlan), "Lower Ref. Level");
        }


        /// <summary>
        /// Both are type parameters (last argument false) with a length spec in the Geometry group,
        /// and Set stores the converted D and t on the current type. AddDimensions looks them up by
        /// the names "D" and "t".
        /// </summary>
        private void AddParameters(dynamic section)
        {
            // Add parameters for diameter and thickness
            FamilyParameter widthParam = _fDoc.FamilyManager.AddParameter("D", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter depthParam = _fDoc.FamilyManager.AddParameter("t", GroupTypeId.Geometry, SpecTypeId.Length, false);

            // Set parameter values
            _fDoc.FamilyManager.Set(widthParam, this.D);
            _fDoc.FamilyManager.Set(depthParam, this.t);
        }

        /// <summary>
        /// Dimensions go in the Lower Ref. Level plan view and use the planes that
        /// AddReferencePlanes named.
        /// </summary>
        private void AddDimensions()
        {
            View view_plan = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            ReferencePlane lf_ref_plane = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane rt_ref_plane = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane front_ref_plane = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane back_ref_plane_new = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane row1_ref = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;

            Line geomLineH;

            // HORIZONTAL THICKNESS 
            ReferenceArray lineHorW = new ReferenceArray();
            // The dimension line runs between the FreeEnd points of Back and OffsetH, which differ
            // only by t in Y, so it measures the wall thickness.
            XYZ linetHstart = back_ref_plane_new.FreeEnd;
            XYZ linetHend = row1_ref.FreeEnd;
            geomLineH = Line.CreateBound(linetHstart, linetHend);

            lineHorW.Append(back_ref_plane_new.GetReference());
            lineHorW.Append(row1_ref.GetReference());

            Dimension dHorDim1 = _fDoc.FamilyCreate.NewDimension(view_plan, geomLineH, lineHorW);
            FamilyParameter tDimEntry = _fDoc.FamilyManager.get_Parameter("t");
            // Labelling with the t parameter ties this dimension to that parameter's value.
            dHorDim1.FamilyLabel = tDimEntry;

            // HORIZONTAL DEPTH
            ReferenceArray lineHorDepth = new ReferenceArray();
            // Front to Back spans minY to maxY, the full diameter, and is labelled with D.
            XYZ linetDStart = front_ref_plane.FreeEnd;
            XYZ linetDEnd = back_ref_plane_new.FreeEnd;

            geomLineH = Line.CreateBound(linetDStart, linetDEnd);

            lineHorDepth.Append(front_ref_plane.GetReference());
            lineHorDepth.Append(back_ref_plane_new.GetReference());

            Dimension dHorDim2 = _fDoc.FamilyCreate.NewDimension(view_plan, geomLineH, lineHorDepth);
            FamilyParameter DDimEntry = _fDoc.FamilyManager.get_Parameter("D");
            dHorDim2.FamilyLabel = DDimEntry;

        }


        /// <summary>
        /// Both unit branches add the same three named types with the same figures, and addType
        /// converts each figure with ConvertValue.
        /// </summary>
        private void addTypes()
        {
            ///     Add types
            if (this.UnitSystem == "metric")
            {
                addType("600x900", 600, 900, 150, 225);
                addType("1000x300", 1000, 300, 250, 75);
                addType("600x600", 600, 600, 150, 150);
            }
            else
            {
                addType("600x900", 600, 900, 150, 225);
                addType("1000x300", 1000, 300, 250, 75);
                addType("600x600", 600, 600, 150, 150);
            }
        }

        /// <summary>
        /// NewType makes the new type current, so each Set below writes to it. Any of Width, Depth,
        /// Tw or Td missing from the family is skipped without error. This overload uses the
        /// project document's FamilyManager.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager familyManager = _rvtDoc.FamilyManager;
            FamilyType newType = familyManager.NewType(name);

            FamilyParameter widthParam = familyManager.get_Parameter("Width");
            double w1 = ConvertValue(w);
            if (widthParam != null)
            {
                familyManager.Set(widthParam, w1);
            }

            FamilyParameter depthParam = familyManager.get_Parameter("Depth");
            double d1 = ConvertValue(d);
            if (depthParam != null)
            {
                familyManager.Set(depthParam, d1);
            }

            FamilyParameter twParam = familyManager.get_Parameter("Tw");
            double tw1 = ConvertValue(tw);
            if (twParam != null)
            {
                familyManager.Set(twParam, tw1);
            }

            FamilyParameter tdParam = familyManager.get_Parameter("Td");
            double td1 = ConvertValue(td);
            if (tdParam != null)
            {
                familyManager.Set(tdParam, td1);
            }
        }

        /// <summary>
        /// Works like the four-value overload, but on the family document and only for Width and
        /// Depth.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            FamilyManager familyManager = _fDoc.FamilyManager;
            FamilyType newType = familyManager.NewType(name);

            FamilyParameter widthParam = familyManager.get_Parameter("Width");
            double w1 = ConvertValue(w);
            if (widthParam != null)
            {
                familyManager.Set(widthParam, w1);
            }

            FamilyParameter depthParam = familyManager.get_Parameter("Depth");
            double d1 = ConvertValue(d);
            if (depthParam != null)
            {
                familyManager.Set(depthParam, d1);
            }

        }

        /// <summary>
        /// Returns the first planar face whose normal matches and that overlaps the bound line
        /// between refPlane's two ends, or null if none does.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            // ComputeReferences must be on so the returned faces carry a Reference that alignments
            // can use.
            Options opt = new Options();
            opt.ComputeReferences = true;

            foreach (Autodesk.Revit.DB.GeometryObject geomObject in pBox.get_Geometry(opt))
            {
                if (geomObject is Autodesk.Revit.DB.Solid)
                {
                    foreach (Face iteratorFace in ((Autodesk.Revit.DB.Solid)geomObject).Faces)
                    {
                        var testFace = iteratorFace as PlanarFace;
                        if (testFace != null)
                        {
                            if (testFace.FaceNormal.IsAlmostEqualTo(normal))
                            {
                                XYZ linestart = refPlane.BubbleEnd;
                                XYZ lineend = refPlane.FreeEnd;
                                Line geomLine = Line.CreateBound(linestart, lineend);
                                if (testFace.Intersect(geomLine) == SetComparisonResult.Overlap)
                                    return testFace;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first planar face with a matching normal, ignoring position, or null when
        /// none matches. Curved faces fail the PlanarFace cast and are skipped.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options opt = new Options();
            opt.ComputeReferences = true;

            foreach (Autodesk.Revit.DB.GeometryObject geomObject in pBox.get_Geometry(opt))
            {
                if (geomObject is Autodesk.Revit.DB.Solid)
                {
                    foreach (Face iteratorFace in ((Autodesk.Revit.DB.Solid)geomObject).Faces)
                    {
                        var testFace = iteratorFace as PlanarFace;
                        if (testFace != null)
                        {
                            if (testFace.FaceNormal.IsAlmostEqualTo(normal))
                            {
                                return testFace;
                            }
                        }
                    }
                }
            }
            return null;
        }

    }
}
