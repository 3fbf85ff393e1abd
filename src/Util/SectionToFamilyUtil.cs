/*
 * Builds Revit structural family files from a section description held in a dynamic object and
 * loads them into a project document. The model-based MakeFamily sends columns to
 * CreateFamilyService; any other type goes to the document-based overload. That overload creates a
 * family document from a beam template, calls routeShape to turn the section into sweep solids,
 * sets the category, saves a .rfa and loads it. routeShape picks a unit factor and builds either a
 * circular profile (makeArcSweep) or closed line loops (makePoints, createProfile), and hands each
 * to CreateSweep. CreateSweep sweeps the profile between the "Left" and "Right" reference planes.
 * The static unit_system field is written by both MakeFamily overloads' path and routeShape.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Creation;
using CreateRevitFamilies.Models;
using CreateRevitFamilies.RvtFamily;
using NorteTec.Models;
using NorteTec.Services;
using ElleTro;

namespace NorteTec.Util
{
    public class SectionToFamilyUtil
    {
        #region Application

        /// <summary>
        /// Shared unit string; MakeFamily writes it first, and routeShape may overwrite it when the
        /// unit system is "metric" or "imperial".
        /// </summary>
        public static string unit_system;

        public static (string, Family) MakeFamily(FamilyCreationModel familyCreationModel)
        {
            // Only the column branch relies on this path, since it is built from the project's own
            // folder.
            string familyPath = Path.GetDirectoryName(familyCreationModel.RevitDoc.PathName) + "\\" + familyCreationModel.FamilyName + ".rfa";
            Family family = null;
            string status = null;
            if (familyCreationModel.StructuralType == StructuralType.Column)
            {
                status = new CreateFamilyService().CreateFamily(familyCreationModel);
            }
            else
            {
                 (status, family) = ((string, Family))MakeFamily(familyCreationModel.RevitDoc, familyCreationModel.FamilyDoc, familyCreationModel.Section, familyCreationModel.StructuralType.ToString());

            }

            if (status != null && status == "Success")
            {
                // The out parameter replaces whatever family the branch above produced.
                familyCreationModel.RevitDoc.LoadFamily(familyPath, out family);
            }
            return (status, family);
        }



        public static (string, Family) MakeFamily(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Document fdoc, dynamic section, string structuralType)
        {
            // family database to prevent duplicate families
            List<string> family_database = new List<string>();

            // Example: a section named "W8x10 (A)" with type "Beam" gives "W8x10 (A)_Beam". The
            // regex below turns that into "W8x10__A__Beam": every non-word character or underscore
            // becomes "_", except a dot that begins a trailing extension.
            string familyName = section["name"] + "_" + structuralType;
            // sanitize file name
            familyName = Regex.Replace(familyName, @"(?!\.\w+$)[\W_]", "_");
            // No separator is inserted, so extractPathInst must already end with one for the file
            // to land inside that folder.
            string familyPath = @DraneNiaService.extractPathInst + familyName + ".rfa";
            Family f = null;
            // An existing .rfa with the same name is reused and loaded without rebuilding its
            // geometry, so changed section data under an old name has no effect.
            if (!File.Exists(familyPath))
            {
                // The fdoc argument is replaced here by a fresh family document from the beam
                // template, so the caller's value is never used.
                fdoc = doc.Application.NewFamilyDocument(RevitApp.FAMILY_BEAM_TEMPLATE);
                // Transaction to add Extrusion to the Family Document
                Transaction tr = new Transaction(fdoc, "Create Sectional Family");


                // CHECK IF FAMILY HAS ALREADY BEEN MADE

                if (!family_database.Contains(familyName))
                {
                    // Make Family
                    tr.Start();



                    // Set before routeShape runs, so the shared field holds the Revit-side value
                    // until routeShape possibly overwrites it.
                    unit_system = @DraneNiaService.revit_unit_system;
                    // Without aux data no geometry is added, but the family is still categorised,
                    // saved and loaded.
                    if (section.aux != null)
                    {
                        routeShape(fdoc, section.aux);
                    }

                    Family mFamily = fdoc.OwnerFamily;


                    // set the category of the family
                    if (structuralType == StructuralType.Column.ToString().ToLower())
                    {
                        // Only the exact lowercase string "column" selects structural columns; any
                        // other value, including "Column", falls to structural framing.
                        mFamily.FamilyCategory = Category.GetCategory(fdoc, new ElementId(BuiltInCategory.OST_StructuralColumns));

                    }

                    else //assume structural framing
                    {
                        mFamily.FamilyCategory = Category.GetCategory(fdoc, new ElementId(BuiltInCategory.OST_StructuralFraming));
                    }
                    // Committed before SaveAs, because Revit will not save a document while a
                    // transaction is open.
                    tr.Commit();
                    fdoc.SaveAs(familyPath);

                    doc.LoadFamily(familyPath, out f);
                }
            }
            else
            {
                doc.LoadFamily(familyPath, out f);
            }
            family_database.Add(familyName);

            return (familyPath, f);
        }

        /// <summary>
        /// Always returns null; the sweeps are created as a side effect in the family document.
        /// </summary>
        public static Sweep routeShape(Autodesk.Revit.DB.Document doc, dynamic section_points)
        {
            
            dynamic polygons = section_points["polygons"];

            string system_units = DraneNiaService.unit_system;
            double conv_factor = 0;
            // If the unit string is neither "metric" nor "imperial", conv_factor stays 0 and every
            // scaled coordinate collapses to zero. A null string throws at ToLower.
            if (system_units.ToLower() == "metric")
            {
                conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
                unit_system = system_units;
            }
            else if (system_units.ToLower() == "imperial")
            {
                conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.INCHES, "to");
                unit_system = system_units;
            }

            CurveArray polygon;

            // Only the first polygon's shape decides the path. For circles, only polygon 0 is
            // used.
            if (polygons[0]["shape"] == "hollow circle" || polygons[0]["shape"] == "circle")
            {
                makeArcSweep(doc, section_points, conv_factor);
            } else {
                // create list of points
                List<List<XYZ>> shape_points = makePoints(section_points, conv_factor);

                // Each polygon becomes its own separate sweep, not a hole in another one.
                foreach (var points in shape_points)
                {
                    polygon = SectionToFamilyUtil.createProfile(points);
                    CreateSweep(doc, polygon);
                }
            }

            return null;
        }


        public static void makeArcSweep(Autodesk.Revit.DB.Document doc, dynamic section_points, double conv_factor)
        {
            CurveArray polygon = new CurveArray();

            // D is read as the outer diameter. Example: with D = 200 after scaling, the endpoints
            // below sit at ±100 on each axis.
            double diameter = conv_factor * section_points["polygons"][0]["dimensions"]["D"]["value"].Value;

            XYZ start = new XYZ(0, 0, 0);
            XYZ end_easty = new XYZ(diameter / 2, 0, 0);
            XYZ end_westy = new XYZ((-diameter / 2), 0, 0);
            XYZ end_northy = new XYZ(0, diameter / 2, 0);
            XYZ end_southy = new XYZ(0, (-diameter / 2), 0);

            // Create Arcs for the extrusion
            Autodesk.Revit.DB.Arc arcEast = Autodesk.Revit.DB.Arc.Create(end_westy, end_easty, end_northy);
            // Together, the two arcs form one closed circle: west to east through north, then east
            // to west through south.
            Autodesk.Revit.DB.Arc arcWest = Autodesk.Revit.DB.Arc.Create(end_easty, end_westy, end_southy);
            polygon.Append(arcEast);
            polygon.Append(arcWest);

            CurveArray polygon_interior = null;
            if (section_points["polygons"][0]["shape"] == "hollow circle")
            {
                // create profile for interior circle
                polygon_interior = new CurveArray();

                double diameter_interior = conv_factor * section_points["polygons"][0]["dimensions"]["t"]["value"].Value;

                // The "t" value is used as a wall thickness, so the inner radius is (D − 2t)/2.
                // Example: D = 200 and t = 10 give inner points at ±90.
                end_easty = new XYZ((diameter - 2 * diameter_interior) / 2, 0, 0);
                end_westy = new XYZ((-(diameter - 2 * diameter_interior) / 2), 0, 0);
                end_northy = new XYZ(0, (diameter - 2 * diameter_interior) / 2, 0);
                end_southy = new XYZ(0, (-(diameter - 2 * diameter_interior) / 2), 0);

                // Create Arcs for the extrusion
                Autodesk.Revit.DB.Arc arcEast_interior = Autodesk.Revit.DB.Arc.Create(end_westy, end_easty, end_northy);
                Autodesk.Revit.DB.Arc arcWest_interior = Autodesk.Revit.DB.Arc.Create(end_easty, end_westy, end_southy);
                polygon_interior.Append(arcEast_interior);
                polygon_interior.Append(arcWest_interior);
            }

            // create sweep (a hollow circle's interior circle is its hole)
            CreateSweep(doc, polygon, polygon_interior);

            // The hole loop, if present, becomes a second loop of the same profile, which makes
            // the solid a tube.
            return;
        }

        public static void makeLineFilletSweep(Autodesk.Revit.DB.Document doc, dynamic section_points, double conv_factor)
        {
            foreach (var profile in section_points["polygons"])
            {
                CurveArray polygon = new CurveArray();

                // Each entry is indexed as [x, y, tag], and the tag marks how the point is
                // treated.
                var points = profile["points_centroid_shifted"];

                var fillet_radius = profile["operations"]["fillet_radius"].Value * conv_factor;

                var points_count = points.Count;

                XYZ start = new XYZ(0, 0, 0);
                XYZ end = new XYZ(0, 0, 0);

                for (int counter = 0; counter < points_count; counter++)
                {
                    // Wraps around, so the last point pairs with the first. With 4 points, counter
                    // 3 pairs with 0.
                    int next = (points_count - 1 == counter) ? 0 : counter + 1;
                    var point = points[counter];
                    var next_point = points[next];

                    if (point[2] == "filletStartEnd" && next_point[2] == "")
                    {
                    }
                }

                // A failed sweep for one polygon is only printed, and the loop moves on to the
                // next polygon.
                try
                {
                    SectionToFamilyUtil.CreateSweep(doc, polygon);
                }
                catch (Exception e)
                {
                    Console.Write(e);
                }
            }
        }

        internal static int findFilletEnd(int fillet_start_index, dynamic points)
        {
            int points_length = points.Count;

            // Scans forward from the point after the start for the next "filletStartEnd" tag. It
            // returns 999 when none is found before the end of the list.
            int fillet_end_index = fillet_start_index + 1;
            while (fillet_end_index < points_length)
            {
                if (points[fillet_end_index][2] == "filletStartEnd")
                {
                    return fillet_end_index;
                }

                fillet_end_index++;
            }


            // open beam filet
            return 999;
        }



        internal static int findFilletMiddle(int fillet_start_index, dynamic points)
        {
            int points_length = points.Count;
            List<double> round_points = new List<double> { };
            // Starts two points past the fillet start and returns the first "dontShow" index, or
            // 999 if there is none.
            int fillet_end_index = fillet_start_index + 2;
            while (fillet_end_index < points_length)
            {
                if (points[fillet_end_index][2] == "dontShow")
                {
                    return fillet_end_index;
                }

                fillet_end_index++;
            }
            return 999;
        }

        /// <summary>
        /// Method to transform the points into x, y and z
        /// </summary>
        public static List<List<XYZ>> makePoints(dynamic section_points, double conv_factor)
        {
            List<List<XYZ>> polygons = new List<List<XYZ>>();

            foreach (var profile in section_points["polygons"])
            {


                List<XYZ> profile_points = new List<XYZ>();

                var point_set = profile["points_centroid_shifted"];

                foreach (var points in point_set)
                {
                    // Only "regular" and "filletStartEnd" points are kept; any other tag, such as
                    // "dontShow", is dropped. Every point is placed at z = 0 and scaled by
                    // conv_factor.
                    if (points[2] == "regular" || points[2] == "filletStartEnd") {
                        profile_points.Add(new XYZ(conv_factor * points[0].Value,
                                conv_factor * points[1].Value,
                                0));
                    }
                }

                // The output keeps one list per input polygon, in input order, even when a list
                // ends up empty.
                polygons.Add(profile_points);
            }

            return polygons;
        }

        /// <summary>
        /// Method to create the extrusion sketch and profile
        /// </summary>
        public static CurveArray createProfile(List<XYZ> points)
        {

            CurveArray polygon = new CurveArray();

            var point_cnt = points.Count;
            ReferencePointArray pnt_arr = new ReferencePointArray();

            // Each point is joined to the one before it, and point 0 is joined to the last, so the
            // loop closes. With 4 points the edges run 3→0, 0→1, 1→2, 2→3.
            for (int i = 0; i < point_cnt; i++)
            {
                int prev = 0;
                if (i == 0)
                {
                    prev = point_cnt - 1;
                }
                else
                {
                    prev = i - 1;
                }

                try
                {
                    // If Line.CreateBound throws, for example for two coincident points, that edge
                    // is only logged and left out, which leaves a gap in the loop.
                    polygon.Append(Line.CreateBound(points[prev], points[i])); 
                }
                catch (Exception e)
                {

                    Console.WriteLine(e);
                }

            }
            return polygon;

        }

        /// <summary>
        /// Method to make the extrusion family
        /// </summary>
        public static Extrusion CreateExtrusion(Autodesk.Revit.DB.Document doc, CurveArray polygon)
        {
            FamilyItemFactory creationInterface = doc.FamilyCreate;

            // Draws on the template's sketch plane named "Lower Ref. Level"; the extrusion depth
            // is 1.0 in Revit internal units (feet).
            SketchPlane sketch = FindElement(doc, typeof(SketchPlane), "Lower Ref. Level") as SketchPlane;

            CurveArrArray curveArrArray = new CurveArrArray();

            curveArrArray.Append(polygon);
            double length = 1.0;
            return creationInterface.NewExtrusion(true, curveArrArray, sketch, length);
        }

        public static Sweep CreateSweep(Autodesk.Revit.DB.Document doc, CurveArray polygon, CurveArray hole = null)
        {
            FamilyItemFactory creationInterface = doc.FamilyCreate;

            // CREATE SKETCH PLANE
            Autodesk.Revit.DB.XYZ normal = XYZ.BasisZ;
            // The profile is drawn on a fresh horizontal plane through the origin, so profile
            // coordinates are read as x/y at z = 0.
            SketchPlane sketch = CreateSketchPlane(doc, normal, XYZ.Zero);

            var collector = new FilteredElementCollector(doc).OfClass(typeof(ReferencePlane)).ToList();

            // Creating the sweep path
            ReferencePlane plane1 = FindElement(doc, typeof(ReferencePlane), "Left") as ReferencePlane;
            // Both planes must exist in the template. A missing one gives null and the next line
            // throws outside the try block.
            ReferencePlane plane2 = FindElement(doc, typeof(ReferencePlane), "Right") as ReferencePlane;
            XYZ p1 = plane1.GetPlane().Origin;
            XYZ p2 = plane2.GetPlane().Origin;

            // Start Sweep Profile
            CurveArrArray curveArrArray = new CurveArrArray();
            curveArrArray.Append(polygon);
            if (hole != null) curveArrArray.Append(hole);
            // The first loop is the outer boundary, and an optional second loop is cut out as a
            // hole.
            SweepProfile profile = doc.Application.Create.NewCurveLoopsProfile(curveArrArray);

            CurveArray sweepPath = new CurveArray();
            sweepPath.Append(Line.CreateBound(p1, p2));

            try
            {

                // Sweeps along the straight line between the two plane origins, with the profile
                // placed at the start of the path.
                creationInterface.NewSweep(true, sweepPath, sketch, profile, 0, ProfilePlaneLocation.Start);
                FamilyManager f = doc.FamilyManager;
                // add correct parameter for adjustable extrusion length
                if (!FamilyHasParameter(f, "extrusion_length")) //If the given family doesn't have this parameter, then add it.
                {
                    if (f.get_Parameter("extrusion_length") == null)
                    {
                        // Added as an instance parameter (true) of Length type in the Data group,
                        // and only when no parameter of that name already exists.
                        f.AddParameter("extrusion_length", GroupTypeId.Data, SpecTypeId.Length, true);
                    }
                    
                }

                if (!FamilyHasParameter(f, "Top Level"))
                {

                    Category cat = Category.GetCategory(doc, new ElementId(BuiltInCategory.OST_Levels));
                }
                
            }catch(Exception e)
            {
                // Any failure in sweeping or adding parameters is only printed, so the caller
                // cannot tell whether a sweep was made.
                Console.WriteLine(e);
            }

            return null;
        }

        /// <summary>
        /// //Method to create sketch plane
        /// </summary>
        internal static SketchPlane CreateSketchPlane(Autodesk.Revit.DB.Document m_familyDocument, XYZ normal, XYZ origin)
        {
            Plane geometryPlane = Plane.CreateByNormalAndOrigin(normal, origin);
            // Guards both creation calls, so callers get an exception rather than a null sketch
            // plane.
            if (null == geometryPlane)
            {
                throw new Exception("Create the geometry plane failed.");
            }

            SketchPlane sketchPlane = SketchPlane.Create(m_familyDocument, geometryPlane);
            if (null == sketchPlane)
            {
                throw new Exception("Create the sketch plane failed.");
            }

            return sketchPlane;
        }

        private Line GetReferencePlaneLine(ReferencePlane plane)
        {
            // Builds an unbounded line through the plane's bubble end, flattened to z = 0, running
            // along the plane's direction.
            return Line.CreateUnbound(new XYZ(plane.BubbleEnd.X, plane.BubbleEnd.Y, 0), plane.Direction);
        }

        /// <summary>
        /// Helper method to find an element in Revit
        /// from the entire collection of elements in a family
        /// </summary>
        public static Element FindElement(Autodesk.Revit.DB.Document doc, Type targetType, string targetName)
        {
            // Returns the first element of that class whose name matches exactly, case-sensitive,
            // or null when none matches.
            return new FilteredElementCollector(doc)
              .OfClass(targetType)
              .FirstOrDefault<Element>(e => e.Name.Equals(targetName));
        }

        /// <summary>
        /// Method to check if a parameter is a valid family parameter
        /// </summary>
        public static bool FamilyHasParameter(FamilyManager fmgr, string parameterName)
        {
            FamilyParameterSet fps = fmgr.Parameters;
            bool result = false;

            // A linear scan with a case-sensitive name match; it returns false for a family with
            // no parameters.
            foreach (FamilyParameter p in fps)
            {
                if (p.Definition.Name.Equals(parameterName))
                {
                    return true;
                }
            }

            return result;
        }
        #endregion

    }
}
