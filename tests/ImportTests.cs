/*
 * Tests RevitCommandImport from start to finish. Helpers build an S3D model as JSON and zip it
 * into a fresh temp folder. Import starts a new host and runs the command with the zip path under
 * the journal key "zip". Each test then reads back the active document to check levels, grids,
 * beams, columns, floors, walls, supports and loads, together with unit conversion and the saved
 * project. One test calls DraneNiaService.CreateStatus directly to map restraint letters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using NorteTec.Services;
using Xunit;

namespace SeldeZa.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Metres per foot. Document lengths are in feet, so a model length in metres is expected
        /// as metres / Foot, e.g. 3 m gives about 9.84 ft.
        /// </summary>
        const double Foot = 0.3048;

        static JObject Node(double x, double y, double z) => new JObject { ["x"] = x, ["y"] = y, ["z"] = z };
        /// <summary>
        /// Every member uses section 1 with no rotation; tests that need another section edit the
        /// member afterwards.
        /// </summary>
        static JObject Member(int a, int b) => new JObject { ["node_A"] = a, ["node_B"] = b, ["section_id"] = 1, ["rotation_angle"] = 0 };

        /// <summary>An S3D model: nodes and members as given, one rectangular section, one steel material, levels.</summary>
        static JObject Model(string axis, bool metric, JObject nodes, JObject members, params double[] levels)
        {
            // The model's units block: metres, millimetre sections, kN and kPa when metric,
            // otherwise feet, inch sections, kip and ksf.
            var units = metric
                ? new JObject { ["length"] = "m", ["section_length"] = "mm", ["force"] = "kn", ["pressure"] = "kpa" }
                : new JObject { ["length"] = "ft", ["section_length"] = "in", ["force"] = "kip", ["pressure"] = "ksf" };
            // A 200 by 400 rectangle whose corners are given about its centroid, hence the ±100
            // and ±200 coordinates.
            var rectangle = new JObject
            {
                ["shape"] = "rectangle",
                ["dimensions"] = new JObject { ["b"] = new JObject { ["value"] = 200 }, ["h"] = new JObject { ["value"] = 400 } },
                ["points_centroid_shifted"] = new JArray(new JArray(-100, -200, "regular"), new JArray(100, -200, "regular"), new JArray(100, 200, "regular"), new JArray(-100, 200, "regular")),
            };
            // Supports, plates and loads start empty; tests replace them as needed, and
            // "pressures" is added only by the tests that use it.
            return new JObject
            {
                ["settings"] = new JObject { ["units"] = units, ["vertical_axis"] = axis },
                ["gridlines_and_elevations"] = new JArray(levels.Select(e => new JObject { ["name"] = "L" + e, ["elevation"] = e, ["gridlines"] = new JArray() })),
                ["nodes"] = nodes,
                ["members"] = members,
                ["sections"] = new JObject { ["1"] = new JObject { ["name"] = "R200x400", ["material_id"] = 1, ["area"] = 80000, ["Iy"] = 1.0667e9, ["Iz"] = 2.667e8, ["J"] = 7.3e8, ["aux"] = new JObject { ["polygons"] = new JArray(rectangle) } } },
                ["materials"] = new JObject { ["1"] = new JObject { ["name"] = "Structural Steel", ["class"] = "steel" } },
                ["supports"] = new JObject(),
                ["plates"] = new JObject(),
                ["point_loads"] = new JObject(),
                ["distributed_loads"] = new JObject(),
            };
        }

        /// <summary>Writes the model as a .zip in a new folder (inside the zip, under <paramref name="subfolder"/> when given, beside a
        /// <paramref name="revitFile"/> when given); returns the zip's absolute path.</summary>
        static string Zip(string json, string name = "model", string subfolder = null, string revitFile = null)
        {
            // A unique folder per call keeps zips and the project saved beside them apart between
            // tests.
            var folder = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var zip = Path.Combine(folder, name + ".zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // An explicit folder entry is written before the model entry inside it.
                if (subfolder != null) archive.CreateEntry(subfolder + "/");
                using (var writer = new StreamWriter(archive.CreateEntry((subfolder == null ? "" : subfolder + "/") + name + ".json").Open()))
                    writer.Write(json);
                if (revitFile != null)
                    using (var writer = new StreamWriter(archive.CreateEntry(revitFile).Open()))
                        writer.Write("Revit project");
            }
            return zip;
        }

        /// <summary>
        /// The message is passed by ref so that a failing import can report its reason to the
        /// assertions.
        /// </summary>
        static (Result result, string message, UIApplication app) Import(string zip)
        {
            var app = RevitHost.Program.Start();
            var command = new ElleTro.RevitCommandImport();
            var data = new ExternalCommandData { Application = app, JournalData = new Dictionary<string, string> { ["zip"] = zip } };
            string message = "";
            var result = command.Execute(data, ref message, new ElementSet());
            return (result, message, app);
        }

        /// <summary>
        /// Tests index these lists by creation order, e.g. beams[0] is member 1.
        /// </summary>
        static List<T> All<T>(Document doc) where T : Element => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

        [Fact]
        public void ImportCommandBuildsAndSavesTheModelsStructure()
        {
            // Two beams at 3 m on level "L3", a support at node 1, a floor plate with a pressure, node loads, a line load.
            var model = Model("Z", true,
                new JObject { ["1"] = Node(0, 0, 3), ["2"] = Node(4, 0, 3), ["3"] = Node(4, 5, 3), ["4"] = Node(0, 5, 3) },
                new JObject { ["1"] = Member(1, 2), ["2"] = Member(2, 3) }, 3);
            model["sections"]["1"]["name"] = "R200x400/2"; // not a file name: the beam family's file takes "_" for "/"
            model["supports"] = new JObject { ["1"] = new JObject { ["node"] = 1, ["restraint_code"] = "FFFRRR" } };
            model["plates"] = new JObject { ["1"] = new JObject { ["nodes"] = "1,2,3,4", ["thickness"] = 200, ["material_id"] = 1, ["offset"] = 0 } };
            model["pressures"] = new JObject { ["1"] = new JObject { ["plate_id"] = 1, ["x_mag"] = 0, ["y_mag"] = 0, ["z_mag"] = -2 } };
            model["point_loads"] = new JObject
            {
                ["1"] = new JObject { ["type"] = "n", ["node"] = 2, ["x_mag"] = 1, ["y_mag"] = 0, ["z_mag"] = -10 },
                ["2"] = new JObject { ["type"] = "n", ["node"] = 3, ["x_mag"] = 0, ["y_mag"] = 0, ["z_mag"] = -5 },
            };
            model["distributed_loads"] = new JObject
            {
                ["1"] = new JObject { ["member"] = 1, ["x_mag_A"] = 0, ["y_mag_A"] = 0, ["z_mag_A"] = -3, ["x_mag_B"] = 0, ["y_mag_B"] = 0, ["z_mag_B"] = -3, ["position_A"] = 0, ["position_B"] = 100 },
                ["2"] = new JObject { ["member"] = 2, ["x_mag_A"] = 0, ["y_mag_A"] = 0, ["z_mag_A"] = 0, ["x_mag_B"] = 0, ["y_mag_B"] = 0, ["z_mag_B"] = -4, ["position_A"] = 0, ["position_B"] = 100 },
            };
            // Named "frame", so the saved project is expected at frame/frame.rvt beside the zip.
            var zip = Zip(model.ToString(), "frame");

            var (result, message, app) = Import(zip);

            // The command's message is shown if the import did not succeed.
            Assert.True(result == Result.Succeeded, message);
            Assert.All(app.GetRibbonPanels().Single().GetItems(), item => Assert.True(item.Enabled));
            var doc = app.ActiveUIDocument.Document;
            var saved = Path.Combine(Path.GetDirectoryName(zip), "frame", "frame.rvt");
            Assert.True(File.Exists(saved));
            // The saved .rvt is read as text and must equal the document's listing, so the save
            // writes the document's current state.
            var listing = File.ReadAllText(saved);
            Assert.Equal(doc.Listing(), listing);

            // The model level "L3" arrives with the "_SC" suffix; 3 m becomes 3 / Foot ft.
            var level = All<Level>(doc).Single(l => l.Name == "L3_SC");
            Assert.Equal(3 / Foot, level.Elevation, 6);

            var beams = All<FamilyInstance>(doc).Where(f => f.StructuralType == StructuralType.Beam).ToList();
            Assert.Equal(2, beams.Count);
            var first = ((LocationCurve)beams[0].Location).Curve;
            // Member 1 runs from node 1 (0,0,3) m to node 2 (4,0,3) m, converted to feet.
            Assert.True(first.GetEndPoint(0).IsAlmostEqualTo(new XYZ(0, 0, 3 / Foot)));
            Assert.True(first.GetEndPoint(1).IsAlmostEqualTo(new XYZ(4 / Foot, 0, 3 / Foot)));
            // The family name is the section name with "/" turned into "_" plus "_Beam".
            Assert.Equal("R200x400_2_Beam", beams[0].Symbol.FamilyName);
            Assert.Equal("Structural Steel", doc.GetElement(beams[0].StructuralMaterialId).Name);
            var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            // Every analytical member is associated with one of the physical beams.
            Assert.All(All<AnalyticalMember>(doc), m => Assert.Contains(manager.GetAssociatedElementId(m.Id), beams.Select(b => b.Id)));
            // Each analytical member's "Member Number" is the model's member key, in order.
            Assert.Equal(new[] { "1", "2" }, All<AnalyticalMember>(doc).Select(m => m.LookupParameter("Member Number").AsString()));

            var support = All<BoundaryConditions>(doc).Single();
            Assert.True(support.Point.IsAlmostEqualTo(new XYZ(0, 0, 3 / Foot)));
            Assert.Contains("restraints FFFRRR", listing);

            var floor = All<Floor>(doc).Single();
            // A 200 mm plate thickness is 0.2 m, expected as 0.2 / Foot ft.
            Assert.Equal(0.2 / Foot, floor.FloorType.GetCompoundStructure().GetWidth(), 6);
            Assert.Equal(floor.Id, manager.GetAssociatedElementId(All<AnalyticalPanel>(doc).Single().Id));
            // The pressure magnitude times the expected factor for kPa.
            Assert.Equal(-2 * 304.7990612, All<AreaLoad>(doc).Single().ForceVector1.Z, 6);

            var pointLoads = All<PointLoad>(doc);
            // Node loads keep model order, each z magnitude times the expected factor for kN.
            Assert.Equal(new[] { -10 * 3280.83, -5 * 3280.83 }, pointLoads.Select(p => p.ForceVector.Z));
            Assert.True(pointLoads[0].Point.IsAlmostEqualTo(new XYZ(4 / Foot, 0, 3 / Foot)));
            // Node loads stand on their nodes, on no member.
            Assert.All(pointLoads, p => Assert.False(p.IsHosted));

            // A uniform line load on member 1, one rising from nothing to its end on member 2; neither carries a moment.
            var lineLoads = All<LineLoad>(doc);
            // Each line load is hosted on the beam of its member.
            Assert.Equal(new[] { beams[0].Id, beams[1].Id }, lineLoads.Select(l => l.HostElementId));
            Assert.Equal(-3 * 999.997, lineLoads[0].ForceVector1.Z, 6);
            // Member 2's load rises from 0 at position 0 to -4 at position 100, so the end value
            // sits in ForceVector2.
            Assert.Equal(-4 * 999.997, lineLoads[1].ForceVector2.Z, 6);
            Assert.All(lineLoads, l => Assert.True(l.MomentVector1.IsZeroLength()));
        }

        [Fact]
        public void AMemberPointLoadStandsOnItsMemberAtItsPosition()
        {
            var model = Model("Z", true,
                new JObject { ["1"] = Node(0, 0, 3), ["2"] = Node(4, 0, 3), ["3"] = Node(8, 0, 3) },
                new JObject { ["1"] = Member(1, 2), ["2"] = Member(2, 3) }, 3);
            // Type "m" puts the load on member 2 (node 2 to node 3, 4 m long); pos 25 is a quarter
            // of its length, 1 m from node 2, giving x = 5 m.
            model["point_loads"] = new JObject { ["1"] = new JObject { ["type"] = "m", ["E"] = 2, ["pos"] = 25, ["x_mag"] = 0, ["y_mag"] = 0, ["z_mag"] = -12 } };

            var (result, message, app) = Import(Zip(model.ToString()));

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            var load = All<PointLoad>(doc).Single();
            Assert.True(load.Point.IsAlmostEqualTo(new XYZ(5 / Foot, 0, 3 / Foot)));
            // Only one decimal of precision is asked of the converted force.
            Assert.Equal(-12 * 3280.83, load.ForceVector.Z, 1);
            // The second instance is member 2, the beam the load should be hosted on.
            var beam = All<FamilyInstance>(doc)[1];
            Assert.Equal(beam.Id, load.HostElementId);
        }

        [Theory]
        [InlineData("Z")]
        [InlineData("Y")]
        public void MembersAlongTheVerticalAxisBecomeColumns(string axis)
        {
            // Member 1 runs along Y, member 2 along Z; levels at 0 and 3 m.
            var model = Model(axis, true,
                new JObject { ["1"] = Node(0, 0, 0), ["2"] = Node(0, 3, 0), ["3"] = Node(0, 0, 3) },
                new JObject { ["1"] = Member(1, 2), ["2"] = Member(1, 3) }, 0, 3);
            // The gridline on level "L3" is given in X and Z; it is expected flat in plan at Z =
            // 0.
            model["gridlines_and_elevations"][1]["gridlines"] = new JArray(new JObject { ["grid_id"] = "A", ["start_x"] = 0, ["start_z"] = -1, ["end_x"] = 0, ["end_z"] = 6 });

            var (result, message, app) = Import(Zip(model.ToString()));

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            // The grid lies in plan.
            var grid = All<Grid>(doc).Single().Curve;
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { grid.GetEndPoint(0).Z, grid.GetEndPoint(1).Z });
            var column = All<FamilyInstance>(doc).Single(f => f.StructuralType == StructuralType.Column);
            var beam = All<FamilyInstance>(doc).Single(f => f.StructuralType == StructuralType.Beam);
            // With axis "Z" member 2 is the column and member 1 the beam; with "Y" the roles swap,
            // while coordinates are kept as given.
            var vertical = axis == "Z" ? new XYZ(0, 0, 3 / Foot) : new XYZ(0, 3 / Foot, 0);
            Assert.Equal("R200x400_Column", column.Symbol.FamilyName);
            Assert.True(((LocationCurve)beam.Location).Curve.GetEndPoint(1).IsAlmostEqualTo(axis == "Z" ? new XYZ(0, 3 / Foot, 0) : new XYZ(0, 0, 3 / Foot)));
            // The column stands at the shared base node 1, the origin.
            Assert.True(((LocationPoint)column.Location).Point.IsAlmostEqualTo(XYZ.Zero));
            // The column's top is the level at the height of its end along the vertical axis.
            var top = (Level)doc.GetElement(column.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).AsElementId());
            // Its top level's elevation equals the 3 m column height in feet.
            Assert.Equal(vertical.GetLength(), top.Elevation, 6);
        }

        [Fact]
        public void EachColumnStandsOnItsBaseLevelAndAFailingMemberSkipsOnlyItself()
        {
            // Levels at 0 and 4 m; column 1 rises to 4 m, column 2 to 3 m (no level there); column 3 has a solid circular section, which no column family is made of.
            var model = Model("Z", true,
                new JObject { ["1"] = Node(0, 0, 0), ["2"] = Node(0, 0, 4), ["3"] = Node(5, 0, 0), ["4"] = Node(5, 0, 3), ["5"] = Node(9, 0, 0), ["6"] = Node(9, 0, 4) },
                new JObject { ["1"] = Member(1, 2), ["2"] = Member(3, 4), ["3"] = Member(5, 6), ["4"] = Member(2, 6) }, 0, 4);
            // Member 3 takes a circular section that no column family is made from, so only that
            // member is skipped.
            model["members"]["3"]["section_id"] = 2;
            model["sections"]["2"] = new JObject { ["name"] = "C300", ["material_id"] = 1, ["aux"] = new JObject { ["polygons"] = new JArray(new JObject { ["shape"] = "circle" }) } };

            var (result, message, app) = Import(Zip(model.ToString()));

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            // Column 2 reaches 3 m where there is no level, yet it still stands on the 0 level
            // like column 1.
            var baseLevel = All<Level>(doc).Single(l => l.Elevation == 0);
            var columns = All<FamilyInstance>(doc).Where(f => f.StructuralType == StructuralType.Column).ToList();
            Assert.Equal(2, columns.Count);
            Assert.All(columns, c => Assert.Equal(baseLevel.Id, c.LevelId));
            // Member 4 joins the tops of columns 1 and 3 at 4 m and is the one beam left.
            Assert.Single(All<FamilyInstance>(doc), f => f.StructuralType == StructuralType.Beam);
        }

        [Fact]
        public void AModelInAFolderOfTheZipImportsAndTheSameArchiveAgain()
        {
            var model = Model("Z", true, new JObject { ["1"] = Node(0, 0, 3), ["2"] = Node(4, 0, 3) }, new JObject { ["1"] = Member(1, 2) }, 3);
            // The model JSON lies in a "frame" folder inside the zip.
            var zip = Zip(model.ToString(), "frame", "frame");

            var (result, message, app) = Import(zip);

            Assert.True(result == Result.Succeeded, message);
            Assert.Single(All<FamilyInstance>(app.ActiveUIDocument.Document));
            // Again, in the same session, over the files of the first import: the beam's family file is loaded again.
            Assert.True(RevitHost.Program.Run(app, "RevitCommandImport", new Dictionary<string, string> { ["zip"] = zip }));
            // The second run still leaves a single instance in the active document.
            Assert.Single(All<FamilyInstance>(app.ActiveUIDocument.Document));
        }

        [Theory]
        [InlineData(true, 2 / Foot, 10 * 3280.83, 200 / (Foot * 1000), UnitSystem.Metric)]
        [InlineData(false, 2, 10 * 4448.2216152605 / Foot, 8 / 12.0, UnitSystem.Imperial)]
        public void LengthsForcesAndThicknessesAreConvertedFromTheModelsUnits(bool metric, double length, double force, double thickness, UnitSystem system)
        {
            var model = Model("Z", metric,
                new JObject { ["1"] = Node(0, 0, 0), ["2"] = Node(2, 0, 0), ["3"] = Node(2, 2, 0), ["4"] = Node(0, 2, 0) },
                new JObject { ["1"] = Member(1, 2) }, 0);
            model["plates"] = new JObject { ["1"] = new JObject { ["nodes"] = "1,2,3,4", ["thickness"] = metric ? 200 : 8, ["material_id"] = 1, ["offset"] = 0 } };
            model["point_loads"] = new JObject { ["1"] = new JObject { ["type"] = "n", ["node"] = 2, ["x_mag"] = 0, ["y_mag"] = 0, ["z_mag"] = 10 } };

            var (result, message, app) = Import(Zip(model.ToString()));

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            // The document's unit system follows the model's units.
            Assert.Equal(system, doc.GetUnits().UnitSystem);
            var beam = All<FamilyInstance>(doc).Single();
            Assert.Equal(length, ((LocationCurve)beam.Location).Curve.GetEndPoint(1).X, 6);
            Assert.Equal(force, All<PointLoad>(doc).Single().ForceVector.Z, 1);
            Assert.Equal(thickness, All<Floor>(doc).Single().FloorType.GetCompoundStructure().GetWidth(), 6);
        }

        [Fact]
        public void PlatesBecomeWallsFloorsOrSlabsByTheirNormal()
        {
            // A vertical plate (wall), a horizontal one at 3 m (floor) and one rising 2 m over 3 m along Y (slab).
            var model = Model("Z", true,
                new JObject
                {
                    ["1"] = Node(0, 0, 0), ["2"] = Node(4, 0, 0), ["3"] = Node(4, 0, 3), ["4"] = Node(0, 0, 3),
                    ["5"] = Node(4, 4, 3), ["6"] = Node(0, 4, 3),
                    ["7"] = Node(0, 5, 0), ["8"] = Node(4, 5, 0), ["9"] = Node(4, 8, 2), ["10"] = Node(0, 8, 2),
                },
                new JObject { ["1"] = Member(4, 3) }, 0, 3);
            // Plate 1 is vertical in the XZ plane, plate 2 is flat at 3 m, and plate 3 rises from
            // z 0 at y 5 to z 2 at y 8.
            model["plates"] = new JObject
            {
                ["1"] = new JObject { ["nodes"] = "1,2,3,4", ["thickness"] = 250, ["material_id"] = 1, ["offset"] = 0 },
                ["2"] = new JObject { ["nodes"] = "4,3,5,6", ["thickness"] = 200, ["material_id"] = 1, ["offset"] = 0 },
                ["3"] = new JObject { ["nodes"] = "7,8,9,10", ["thickness"] = 150, ["material_id"] = 1, ["offset"] = 0 },
            };

            var (result, message, app) = Import(Zip(model.ToString()));

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            var wall = All<Wall>(doc).Single();
            // The wall type's width is the 250 mm plate thickness in feet.
            Assert.Equal(0.25 / Foot, wall.WallType.Width, 6);
            Assert.Equal(0, wall.get_BoundingBox(null).Min.Z, 6);
            // The wall stands on z 0, with its location line along the plate's bottom edge to
            // (4,0,0) m.
            Assert.True(((LocationCurve)wall.Location).Curve.GetEndPoint(1).IsAlmostEqualTo(new XYZ(4 / Foot, 0, 0)));
            var floors = All<Floor>(doc);
            Assert.Equal(2, floors.Count);
            Assert.Equal(0.2 / Foot, floors[0].FloorType.GetCompoundStructure().GetWidth(), 6);
            Assert.Equal(0.15 / Foot, floors[1].FloorType.GetCompoundStructure().GetWidth(), 6);
            // The floor's top is at the plate's 3 m height; the slab's top is at its highest
            // corner, 2 m.
            var floorTop = floors[0].get_BoundingBox(null).Max.Z;
            Assert.Equal(3 / Foot, floorTop, 6);
            var slabTop = floors[1].get_BoundingBox(null).Max.Z;
            Assert.Equal(2 / Foot, slabTop, 6);
            // Two analytical panels are expected for these three plates.
            Assert.Equal(2, All<AnalyticalPanel>(doc).Count);
        }

        [Fact]
        public void PlatesOffTheAxesByRoundingOrSlopingDownwardsKeepTheirKind()
        {
            // A wall and a floor (with a pressure) leaning by 1e-7 rad, a slab rising along -X and one below zero.
            var model = Model("Z", true,
                new JObject
                {
                    ["1"] = Node(0, 0, 0), ["2"] = Node(4, 0, 0), ["3"] = Node(4, 0.0000003, 3), ["4"] = Node(0, 0.0000003, 3),
                    ["5"] = Node(0, 5, 3), ["6"] = Node(4, 5, 3), ["7"] = Node(4, 9, 2.9999996), ["8"] = Node(0, 9, 2.9999996),
                    ["9"] = Node(4, 10, 0), ["10"] = Node(4, 13, 0), ["11"] = Node(0, 13, 2), ["12"] = Node(0, 10, 2),
                    ["13"] = Node(0, 15, -2), ["14"] = Node(4, 15, -2), ["15"] = Node(4, 18, 0), ["16"] = Node(0, 18, 0),
                },
                new JObject { ["1"] = Member(5, 6) }, 0, 3);
            // Plate 1 leans 3e-7 m over 3 m and plate 2 drops 4e-7 m over 4 m, each about 1e-7 rad
            // off the axes. Plate 3 rises along -X and plate 4 climbs from -2 m to 0.
            model["plates"] = new JObject
            {
                ["1"] = new JObject { ["nodes"] = "1,2,3,4", ["thickness"] = 200, ["material_id"] = 1, ["offset"] = 0 },
                ["2"] = new JObject { ["nodes"] = "5,6,7,8", ["thickness"] = 200, ["material_id"] = 1, ["offset"] = 0 },
                ["3"] = new JObject { ["nodes"] = "9,10,11,12", ["thickness"] = 200, ["material_id"] = 1, ["offset"] = 0 },
                ["4"] = new JObject { ["nodes"] = "13,14,15,16", ["thickness"] = 200, ["material_id"] = 1, ["offset"] = 0 },
            };
            model["pressures"] = new JObject { ["1"] = new JObject { ["plate_id"] = 2, ["x_mag"] = 0, ["y_mag"] = 0, ["z_mag"] = -2 } };

            var (result, message, app) = Import(Zip(model.ToString()));

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            // Plate 1 stays a wall and plate 2 a floor that keeps its pressure; plates 2 to 4 give
            // three floors.
            Assert.Single(All<Wall>(doc));
            Assert.Single(All<AreaLoad>(doc));
            var floors = All<Floor>(doc);
            Assert.Equal(3, floors.Count);
            // floors[1] is plate 3, whose top is at its 2 m edge.
            Assert.Equal(2 / Foot, floors[1].get_BoundingBox(null).Max.Z, 6);
        }

        [Theory]
        [InlineData(true, 3 / Foot, 3280.83, 999.997, 304.7990612, 200 / (Foot * 1000))]
        [InlineData(false, 3, 4448.2216152605 / Foot, 4448.2216152605 / Foot, 4448.2216152605 / Foot, 8 / 12.0)]
        public void AModelThatComesWithARevitFileIsConvertedFromItsOwnUnits(bool metric, double elevation, double force, double lineLoad, double pressure, double thickness)
        {
            // An import in the other units first: none of its factors may stay.
            Import(Zip(Model("Z", !metric, new JObject { ["1"] = Node(0, 0, 0), ["2"] = Node(2, 0, 0) }, new JObject { ["1"] = Member(1, 2) }, 0).ToString()));
            // This import's model is in the test's own units, while the import run just before
            // used the other units.
            var model = Model("Z", metric,
                new JObject { ["1"] = Node(0, 0, 3), ["2"] = Node(2, 0, 3), ["3"] = Node(2, 2, 3), ["4"] = Node(0, 2, 3) },
                new JObject { ["1"] = Member(1, 2) }, 3);
            model["plates"] = new JObject { ["1"] = new JObject { ["nodes"] = "1,2,3,4", ["thickness"] = metric ? 200 : 8, ["material_id"] = 1, ["offset"] = 0 } };
            model["pressures"] = new JObject { ["1"] = new JObject { ["plate_id"] = 1, ["x_mag"] = 0, ["y_mag"] = 0, ["z_mag"] = 1 } };
            model["point_loads"] = new JObject { ["1"] = new JObject { ["type"] = "n", ["node"] = 2, ["x_mag"] = 0, ["y_mag"] = 0, ["z_mag"] = 1 } };
            model["distributed_loads"] = new JObject { ["1"] = new JObject { ["member"] = 1, ["x_mag_A"] = 0, ["y_mag_A"] = 0, ["z_mag_A"] = 1, ["x_mag_B"] = 0, ["y_mag_B"] = 0, ["z_mag_B"] = 1, ["position_A"] = 0, ["position_B"] = 100 } };

            // The archive holds the model and a Revit file named like it.
            var (result, message, app) = Import(Zip(model.ToString(), "frame", revitFile: "frame.rvt"));

            Assert.True(result == Result.Succeeded, message);
            var doc = app.ActiveUIDocument.Document;
            // The level keeps 3 in the model's length unit, converted to feet.
            Assert.Equal(elevation, All<Level>(doc).Single(l => l.Name == "L3_SC").Elevation, 6);
            Assert.Equal(force, All<PointLoad>(doc).Single().ForceVector.Z, 1);
            Assert.Equal(lineLoad, All<LineLoad>(doc).Single().ForceVector1.Z, 1);
            Assert.Equal(pressure, All<AreaLoad>(doc).Single().ForceVector1.Z, 1);
            Assert.Equal(thickness, All<Floor>(doc).Single().FloorType.GetCompoundStructure().GetWidth(), 6);
        }

        [Fact]
        public void RestraintCodesGiveFixedSpringOrReleased()
        {
            // Only the spring case reads the support's "tx" value.
            var support = JObject.Parse("{ \"tx\": 1500.0 }");

            var fixedStatus = DraneNiaService.CreateStatus('F', support, "tx");
            var spring = DraneNiaService.CreateStatus('S', support, "tx");
            var released = DraneNiaService.CreateStatus('R', support, "tx");

            // Fixed and released statuses carry 0 as their value, and a spring carries the
            // support's value.
            Assert.Equal(TranslationRotationValue.Fixed, fixedStatus["state"]);
            Assert.Equal(0, fixedStatus["value"]);
            Assert.Equal(TranslationRotationValue.Spring, spring["state"]);
            Assert.Equal(1500.0, spring["value"]);
            Assert.Equal(TranslationRotationValue.Release, released["state"]);
            Assert.Equal(0, released["value"]);
        }

        [Fact]
        public void AModelThatDoesNotParseFailsTheImport()
        {
            // Truncated JSON that cannot be parsed.
            var zip = Zip("{ \"nodes\": { \"1\": ");

            var (result, message, app) = Import(zip);

            Assert.Equal(Result.Failed, result);
            // The failure message names the zip that was read, and the ribbon is enabled again
            // afterwards.
            Assert.Contains(zip, message);
            Assert.All(app.GetRibbonPanels().Single().GetItems(), item => Assert.True(item.Enabled));
        }
    }
}
