/*
 * Builds a Revit column family with a hollow rectangular section from the dimensions and outline
 * points held in a dynamic section object, then saves it as an .rfa file. Execute drives a fixed
 * sequence inside one transaction on the family document: read the sizes, move the standard
 * reference planes onto the outline's extents, extrude the rectangular tube, lock its top and
 * bottom to the reference levels, add the length parameters, and label dimensions with them.
 * Intermediate state passes between the steps through fields: the outline points from
 * AddReferencePlanes feed the profile, and the sizes read in Execute feed the parameters. Each
 * later step finds the reference planes by name, so the planes recreated earlier must keep their
 * names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using CreateRevitFamilies.Models;
using Newtonsoft.Json;

namespace CreateRevitFamilies.RvtFamily.Type
{
    public class FamilyCreateColumnRHSShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        /// <summary>
        /// Set by Execute; CreateProfileRHSShape builds its curve arrays through this application's
        /// creation factory.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        /// <summary>
        /// _rvtDoc only supplies the folder for the saved file; all geometry, planes and parameters
        /// go into _fDoc.
        /// </summary>
        private Autodesk.Revit.DB.Document _rvtDoc, _fDoc;
        /// <summary>
        /// Section sizes after ConvertValue; t and tb keep their earlier value (zero on a new
        /// instance) when the input omits them.
        /// </summary>
        private double h;
        private double b;
        private double t;
        private double tb;
        private Autodesk.Revit.DB.XYZ[] pts;
        /// <summary>
        /// Filled by AddReferencePlanes and read again by CreateProfileRHSShape, so
        /// AddReferencePlanes must run first.
        /// </summary>
        private List<Autodesk.Revit.DB.XYZ> points;
        /// <summary>
        /// Stores the unit system and family name, then derives the conversion factor that
        /// ConvertValue and CreateSolid rely on.
        /// </summary>
        public FamilyCreateColumnRHSShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }
        /// <summary>
        /// Runs every build step in order inside one transaction and returns Succeeded when it
        /// reaches the end; any exception thrown by a step propagates out before Commit or SaveAs.
        /// </summary>
        public Result Execute(FamilyCreationModel familyCreationModel)
        {
            _rvtApp = familyCreationModel.RevitApp;
            Autodesk.Revit.DB.Document rvtDoc = familyCreationModel.RevitDoc;
            Autodesk.Revit.DB.Document familyDoc = familyCreationModel.FamilyDoc;
            dynamic section = familyCreationModel.Section;
            _rvtDoc = rvtDoc;
            _fDoc = familyDoc;
            FamilyDoc = familyDoc;

            var name = FamilyName;
            // The family is written next to the project file, e.g. a project in C:\Jobs with name
            // RHS100 gives C:\Jobs\RHS100.rfa.
            var famFilePath = Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + name + ".rfa";

            // This local t hides the thickness field, which is why the thickness below is written
            // as this.t.
            Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(familyDoc, "Create Sectional Family");
            t.Start();

            // Retrieve properties of the polygon
            dynamic aux = section.aux;
            dynamic polygons = aux["polygons"];
            // Only the first polygon's dimensions are read; each value is a token whose Value goes
            // through ConvertValue.
            dynamic dimensions = polygons[0]["dimensions"];

            this.b = (double)ConvertValue(dimensions["b"]["value"].Value);
            if (dimensions["t"] != null)
            {
                this.t = (double)ConvertValue(dimensions["t"]["value"].Value);
            }
            this.h = (double)ConvertValue(dimensions["h"]["value"].Value);
            if (dimensions["tb"] != null)
            {
                this.tb = (double)ConvertValue(dimensions["tb"]["value"].Value);
            }

            // The order matters: planes fill the point list the solid needs, the solid is needed
            // for alignments, and the parameters must exist before AddDimensions labels them.
            AddReferencePlanes(section);
            Extrusion myCube = CreateSolid(section);
            AddAlignments(myCube);
            AddParameters(section);
            AddDimensions();
            // Committing before SaveAs makes the saved file hold all the changes made above.
            t.Commit();
            familyDoc.SaveAs(famFilePath, new SaveAsOptions { OverwriteExistingFile = true });
            return Result.Succeeded;
        }

        /// <summary>
        /// Moves the template's reference planes onto the bounding box of the first polygon's
        /// outline, replacing planes by deleting and recreating them under the same names so later
        /// name lookups find the new ones.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            dynamic aux = section.aux;
            dynamic polygons = aux["polygons"];
            dynamic dimensions = polygons[0]["dimensions"];

            points = new List<XYZ>();
            int polygonCount = 1;
            // Only the first entry is used; polygonCount merely skips every later polygon.
            foreach (dynamic point in aux["polygons"])
            {
                if (polygonCount == 1)
                {
                    var pointsCentroidShifted = point["points_centroid_shifted"];
                    foreach (dynamic p in pointsCentroidShifted)
                    {
                        // Each point is [x, y, kind]; only points whose kind is regular or
                        // filletStartEnd count toward the extents.
                        if (!(p[2] == "regular" || p[2] == "filletStartEnd"))
                        {
                            continue;
                        }

                        points.Add(new XYZ(ConvertValue(p[0].Value), ConvertValue(p[1].Value), 0));
                    }
                }

                polygonCount += 1;
            }

            pts = points.ToArray();
            Autodesk.Revit.DB.View refPlanLower = findElement(typeof(Autodesk.Revit.DB.ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;
            // An empty point list makes Min throw here, so the first polygon must have at least
            // one accepted point.
            double ymin = pts.Select(p => p.Y).Min();
            double ymax = pts.Select(p => p.Y).Max();
            double xmin = pts.Select(p => p.X).Min();
            double xmax = pts.Select(p => p.X).Max();

            ReferencePlane centerFB = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Center (Front/Back)") as Autodesk.Revit.DB.ReferencePlane;
            // The new center plane keeps the old plane's X and Z but sits midway in Y, e.g. ymin
            // -100 and ymax 100 give Y 0.
            XYZ fbNewStart = new XYZ(centerFB.BubbleEnd.X, (ymax + ymin) / 2, centerFB.BubbleEnd.Z);
            XYZ fbNewEnd = new XYZ(centerFB.FreeEnd.X, (ymax + ymin) / 2, centerFB.FreeEnd.Z);
            _fDoc.Delete(centerFB.Id);
            // Planes are sketched in the lower level plan with a vertical cut vector, so each
            // appears as a line in that view.
            centerFB = _fDoc.FamilyCreate.NewReferencePlane(fbNewStart, fbNewEnd, XYZ.BasisZ, refPlanLower);
            centerFB.Name = "Center (Front/Back)";

            ReferencePlane centerLR = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Center (Left/Right)") as Autodesk.Revit.DB.ReferencePlane;
            XYZ lrNewStart = new XYZ((xmax + xmin) / 2, centerLR.BubbleEnd.Y, centerLR.BubbleEnd.Z);
            XYZ lrNewEnd = new XYZ((xmax + xmin) / 2, centerLR.FreeEnd.Y, centerLR.FreeEnd.Z);
            _fDoc.Delete(centerLR.Id);
            centerLR = _fDoc.FamilyCreate.NewReferencePlane(lrNewStart, lrNewEnd, XYZ.BasisZ, refPlanLower);
            centerLR.Name = "Center (Left/Right)";

            /* Replace the existing front and back planes */
            ReferencePlane frontPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as Autodesk.Revit.DB.ReferencePlane;
            ReferencePlane backPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as Autodesk.Revit.DB.ReferencePlane;
            XYZ backNewStart = new XYZ(backPlane.BubbleEnd.X, ymax, backPlane.BubbleEnd.Z);
            XYZ backNewEnd = new XYZ(backPlane.FreeEnd.X, ymax, backPlane.FreeEnd.Z);
            _fDoc.Delete(backPlane.Id);
            backPlane = _fDoc.FamilyCreate.NewReferencePlane(backNewStart, backNewEnd, XYZ.BasisZ, refPlanLower);
            backPlane.Name = "Back";
            // Unlike the other planes, Front is moved in place by rewriting its ends rather than
            // being replaced.
            frontPlane.BubbleEnd = new XYZ(frontPlane.BubbleEnd.X, ymin, frontPlane.BubbleEnd.Z);
            frontPlane.FreeEnd = new XYZ(frontPlane.FreeEnd.X, ymin, frontPlane.FreeEnd.Z);

            /* Replace the existing left and right planes */
            ReferencePlane leftDimPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as Autodesk.Revit.DB.ReferencePlane;
            XYZ leftNewStart = new XYZ(xmin, leftDimPlane.BubbleEnd.Y, leftDimPlane.BubbleEnd.Z);
            XYZ leftNewEnd = new XYZ(xmin, leftDimPlane.FreeEnd.Y, leftDimPlane.FreeEnd.Z);
            _fDoc.Delete(leftDimPlane.Id);
            leftDimPlane = _fDoc.FamilyCreate.NewReferencePlane(leftNewStart, leftNewEnd, XYZ.BasisZ, refPlanLower);
            leftDimPlane.Name = "Left";
            ReferencePlane rightDimPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as Autodesk.Revit.DB.ReferencePlane;
            XYZ rightNewStart = new XYZ(xmax, rightDimPlane.BubbleEnd.Y, rightDimPlane.BubbleEnd.Z);
            XYZ rightNewEnd = new XYZ(xmax, rightDimPlane.FreeEnd.Y, rightDimPlane.FreeEnd.Z);
            _fDoc.Delete(rightDimPlane.Id);
            rightDimPlane = _fDoc.FamilyCreate.NewReferencePlane(rightNewStart, rightNewEnd, XYZ.BasisZ, refPlanLower);
            rightDimPlane.Name = "Right";
        }
        /// <summary>
        /// Extrudes the tube profile on the plane named Reference Plane, then shifts it in Y so its
        /// lowest edge lands on the Front plane.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray arrArray = CreateProfileRHSShape(section);

            ReferencePlane tempRefPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Reference Plane") as Autodesk.Revit.DB.ReferencePlane;
            SketchPlane sketch = Autodesk.Revit.DB.SketchPlane.Create(_fDoc, tempRefPlane.GetPlane());
            // The extrusion depth depends only on the unit system and goes through ConvertValue
            // with a second argument of 0.
            double lwallHeight = (double)ConvertValue(UnitSystem == "metric" ? 2500 : 98.4252, 0);

            bool MakePositiveNormalIfNotAlreadySo = true;
            Extrusion pExtrusion = _fDoc.FamilyCreate.NewExtrusion(MakePositiveNormalIfNotAlreadySo, arrArray, sketch, lwallHeight);

            ElementId viewIdOfDesiredView = pExtrusion.OwnerViewId;
            View viewOfThisExtrusion = (View)_fDoc.GetElement(viewIdOfDesiredView);
            // Gap between the extrusion's lowest Y and the Front plane; e.g. if the box bottom
            // lies at Y 0.5 and Front at 0.2, the gap is 0.3.
            double maxYpostSolidCreation = pExtrusion.get_BoundingBox(viewOfThisExtrusion).Min.Y - (findElement(typeof(ReferencePlane), "Front") as ReferencePlane).BubbleEnd.Y;
            // The gap is scaled back by ConversionFactor and rounded to two decimals, then
            // rescaled with ConvertValue below, so the final move can differ slightly from the raw
            // gap.
            maxYpostSolidCreation = Math.Round(maxYpostSolidCreation / ConversionFactor, 2);
            // This writes into the caller's section object, so the change is visible after Execute
            // returns.
            section.aux["centroid_point"]["x"] = 0;
            XYZ vectorToMoveBy2 = new XYZ(0.0, -ConvertValue(maxYpostSolidCreation, 0), 0);
            ElementTransformUtils.MoveElement(_fDoc, pExtrusion.Id, vectorToMoveBy2);

            return pExtrusion;
        }

        /// <summary>
        /// Builds two closed rectangular loops from the bounding box of the stored points: the
        /// outer extents and an inset copy shifted in by t, giving a hollow section when extruded.
        /// </summary>
        private CurveArrArray CreateProfileRHSShape(dynamic section)
        {
            dynamic aux = section.aux;

            // This local copy hides the field of the same name; the values come from the same
            // point list.
            Autodesk.Revit.DB.XYZ[] pts = points.ToArray();
            double outer_ymin = pts.Select(p => p.Y).Min();
            double outer_ymax = pts.Select(p => p.Y).Max();
            double outer_xmin = pts.Select(p => p.X).Min();
            double outer_xmax = pts.Select(p => p.X).Max();

            // The first corner is repeated at the end so that four consecutive pairs close the
            // loop.
            XYZ[] points_arr_outer = new[] {
                new Autodesk.Revit.DB.XYZ(outer_xmin, outer_ymax, 0),
                new Autodesk.Revit.DB.XYZ(outer_xmin, outer_ymin, 0),
                new Autodesk.Revit.DB.XYZ(outer_xmax, outer_ymin, 0),
                new Autodesk.Revit.DB.XYZ(outer_xmax, outer_ymax, 0),
                new Autodesk.Revit.DB.XYZ(outer_xmin, outer_ymax, 0)
            };
            var aLength = points_arr_outer.Length - 1;
            CurveArray curves_arr_outer = _rvtApp.Create.NewCurveArray();
            for (var i = 0; i < aLength; i++)
            {
                Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(points_arr_outer[i], points_arr_outer[i + 1]);
                curves_arr_outer.Append(line);
            }

            // Each side moves inward by t, e.g. extents 0..100 by 0..200 with t 10 give 10..90 by
            // 10..190; t must be under half the smaller side for the inner loop to stay inside the
            // outer one.
            XYZ[] pts_inner = new[] {
                new XYZ(outer_xmin + t, outer_ymax - t, 0),
                new XYZ(outer_xmin + t, outer_ymin + t, 0),
                new XYZ(outer_xmax - t, outer_ymin + t, 0),
                new XYZ(outer_xmax - t, outer_ymax - t, 0),
                new XYZ(outer_xmin + t, outer_ymax - t, 0)
            };
            var aLength_inner = pts_inner.Length - 1;
            CurveArray curves_arr_inner = _rvtApp.Create.NewCurveArray();
            for (var i = 0; i < aLength_inner; i++)
            {
                Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(pts_inner[i], pts_inner[i + 1]);
                curves_arr_inner.Append(line);
            }

            // The outer loop goes in first and the inner one second; the inner loop lying inside
            // the outer one is what makes the extrusion hollow.
            CurveArrArray curvesArr = _rvtApp.Create.NewCurveArrArray();
            curvesArr.Append(curves_arr_outer);
            curvesArr.Append(curves_arr_inner);

            return curvesArr;
        }

        /// <summary>
        /// Locks the extrusion's top face to the upper reference level and its bottom face to the
        /// lower one in the Front view, so the column height follows the levels.
        /// </summary>
        private void AddAlignments(Autodesk.Revit.DB.Extrusion pBox)
        {
            Autodesk.Revit.DB.View refPlanFront = findElement(typeof(Autodesk.Revit.DB.View), "Front") as Autodesk.Revit.DB.View;

            /* Align top */
            Autodesk.Revit.DB.Reference referenceLevel = (findElement(typeof(Autodesk.Revit.DB.Level), "Upper Ref Level") as Autodesk.Revit.DB.Level).GetPlaneReference();
            // findFace picks the first planar face whose normal points up; if none matches it
            // returns null and reading Reference throws.
            Autodesk.Revit.DB.Reference referenceSolid = findFace(pBox, new XYZ(0, 0, 1)).Reference;
            _fDoc.FamilyCreate.NewAlignment(refPlanFront, referenceLevel, referenceSolid);

            /* Align bottom **/
            Autodesk.Revit.DB.Reference referenceLevelL = (findElement(typeof(Autodesk.Revit.DB.Level), "Lower Ref. Level") as Autodesk.Revit.DB.Level).GetPlaneReference();
            Autodesk.Revit.DB.Reference referenceSolidL = findFace(pBox, new XYZ(0, 0, -1)).Reference;
            _fDoc.FamilyCreate.NewAlignment(refPlanFront, referenceLevelL, referenceSolidL);

            Autodesk.Revit.DB.View refPlanLower = findElement(typeof(Autodesk.Revit.DB.ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;
            Autodesk.Revit.DB.ReferencePlane rightPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as Autodesk.Revit.DB.ReferencePlane;
            Autodesk.Revit.DB.ReferencePlane leftPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as Autodesk.Revit.DB.ReferencePlane;
            Autodesk.Revit.DB.ReferencePlane frontPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as Autodesk.Revit.DB.ReferencePlane;
            Autodesk.Revit.DB.ReferencePlane backPlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as Autodesk.Revit.DB.ReferencePlane;
        }
        /// <summary>
        /// Adds b, h, tb and t as length type parameters in the Geometry group and gives them the
        /// sizes read in Execute; AddDimensions later looks up b and h by name.
        /// </summary>
        private void AddParameters(dynamic section)
        {
            Autodesk.Revit.DB.FamilyParameter fb = _fDoc.FamilyManager.AddParameter("b", GroupTypeId.Geometry, SpecTypeId.Length, false);
            Autodesk.Revit.DB.FamilyParameter fh = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);
            Autodesk.Revit.DB.FamilyParameter ftb = _fDoc.FamilyManager.AddParameter("tb", GroupTypeId.Geometry, SpecTypeId.Length, false);
            Autodesk.Revit.DB.FamilyParameter ft = _fDoc.FamilyManager.AddParameter("t", GroupTypeId.Geometry, SpecTypeId.Length, false);

            _fDoc.FamilyManager.Set(fb, b);
            _fDoc.FamilyManager.Set(fh, h);
            _fDoc.FamilyManager.Set(ft, t);
            _fDoc.FamilyManager.Set(ftb, tb);
        }
        /// <summary>
        /// Creates two dimensions in the lower level plan, Left to Right labelled b and Front to
        /// Back labelled h, so changing those parameters moves the planes.
        /// </summary>
        private void AddDimensions()
        {
            View refPlanLower = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane leftDimPlane = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane rightDimPlane = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane frontDimPlane = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane backDimPlane = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;

            XYZ fc = leftDimPlane.FreeEnd;
            XYZ tc = rightDimPlane.FreeEnd;
            // The line joins the planes' free ends; since both planes were built from the same
            // template ends, the line crosses the gap between them.
            Line geomLine = Line.CreateBound(fc, tc);

            ReferenceArray refArray = new ReferenceArray();
            refArray.Append(leftDimPlane.GetReference());
            refArray.Append(rightDimPlane.GetReference());
            Dimension wDim = _fDoc.FamilyCreate.NewDimension(refPlanLower, geomLine, refArray);

            // get_Parameter finds b only because AddParameters ran earlier in the same
            // transaction.
            Autodesk.Revit.DB.FamilyParameter famParWidth = _fDoc.FamilyManager.get_Parameter("b");
            wDim.FamilyLabel = famParWidth;
            fc = frontDimPlane.FreeEnd;
            tc = backDimPlane.FreeEnd;
            geomLine = Line.CreateBound(fc, tc);

            refArray = new ReferenceArray();
            refArray.Append(frontDimPlane.GetReference());
            refArray.Append(backDimPlane.GetReference());
            Dimension dDim = _fDoc.FamilyCreate.NewDimension(refPlanLower, geomLine, refArray);

            Autodesk.Revit.DB.FamilyParameter famParDepth = _fDoc.FamilyManager.get_Parameter("h");
            dDim.FamilyLabel = famParDepth;
        }

        /// <summary>
        /// Adds three fixed types whose sizes are given in millimetres.
        /// </summary>
        private void addTypes()
        {
            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }

        /// <summary>
        /// Creates a named type and sets Width, Depth, Tw and Td from millimetre values converted
        /// to feet, skipping any parameter the family does not define; this overload works on the
        /// family manager of _rvtDoc.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager manager = _rvtDoc.FamilyManager;
            FamilyType ft = manager.NewType(name);

            FamilyParameter widthParam = manager.get_Parameter("Width");
            // e.g. 600 mm becomes 600 / 304.8 = 1.9685 ft.
            double widthFt = mmToFeet(w);
            if (widthParam != null)
            {
                manager.Set(widthParam, widthFt);
            }

            FamilyParameter depthParam = manager.get_Parameter("Depth");
            double depthFt = mmToFeet(d);
            if (depthParam != null)
            {
                manager.Set(depthParam, depthFt);
            }

            FamilyParameter twParam = manager.get_Parameter("Tw");
            double twFt = mmToFeet(tw);
            if (twParam != null)
            {
                manager.Set(twParam, twFt);
            }

            FamilyParameter tdParam = manager.get_Parameter("Td");
            double tdFt = mmToFeet(td);
            if (tdParam != null)
            {
                manager.Set(tdParam, tdFt);
            }
        }

        /// <summary>
        /// Same as the overload above but sets only Width and Depth, on the family manager of
        /// _fDoc.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            FamilyManager manager = _fDoc.FamilyManager;
            FamilyType ft = manager.NewType(name);

            FamilyParameter widthParam = manager.get_Parameter("Width");
            double widthFt = mmToFeet(w);
            if (widthParam != null)
            {
                manager.Set(widthParam, widthFt);
            }

            FamilyParameter depthParam = manager.get_Parameter("Depth");
            double depthFt = mmToFeet(d);
            if (depthParam != null)
            {
                manager.Set(depthParam, depthFt);
            }
        }
        /// <summary>
        /// Returns a planar face whose normal matches and that fully contains the line between the
        /// reference plane's two ends, or null when no face qualifies.
        /// </summary>
        private Autodesk.Revit.DB.PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Autodesk.Revit.DB.PlanarFace face = null;
            Autodesk.Revit.DB.Options gOptions = new Autodesk.Revit.DB.Options();
            // References must be computed for the returned face to be usable in alignments.
            gOptions.ComputeReferences = true;

            foreach (Autodesk.Revit.DB.GeometryObject gObject in pBox.get_Geometry(gOptions))
            {
                if (gObject is Autodesk.Revit.DB.Solid)
                {
                    Autodesk.Revit.DB.Solid gSolid = gObject as Autodesk.Revit.DB.Solid;
                    foreach (Autodesk.Revit.DB.Face gFace in gSolid.Faces)
                    {
                        Autodesk.Revit.DB.PlanarFace planeFace = gFace as Autodesk.Revit.DB.PlanarFace;

                        if (planeFace != null && planeFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            XYZ startt = refPlane.BubbleEnd;
                            XYZ endt = refPlane.FreeEnd;
                            Line filt = Line.CreateBound(startt, endt);
                            // Subset means the whole line lies on the face, so only the face in
                            // the reference plane's position is chosen.
                            if (planeFace.Intersect(filt) == SetComparisonResult.Subset)
                            {
                                face = planeFace;
                                // The break only leaves the face loop; a later solid in the
                                // geometry can still replace the chosen face.
                                break;
                            }
                        }
                    }
                }
            }

            return face;
        }
        /// <summary>
        /// Returns the first planar face whose normal is almost equal to the given vector, or null
        /// when none matches.
        /// </summary>
        private Autodesk.Revit.DB.PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Autodesk.Revit.DB.PlanarFace face = null;
            Autodesk.Revit.DB.Options gOptions = new Autodesk.Revit.DB.Options();
            gOptions.ComputeReferences = true;

            foreach (Autodesk.Revit.DB.GeometryObject gObject in pBox.get_Geometry(gOptions))
            {
                if (gObject is Autodesk.Revit.DB.Solid)
                {
                    Autodesk.Revit.DB.Solid gSolid = gObject as Autodesk.Revit.DB.Solid;
                    foreach (Autodesk.Revit.DB.Face gFace in gSolid.Faces)
                    {
                        Autodesk.Revit.DB.PlanarFace planeFace = gFace as Autodesk.Revit.DB.PlanarFace;
                        if (planeFace != null && planeFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            face = planeFace;
                            break;
                        }
                    }
                }
            }

            return face;
        }
        /// <summary>
        /// Returns the first element of the given class whose name matches exactly; with no match,
        /// indexing the empty list throws ArgumentOutOfRangeException.
        /// </summary>
        private Element findElement(System.Type targetType, string targetName)
        {
            ElementClassFilter ClassFilter = new ElementClassFilter(targetType);
            FilteredElementCollector collector = new FilteredElementCollector(_fDoc) as FilteredElementCollector;
            collector.WherePasses(ClassFilter);
            // Name comparison is exact and case-sensitive.
            var elements = collector.Where(element => element.Name == targetName);
            var targetElements = elements.Cast<Element>().ToList();
            return targetElements[0];
        }
        /// <summary>
        /// Converts millimetres to feet at 304.8 mm per foot, e.g. 900 mm gives about 2.9528 ft.
        /// </summary>
        private double mmToFeet(double mmVal)
        {
            var feetVal = mmVal / 304.8;
            return feetVal;
        }
    }
}
