/*
 * Integration tests that run the add-in's import and analysis commands in a Revit host against a
 * local S3D API server process, and that also call the local client and the result-table utilities
 * directly. ApiServer is shared by every class in the "S3D API server" collection: it reads the
 * URL from settings.json and starts the server executable under mono only if nothing already
 * listens on that port. Frame tests build a small model as JSON, zip it as an export, then import
 * and analyse it, checking the results file, the text notes and the drawn mesh. Client tests post
 * models themselves and count the rows of the tables built from the returned results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElleTro.Models;
using Newtonsoft.Json.Linq;
using NorteTec.Services;
using NorteTec.Util;
using SkyCivAPI.Models;
using Xunit;

namespace SeldeZa.Tests
{
    /// <summary>The S3D API stand-in on the port that settings.json names, started unless it already runs.</summary>
    public class ApiServer : IDisposable
    {
        /// <summary>
        /// Stays null when a server was already listening, so Dispose leaves that server running.
        /// </summary>
        readonly Process process;

        public ApiServer()
        {
            // Reads settings.json from the working directory. A URL without an explicit port gives
            // the scheme's default port through Uri.Port.
            Url = (string)JObject.Parse(File.ReadAllText("settings.json"))["api_url"];
            int port = new Uri(Url).Port;
            // A server that already accepts connections is reused and not owned by this fixture.
            if (Listening(port)) return;
            // The port is passed as the server's only argument, so it listens where settings.json
            // points.
            process = Process.Start(new ProcessStartInfo("mono", "SkyCivServer.exe " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // The output is read and dropped so that the redirected stdout pipe cannot fill up and
            // block the server's console writes.
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            // Polls up to 100 times with 200 ms pauses, about 20 s. If the port never opens, the
            // constructor still returns, and the first request fails instead.
            for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(200);
        }

        public string Url { get; }

        /// <summary>
        /// A completed TCP connect on loopback counts as listening. A refused connection raises
        /// SocketException and gives false.
        /// </summary>
        static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient()) { client.Connect("127.0.0.1", port); return true; }
            }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            // Kills only a server that this fixture started. With process null, neither line does
            // anything.
            if (process != null && !process.HasExited) process.Kill();
            process?.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit builds one ApiServer for all classes in this collection and disposes it after the last
    /// of them. Classes in one collection also do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("S3D API server")]
    public class ApiServerCollection : ICollectionFixture<ApiServer> { }

    [Collection("S3D API server")]
    public class AnalysisTests
    {
        readonly ApiServer server;

        public AnalysisTests(ApiServer server) { this.server = server; }

        /// <summary>Two beams at 3 m fixed at node 1 (or not supported), two floor plates side by side, node loads; as an S3D export (.zip).</summary>
        static string FrameZip(string name, bool supported, string secondPlate = "4,3,5,6")
        {
            // Nodes 1–4 form a 4 × 5 m square at z = 3, and nodes 4, 3, 5, 6 form the square
            // beside it in Y. Only member 1 (node 1 to 2, along X) and member 2 (node 2 to 3,
            // along Y) are framed. Loads of −10 kN at node 2 and −5 kN at node 3 act in Z, the
            // vertical axis.
            var model = JObject.Parse(@"{
                settings: { units: { length: 'm', section_length: 'mm', force: 'kn', pressure: 'kpa' }, vertical_axis: 'Z' },
                gridlines_and_elevations: [ { name: 'L3', elevation: 3, gridlines: [] } ],
                nodes: { '1': { x: 0, y: 0, z: 3 }, '2': { x: 4, y: 0, z: 3 }, '3': { x: 4, y: 5, z: 3 }, '4': { x: 0, y: 5, z: 3 }, '5': { x: 4, y: 10, z: 3 }, '6': { x: 0, y: 10, z: 3 } },
                members: { '1': { node_A: 1, node_B: 2, section_id: 1, rotation_angle: 0 }, '2': { node_A: 2, node_B: 3, section_id: 1, rotation_angle: 0 } },
                sections: { '1': { name: 'R200x400', material_id: 1, area: 80000, Iy: 1.0667e9, Iz: 2.667e8, J: 7.3e8, aux: { polygons: [ {
                    shape: 'rectangle', dimensions: { b: { value: 200 }, h: { value: 400 } },
                    points_centroid_shifted: [ [ -100, -200, 'regular' ], [ 100, -200, 'regular' ], [ 100, 200, 'regular' ], [ -100, 200, 'regular' ] ] } ] } } },
                materials: { '1': { name: 'Structural Steel', class: 'steel' } },
                supports: { '1': { node: 1, restraint_code: 'FFFFFF' } },
                plates: { '1': { nodes: '1,2,3,4', thickness: 200, material_id: 1, offset: 0 }, '2': { nodes: '4,3,5,6', thickness: 200, material_id: 1, offset: 0 } },
                point_loads: { '1': { type: 'n', node: 2, x_mag: 0, y_mag: 0, z_mag: -10 }, '2': { type: 'n', node: 3, x_mag: 0, y_mag: 0, z_mag: -5 } },
                distributed_loads: { } }");
            // With supports emptied, the solve is expected to fail as unstable, which the
            // error-form test checks.
            if (!supported) model["supports"] = new JObject();
            // Passing three node ids, such as "4,3,5", turns the second plate into a triangle.
            model["plates"]["2"]["nodes"] = secondPlate;
            // A fresh temp folder per call keeps each run's output apart. The tests read results
            // from a folder named after the zip, beside it.
            var folder = Path.Combine(Path.GetTempPath(), "analysis-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var zip = Path.Combine(folder, name + ".zip");
            // The archive holds one entry, <name>.json. Both usings close before the path is
            // returned, so the zip is complete on disk.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(name + ".json").Open()))
                writer.Write(model.ToString());
            return zip;
        }

        /// <summary>Runs the action; the forms it shows are read and closed, as a user closes them.</summary>
        static List<string> ClosingForms(Action action)
        {
            // One line per form: its type name, then the texts of its controls joined by " | ".
            // The error test matches on this.
            var shown = new List<string>();
            // A Windows Forms timer ticks through the UI thread's message loop. It fires only
            // while the action pumps messages, such as while a modal form is open, so forms are
            // read and closed from inside the action.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // OpenForms is copied first because closing a form changes that collection
                    // during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown.Add(form.GetType().Name + ": " + string.Join(" | ", form.Controls.Cast<Control>().Select(c => c.Text)));
                        form.Close();
                    }
                };
                timer.Start();
                // The timer is disposed on leaving the using block, so a form shown after the
                // action returns is not caught.
                action();
            }
            return shown;
        }

        static (bool succeeded, UIApplication app, List<string> forms) ImportAndAnalyse(string zip)
        {
            var app = RevitHost.Program.Start();
            // The import must succeed before analysis runs; its only argument names the zip to
            // read.
            Assert.True(RevitHost.Program.Run(app, "RevitCommandImport", new Dictionary<string, string> { ["zip"] = zip }));
            bool succeeded = false;
            // succeeded is set inside the lambda and read only after ClosingForms has returned.
            var forms = ClosingForms(() => succeeded = RevitHost.Program.Run(app, "RevitCommandAnalysis", new Dictionary<string, string>()));
            return (succeeded, app, forms);
        }

        static List<TextNote> Tags(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>().ToList();

        [Fact]
        public void AnalysisCommandWritesTheResultsBesideTheDocumentTagsNodesAndMembersAndDrawsTheMesh()
        {
            var zip = FrameZip("frame", true);

            var (succeeded, app, forms) = ImportAndAnalyse(zip);

            Assert.True(succeeded);
            Assert.Empty(forms);
            Assert.All(app.GetRibbonPanels().Single().GetItems(), item => Assert.True(item.Enabled));
            var results = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(zip), "frame", "frame_results.json")));
            // node 2 moves by its 10 kN load times its 4 m from the support (the stand-in's plain rule)
            JToken nodeLoads = results.Values().Single(c => (string)c["name"] == "LG");
            // −10 kN × 4 m gives −40, compared to two decimal places. Single fails unless exactly
            // one case is named LG.
            Assert.Equal(-40, (double)nodeLoads["member_displacements"]["displacement_z"]["1"]["100.0"], 2);

            Document doc = app.ActiveUIDocument.Document;
            List<TextNote> tags = Tags(doc);
            // Every tag must belong to the active view, so none is placed outside it.
            Assert.All(tags, t => Assert.Equal(doc.ActiveView.Id, t.OwnerViewId));
            // 255 << 16 is 16711680, compared with the line colour of the first tag's text type.
            Assert.Equal(255 << 16, tags[0].TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).AsInteger());
            // Feet per metre. Revit lengths are in feet, so metre coordinates are scaled by 1 /
            // 0.3048 ≈ 3.2808.
            const double m = 1 / 0.3048;
            // the six nodes where they are, by their ids (two plates share nodes 3 and 4); the two members at their middles
            Assert.Equal(6 + 2, tags.Count);
            Assert.Contains(tags, t => t.Coord.IsAlmostEqualTo(new XYZ(4 * m, 5 * m, 3 * m)));
            // Member 1 runs from (0, 0) to (4, 0), so its tag sits at x = 2. Member 2 runs from
            // (4, 0) to (4, 5), so its tag sits at y = 2.5.
            Assert.Contains(tags, t => t.Coord.IsAlmostEqualTo(new XYZ(2 * m, 0, 3 * m)));
            Assert.Contains(tags, t => t.Coord.IsAlmostEqualTo(new XYZ(4 * m, 2.5 * m, 3 * m)));

            // the meshed plates (one mesh element each) as one tessellated direct shape, its lines cyan in the view
            DirectShape mesh = new FilteredElementCollector(doc).OfClass(typeof(DirectShape)).Cast<DirectShape>().Single();
            Mesh triangles = (Mesh)mesh.get_Geometry(new Options()).Single();
            // Two quadrilateral plates, two triangles each.
            Assert.Equal(2 * 2, triangles.NumTriangles);
            // Node 6 at (0, 10, 3) m lies only on the second plate, so the mesh covers both
            // plates. The tolerance is 1e-3 ft.
            Assert.Contains(triangles.Vertices, v => v.DistanceTo(new XYZ(0, 10 * m, 3 * m)) < 1e-3);
            Color lines = doc.ActiveView.GetElementOverrides(mesh.Id).ProjectionLineColor;
            // Cyan is (0, 255, 255); the tuple comparison checks all three channels at once.
            Assert.Equal((0, 255, 255), (lines.Red, lines.Green, lines.Blue));
        }

        /// <summary>
        /// Single fails unless the analysis left exactly one direct shape. This is how repeated
        /// runs are shown to replace the earlier shape.
        /// </summary>
        static Mesh Drawn(Document doc) => (Mesh)new FilteredElementCollector(doc).OfClass(typeof(DirectShape)).Cast<DirectShape>().Single().get_Geometry(new Options()).Single();

        [Fact]
        public void PlatesShownMeshedThenUnmeshedReplaceTheShapeDrawnBefore_ATriangularPlateAmongThem()
        {
            var zip = FrameZip("triangle", true, "4,3,5");
            // The visibility settings are static and shared across tests, so the list is saved
            // here and restored in finally. The mesh id list is emptied before the run.
            List<string> shown = VisibilitySettings.VisibilityList;
            VisibilitySettings.MeshElementIdList.Clear();
            try
            {
                var (succeeded, app, _) = ImportAndAnalyse(zip);

                Assert.True(succeeded);
                Document doc = app.ActiveUIDocument.Document;
                // the square's mesh element as two triangles, the triangle's as one
                Mesh mesh = Drawn(doc);
                // Square plate 1 gives 2 triangles and triangular plate 2 gives 1, so 3 in all.
                Assert.Equal(3, mesh.NumTriangles);
                Assert.DoesNotContain(null, mesh.Vertices);

                // unmeshed, twice: one shape in place of the mesh, a face for each plate (none reaching across both)
                VisibilitySettings.VisibilityList = new List<string> { "Nodes", "Members" };
                bool again = false;
                // The second run checks that the shape is replaced, not added. The && skips the
                // second run if the first fails.
                ClosingForms(() => again = RevitHost.Program.Run(app, "RevitCommandAnalysis", new Dictionary<string, string>())
                    && RevitHost.Program.Run(app, "RevitCommandAnalysis", new Dictionary<string, string>()));
                Assert.True(again);
                mesh = Drawn(doc);
                Assert.Equal(3, mesh.NumTriangles);
                // Each triple of vertices is one triangle. Its Y extent must stay within one
                // plate's 5 m depth (5 / 0.3048 ft plus tolerance), so no triangle spans from y =
                // 0 to y = 10.
                Assert.All(Enumerable.Range(0, 3), t => Assert.InRange(mesh.Vertices.Skip(3 * t).Take(3).Max(v => v.Y) - mesh.Vertices.Skip(3 * t).Take(3).Min(v => v.Y), 0, 5 / 0.3048 + 1e-3));
            }
            finally
            {
                // Restores the shared list even when an assertion failed.
                VisibilitySettings.VisibilityList = shown;
            }
        }

        [Fact]
        public void AFailedSolveShowsItsMessageInTheAnalysisErrorForm()
        {
            var zip = FrameZip("unstable", false);

            var (succeeded, app, forms) = ImportAndAnalyse(zip);

            // The command reports failure and exactly one form is shown.
            Assert.False(succeeded);
            string form = Assert.Single(forms);
            // The form's controls in order: the fixed label, the server's message, then the OK
            // button.
            Assert.StartsWith("S3DAnalysisErrorForm: Analysis has failed due to below errors | The model is unstable: it has no supports", form);
            Assert.EndsWith(" | OK", form);
            // A failed solve leaves no results file and no tags, and the ribbon buttons are
            // enabled again.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(zip), "unstable", "unstable_results.json")));
            Assert.Empty(Tags(app.ActiveUIDocument.Document));
            Assert.All(app.GetRibbonPanels().Single().GetItems(), item => Assert.True(item.Enabled));
        }

        [Fact]
        public void ARequestWithoutCredentialsIsRefused()
        {
            // The client is called directly here, without the Revit host.
            var client = new SkyCivLocalClient(server.Url);
            var model = new JObject { ["nodes"] = new JObject { ["1"] = new JObject { ["x"] = 0, ["y"] = 0, ["z"] = 0 } } };
            // Empty username and key make the server refuse before any function runs, so no
            // session id comes back.
            var request = client.GenerateAnalysisRequestObject(new APIInputData { UserName = "", Key = "", JsonModel = model.ToString(), AnalysisType = "linear" });

            // The task is waited on synchronously through .Result.
            SkyCivAPIResponse response = client.PostForAnalysis(request, 1).Result;

            // Status arrives as a string, and "1" means failure.
            Assert.Equal("1", response.Status);
            Assert.Contains("username", response.Msg);
            Assert.Null(response.LastSessionId);
        }

        // Two members in a row along X, fixed at node 1, 10 kN down at node 3.
        static JObject BeamModel() => JObject.Parse(@"{
            settings: { units: { length: 'm', section_length: 'mm', force: 'kN' }, vertical_axis: 'Y' },
            nodes: { '1': { x: 0, y: 0, z: 0 }, '2': { x: 4, y: 0, z: 0 }, '3': { x: 8, y: 0, z: 0 } },
            members: { '1': { node_A: 1, node_B: 2, section_id: 1 }, '2': { node_A: 2, node_B: 3, section_id: 1 } },
            supports: { '1': { node: 1, restraint_code: 'FFFFFF' } },
            point_loads: { '1': { type: 'n', node: 3, x_mag: 0, y_mag: -10, z_mag: 0, load_group: 'LG' } } }");

        [Fact]
        public void NodalDisplacementsFromTheResults_TableListsBothEndsOfEachMember_NodeUtilMapsThemToNodes()
        {
            var client = new SkyCivLocalClient(server.Url);
            var request = client.GenerateAnalysisRequestObject(new APIInputData { UserName = "u", Key = "k", JsonModel = BeamModel().ToString(), AnalysisType = "linear" });
            SkyCivAPIResponse response = client.PostForAnalysis(request, 1).Result;
            Assert.Equal("0", response.Status);
            JObject results = JObject.Parse(response.ResponseData);
            // First throws if the response's function list has no S3D.model.get entry. Its data is
            // the model the server holds.
            JObject model = (JObject)response.RespJsonObject["functions"].First(f => (string)f["function"] == "S3D.model.get")["data"];

            // Rows are one per member end: member 1 gives nodes 1 and 2, and member 2 gives nodes
            // 2 and 3, so node 2 appears twice.
            DataTable table = NodeDisplayUtil.GetNodalDisplacementsTable(NodeDisplayUtil.GetMemberNodeMapping(model), results);

            // node 3 moves by its load times its distance from the support: -10 * 8 in Y
            var rows = table.Rows.Cast<DataRow>().Select(r => $"{r[0]} {r[1]} {r[2]} {r[3]} {r[4]} {r[5]}").ToList();
            // Each row reads: load group, member, node, then X, Y and Z displacement. Node 3 is 8
            // m from the support, so −10 × 8 gives −80 in Y.
            Assert.Equal(new[] { "LG 1 1 0 0 0", "LG 1 2 0 0 0", "LG 2 2 0 0 0", "LG 2 3 0 -80 0" }, rows);

            // the same displacements by node position (Revit's feet: the model is metric)
            ElleTro.RevitCommandExport.unit_system = "METRIC";
            Dictionary<XYZ, double> byNode = NodeUtil.GetNodalDisplacements("Y Displacements", results, model);
            // Node 2, listed twice in the table, becomes a single key, so there are three nodes.
            Assert.Equal(3, byNode.Count);
            Assert.Equal(-80, byNode.Single(kv => kv.Key.IsAlmostEqualTo(new XYZ(8 / 0.3048, 0, 0))).Value);
        }

        [Fact]
        public void PlateResultTablesHoldEveryPlateOfEachLoadCase()
        {
            var client = new SkyCivLocalClient(server.Url);
            (JObject results, JObject model) Solve(JObject json)
            {
                var request = client.GenerateAnalysisRequestObject(new APIInputData { UserName = "u", Key = "k", JsonModel = json.ToString(), AnalysisType = "linear", PlatesIncluded = true });
                SkyCivAPIResponse response = client.PostForAnalysis(request, 1).Result;
                return (JObject.Parse(response.ResponseData), (JObject)response.RespJsonObject["functions"].First(f => (string)f["function"] == "S3D.model.get")["data"]);
            }
            // twelve plates in a row, fixed at node 1; the stand-in meshes each plate as one element
            var strip = JObject.Parse(@"{ settings: { units: { length: 'm', section_length: 'mm', force: 'kN' }, vertical_axis: 'Z' },
                nodes: { '1': { x: 0, y: 0, z: 0 }, '2': { x: 0, y: 1, z: 0 } }, plates: { }, materials: { '1': { name: 'Concrete', class: 'concrete' } },
                supports: { '1': { node: 1, restraint_code: 'FFFFFF' } } }");
            // Plate i uses nodes 2i−1, 2i+1, 2i+2 and 2i. For i = 1 that is 1, 3, 4, 2: the unit
            // square from x = 0 to x = 1. Nodes 2i+1 and 2i+2 sit at x = i.
            for (int i = 1; i <= 12; i++)
            {
                strip["nodes"][(2 * i + 1).ToString()] = new JObject { ["x"] = i, ["y"] = 0, ["z"] = 0 };
                strip["nodes"][(2 * i + 2).ToString()] = new JObject { ["x"] = i, ["y"] = 1, ["z"] = 0 };
                strip["plates"][i.ToString()] = new JObject { ["nodes"] = $"{2 * i - 1},{2 * i + 1},{2 * i + 2},{2 * i}", ["thickness"] = 200, ["material_id"] = 1 };
            }
            var (results, model) = Solve(strip);
            Dictionary<string, string> plates = PlateDisplayUtil.GetParentChildPlateMapping(model);
            // One entry per plate gives twelve.
            Assert.Equal(12, plates.Count);

            // per load case its name row, then a Min and a Max row per plate; four node rows per meshed plate
            int cases = results.Count;
            // 25 rows per case: one name row plus a Min and a Max row for each of the 12 plates (1
            // + 2 × 12).
            Assert.Equal(cases * 25, PlateDisplayUtil.GetPrincStressVonMisesDataTable(null, plates, results).Rows.Count);
            Assert.Equal(cases * 25, PlateDisplayUtil.GetBendingShearStressDataTable(null, plates, results).Rows.Count);
            Assert.Equal(cases * 25, PlateDisplayUtil.GetMembShearForceDataTable(null, plates, results).Rows.Count);
            Assert.Equal(cases * 25, PlateDisplayUtil.GetPlateGlobalMomentsDataTable(null, plates, results).Rows.Count);
            // 48 rows per case: four corner nodes for each of the 12 single-element plates (4 ×
            // 12).
            Assert.Equal(cases * 48, PlateDisplayUtil.GetPlateDisplacementDataTable(null, plates, results).Rows.Count);
            Assert.Equal(cases * 48, PlateDisplayUtil.GetPlateForcesDataTable(null, results).Rows.Count);
            Assert.Equal(cases * 48, PlateDisplayUtil.GetPlateNodalMomentsDataTable(null, results).Rows.Count);

            // a model without plates has no plate table
            var (beamResults, beam) = Solve(BeamModel());
            // Without plates the table method returns null, not an empty table.
            Assert.Null(PlateDisplayUtil.GetPrincStressVonMisesDataTable(null, PlateDisplayUtil.GetParentChildPlateMapping(beam), beamResults));
        }
    }
}
