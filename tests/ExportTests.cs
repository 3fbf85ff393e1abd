/*
 * Tests of the export command, which writes a Revit document's analytical model to a JSON file.
 * Some tests build a project from the template through the Revit API and export it; others zip a
 * JSON model, run the import command and then the export command in the same session, and compare
 * the two models. IDs may be renumbered on export, so round trips compare nodes by rounded
 * coordinates and members by their end points rather than by ID. A unit test checks the scaling
 * for metric and imperial documents under a comma-decimal culture, and the last test checks that
 * the error form shows when there is nothing to export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using NorteTec.Forms;
using Xunit;

namespace SeldeZa.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// A new project from the add-in's template. Its unit system selects the units the export
        /// writes, and activating it makes it the document the commands act on.
        /// </summary>
        static (UIApplication, Document) NewDocument(UnitSystem unitSystem)
        {
            var uiApplication = RevitHost.Program.Start();
            var doc = uiApplication.Application.NewProjectDocument(ElleTro.RevitApp.REVIT_FILE_TEMPLATE);
            doc.SetUnits(new Units(unitSystem));
            uiApplication.Activate(doc);
            return (uiApplication, doc);
        }

        /// <summary>
        /// Revit's internal length unit is the foot, so these are feet. A point at 10 ft exports as
        /// 3.048 m in a metric document.
        /// </summary>
        static XYZ Ft(double x, double y, double z) => new XYZ(x, y, z);

        /// <summary>
        /// A straight analytical member between two points given in feet.
        /// </summary>
        static AnalyticalMember Member(Document doc, XYZ a, XYZ b) => AnalyticalMember.Create(doc, Line.CreateBound(a, b));

        /// <summary>
        /// Joins each corner to the next, and the modulo closes the loop. With four corners, i = 3
        /// joins corners[3] back to corners[0].
        /// </summary>
        static CurveLoop Loop(params XYZ[] corners)
            => CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % corners.Length])).ToList());

        /// <summary>
        /// Converts kilonewtons to Revit's internal force unit, so a metric export writes the same
        /// number back in kN.
        /// </summary>
        static double Kn(double kilonewtons) => UnitUtils.ConvertToInternalUnits(kilonewtons, UnitTypeId.Kilonewtons);

        /// <summary>Runs the export command on the active document; the model it wrote, or null when it failed.</summary>
        static JObject Export(UIApplication uiApplication, string name)
        {
            // Relative to the working directory. Deleting first means a file left by an earlier
            // run cannot be mistaken for this run's output.
            var path = Path.GetFullPath(name + ".json");
            File.Delete(path);
            if (!RevitHost.Program.Run(uiApplication, "RevitCommandExport", new Dictionary<string, string> { ["json"] = path })) return null;
            return JObject.Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// A node's coordinates in x, y, z order, as written.
        /// </summary>
        static double[] Xyz(JToken node) => new[] { (double)node["x"], (double)node["y"], (double)node["z"] };

        // A portal frame with a slab on its beams: two columns and four beams, two supports, loads on nodes, a beam and the slab.
        const string PortalFrame = @"{
  'settings': { 'units': { 'length': 'm', 'section_length': 'mm', 'force': 'kn', 'pressure': 'kpa' }, 'vertical_axis': 'Z' },
  'gridlines_and_elevations': [ { 'name': 'Ground', 'elevation': 0, 'gridlines': [] }, { 'name': 'Roof', 'elevation': 3, 'gridlines': [] } ],
  'nodes': { '1': { 'x': 0, 'y': 0, 'z': 0 }, '2': { 'x': 0, 'y': 0, 'z': 3 }, '3': { 'x': 5, 'y': 0, 'z': 3 },
             '4': { 'x': 5, 'y': 0, 'z': 0 }, '5': { 'x': 0, 'y': 4, 'z': 3 }, '6': { 'x': 5, 'y': 4, 'z': 3 } },
  'members': {
    '1': { 'node_A': 1, 'node_B': 2, 'section_id': 1, 'rotation_angle': 0 }, '2': { 'node_A': 2, 'node_B': 3, 'section_id': 2, 'rotation_angle': 0 },
    '3': { 'node_A': 4, 'node_B': 3, 'section_id': 1, 'rotation_angle': 0 }, '4': { 'node_A': 2, 'node_B': 5, 'section_id': 2, 'rotation_angle': 0 },
    '5': { 'node_A': 3, 'node_B': 6, 'section_id': 2, 'rotation_angle': 0 }, '6': { 'node_A': 5, 'node_B': 6, 'section_id': 2, 'rotation_angle': 0 } },
  'plates': { '1': { 'nodes': '2,3,6,5', 'thickness': 250, 'material_id': 1, 'offset': 0 } },
  'sections': {
    '1': { 'name': 'C300', 'material_id': 1, 'area': 90000, 'Iy': 675000000, 'Iz': 675000000, 'J': 1140000000,
           'aux': { 'polygons': [ { 'shape': 'rectangle', 'dimensions': { 'b': { 'value': 300 }, 'h': { 'value': 300 } },
             'points_centroid_shifted': [ [ -150, -150, 'regular' ], [ 150, -150, 'regular' ], [ 150, 150, 'regular' ], [ -150, 150, 'regular' ] ] } ] } },
    '2': { 'name': 'B200x400', 'material_id': 1, 'area': 80000, 'Iy': 1066666667, 'Iz': 266666667, 'J': 731000000,
           'aux': { 'polygons': [ { 'shape': 'rectangle', 'dimensions': { 'b': { 'value': 200 }, 'h': { 'value': 400 } },
             'points_centroid_shifted': [ [ -100, -200, 'regular' ], [ 100, -200, 'regular' ], [ 100, 200, 'regular' ], [ -100, 200, 'regular' ] ] } ] } } },
  'materials': { '1': { 'name': 'Structural Steel', 'class': 'steel', 'density': 7850, 'elasticity_modulus': 200000, 'poissons_ratio': 0.27 } },
  'supports': { '1': { 'node': 1, 'restraint_code': 'FFFFFF' }, '2': { 'node': 4, 'restraint_code': 'FFFRRR' } },
  'point_loads': { '1': { 'type': 'n', 'node': 2, 'x_mag': 5, 'y_mag': 0, 'z_mag': -10 }, '2': { 'type': 'n', 'node': 3, 'x_mag': 0, 'y_mag': 0, 'z_mag': -12 } },
  'distributed_loads': { '1': { 'member': 2, 'x_mag_A': 0, 'y_mag_A': 0, 'z_mag_A': -3, 'x_mag_B': 0, 'y_mag_B': 0, 'z_mag_B': -3, 'position_A': 0, 'position_B': 100 } },
  'pressures': { '1': { 'plate_id': 1, 'axes': 'global', 'x_mag': 0, 'y_mag': 0, 'z_mag': -2 } }
}";

        /// <summary>
        /// Rounds to 3 places in the invariant culture. Values that went through the internal feet
        /// and back, such as 3.0000000001, read "3" and compare as text: x 5, y 0, z 3 reads "5 0
        /// 3".
        /// </summary>
        static string Point(JToken node) => string.Join(" ", Xyz(node).Select(c => Math.Round(c, 3).ToString(System.Globalization.CultureInfo.InvariantCulture)));

        /// <summary>Runs the import command on the model (zipped in a new folder), then the export command; the model it wrote.</summary>
        static JObject ImportAndExport(string source)
        {
            // A fresh folder per call keeps round trips apart.
            var folder = Path.Combine(Path.GetTempPath(), "export-round-trip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var zip = Path.Combine(folder, "portal.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("portal.json").Open()))
                writer.Write(source.Replace('\'', '\"'));
            var json = Path.Combine(folder, "exported.json");
            var ui = RevitHost.Program.Start();

            // Both commands run on the same session, so the export sees exactly what the import
            // built.
            Assert.True(RevitHost.Program.Run(ui, "RevitCommandImport", new Dictionary<string, string> { ["zip"] = zip }));
            Assert.True(RevitHost.Program.Run(ui, "RevitCommandExport", new Dictionary<string, string> { ["json"] = json }));
            return JObject.Parse(File.ReadAllText(json));
        }

        [Fact]
        public void AnImportedModelExportsWithItsNodesMembersSupportsPlatesAndLoads()
        {
            var source = JObject.Parse(PortalFrame);
            var model = ImportAndExport(PortalFrame);
            // Helpers that look up nodes by the ID a member, support or load refers to, so both
            // models can be described by coordinates.
            IEnumerable<JToken> Values(JObject m, string part) => ((JObject)m[part]).Properties().Select(p => p.Value);
            string At(JObject m, JToken id) => Point(m["nodes"][(string)id]);
            string Ends(JObject m, JToken member) => At(m, member["node_A"]) + " - " + At(m, member["node_B"]);
            string MemberEnds(JObject m, JToken id) => Ends(m, m["members"][(string)id]);

            // Both node lists are sorted as strings, which makes the comparison independent of ID
            // order.
            Assert.Equal(Values(source, "nodes").Select(Point).OrderBy(p => p), Values(model, "nodes").Select(Point).OrderBy(p => p));
            Assert.Equal(Values(source, "members").Select(m => Ends(source, m)).OrderBy(e => e), Values(model, "members").Select(m => Ends(model, m)).OrderBy(e => e));
            foreach (var member in Values(model, "members"))
            {
                // Pairs each exported member with the source member at the same ends, then checks
                // that its rectangle's b and h came through.
                var original = Values(source, "members").Single(m => Ends(source, m) == Ends(model, member));
                var dimensions = model["sections"][(string)member["section_id"]]["aux"]["polygons"][0]["dimensions"];
                var originalDimensions = source["sections"][(string)original["section_id"]]["aux"]["polygons"][0]["dimensions"];
                Assert.Equal((double)originalDimensions["b"]["value"], (double)dimensions["b"]["value"], 6);
                Assert.Equal((double)originalDimensions["h"]["value"], (double)dimensions["h"]["value"], 6);
            }
            // The fixed base at node 1 and the pinned base at node 4, identified by position.
            Assert.Equal(new[] { "0 0 0 FFFFFF", "5 0 0 FFFRRR" }, Values(model, "supports").Select(s => At(model, s["node"]) + " " + s["restraint_code"]).OrderBy(s => s));
            Assert.Equal(new[] { "0 0 3: 5 0 -10", "5 0 3: 0 0 -12" },
                Values(model, "point_loads").Select(l => At(model, l["node"]) + ": " + Point(new JObject { ["x"] = l["x_mag"], ["y"] = l["y_mag"], ["z"] = l["z_mag"] })).OrderBy(l => l));
            // Member 2's uniform -3 kN/m, written on the member that now joins (0 0 3) and (5 0
            // 3), whatever its new ID is.
            var lineLoad = Values(model, "distributed_loads").Single();
            Assert.Equal("0 0 3 - 5 0 3", MemberEnds(model, lineLoad["member"]));
            Assert.Equal(-3, (double)lineLoad["z_mag_A"], 3);
            Assert.Equal(-3, (double)lineLoad["z_mag_B"], 3);
            var plate = Values(model, "plates").Single();
            // The slab's four corners, in any order.
            Assert.Equal(new[] { "0 0 3", "0 4 3", "5 0 3", "5 4 3" }, ((string)plate["nodes"]).Split(',').Select(id => At(model, id)).OrderBy(p => p));
            Assert.Equal(250, (double)plate["thickness"], 6);
            var pressure = Values(model, "pressures").Single();
            // Same checks reference identity: the pressure's plate_id must lead to the very plate
            // token read above.
            Assert.Same(plate, model["plates"][(string)pressure["plate_id"]]);
            // ToPlatePressure writes a metric pressure in MPa: 2 kPa.
            Assert.Equal(-0.002, (double)pressure["z_mag"], 6);
        }

        [Fact]
        public void MetricModelsAreWrittenInMetresKilonewtonsAndMegapascalsImperialInFeetKipsAndKsi()
        {
            // Each pass builds a new document in that unit system.
            foreach (var unitSystem in new[] { UnitSystem.Metric, UnitSystem.Imperial })
            {
                var (ui, doc) = NewDocument(unitSystem);
                var beam = Member(doc, Ft(0, 0, 0), Ft(10, 0, 0));
                // At the beam's far end, 10 kN down and a 3 kN·m moment about X.
                PointLoad.Create(doc, beam.Id, Ft(10, 0, 0), new XYZ(0, 0, Kn(-10)), new XYZ(UnitUtils.ConvertToInternalUnits(3, UnitTypeId.KilonewtonMeters), 0, 0), null);
                // A uniform -2 kN/m over the whole beam.
                LineLoad.Create(doc, Ft(0, 0, 0), Ft(10, 0, 0), new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(-2, UnitTypeId.KilonewtonsPerMeter)), null, null, null);
                // A slab of steel S355: 7850 kg/m³, E 200000 MPa, yield 355 MPa.
                var steel = (Material)doc.GetElement(Material.Create(doc, "Steel S355"));
                // 7850 kg/m³ times 0.3048³ gives about 222.3 kg per cubic foot, the density in
                // Revit's internal volume unit.
                var asset = new StructuralAsset("S355", StructuralAssetClass.Metal)
                {
                    Density = 7850 * 0.3048 * 0.3048 * 0.3048,
                    YoungModulus = new XYZ(1, 1, 1) * UnitUtils.ConvertToInternalUnits(200000, UnitTypeId.NewtonsPerSquareMillimeter),
                    PoissonRatio = new XYZ(0.3, 0.3, 0.3),
                    MinimumYieldStress = UnitUtils.ConvertToInternalUnits(355, UnitTypeId.NewtonsPerSquareMillimeter),
                };
                steel.StructuralAssetId = PropertySetElement.Create(doc, asset).Id;
                // The steel goes into the first layer of the default floor type, and the exported
                // plate takes its material from there.
                var floorType = (FloorType)doc.GetElement(Autodesk.Revit.DB.Floor.GetDefaultFloorType(doc, false));
                var layers = floorType.GetCompoundStructure();
                layers.SetMaterialId(0, steel.Id);
                floorType.SetCompoundStructure(layers);
                var outline = Loop(Ft(0, 0, 0), Ft(10, 0, 0), Ft(10, 10, 0), Ft(0, 10, 0));
                // The floor stands on the first level. Associating the analytical panel with it is
                // what makes a plate, with the floor's material and thickness.
                var slab = Autodesk.Revit.DB.Floor.Create(doc, new List<CurveLoop> { outline }, floorType.Id, new FilteredElementCollector(doc).OfClass(typeof(Level)).First().Id, true, null, 0);
                AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc).AddAssociation(AnalyticalPanel.Create(doc, outline).Id, slab.Id);

                // Exported on a machine whose decimal symbol is a comma.
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                JObject model;
                try { model = Export(ui, "scales-" + unitSystem); }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

                bool metric = unitSystem == UnitSystem.Metric;
                Assert.Equal(metric ? "m" : "ft", (string)model["settings"]["units"]["length"]);
                // Node 2 is the beam's far end at 10 ft: 3.048 in metres, 10 in feet.
                Assert.Equal(new[] { metric ? 3.048 : 10, 0, 0 }, Xyz(model["nodes"]["2"]), new ToleranceComparer(1e-9));
                var pointLoad = model["point_loads"]["1"];
                Assert.Equal(2, (int)pointLoad["node"]);
                // 10 kN is 2.248089 kip.
                Assert.Equal(metric ? -10 : -2.248089, (double)pointLoad["z_mag"], 5);
                // 3 kN·m is 2.213 kip·ft.
                var moment = model["moments"]["1"];
                // The moment is written in its own "moments" list, on the same node as the force.
                Assert.Equal(2, (int)moment["node"]);
                Assert.Equal(metric ? 3 : 2.212686, (double)moment["x_mag"], 5);
                // 2 kN/m is 0.137 kip/ft.
                var lineLoad = model["distributed_loads"]["1"];
                Assert.Equal(metric ? -2 : -0.137043, (double)lineLoad["z_mag_A"], 5);
                Assert.Equal(1, (int)lineLoad["member"]);
                var material = model["materials"][(string)model["plates"]["1"]["material_id"]];
                Assert.Equal("steel", (string)material["class"]);
                // In imperial, 7850 kg/m³ is 490.06 lb/ft³, 200000 MPa is 29007.55 ksi and 355 MPa
                // is 51.488 ksi.
                Assert.Equal(metric ? 7850 : 490.06, (double)material["density"], 2);
                Assert.Equal(metric ? 200000 : 29007.55, (double)material["elasticity_modulus"], 2);
                Assert.Equal(metric ? 355 : 51.488, (double)material["yield_strength"], 3);
                Assert.Equal(0.3, (double)material["poissons_ratio"], 9);
                // The default floor type's 300 mm is 11.811 in.
                Assert.Equal(metric ? 300 : 11.811, (double)model["plates"]["1"]["thickness"], 2);

                // An I column (W12x40 in inches) and a slab with a pressure, imported in these units and exported again:
                // the section in the model's section units, the pressure as the units it is written with name it.
                double h = metric ? 300 : 11.9, b = metric ? 150 : 8, area = metric ? 7550 : 11.7;
                var columnModel = JObject.Parse(PortalFrame);
                // Imperial keeps the same coordinate numbers, now read as feet.
                columnModel["settings"]["units"] = metric ? columnModel["settings"]["units"] : JObject.Parse("{ 'length': 'ft', 'section_length': 'in', 'force': 'kip', 'pressure': 'ksf' }");
                // Only the column from node 1 to node 2 remains. The plate and the point loads
                // still refer to the frame's nodes.
                columnModel["members"] = JObject.Parse("{ '1': { 'node_A': 1, 'node_B': 2, 'section_id': 1, 'rotation_angle': 0 } }");
                // The flange and web thicknesses stay at the same numbers in both unit systems and
                // are only checked for coming back unchanged.
                var section = JObject.Parse("{ 'name': 'W12x40', 'material_id': 1, 'aux': { 'centroid_point': { 'x': 0, 'y': 0 }, 'polygons': [ { 'shape': 'ibeam', "
                    + "'dimensions': { 'TFt': { 'value': 0.515 }, 'BFt': { 'value': 0.515 }, 'Wt': { 'value': 0.295 } } } ] } }");
                section["area"] = area;
                var polygon = section["aux"]["polygons"][0];
                foreach (var (key, value) in new[] { ("h", h), ("TFw", b), ("BFw", b) }) polygon["dimensions"][key] = new JObject { ["value"] = value };
                // The two opposite corners of the I-section's bounding box, around its centroid.
                polygon["points_centroid_shifted"] = new JArray(new JArray(-b / 2, -h / 2, "regular"), new JArray(b / 2, h / 2, "regular"));
                columnModel["sections"] = new JObject { ["1"] = section };
                // -3.5 kPa in metric and -0.1 ksf in imperial.
                columnModel["pressures"]["1"]["z_mag"] = metric ? -3.5 : -0.1;
                // The frame's line load is dropped because it sat on member 2, which no longer
                // exists.
                columnModel["distributed_loads"] = new JObject();
                var exported = ImportAndExport(columnModel.ToString());

                var dimensions = exported["sections"]["1"]["aux"]["polygons"][0]["dimensions"];
                Assert.Equal(h, (double)dimensions["h"]["value"], 6);
                Assert.Equal(b, (double)dimensions["TFw"]["value"], 6);
                Assert.Equal(0.515, (double)dimensions["TFt"]["value"], 6);
                Assert.Equal(area, (double)exported["sections"]["1"]["area"], 6);
                Assert.Equal(metric ? "MPa" : "ksf", (string)exported["settings"]["units"]["pressure"]);
                // A metric pressure comes back in MPa, so -3.5 kPa is -0.0035. An imperial one
                // keeps its ksf value.
                Assert.Equal(metric ? -0.0035 : -0.1, (double)exported["pressures"]["1"]["z_mag"], 6);
            }
        }

        [Fact]
        public void OffsetsOfAnImportedColumnAndBeamExportAsTheyWereImported()
        {
            var source = JObject.Parse(PortalFrame);
            // Column 1: its base 50 mm up, its top 30 mm down; beam 2 (200 mm wide): its end extended by 50 mm, 20 mm aside.
            source["members"]["1"]["offset_Ax"] = 50;
            source["members"]["1"]["offset_Bx"] = -30;
            foreach (var (key, value) in new[] { ("offset_Bx", -150), ("offset_Az", 20), ("offset_Bz", 20) }) source["members"]["2"][key] = value;

            var model = ImportAndExport(source.ToString());

            var nodes = (JObject)model["nodes"];
            // Finds a member by the rounded coordinates of its two ends, in order. Single fails if
            // the export reversed, dropped or duplicated it.
            JToken MemberAt(string a, string b) => model["members"].Children<JProperty>().Select(p => p.Value)
                .Single(m => Point(nodes[(string)m["node_A"]]) == a && Point(nodes[(string)m["node_B"]]) == b);
            var column = MemberAt("0 0 0", "0 0 3");
            Assert.Equal(new[] { 50.0, -30 }, new[] { (double)column["offset_Ax"], (double)column["offset_Bx"] });
            var beam = MemberAt("0 0 3", "5 0 3");
            Assert.Equal(new[] { -150.0, 20, 20 }, new[] { (double)beam["offset_Bx"], (double)beam["offset_Az"], (double)beam["offset_Bz"] });
        }

        [Fact]
        public void SupportsTakeTheirCodesFromBoundaryConditionsAndMembersTheirsFromReleasesAndNumbers()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            var column = Member(doc, Ft(5, 5, 0), Ft(5, 5, 10));
            // A reference to the column's start point, where the boundary condition is placed.
            var start = column.GetReference(new AnalyticalModelSelector(column.GetCurve()) { CurveSelector = AnalyticalCurveSelector.StartPoint });
            // Translations fixed, rotations about x and y released, rotation about z on a spring
            // of 50.
            doc.Create.NewPointBoundaryConditions(start,
                TranslationRotationValue.Fixed, 0, TranslationRotationValue.Fixed, 0, TranslationRotationValue.Fixed, 0,
                TranslationRotationValue.Release, 0, TranslationRotationValue.Release, 0, TranslationRotationValue.Spring, 50);
            // The column's top is pinned about y and z; it is member 5 of its model.
            column.SetReleaseConditions(new ReleaseConditions(AnalyticalElementSelector.EndOrTop, false, false, false, false, true, true));
            // The column's number becomes its exported member ID.
            column.LookupParameter("Member Number").Set("5");
            // A beam from the column's top. It carries no member number.
            Member(doc, Ft(5, 5, 10), Ft(15, 5, 10));

            var model = Export(ui, "supports");

            // The only support, on node 1, the column's base at 5 ft, 5 ft, that is 1.524 m.
            var support = (JObject)model["supports"].Single().First;
            Assert.Equal(1, (int)support["node"]);
            Assert.Equal(new[] { 5 * 0.3048, 5 * 0.3048, 0 }, Xyz(model["nodes"]["1"]), new ToleranceComparer(1e-9));
            // One letter per degree of freedom: F fixed, R released, S spring. The spring
            // stiffness goes to rz, and tx holds 0.
            Assert.Equal("FFFRRS", (string)support["restraint_code"]);
            Assert.Equal(50, (double)support["rz"]);
            Assert.Equal(0, (double)support["tx"]);
            // The numbered column keeps ID 5; the beam is written as 2.
            Assert.Equal(new[] { "2", "5" }, ((JObject)model["members"]).Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("FFFFFF", (string)model["members"]["5"]["fixity_A"]);
            // The two released rotations at the column's top give FFFFRR at its B end. Its
            // unreleased base and the beam's far end are FFFFFF.
            Assert.Equal("FFFFRR", (string)model["members"]["5"]["fixity_B"]);
            Assert.Equal("FFFFFF", (string)model["members"]["2"]["fixity_B"]);
        }

        [Fact]
        public void ALineLoadOverSeveralMembersIsWrittenOnEachOfThem()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            Member(doc, Ft(0, 0, 0), Ft(10, 0, 0));
            Member(doc, Ft(10, 0, 0), Ft(20, 0, 0));
            Member(doc, Ft(20, 0, 0), Ft(20, 0, 10));
            // -1000 in Revit's internal force per length is -1000 kg/s², that is -1000 N/m or -1
            // kN/m. It runs from 0 to 20 ft along X.
            LineLoad.Create(doc, Ft(0, 0, 0), Ft(20, 0, 0), new XYZ(0, 0, -1000), null, null, null);

            var model = Export(ui, "spanning");

            var loads = model["distributed_loads"].Children<JProperty>().Select(p => p.Value).ToList();
            // The load is split over the two horizontal members it lies on. The vertical member 3
            // gets none.
            Assert.Equal(new[] { 1, 2 }, loads.Select(l => (int)l["member"]));
            Assert.All(loads, l =>
            {
                Assert.Equal(0, (double)l["position_A"]);
                // Each part covers its whole member, from position 0 to 100.
                Assert.Equal(100, (double)l["position_B"]);
                Assert.Equal(-1, (double)l["z_mag_A"], 9);
            });
        }

        [Fact]
        public void PlatesComeFromFloorsAndWallsWithTheirOpeningsButNotFromWarpedOutlines()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).First();
            var association = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            Element Floor(XYZ[] outline, params CurveLoop[] holes)
            {
                // The physical floor is always drawn flat at z 0. Only the analytical panel takes
                // the outline as given, which may be warped.
                var flat = Loop(outline.Select(p => new XYZ(p.X, p.Y, 0)).ToArray());
                var floor = Autodesk.Revit.DB.Floor.Create(doc, new[] { flat }.Concat(holes).ToList(), Autodesk.Revit.DB.Floor.GetDefaultFloorType(doc, false), level.Id, true, null, 0);
                var panel = AnalyticalPanel.Create(doc, flat);
                // Replaces the panel's flat contour with the possibly warped outline, and the
                // export reads that.
                panel.outerContour = Loop(outline);
                association.AddAssociation(panel.Id, floor.Id);
                return floor;
            }
            // Its hole drawn counterclockwise, as the outline.
            Floor(new[] { Ft(0, 0, 0), Ft(10, 0, 0), Ft(10, 10, 0), Ft(0, 10, 0) }, Loop(Ft(4, 4, 0), Ft(6, 4, 0), Ft(6, 6, 0), Ft(4, 6, 0)));
            // One corner 1 ft above the plane of the other three.
            Floor(new[] { Ft(20, 0, 0), Ft(30, 0, 0), Ft(30, 10, 1), Ft(20, 10, 0) });
            // A wall 10 ft long and 10 ft high at y = 20 ft, with a matching vertical panel
            // carrying one rectangular opening.
            var wall = Wall.Create(doc, Line.CreateBound(Ft(0, 20, 0), Ft(10, 20, 0)), doc.GetDefaultElementTypeId(ElementTypeGroup.WallType), level.Id, 10, 0, false, true);
            var wallPanel = AnalyticalPanel.Create(doc, Loop(Ft(0, 20, 0), Ft(10, 20, 0), Ft(10, 20, 10), Ft(0, 20, 10)));
            AnalyticalOpening.Create(doc, Loop(Ft(4, 20, 2), Ft(6, 20, 2), Ft(6, 20, 5), Ft(4, 20, 5)), wallPanel.Id);
            association.AddAssociation(wallPanel.Id, wall.Id);

            var model = Export(ui, "plates");

            var plates = model["plates"].Children<JProperty>().Select(p => p.Value).ToList();
            // Only two plates: the warped floor is left out. The wall is written before the flat
            // floor.
            Assert.Equal(new[] { "wall", "floor" }, plates.Select(p => (string)p["name"]));
            var nodes = (JObject)model["nodes"];
            // Converts exported metres back to feet, rounded to 6 places, to compare with the
            // input.
            double[] At(string id) => Xyz(nodes[id]).Select(c => System.Math.Round(c / 0.3048, 6)).ToArray();
            var wallPlate = plates[0];
            // The wall's outline and hole keep their input vertex order.
            Assert.Equal(new[] { new[] { 0.0, 20, 0 }, new[] { 10.0, 20, 0 }, new[] { 10.0, 20, 10 }, new[] { 0.0, 20, 10 } },
                ((string)wallPlate["nodes"]).Split(',').Select(At));
            Assert.Equal(new[] { new[] { 4.0, 20, 2 }, new[] { 6.0, 20, 2 }, new[] { 6.0, 20, 5 }, new[] { 4.0, 20, 5 } },
                ((string)wallPlate["holes"].Single()).Split(',').Select(At));
            // 200 mm and 300 mm are the thicknesses of the template's default wall and floor
            // types.
            Assert.Equal(200, (double)wallPlate["thickness"], 6);
            Assert.Equal(new[] { "0 0 0", "0 10 0", "10 0 0", "10 10 0" }, ((string)plates[1]["nodes"]).Split(',').Select(id => string.Join(" ", At(id))).OrderBy(p => p));
            Assert.Equal(new[] { "4 4 0", "4 6 0", "6 4 0", "6 6 0" }, ((string)plates[1]["holes"].Single()).Split(',').Select(id => string.Join(" ", At(id))).OrderBy(p => p));
            Assert.Equal(300, (double)plates[1]["thickness"], 6);
        }

        [Fact]
        public void AWallWithADoorAtAnOutlineCornerAndAWindowKeepsItsOtherNodeIdsWhole()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).First();
            var wall = Wall.Create(doc, Line.CreateBound(Ft(0, 20, 0), Ft(10, 20, 0)), doc.GetDefaultElementTypeId(ElementTypeGroup.WallType), level.Id, 10, 0, false, true);
            // The outline starts at the door's corner: the member's nodes come first (1, 2), then the door's (3 to 6), the window's, the outline's.
            var panel = AnalyticalPanel.Create(doc, Loop(Ft(2, 20, 0), Ft(10, 20, 0), Ft(10, 20, 10), Ft(0, 20, 10), Ft(0, 20, 0)));
            AnalyticalOpening.Create(doc, Loop(Ft(2, 20, 0), Ft(4, 20, 0), Ft(4, 20, 3), Ft(2, 20, 3)), panel.Id);
            AnalyticalOpening.Create(doc, Loop(Ft(6, 20, 5), Ft(8, 20, 5), Ft(8, 20, 7), Ft(6, 20, 7)), panel.Id);
            AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc).AddAssociation(panel.Id, wall.Id);
            Member(doc, Ft(0, 0, 0), Ft(10, 0, 0));

            var model = Export(ui, "door");

            var plate = model["plates"].Children<JProperty>().Single().Value;
            // The outline has only four node IDs, 11 to 14, running on from the openings' 3 to 10
            // without gaps.
            Assert.Equal("11,12,13,14", (string)plate["nodes"]);
            Assert.Equal(new[] { "3,4,5,6", "7,8,9,10" }, plate["holes"].Select(h => (string)h));
        }

        [Fact]
        public void ADocumentWithNothingToExportShowsTheExportErrorFormAndFails()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            string shown = null;
            // Polls for the export error form from inside the command's modal loop, since Execute
            // blocks until the form is closed.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.OfType<S3DExportErrorForm>().ToList())
                {
                    // Records the text of every control in order, so the last line is the last
                    // control's text.
                    shown = string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text));
                    // The user closes it with its OK button.
                    var ok = form.Controls.OfType<Button>().SingleOrDefault(b => b.Text == "OK");
                    if (ok != null) ok.PerformClick(); else form.Close();
                }
            };
            timer.Start();
            string message = "";
            var path = Path.GetFullPath("empty.json");
            File.Delete(path);

            var result = new ElleTro.RevitCommandExport().Execute(
                new ExternalCommandData { Application = ui, JournalData = new Dictionary<string, string> { ["json"] = path } }, ref message, new ElementSet());
            // Stopped once Execute returns, so the timer no longer acts on later forms.
            timer.Stop();

            Assert.Equal(Result.Failed, result);
            Assert.Equal("The document holds no analytical members or plates to export.", message);
            Assert.Contains(message, shown);
            Assert.EndsWith("\nOK", shown);
            // A failed export writes no file.
            Assert.False(File.Exists(path));
            // After a failure, every item on the add-in's single ribbon panel is enabled.
            Assert.All(ui.GetRibbonPanels().Single().GetItems(), item => Assert.True(item.Enabled));
        }

        /// <summary>
        /// Equal within the given tolerance, with the bound included. GetHashCode returns a
        /// constant so that values counted as equal never hash apart.
        /// </summary>
        class ToleranceComparer : IEqualityComparer<double>
        {
            readonly double tolerance;
            public ToleranceComparer(double tolerance) { this.tolerance = tolerance; }
            public bool Equals(double a, double b) => System.Math.Abs(a - b) <= tolerance;
            public int GetHashCode(double value) => 0;
        }
    }
}
