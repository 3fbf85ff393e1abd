using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
        static (UIApplication, Document) NewDocument(UnitSystem unitSystem)
        {
            var uiApplication = RevitHost.Program.Start();
            var doc = uiApplication.Application.NewProjectDocument(ElleTro.RevitApp.REVIT_FILE_TEMPLATE);
            doc.SetUnits(new Units(unitSystem));
            uiApplication.Activate(doc);
            return (uiApplication, doc);
        }

        static XYZ Ft(double x, double y, double z) => new XYZ(x, y, z);

        static AnalyticalMember Member(Document doc, XYZ a, XYZ b) => AnalyticalMember.Create(doc, Line.CreateBound(a, b));

        static CurveLoop Loop(params XYZ[] corners)
            => CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % corners.Length])).ToList());

        static double Kn(double kilonewtons) => UnitUtils.ConvertToInternalUnits(kilonewtons, UnitTypeId.Kilonewtons);

        /// <summary>Runs the export command on the active document; the model it wrote, or null when it failed.</summary>
        static JObject Export(UIApplication uiApplication, string name)
        {
            var path = Path.GetFullPath(name + ".json");
            File.Delete(path);
            if (!RevitHost.Program.Run(uiApplication, "RevitCommandExport", new Dictionary<string, string> { ["json"] = path })) return null;
            return JObject.Parse(File.ReadAllText(path));
        }

        static double[] Xyz(JToken node) => new[] { (double)node["x"], (double)node["y"], (double)node["z"] };

        [Fact]
        public void MetricModelsAreWrittenInMetresAndKilonewtonsImperialInFeetAndKips()
        {
            foreach (var unitSystem in new[] { UnitSystem.Metric, UnitSystem.Imperial })
            {
                var (ui, doc) = NewDocument(unitSystem);
                var beam = Member(doc, Ft(0, 0, 0), Ft(10, 0, 0));
                PointLoad.Create(doc, beam.Id, Ft(10, 0, 0), new XYZ(0, 0, Kn(-10)), XYZ.Zero, null);
                LineLoad.Create(doc, Ft(0, 0, 0), Ft(10, 0, 0), new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(-2, UnitTypeId.KilonewtonsPerMeter)), null, null, null);

                var model = Export(ui, "scales-" + unitSystem);

                bool metric = unitSystem == UnitSystem.Metric;
                Assert.Equal(metric ? "m" : "ft", (string)model["settings"]["units"]["length"]);
                Assert.Equal(new[] { metric ? 3.048 : 10, 0, 0 }, Xyz(model["nodes"]["2"]), new ToleranceComparer(1e-9));
                var pointLoad = model["point_loads"]["1"];
                Assert.Equal(2, (int)pointLoad["node"]);
                Assert.Equal(metric ? -10 : -2.248089, (double)pointLoad["z_mag"], 5);
                // 2 kN/m is 0.137 kip/ft.
                var lineLoad = model["distributed_loads"]["1"];
                Assert.Equal(metric ? -2 : -0.137043, (double)lineLoad["z_mag_A"], 5);
                Assert.Equal(1, (int)lineLoad["member"]);
            }
        }

        [Fact]
        public void SupportsTakeTheirRestraintCodeAndSpringsFromTheBoundaryConditions()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            var column = Member(doc, Ft(5, 5, 0), Ft(5, 5, 10));
            var start = column.GetReference(new AnalyticalModelSelector(column.GetCurve()) { CurveSelector = AnalyticalCurveSelector.StartPoint });
            doc.Create.NewPointBoundaryConditions(start,
                TranslationRotationValue.Fixed, 0, TranslationRotationValue.Fixed, 0, TranslationRotationValue.Fixed, 0,
                TranslationRotationValue.Release, 0, TranslationRotationValue.Release, 0, TranslationRotationValue.Spring, 50);

            var model = Export(ui, "supports");

            var support = (JObject)model["supports"].Single().First;
            Assert.Equal(1, (int)support["node"]);
            Assert.Equal(new[] { 5 * 0.3048, 5 * 0.3048, 0 }, Xyz(model["nodes"]["1"]), new ToleranceComparer(1e-9));
            Assert.Equal("FFFRRS", (string)support["restraint_code"]);
            Assert.Equal(50, (double)support["rz"]);
            Assert.Equal(0, (double)support["tx"]);
        }

        [Fact]
        public void ALineLoadOverSeveralMembersIsWrittenOnEachOfThem()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            Member(doc, Ft(0, 0, 0), Ft(10, 0, 0));
            Member(doc, Ft(10, 0, 0), Ft(20, 0, 0));
            Member(doc, Ft(20, 0, 0), Ft(20, 0, 10));
            LineLoad.Create(doc, Ft(0, 0, 0), Ft(20, 0, 0), new XYZ(0, 0, -1000), null, null, null);

            var model = Export(ui, "spanning");

            var loads = model["distributed_loads"].Children<JProperty>().Select(p => p.Value).ToList();
            Assert.Equal(new[] { 1, 2 }, loads.Select(l => (int)l["member"]));
            Assert.All(loads, l =>
            {
                Assert.Equal(0, (double)l["position_A"]);
                Assert.Equal(100, (double)l["position_B"]);
                Assert.Equal(-1, (double)l["z_mag_A"], 9);
            });
        }

        [Fact]
        public void PlatesComeFromFloorsAndWallsWithTheirOpeningsAndNotFromWarpedOutlines()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).First();
            var association = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            Element Floor(params XYZ[] outline)
            {
                var flat = Loop(outline.Select(p => new XYZ(p.X, p.Y, 10)).ToArray());
                var floor = Autodesk.Revit.DB.Floor.Create(doc, new List<CurveLoop> { flat }, Autodesk.Revit.DB.Floor.GetDefaultFloorType(doc, false), level.Id, true, null, 0);
                var panel = AnalyticalPanel.Create(doc, flat);
                panel.outerContour = Loop(outline);
                association.AddAssociation(panel.Id, floor.Id);
                return floor;
            }
            Floor(Ft(0, 0, 10), Ft(10, 0, 10), Ft(10, 10, 10), Ft(0, 10, 10));
            // One corner 1 ft above the plane of the other three.
            Floor(Ft(20, 0, 10), Ft(30, 0, 10), Ft(30, 10, 11), Ft(20, 10, 10));
            var wall = Wall.Create(doc, Line.CreateBound(Ft(0, 20, 0), Ft(10, 20, 0)), doc.GetDefaultElementTypeId(ElementTypeGroup.WallType), level.Id, 10, 0, false, true);
            var wallPanel = AnalyticalPanel.Create(doc, Loop(Ft(0, 20, 0), Ft(10, 20, 0), Ft(10, 20, 10), Ft(0, 20, 10)));
            AnalyticalOpening.Create(doc, Loop(Ft(4, 20, 2), Ft(6, 20, 2), Ft(6, 20, 5), Ft(4, 20, 5)), wallPanel.Id);
            association.AddAssociation(wallPanel.Id, wall.Id);

            var model = Export(ui, "plates");

            var plates = model["plates"].Children<JProperty>().Select(p => p.Value).ToList();
            Assert.Equal(new[] { "wall", "floor" }, plates.Select(p => (string)p["name"]));
            var nodes = (JObject)model["nodes"];
            double[] At(string id) => Xyz(nodes[id]).Select(c => System.Math.Round(c / 0.3048, 6)).ToArray();
            var wallPlate = plates[0];
            Assert.Equal(new[] { new[] { 0.0, 20, 0 }, new[] { 10.0, 20, 0 }, new[] { 10.0, 20, 10 }, new[] { 0.0, 20, 10 } },
                ((string)wallPlate["nodes"]).Split(',').Select(At));
            Assert.Equal(new[] { new[] { 4.0, 20, 2 }, new[] { 6.0, 20, 2 }, new[] { 6.0, 20, 5 }, new[] { 4.0, 20, 5 } },
                ((string)wallPlate["holes"].Single()).Split(',').Select(At));
            Assert.Equal(200, (double)wallPlate["thickness"], 6);
            Assert.Equal(4, ((string)plates[1]["nodes"]).Split(',').Length);
            Assert.Equal(300, (double)plates[1]["thickness"], 6);
        }

        [Fact]
        public void ADocumentWithNothingToExportShowsTheExportErrorFormAndFails()
        {
            var (ui, doc) = NewDocument(UnitSystem.Metric);
            string shown = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.OfType<S3DExportErrorForm>().ToList())
                {
                    shown = string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text));
                    form.Close();
                }
            };
            timer.Start();
            string message = "";
            var path = Path.GetFullPath("empty.json");
            File.Delete(path);

            var result = new ElleTro.RevitCommandExport().Execute(
                new ExternalCommandData { Application = ui, JournalData = new Dictionary<string, string> { ["json"] = path } }, ref message, new ElementSet());
            timer.Stop();

            Assert.Equal(Result.Failed, result);
            Assert.Equal("The document holds no analytical members or plates to export.", message);
            Assert.Contains(message, shown);
            Assert.False(File.Exists(path));
            Assert.All(ui.GetRibbonPanels().Single().GetItems(), item => Assert.True(item.Enabled));
        }

        class ToleranceComparer : IEqualityComparer<double>
        {
            readonly double tolerance;
            public ToleranceComparer(double tolerance) { this.tolerance = tolerance; }
            public bool Equals(double a, double b) => System.Math.Abs(a - b) <= tolerance;
            public int GetHashCode(double value) => 0;
        }
    }
}
