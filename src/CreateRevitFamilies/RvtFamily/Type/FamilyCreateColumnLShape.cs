/*
 * Builds a parametric column family with an L-shaped cross-section inside a Revit family document,
 * driven by a dynamic section description whose dimensions are given in millimetres. Execute runs
 * every step inside one transaction: it reads the four section dimensions, moves or replaces the
 * template's named reference planes to fit the outline, extrudes the outline, and locks the top
 * and bottom faces to the reference levels. It then adds length parameters and labelled dimensions
 * that tie those parameters to the planes. The order matters because later steps find planes and
 * parameters by name and read fields filled by earlier steps. Finally it saves the family as an
 * .rfa file beside the project document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using CreateRevitFamilies.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Creates the L-section column family; the shared family document, unit system and conversion
    /// helpers come from FamilyCreateColumnBaseShape.
    /// </summary>
    public class FamilyCreateColumnLShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        private Autodesk.Revit.DB.Document _rvtDoc;
        private Autodesk.Revit.DB.Document _fDoc;
        /// <summary>
        /// Section dimensions in feet, set by Execute from the millimetre values in the section
        /// data and written into the family parameters by AddParameters.
        /// </summary>
        private double h;
        private double BFw;
        private double BFt;
        private double LFt;
        /// <summary>
        /// Outline vertices in feet, filled by AddReferencePlanes and read by createProfileLShape,
        /// so reference planes must be added before the solid is created.
        /// </summary>
        private XYZ[] pts;
        private List<XYZ> points;

        /// <summary>
        /// Stores the unit system and family name; the conversion factor computed here is later
        /// used by CreateSolid to round and convert its offset.
        /// </summary>
        public FamilyCreateColumnLShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }

        public Autodesk.Revit.UI.Result Execute(FamilyCreationModel familyCreationModel)
        {
            _rvtApp = familyCreationModel.RevitApp;
            _rvtDoc = familyCreationModel.RevitDoc;
            _fDoc = familyCreationModel.FamilyDoc;
            FamilyDoc = _fDoc;
            dynamic section = familyCreationModel.Section;
            var standardType = familyCreationModel.StructuralType.ToString();

            var files = new List<string>();
            var fileName = FamilyName;
            // The family is written next to the project file, so a project document with no saved
            // path leaves no usable directory.
            var filePath = System.IO.Path.GetDirectoryName(_rvtDoc.PathName);
            var familyPath = filePath + "\\" + fileName + ".rfa";

            // Every element change below runs in this single transaction; if a step throws before
            // Commit, the transaction is never committed.
            Transaction t = new Transaction(_fDoc, "Create Sectional Family");
            t.Start();

            // Only the first polygon's dimensions are read, and each value is converted from
            // millimetres to feet before it is stored in a field.
            var dimensions = section.aux["polygons"][0]["dimensions"];
            BFw = mmToFeet(dimensions["BFw"]["value"].Value);
            BFt = mmToFeet(dimensions["BFt"]["value"].Value);
            h = mmToFeet(dimensions["h"]["value"].Value);
            LFt = mmToFeet(dimensions["LFt"]["value"].Value);

            // AddReferencePlanes must run first because it fills the point fields that CreateSolid
            // uses to build its profile.
            AddReferencePlanes(section);

            Extrusion s = CreateSolid(section);

            AddAlignments(s);
            // Parameters are added before dimensions because AddDimensions looks up the LFt, BFt
            // and h parameters by name to label its dimensions.
            AddParameters(section);
            AddDimensions();

            t.Commit();
            // Saving happens after Commit so the file holds the finished geometry;
            // OverwriteExistingFile replaces an earlier file of the same name.
            _fDoc.SaveAs(familyPath, new SaveAsOptions { OverwriteExistingFile = true });
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Fits the template's named reference planes to the bounds of the outline and adds the
        /// OffsetH and OffsetV planes at the flange thicknesses. Most planes are deleted and
        /// recreated at the new position, keeping the original end coordinates on the other axes.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            var aux = section.aux;
            var points_centroid = aux["polygons"][0];
            var plot = points_centroid["dimensions"];

            points = new();
            // Vertices from every polygon are collected, but only those tagged "regular" or
            // "filletStartEnd" are kept; the third entry of each point is its tag. All vertices
            // are placed at z = 0.
            foreach (var p in aux["polygons"])
            {
                foreach (var point in p["points_centroid_shifted"])
                {

                    if (point[2] == "regular" || point[2] == "filletStartEnd")
                        points.Add(new XYZ(mmToFeet(point[0].Value), mmToFeet(point[1].Value), 0));
                }
            }
            pts = points.ToArray();

            // For example, vertices spanning x 0 to 0.98 ft and y 0 to 2.95 ft give x_min 0, x_max
            // 0.98, y_min 0 and y_max 2.95; an empty point list makes Min throw.
            double y_min = pts.Select(p => p.Y).Min();
            double y_max = pts.Select(p => p.Y).Max();
            double x_min = pts.Select(p => p.X).Min();
            double x_max = pts.Select(p => p.X).Max();

            var view = findElement(typeof(ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;

            var refPlaneCenterH = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;

            // The front/back centre plane sits at mid-height of the section, so y_min 0 with h
            // 2.95 ft puts it at y 1.475.
            XYZ max1 = new XYZ(refPlaneCenterH.BubbleEnd.X, y_min + h / 2, refPlaneCenterH.BubbleEnd.Z);
            XYZ max2 = new XYZ(refPlaneCenterH.FreeEnd.X, y_min + h / 2, refPlaneCenterH.FreeEnd.Z);

            // The plane is deleted and a new one is created with the same name, so later lookups
            // by name find the new plane.
            _fDoc.Delete(refPlaneCenterH.Id);

            refPlaneCenterH = _fDoc.FamilyCreate.NewReferencePlane(max1, max2, XYZ.BasisZ, view);
            refPlaneCenterH.Name = "Center (Front/Back)";

            var refPlaneCenterV = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;

            // The left/right centre plane sits at half of BFw measured from the left edge, not at
            // the midpoint between x_min and x_max.
            XYZ maxv1 = new XYZ(x_min + BFw / 2, refPlaneCenterV.BubbleEnd.Y, refPlaneCenterV.BubbleEnd.Z);
            XYZ maxv2 = new XYZ(x_min + BFw / 2, refPlaneCenterV.FreeEnd.Y, refPlaneCenterV.FreeEnd.Z);

            _fDoc.Delete(refPlaneCenterV.Id);

            refPlaneCenterV = _fDoc.FamilyCreate.NewReferencePlane(maxv1, maxv2, XYZ.BasisZ, view);
            refPlaneCenterV.Name = "Center (Left/Right)";

            var refPlaneBack = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;

            XYZ maxf1 = new XYZ(refPlaneBack.BubbleEnd.X, y_max, refPlaneBack.BubbleEnd.Z);
            XYZ maxf2 = new XYZ(refPlaneBack.FreeEnd.X, y_max, refPlaneBack.FreeEnd.Z);
            _fDoc.Delete(refPlaneBack.Id);
            refPlaneBack = _fDoc.FamilyCreate.NewReferencePlane(maxf1, maxf2, XYZ.BasisZ, view);
            refPlaneBack.Name = "Back";

            ReferencePlane refPlaneFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            // Front is moved in place by resetting its ends to y_min, rather than being deleted
            // and recreated like the other planes.
            refPlaneFront.BubbleEnd = new XYZ(refPlaneFront.BubbleEnd.X, y_min, refPlaneFront.BubbleEnd.Z);
            refPlaneFront.FreeEnd = new XYZ(refPlaneFront.FreeEnd.X, y_min, refPlaneFront.FreeEnd.Z);

            // OffsetH lies BFt above Front, marking the inner edge of the flange along X;
            // AddDimensions later labels that gap with BFt.
            XYZ maxxxx1 = new XYZ(refPlaneFront.BubbleEnd.X, refPlaneFront.BubbleEnd.Y + BFt, refPlaneFront.BubbleEnd.Z);
            XYZ maxxxx2 = new XYZ(refPlaneFront.FreeEnd.X, refPlaneFront.FreeEnd.Y + BFt, refPlaneFront.FreeEnd.Z);
            var refPlaneBFt2 = _fDoc.FamilyCreate.NewReferencePlane(maxxxx1, maxxxx2, XYZ.BasisZ, view);
            refPlaneBFt2.Name = "OffsetH";

            ReferencePlane refPlaneLeft = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;

            // Left is recreated at x_min, and OffsetV below takes its ends from this new plane, so
            // this step must come first.
            XYZ maxh1 = new XYZ(x_min, refPlaneLeft.BubbleEnd.Y, refPlaneLeft.BubbleEnd.Z);
            XYZ maxh2 = new XYZ(x_min, refPlaneLeft.FreeEnd.Y, refPlaneLeft.FreeEnd.Z);

            _fDoc.Delete(refPlaneLeft.Id);

            refPlaneLeft = _fDoc.FamilyCreate.NewReferencePlane(maxh1, maxh2, XYZ.BasisZ, view);
            refPlaneLeft.Name = "Left"; 

            XYZ maxxx1 = new XYZ(refPlaneLeft.BubbleEnd.X, refPlaneLeft.BubbleEnd.Y + LFt, refPlaneFront.BubbleEnd.Z);
            XYZ maxxx2 = new XYZ(refPlaneLeft.FreeEnd.X, refPlaneLeft.FreeEnd.Y + LFt, refPlaneFront.FreeEnd.Z);

            var refPlaneRight = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;

            XYZ maxr1 = new XYZ(x_max, refPlaneRight.BubbleEnd.Y, refPlaneRight.BubbleEnd.Z);
            XYZ maxr2 = new XYZ(x_max, refPlaneRight.FreeEnd.Y, refPlaneRight.FreeEnd.Z);

            _fDoc.Delete(refPlaneRight.Id);

            refPlaneRight = _fDoc.FamilyCreate.NewReferencePlane(maxr1, maxr2, XYZ.BasisZ, view);
            refPlaneRight.Name = "Right";

            // OffsetV lies LFt to the right of Left; for example, Left at x 0 and LFt 0.25 ft put
            // OffsetV at x 0.25.
            XYZ maxxx3 = new XYZ(refPlaneLeft.BubbleEnd.X + LFt, refPlaneLeft.BubbleEnd.Y, refPlaneLeft.BubbleEnd.Z);
            XYZ maxxx4 = new XYZ(refPlaneLeft.FreeEnd.X + LFt, refPlaneLeft.FreeEnd.Y, refPlaneLeft.FreeEnd.Z);
            var refPlaneLFt2 = _fDoc.FamilyCreate.NewReferencePlane(maxxx3, maxxx4, XYZ.BasisZ, view);
            refPlaneLFt2.Name = "OffsetV";
            
        }

        /// <summary>
        /// Extrudes the outline from the plane named "Reference Plane", then shifts the solid along
        /// Y by the rounded gap between its bounding-box bottom and the Front plane.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {

            CurveArrArray profile = createProfileLShape(section);
            var refPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            SketchPlane sketch = SketchPlane.Create(_fDoc, refPlane.GetPlane());
            // In metric the value passed is 4000; otherwise it is 4000 / 25.4. Both go through
            // ConvertValue to get the extrusion length.
            double length = ConvertValue(UnitSystem == "metric" ? 4000 : 4000 / 25.4, 0);
            bool isSolid = true;
            var extrusion = _fDoc.FamilyCreate.NewExtrusion(isSolid, profile, sketch, length);
            var viewid = extrusion.OwnerViewId;
            var view = _fDoc.GetElement(viewid) as View;

            // Measures how far the solid's lowest Y lies from the Front plane, in feet.
            double y_min = extrusion.get_BoundingBox(view).Min.Y - (findElement(typeof(ReferencePlane), "Front") as ReferencePlane).BubbleEnd.Y;


            // The gap is divided by the conversion factor and rounded to two decimals, so only
            // offsets that are not lost in this rounding move the solid.
            y_min = Math.Round(y_min / ConversionFactor, 2);

            double y_max = extrusion.get_BoundingBox(view).Max.Y;

            if (UnitSystem.ToLower() == "metric")
            {
                y_max = Math.Round(y_max / ConversionFactor, 2);
            }

            var x_min = extrusion.get_BoundingBox(view).Min.X;
            if (UnitSystem.ToLower() == "metric")
            {
                x_min = Math.Round(x_min / ConversionFactor, 2);
            }
            var x_max = extrusion.get_BoundingBox(view).Max.X;
            if (UnitSystem.ToLower() == "metric")
            {
                x_max = Math.Round(x_max / ConversionFactor, 2);
            }

            dynamic aux = section["aux"];
            var centroid_point = aux["centroid_point"];

            // The rounded gap is converted back through ConvertValue and applied as a negative Y
            // move, pulling the solid's bottom edge onto Front.
            XYZ translation = new XYZ(0, -ConvertValue(y_min, 0), 0);
            ElementTransformUtils.MoveElement(_fDoc, extrusion.Id, translation);

            return extrusion;
        }

        /// <summary>
        /// Joins the stored vertices, in order, into one closed loop of straight lines and wraps it
        /// as the only loop of the profile.
        /// </summary>
        private CurveArrArray createProfileLShape(dynamic section)
        {
            var ptsCount = pts.Count();
  
            CurveArray profile = _rvtApp.Create.NewCurveArray();

            int totalCount = pts.Count();
            for (var j = 0; j < totalCount; j++)
            {
                var prevIndex = j == 0 ? totalCount - 1 : j - 1;

                try
                {
                    profile.Append(Line.CreateBound(points[prevIndex], points[j]));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            CurveArrArray profileLoop = _rvtApp.Create.NewCurveArrArray();
            profileLoop.Append(profile);

            return profileLoop;
        }

        /// <summary>
        /// Locks the extrusion's top face to the upper reference level and its bottom face to the
        /// lower one in the Front view, so the column height follows the levels.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {
            View view0 = findElement(typeof(View), "Front") as View;
            // The top face is found as the face whose normal is +Z, and the bottom face as the one
            // whose normal is -Z.
            var refPlaneF = (findElement(typeof(Level), "Upper Ref Level") as Level).GetPlaneReference();

            var faceTop = findFace(pBox, new XYZ(0, 0, 1));
            var refFaceTop = faceTop.Reference;

            _fDoc.FamilyCreate.NewAlignment(view0, refPlaneF, refFaceTop);

            var refPlaneLow = (findElement(typeof(Level), "Lower Ref. Level") as Level).GetPlaneReference();

            var faceBottom = findFace(pBox, new XYZ(0, 0, -1));
            var refFaceBottom = faceBottom.Reference;


            _fDoc.FamilyCreate.NewAlignment(view0, refPlaneLow, refFaceBottom);

            var view = findElement(typeof(ViewPlan), "Lower Ref. Level");
            var refRight = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            var refLeft = findElement(typeof(ReferencePlane), "Left");
            var refFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            var refBack = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;

            var refPlaneN = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;

            var refPlaneN2 = findElement(typeof(ReferencePlane), "OffsetV") as ReferencePlane;

            // Side faces are found by normal, and where a reference plane is given, by the plane
            // line that lies on the face.
            var faceRight = findFace(pBox, new XYZ(1, 0, 0), refRight);
            var faceLeft = findFace(pBox, new XYZ(-1, 0, 0));

            var faceFront = findFace(pBox, new XYZ(0, -1, 0), refFront);
            var faceBack = findFace(pBox, new XYZ(0, 1, 0), refBack);

            var faceRightLFt = findFace(pBox, new XYZ(1, 0, 0), refPlaneN2); // LFt

            var faceBackBFt = findFace(pBox, new XYZ(0, 1, 0), refPlaneN);
        }

        /// <summary>
        /// Adds BFt, BFw, LFt and h as type length parameters in the Geometry group; the local
        /// variables hide the fields, so this. reads the stored feet values.
        /// </summary>
        private void AddParameters(dynamic section)
        {
            var BFt = _fDoc.FamilyManager.AddParameter("BFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            var BFw = _fDoc.FamilyManager.AddParameter("BFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
            var LFt = _fDoc.FamilyManager.AddParameter("LFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            var h = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);


            // The values are set on the family manager's current type.
            _fDoc.FamilyManager.Set(BFt, this.BFt);
            _fDoc.FamilyManager.Set(BFw, this.BFw);
            _fDoc.FamilyManager.Set(LFt, this.LFt);
            _fDoc.FamilyManager.Set(h, this.h);
        }

        /// <summary>
        /// Adds three dimensions in the lower level plan and labels them with the parameters, so
        /// changing LFt, BFt or h moves the labelled reference planes.
        /// </summary>
        private void AddDimensions()
        {
            var view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            ReferencePlane refBeliera = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane refHeliera = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane refPlaneH = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane refPlaneL = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            var refPlaneLFt2 = findElement(typeof(ReferencePlane), "OffsetV") as ReferencePlane;
            var refPlaneBFt2 = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;

            // Each dimension line runs between the FreeEnd points of the two planes it measures,
            // and the reference array gives the planes being dimensioned.
            XYZ p3 = refBeliera.FreeEnd;
            XYZ p4 = refPlaneLFt2.FreeEnd;
            Line line = Line.CreateBound(p3, p4);
            var referenceArray = new ReferenceArray();
            referenceArray.Append(refBeliera.GetReference());
            referenceArray.Append(refPlaneLFt2.GetReference());

            var dim = _fDoc.FamilyCreate.NewDimension(view, line, referenceArray);
            var parameter = _fDoc.FamilyManager.get_Parameter("LFt");
            // Labelling with LFt makes the Left-to-OffsetV distance follow that parameter.
            dim.FamilyLabel = parameter;

            p3 = refPlaneH.FreeEnd;
            p4 = refPlaneBFt2.FreeEnd;
            line = Line.CreateBound(p3, p4);
            referenceArray = new ReferenceArray();
            referenceArray.Append(refPlaneH.GetReference());
            referenceArray.Append(refPlaneBFt2.GetReference());


            Dimension dimension = _fDoc.FamilyCreate.NewDimension(view, line, referenceArray);
            var parameter1 = _fDoc.FamilyManager.get_Parameter("BFt");
            dimension.FamilyLabel = parameter1;

            // The third dimension spans Front to Back and is labelled h, the full section height.
            p3 = refPlaneH.FreeEnd;
            p4 = refPlaneL.FreeEnd;
            line = Line.CreateBound(p3, p4);
            referenceArray = new ReferenceArray();

            referenceArray.Append(refPlaneH.GetReference());
            referenceArray.Append(refPlaneL.GetReference());
            Dimension dimension0 = _fDoc.FamilyCreate.NewDimension(view, line, referenceArray);

            var parameter2 = _fDoc.FamilyManager.get_Parameter("h");
            dimension0.FamilyLabel = parameter2;
        }

        /// <summary>
        /// Creates three named types from millimetre values: width, depth, then the two
        /// thicknesses.
        /// </summary>
        private void addTypes()
        {
            // Depth, Width, and Thickness is mm

            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }

        /// <summary>
        /// Adds a type to the family manager of _rvtDoc, which becomes the current type, then sets
        /// Width, Depth, Tw and Td from millimetres converted to feet. For example, ("1000x300",
        /// 1000, 300, 250, 75) sets Width from 1000 and Td from 75.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager manager = _rvtDoc.FamilyManager;

            // Create a new type

            manager.NewType(name);

            // Change the length parameter

            FamilyParameter width = manager.get_Parameter("Width");

            double w_feet = mmToFeet(w);

            // A parameter is set only if the family has one with that name; missing names are
            // skipped.
            if (width != null)
            {
                manager.Set(width, w_feet);
            }

            FamilyParameter depth = manager.get_Parameter("Depth");

            double d_feet = mmToFeet(d);

            if (depth != null)
            {
                manager.Set(depth, d_feet);
            }

            FamilyParameter thick_website = manager.get_Parameter("Tw");

            double thick_website_feet = mmToFeet(tw);

            if (thick_website != null)
            {
                manager.Set(thick_website, thick_website_feet);
            }

            FamilyParameter thick_flange = manager.get_Parameter("Td");

            double thick_flange_feet = mmToFeet(td);

            if (thick_flange != null)
            {
                manager.Set(thick_flange, thick_flange_feet);
            }
        }

        /// <summary>
        /// Same as the five-argument overload but works on _fDoc and sets only Width and Depth.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            FamilyManager manager = _fDoc.FamilyManager;

            // Create a new type

            manager.NewType(name);

            // Change the length parameter

            FamilyParameter width = manager.get_Parameter("Width");

            double w_feet = mmToFeet(w);

            if (width != null)
            {
                manager.Set(width, w_feet);
            }

            FamilyParameter depth = manager.get_Parameter("Depth");

            double d_feet = mmToFeet(d);

            if (depth != null)
            {
                manager.Set(depth, d_feet);
            }
        }

        /// <summary>
        /// Returns the first planar face of the extrusion that matches the normal and on which the
        /// reference plane's line lies; this picks between faces that share a normal.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Options opt = new Options();
            // ComputeReferences must be on so the returned face has a Reference that NewAlignment
            // can use.
            opt.ComputeReferences = true;
            GeometryElement geoElem = ((Element)pBox).get_Geometry(opt);
            foreach (GeometryObject curGeoObj in geoElem)
            {
                if (!(curGeoObj is Solid))
                    continue;
                foreach (Face face in (curGeoObj as Solid).Faces)
                {
                    PlanarFace planarFace = (PlanarFace)face;
                    if (planarFace != null)
                    {
                        if (planarFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            var refPlanep1 = refPlane.BubbleEnd;

                            // Find plane 2
                            var refPlanep2 = refPlane.FreeEnd;

                            // Create line between the end points
                            Line line2 = Line.CreateBound(refPlanep1, refPlanep2);

                            // Subset means the line from the plane's bubble end to its free end
                            // lies within the face.
                            if (planarFace.Intersect(line2) == SetComparisonResult.Subset)
                            {
                                return planarFace;
                            }
                        }
                    }
                }
            }
            // Returns null when no face has both the normal and the plane line on it.
            return null;
        }

        /// <summary>
        /// Returns the first planar face whose normal matches, so it is reliable only when a single
        /// face points that way, as with the top and bottom.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options opt = new Options();
            opt.ComputeReferences = true;
            GeometryElement geoElem = ((Element)pBox).get_Geometry(opt);
            foreach (GeometryObject curGeoObj in geoElem)
            {
                if (!(curGeoObj is Solid))
                    continue;
                foreach (Face face in (curGeoObj as Solid).Faces)
                {
                    PlanarFace planarFace = (PlanarFace)face;
                    if (planarFace != null)
                    {
                        if (planarFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            return planarFace;
                        }
                    }
                }
            }
            return null;
        }
    }
}
