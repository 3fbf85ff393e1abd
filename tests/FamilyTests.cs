/*
 * Tests that build Revit structural column and beam families from JSON section descriptions, then
 * check each family's solid, parameters, reference planes and dimensions. A shared table of seven
 * sections feeds a theory directly and also drives the full import test. Section builds each
 * section's JSON, and Project opens a fresh project saved in its own temporary folder. Most tests
 * run Project, then Model, then MakeColumnFamily in that order, because the created .rfa is looked
 * for beside the saved project. Inputs are in millimetres or inches and Revit reports feet, hence
 * the divisions by 304.8 and 12.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;
using CreateRevitFamilies.RvtFamily;
using CreateRevitFamilies.RvtFamily.Type;
using Newtonsoft.Json.Linq;
using NorteTec.Services;
using NorteTec.Util;
using Xunit;

namespace SeldeZa.Tests
{
    public class FamilyTests
    {
        // An S3D section as the model's "sections" hold it: its outline centred on the centroid, in section units.
        static JObject Section(string name, string shape, Dictionary<string, double> dimensions, params double[][] outline)
        {
            // Each dimension is wrapped as {"value": n}, the same path the import test reads back
            // through dimensions[name]["value"].
            var dims = new JObject();
            foreach (var d in dimensions) dims[d.Key] = new JObject { ["value"] = d.Value };
            // Every outline point becomes [x, y, "regular"].
            var points = new JArray(outline.Select(p => new JArray(p[0], p[1], "regular")));
            var polygon = new JObject { ["shape"] = shape, ["dimensions"] = dims, ["points_centroid_shifted"] = points };
            // The centroid is fixed at (0, 0) because callers pass outlines already shifted onto
            // it. material_id 1 matches the single material keyed "1" in the import test's model.
            return new JObject
            {
                ["name"] = name,
                ["material_id"] = 1,
                ["aux"] = new JObject { ["polygons"] = new JArray(polygon), ["centroid_point"] = new JObject { ["x"] = 0, ["y"] = 0 } },
            };
        }

        /// <summary>
        /// Moves an outline drawn from a corner at the origin onto its centroid. For example,
        /// R300x500 shifted by (150, 250) runs from (-150, -250) to (150, 250).
        /// </summary>
        static double[][] Shifted(double dx, double dy, params double[][] outline) => outline.Select(p => new[] { p[0] - dx, p[1] - dy }).ToArray();
        /// <summary>
        /// ToDictionary throws on a repeated dimension name, so each name may appear once.
        /// </summary>
        static Dictionary<string, double> Dims(params (string, double)[] dims) => dims.ToDictionary(d => d.Item1, d => d.Item2);

        // One section per shape, with its area (mm²), overall width and depth (mm) and the dimensions its creator makes parameters of.
        public static IEnumerable<object[]> Shapes()
        {
            // Each row holds the section, its area in mm², its overall width and depth in mm, and
            // a space-separated list of the parameter names the import test checks. Here the area
            // is 300 × 500 = 150000 mm².
            yield return new object[] { Section("R300x500", "rectangle", Dims(("b", 300), ("h", 500)),
                Shifted(150, 250, new[] { 0.0, 0 }, new[] { 300.0, 0 }, new[] { 300.0, 500 }, new[] { 0.0, 500 })), 300 * 500.0, 300, 500, "b h" };
            // The I-beam area is two 200 × 15 flanges plus a 370 × 10 web between them: 6000 +
            // 3700 = 9700 mm². The section is symmetric, so it is shifted by half its width and
            // depth.
            yield return new object[] { Section("I400", "ibeam", Dims(("h", 400), ("TFw", 200), ("TFt", 15), ("BFw", 200), ("BFt", 15), ("Wt", 10)),
                Shifted(100, 200, new[] { 0.0, 0 }, new[] { 200.0, 0 }, new[] { 200.0, 15 }, new[] { 105.0, 15 }, new[] { 105.0, 385 }, new[] { 200.0, 385 },
                    new[] { 200.0, 400 }, new[] { 0.0, 400 }, new[] { 0.0, 385 }, new[] { 95.0, 385 }, new[] { 95.0, 15 }, new[] { 0.0, 15 })),
                2 * 200 * 15 + 370 * 10.0, 200, 400, "TFt Wt TFw h" };
            // The channel is shifted 25 mm in x, not 45, because its centroid lies toward the 8 mm
            // web. Its area is 2 × 90 × 12 + 276 × 8 = 2160 + 2208 = 4368 mm².
            yield return new object[] { Section("C300", "channel", Dims(("h", 300), ("TFw", 90), ("TFt", 12), ("BFw", 90), ("BFt", 12), ("Wt", 8)),
                Shifted(25, 150, new[] { 0.0, 0 }, new[] { 90.0, 0 }, new[] { 90.0, 12 }, new[] { 8.0, 12 }, new[] { 8.0, 288 }, new[] { 90.0, 288 },
                    new[] { 90.0, 300 }, new[] { 0.0, 300 })),
                2 * 90 * 12 + 276 * 8.0, 90, 300, "TFt TFw Wt h BFt BFw" };
            // The angle's area is the 100 × 10 bottom leg plus the 140 × 10 upright above it: 2400
            // mm².
            yield return new object[] { Section("L150x100", "angle", Dims(("h", 150), ("BFw", 100), ("BFt", 10), ("LFt", 10)),
                Shifted(25, 50, new[] { 0.0, 0 }, new[] { 100.0, 0 }, new[] { 100.0, 10 }, new[] { 10.0, 10 }, new[] { 10.0, 150 }, new[] { 0.0, 150 })),
                100 * 10 + 140 * 10.0, 100, 150, "BFt BFw LFt h" };
            // The T-beam's web runs from x 71 to 79 under a flange at the top, from y 188 to 200.
            // Its area is 150 × 12 + 188 × 8 = 3304 mm².
            yield return new object[] { Section("T200", "tbeam", Dims(("h", 200), ("TFw", 150), ("TFt", 12), ("Wt", 8)),
                Shifted(75, 140, new[] { 71.0, 0 }, new[] { 79.0, 0 }, new[] { 79.0, 188 }, new[] { 150.0, 188 }, new[] { 150.0, 200 }, new[] { 0.0, 200 },
                    new[] { 0.0, 188 }, new[] { 71.0, 188 })),
                150 * 12 + 188 * 8.0, 150, 200, "TFt TFw Wt h" };
            // The outline is 16 points on a 100 mm radius with no inner ring. The expected area,
            // however, is the annulus from D and t: π/4 × (200² − 180²) ≈ 5969 mm².
            yield return new object[] { Section("CHS200x10", "hollow circle", Dims(("D", 200), ("t", 10)),
                Enumerable.Range(0, 16).Select(i => new[] { 100 * Math.Cos(i * Math.PI / 8), 100 * Math.Sin(i * Math.PI / 8) }).ToArray()),
                Math.PI / 4 * (200 * 200 - 180 * 180), 200, 200, "D t" };
            // Only the outer rectangle is given. With t and tb both 10, the hollow is 180 × 280,
            // leaving 60000 − 50400 = 9600 mm².
            yield return new object[] { Section("RHS200x300", "hollow rectangle", Dims(("b", 200), ("h", 300), ("t", 10), ("tb", 10)),
                Shifted(100, 150, new[] { 0.0, 0 }, new[] { 200.0, 0 }, new[] { 200.0, 300 }, new[] { 0.0, 300 })),
                200 * 300 - 180 * 280.0, 200, 300, "b h t tb" };
        }

        /// <summary>
        /// Shapes builds new JObjects on every enumeration, so each call returns a fresh copy that
        /// a test may change freely. Single throws if the name is absent.
        /// </summary>
        static JObject Shape(string name) => Shapes().Select(s => (JObject)s[0]).Single(s => (string)s["name"] == name);

        /// <summary>
        /// Gives each call a GUID-named folder, so saved projects and the .rfa files written beside
        /// them stay separate between tests.
        /// </summary>
        static (Application, Document) Project()
        {
            var app = new Application();
            var doc = app.NewProjectDocument(ElleTro.RevitApp.REVIT_FILE_TEMPLATE);
            var folder = Path.Combine(Path.GetTempPath(), "families-" + Guid.NewGuid().ToString("N"));
            doc.SaveAs(Path.Combine(folder, "model.rvt"));
            return (app, doc);
        }

        /// <summary>
        /// StructuralType.Column formats as "Column", so the family name comes out as, for example,
        /// "R300x500_Column". Tests that change StructuralType afterwards keep this name.
        /// </summary>
        static FamilyCreationModel Model(Application app, Document doc, JObject section, string unitSystem) => new FamilyCreationModel
        {
            RevitApp = app,
            RevitDoc = doc,
            StructuralType = StructuralType.Column,
            UnitSystem = unitSystem,
            Section = section,
            FamilyName = section["name"] + "_" + StructuralType.Column,
        };

        // What SectionToFamilyUtil.MakeFamily does for a column.
        static (string, Family) MakeColumnFamily(FamilyCreationModel model)
        {
            // Only the exact string "Success" leads to a load. On any other status the family
            // stays null, which the polygon-less section test relies on.
            var status = new CreateFamilyService().CreateFamily(model);
            Family family = null;
            if (status == "Success")
                model.RevitDoc.LoadFamily(Path.GetDirectoryName(model.RevitDoc.PathName) + "\\" + model.FamilyName + ".rfa", out family);
            return (status, family);
        }

        /// <summary>
        /// The fifth row item, the parameter list, is taken by the unused discard parameter.
        /// </summary>
        [Theory]
        [MemberData(nameof(Shapes))]
        public void CreateFamilyMakesAColumnFamilyOfTheSectionAndItLoads(JObject section, double area, double width, double depth, string _)
        {
            var (app, doc) = Project();
            var model = Model(app, doc, section, "metric");

            var (status, family) = MakeColumnFamily(model);

            Assert.Equal("Success", status);
            Assert.Equal(section["name"] + "_Column", family.Name);
            Assert.Equal(BuiltInCategory.OST_StructuralColumns, family.FamilyCategory.BuiltInCategory);
            var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single());
            // The column's solid is the section's outline extruded.
            var solid = symbol.symbolGeometry.OfType<Solid>().Single();
            // The box is built from tessellated edge points, so curved edges count through their
            // facet points.
            var box = BoundingBoxXYZ.Of(solid.Edges.SelectMany(e => e.Tessellate()));
            // Expected sizes in mm are divided by 304.8 to compare in feet, to 6 decimal places.
            Assert.Equal(width / 304.8, box.Max.X - box.Min.X, 6);
            Assert.Equal(depth / 304.8, box.Max.Y - box.Min.Y, 6);
            // (Arcs are faceted: a circle's area comes out 0.6% short.)
            Assert.InRange(solid.Volume / (box.Max.Z - box.Min.Z) / (area / 304.8 / 304.8), 0.99, 1 + 1e-9);
            // Each labelled dimension in the family measures its parameter's value between its reference planes;
            // the form's top and bottom are aligned with the reference levels.
            var labelled = new FilteredElementCollector(model.FamilyDoc).OfClass(typeof(Dimension)).Cast<Dimension>().Where(d => d.FamilyLabel != null).ToList();
            Assert.NotEmpty(labelled);
            // Each label's parameter is read from the symbol in the project, in feet, and compared
            // with the dimension's measured value.
            Assert.All(labelled, d => Assert.Equal(symbol.LookupParameter(d.FamilyLabel.Definition.Name).AsDouble(), d.Value.Value, 6));
            // Exactly two dimensions in the family document must have a null Value.
            Assert.Equal(2, new FilteredElementCollector(model.FamilyDoc).OfClass(typeof(Dimension)).Cast<Dimension>().Count(d => d.Value == null));
        }

        // The solid lies between the Left/Right and Front/Back reference planes, with the centre planes at its middle;
        // making the family again over its saved file succeeds; an imperial section's solid lies as the metric one does.
        [Theory]
        [InlineData("R300x500")]
        [InlineData("C300")]
        [InlineData("L150x100")]
        [InlineData("T200")]
        [InlineData("I400")]
        [InlineData("RHS200x300")]
        [InlineData("CHS200x10")]
        public void ColumnFamilyPlanesBoundItsSolidAndItCanBeMadeAgain(string name)
        {
            var (app, doc) = Project();
            var section = Shape(name);
            var model = Model(app, doc, section, "metric");

            var (_, family) = MakeColumnFamily(model);

            var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single());
            var box = BoundingBoxXYZ.Of(symbol.symbolGeometry.OfType<Solid>().Single().Edges.SelectMany(e => e.Tessellate()));
            // Looks up a reference plane by name in the family document and returns its bubble
            // end. Single throws if the plane is missing or named twice.
            XYZ Plane(string planeName) => new FilteredElementCollector(model.FamilyDoc).OfClass(typeof(ReferencePlane)).Cast<ReferencePlane>().Single(p => p.Name == planeName).BubbleEnd;
            Assert.Equal(box.Min.X, Plane("Left").X, 9);
            Assert.Equal(box.Max.X, Plane("Right").X, 9);
            Assert.Equal((box.Min.X + box.Max.X) / 2, Plane("Center (Left/Right)").X, 9);
            Assert.Equal(box.Min.Y, Plane("Front").Y, 9);
            Assert.Equal(box.Max.Y, Plane("Back").Y, 9);
            Assert.Equal((box.Min.Y + box.Max.Y) / 2, Plane("Center (Front/Back)").Y, 9);
            // Runs a second creation of the same family name after the first .rfa was saved and
            // loaded, and it must still return "Success".
            Assert.Equal("Success", new CreateFamilyService().CreateFamily(Model(app, doc, section, "metric")));
            // The same numbers in inches: the solid lies where the metric one does, 25.4 times as far out.
            var imperial = Model(app, doc, section, "imperial");
            MakeColumnFamily(imperial);
            // The extrusion's model bounding box, from a null view, is read from the imperial
            // family document.
            Assert.Equal(box.Min.Y * 25.4, new FilteredElementCollector(imperial.FamilyDoc).OfClass(typeof(Extrusion)).Single().get_BoundingBox(null).Min.Y, 9);
        }

        [Fact]
        public void MakeFamilyGivesTheBeamFamilyOfAHollowCircleWithItsHole()
        {
            var (app, doc) = Project();
            // These static settings are assigned before MakeFamily runs. The extract path is given
            // a trailing separator.
            DraneNiaService.unit_system = "METRIC";
            DraneNiaService.extractPathInst = Path.GetDirectoryName(doc.PathName) + Path.DirectorySeparatorChar;
            var model = Model(app, doc, Shape("CHS200x10"), "metric");
            // StructuralType is changed after Model has built the name, so the beam family is
            // still named with "_Column".
            model.StructuralType = StructuralType.Beam;

            var (_, family) = SectionToFamilyUtil.MakeFamily(model);

            // One solid: the 200 mm circle with a 180 mm hole (a 10 mm wall), swept along the beam.
            var solid = ((FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single())).symbolGeometry.OfType<Solid>().Single();
            var box = BoundingBoxXYZ.Of(solid.Edges.SelectMany(e => e.Tessellate()));
            // The beam's length is taken along X, so volume over the X extent gives its
            // cross-section area.
            Assert.InRange(solid.Volume / (box.Max.X - box.Min.X) / (Math.PI / 4 * (200 * 200 - 180 * 180) / 304.8 / 304.8), 0.99, 1 + 1e-9);
        }

        [Fact]
        public void ImportMakesAColumnFamilyForEachSectionShape()
        {
            // Seven columns, 3 m high along Z, 2 m apart, each of its own section: one per shape.
            var shapes = Shapes().ToList();
            var nodes = new JObject();
            var members = new JObject();
            var sections = new JObject();
            for (int i = 0; i < shapes.Count; i++)
            {
                // Column i uses node 2i+1 at z 0 and node 2i+2 at z 3. For example, i = 6 gives
                // nodes 13 and 14 at x = 12 m.
                nodes[(2 * i + 1).ToString()] = new JObject { ["x"] = 2 * i, ["y"] = 0, ["z"] = 0 };
                nodes[(2 * i + 2).ToString()] = new JObject { ["x"] = 2 * i, ["y"] = 0, ["z"] = 3 };
                // Members and sections are both keyed 1 to 7, with member i+1 pointing to section
                // i+1.
                members[(i + 1).ToString()] = new JObject { ["node_A"] = 2 * i + 1, ["node_B"] = 2 * i + 2, ["section_id"] = i + 1, ["rotation_angle"] = 0 };
                var section = (JObject)shapes[i][0];
                // The table's area is copied into each section under "area".
                section["area"] = (double)shapes[i][1];
                sections[(i + 1).ToString()] = section;
            }
            // Lengths are in metres and section sizes in millimetres, which is why positions are
            // divided by 0.3048 and dimensions by 304.8 below.
            var model = new JObject
            {
                ["settings"] = new JObject { ["units"] = new JObject { ["length"] = "m", ["section_length"] = "mm", ["force"] = "kn", ["pressure"] = "kpa" }, ["vertical_axis"] = "Z" },
                ["gridlines_and_elevations"] = new JArray(new[] { 0, 3 }.Select(e => new JObject { ["name"] = "L" + e, ["elevation"] = e, ["gridlines"] = new JArray() })),
                ["nodes"] = nodes,
                ["members"] = members,
                ["sections"] = sections,
                ["materials"] = new JObject { ["1"] = new JObject { ["name"] = "Structural Steel", ["class"] = "steel" } },
                ["supports"] = new JObject(),
                ["plates"] = new JObject(),
                ["point_loads"] = new JObject(),
                ["distributed_loads"] = new JObject(),
            };
            var folder = Path.Combine(Path.GetTempPath(), "columns-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var zip = Path.Combine(folder, "columns.zip");
            // The nested usings dispose the writer before the archive, so the JSON entry is
            // flushed before the zip closes.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("columns.json").Open()))
                writer.Write(model.ToString());
            var app = RevitHost.Program.Start();
            string message = "";

            // The command receives the zip's path through JournalData under the key "zip".
            var result = new ElleTro.RevitCommandImport().Execute(
                new ExternalCommandData { Application = app, JournalData = new Dictionary<string, string> { ["zip"] = zip } }, ref message, new ElementSet());

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            // Instance i is paired with section i, so the check depends on the collector returning
            // columns in creation order.
            var columns = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            Assert.Equal(shapes.Count, columns.Count);
            for (int i = 0; i < shapes.Count; i++)
            {
                var section = (JObject)shapes[i][0];
                var column = columns[i];
                Assert.Equal(StructuralType.Column, column.StructuralType);
                Assert.Equal(section["name"] + "_Column", column.Symbol.FamilyName);
                // Column i stands at x = 2i m, converted to feet, with its point at the base, z =
                // 0.
                Assert.True(((LocationPoint)column.Location).Point.IsAlmostEqualTo(new XYZ(2 * i / 0.3048, 0, 0)));
                foreach (var name in ((string)shapes[i][4]).Split(' '))
                    Assert.Equal((double)section["aux"]["polygons"][0]["dimensions"][name]["value"] / 304.8, column.Symbol.LookupParameter(name).AsDouble(), 9);
            }
            // Exactly one family per section is expected in the project.
            Assert.Equal(shapes.Count, new FilteredElementCollector(doc).OfClass(typeof(Family)).Count());
        }

        [Fact]
        public void ImperialSectionsAreReadInInches()
        {
            var (app, doc) = Project();
            // The outline is already centred, so Shifted is not needed. In inches, b = 12 and h =
            // 24 should become 1 ft and 2 ft.
            var section = Section("R12x24", "rectangle", Dims(("b", 12), ("h", 24)), new[] { -6.0, -12 }, new[] { 6.0, -12 }, new[] { 6.0, 12 }, new[] { -6.0, 12 });

            var (status, family) = MakeColumnFamily(Model(app, doc, section, "imperial"));

            var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single());
            Assert.Equal(1.0, symbol.LookupParameter("b").AsDouble(), 9);
            Assert.Equal(2.0, symbol.LookupParameter("h").AsDouble(), 9);
        }

        [Fact]
        public void ConvertValueTakesMillimetresOrInchesToFeet()
        {
            var metric = new FamilyCreateColumnBaseShape { UnitSystem = "metric" };
            var imperial = new FamilyCreateColumnBaseShape { UnitSystem = "imperial" };

            // 304.8 mm and 12 in are both 1 ft.
            Assert.Equal(1.0, metric.ConvertValue(304.8), 12);
            Assert.Equal(1.0, imperial.ConvertValue(12), 12);
            Assert.Equal(1.0, metric.mmToFeet(304.8), 12);
            // mmToFeet follows the unit system as well, so for an imperial instance 12 gives 1.
            Assert.Equal(1.0, imperial.mmToFeet(12), 12);
            // With a second argument of 0.5, the expected result is 12 × 0.5 = 6.
            Assert.Equal(6.0, imperial.ConvertValue(12, 0.5), 12);
            // After that call, ConversionFactor reads 0.5.
            Assert.Equal(0.5, imperial.ConversionFactor);
        }

        [Fact]
        public void CreateFamilyReportsFailureForASectionWithoutPolygons()
        {
            var (app, doc) = Project();
            // Dims() with no arguments gives an empty dimension set, and the polygons array is
            // then removed from aux.
            var section = Section("Empty", "rectangle", Dims());
            ((JObject)section["aux"]).Remove("polygons");

            var (status, family) = MakeColumnFamily(Model(app, doc, section, "metric"));

            // The expected failure status is lowercase "failure", and no .rfa may be written
            // beside the project.
            Assert.Equal("failure", status);
            Assert.Null(family);
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(doc.PathName), "Empty_Column.rfa")));
        }

        [Fact]
        public void CreateFamilyFailsForAShapeWithoutCreator()
        {
            var (app, doc) = Project();
            // "zsection" is a shape with no creator. Assert.Throws needs exactly System.Exception,
            // not a subclass.
            var section = Section("Z100", "zsection", Dims(("h", 100)), new[] { 0.0, 0 }, new[] { 1.0, 0 }, new[] { 1.0, 1 });

            var error = Assert.Throws<Exception>(() => MakeColumnFamily(Model(app, doc, section, "metric")));
            Assert.StartsWith("Problem in Creating the Family::", error.Message);
        }
    }
}
