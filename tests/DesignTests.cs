/*
 * Tests for the member design check. Some run the design command on a model brought in by the
 * import command and read the results form and the text notes left in the document; others build
 * the results and error forms straight from a fixed server answer. Modal forms block the test
 * thread, so WhenShown starts WinForms timers that poll the open forms from inside the dialog's
 * message loop, act on the form once and close it. Each test that drives the results form chooses
 * exactly one of the forms it expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using NorteTec.Forms;
using NorteTec.Util;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace SeldeZa.Tests
{
    /// <summary>
    /// The class joins the "S3D API server" collection, so xUnit runs it serially with any other
    /// class in that collection.
    /// </summary>
    [Collection("S3D API server")]
    public class DesignTests
    {
        // Two steel beams in a row at 3 m, 200 x 400 mm: member 1 is 2 m long, member 2 12 m (slender: (L / r) / 200 > 1).
        static JObject TwoBeams(bool supported) => JObject.Parse(@"{
  'settings': { 'units': { 'length': 'm', 'section_length': 'mm', 'force': 'kn', 'pressure': 'kpa' }, 'vertical_axis': 'Z' },
  'gridlines_and_elevations': [ { 'name': 'Roof', 'elevation': 3, 'gridlines': [] } ],
  'nodes': { '1': { 'x': 0, 'y': 0, 'z': 3 }, '2': { 'x': 2, 'y': 0, 'z': 3 }, '3': { 'x': 14, 'y': 0, 'z': 3 } },
  'members': { '1': { 'node_A': 1, 'node_B': 2, 'section_id': 1, 'rotation_angle': 0 }, '2': { 'node_A': 2, 'node_B': 3, 'section_id': 1, 'rotation_angle': 0 } },
  'sections': { '1': { 'name': 'B200x400', 'material_id': 1, 'area': 80000, 'Iy': 1066666667, 'Iz': 266666667, 'J': 731000000,
    'aux': { 'polygons': [ { 'shape': 'rectangle', 'dimensions': { 'b': { 'value': 200 }, 'h': { 'value': 400 } },
      'points_centroid_shifted': [ [ -100, -200, 'regular' ], [ 100, -200, 'regular' ], [ 100, 200, 'regular' ], [ -100, 200, 'regular' ] ] } ] } } },
  'materials': { '1': { 'name': 'Structural Steel', 'class': 'steel', 'density': 7850, 'elasticity_modulus': 200000, 'poissons_ratio': 0.27 } },
  'supports': " + (supported ? "{ '1': { 'node': 1, 'restraint_code': 'FFFFFF' } }" : "{ }") + @",
  'plates': { }, 'point_loads': { }, 'distributed_loads': { }
}");

        /// <summary>A Revit session with the model imported by the import command.</summary>
        static UIApplication Imported(JObject model)
        {
            // A fresh folder per call, so two imports never share or overwrite a zip.
            var folder = Path.Combine(Path.GetTempPath(), "design-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The import command is given a zip path under the "zip" journal key, and the zip
            // holds a single entry, beams.json, with the model text.
            var zip = Path.Combine(folder, "beams.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("beams.json").Open()))
                writer.Write(model.ToString());
            // The assertion fails the test at once if the import reports failure, so the design
            // tests never run on a half-imported model.
            var uiApplication = RevitHost.Program.Start();
            Assert.True(RevitHost.Program.Run(uiApplication, "RevitCommandImport", new Dictionary<string, string> { ["zip"] = zip }));
            return uiApplication;
        }

        /// <summary>
        /// Picks the design code and the property whose ratio is written on the members. The third
        /// test shows that without a code the input form asks for one.
        /// </summary>
        static readonly Dictionary<string, string> Journal = new Dictionary<string, string> { ["code"] = "AISC_360-16_LRFD", ["property"] = "Combined Axial & Moment" };

        [Fact]
        public void DesignCommandShowsTheRatiosAndTagsThemOnTheMembers()
        {
            // The supported two-beam model. Member 2 is slender: with Iz 266666667 mm⁴ and area
            // 80000 mm², r is about 57.7 mm, so 12000 / 57.7 ≈ 208 and 208 / 200 > 1. Member 1
            // gives 2000 / 57.7 ≈ 34.6, well under.
            var uiApplication = Imported(TwoBeams(true));
            List<string[]> shown = null;
            bool succeeded;
            // Run blocks until the results form closes; the timer reads the grid while it is still
            // shown.
            using (WhenShown<S3DDesignResultsForm>(f => shown = Rows(Grid(f))))
                succeeded = RevitHost.Program.Run(uiApplication, "RevitCommandDesign", Journal);

            // Column 7 is Slenderness and 9 is Status. Sorting by slenderness puts the short beam
            // first, whatever order the rows came in.
            Assert.True(succeeded);
            // one row a member, the short beam passing, the slender one failing
            Assert.Equal(new[] { "Pass", "Fail" }, shown.OrderBy(r => double.Parse(r[7])).Select(r => r[9]));
            // Tags are told apart from other text notes by their type name prefix and sorted by X,
            // so the first tag is member 1's.
            var doc = uiApplication.ActiveUIDocument.Document;
            List<TextNote> Tags() => new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>()
                .Where(t => t.TextNoteType.Name.StartsWith("SeldeZaDesignNote")).OrderBy(t => t.Coord.X).ToList();
            var tags = Tags();
            // each member's ratio for the property picked at its middle: 1 m and 8 m along X, 3 m up
            Assert.Equal(new[] { 1 / 0.3048, 8 / 0.3048 }, tags.Select(t => Math.Round(t.Coord.X, 6)), new Tolerance());
            Assert.All(tags, t => Assert.Equal(3 / 0.3048, t.Coord.Z, 6));
            // Column 6 is "Combined Axial & Moment", the property in Journal. Each tag's text must
            // equal its member's grid value, in the same slenderness order as the tags' X order.
            var combined = shown.OrderBy(r => double.Parse(r[7])).Select(r => r[6]).ToArray();
            Assert.Equal(combined, tags.Select(t => t.Text));

            // a second check replaces the tags rather than adding to them; a ratio of 1 or more is red, a smaller one blue
            using (WhenShown<S3DDesignResultsForm>(f => { }))
                RevitHost.Program.Run(uiApplication, "RevitCommandDesign", new Dictionary<string, string> { ["code"] = "AISC_360-16_LRFD", ["property"] = "Slenderness" });
            // Two notes after two runs: the second run removed the first run's tags.
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Count());
            // Revit's LINE_COLOR integer holds red in the low byte and blue in bits 16 to 23. So
            // 255 << 16 is blue, for the short member whose slenderness is under 1, and 255 is
            // red, for the slender one.
            Assert.Equal(new[] { 255 << 16, 255 }, Tags().Select(t => t.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).AsInteger()));
        }

        [Fact]
        public void AFailedCheckShowsTheMessageInTheErrorForm()
        {
            // No supports, so the check fails with an instability message.
            var uiApplication = Imported(TwoBeams(false));
            string shown = null, button = null;
            // The command is executed directly, not through Run, to get at both the Result and the
            // message it sets.
            var command = new ElleTro.RevitCommandDesign();
            var data = new ExternalCommandData { Application = uiApplication, JournalData = Journal };
            string message = "";
            Result result;
            using (WhenShown<S3DDesignErrorForm>(f => { shown = f.Controls.OfType<LinkLabel>().Single().Text; button = f.Controls.OfType<Button>().SingleOrDefault()?.Text; }))
                result = command.Execute(data, ref message, new ElementSet());

            Assert.Equal(Result.Failed, result);
            Assert.StartsWith("The model is unstable: it has no supports", message);
            // The form shows the message with each comma turned into a line break.
            Assert.StartsWith(message.Replace(",", Environment.NewLine), shown);
            Assert.Equal("OK", button);
            // A failed check leaves no tags behind.
            Assert.Empty(new FilteredElementCollector(uiApplication.ActiveUIDocument.Document).OfClass(typeof(TextNote)));
        }

        [Fact]
        public void ACheckWithNoDesignCodePickedIsRefusedAndShownInTheErrorForm()
        {
            // The journal carries an empty property and no code, so the input form is shown.
            var uiApplication = Imported(TwoBeams(true));
            string shown = null;
            bool asked = false, succeeded;
            // The user closes S3DDesignInputForm without picking a design code (and closes the results, were they shown).
            using (WhenShown<S3DDesignInputForm>(f => asked = true))
            using (WhenShown<S3DDesignErrorForm>(f => shown = f.Controls.OfType<LinkLabel>().Single().Text))
            using (WhenShown<S3DDesignResultsForm>(f => { }))
                succeeded = RevitHost.Program.Run(uiApplication, "RevitCommandDesign", new Dictionary<string, string> { ["property"] = "" });

            Assert.True(asked);
            Assert.False(succeeded);
            Assert.StartsWith("No design code", shown);
            Assert.Empty(new FilteredElementCollector(uiApplication.ActiveUIDocument.Document).OfClass(typeof(TextNote)));
        }

        /// <summary>
        /// Compares doubles within 1e-6. GetHashCode returns a constant so that values counted as
        /// equal never hash apart.
        /// </summary>
        class Tolerance : IEqualityComparer<double>
        {
            /// <summary>
            /// Strict: a difference of exactly 1e-6 is not equal.
            /// </summary>
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-6;
            public int GetHashCode(double a) => 0;
        }

        // The data of an S3D.design.member.check answer: ratios by check and member second, report links sixth.
        // Member 1 passes, 2 fails on moment_z and combined, 3 sits at 1.0 on displacement with no axial check.
        static JObject Results() => JObject.Parse(@"{
            'design_code': 'AISC_360-16_LRFD',
            'summary': {
                'axial':        { '1': 0.2, '2': 0.3,  '3': 'Not Required' },
                'moment_z':     { '1': 0.5, '2': 1.25, '3': 0.4 },
                'moment_y':     { '1': 0.1, '2': 0.1,  '3': 0.1 },
                'shear_z':      { '1': 0.1, '2': 0.1,  '3': 0.1 },
                'shear_y':      { '1': 0.1, '2': 0.1,  '3': 0.1 },
                'combined':     { '1': 0.8, '2': 1.65, '3': 0.5 },
                'slender':      { '1': 0.3, '2': 0.3,  '3': 0.3 },
                'displacement': { '1': 0.2, '2': 0.2,  '3': 1.0 } },
            'failed_members': [ '2' ],
            'passed_members': [ '1', '3' ],
            'max_ratios': { '1': 0.8, '2': 1.65, '3': 1.0 },
            'reports': { '1': { 'pdf_download_link': 'http://127.0.0.1:9/r/1' },
                         '2': { 'pdf_download_link': 'http://127.0.0.1:9/r/2' },
                         '3': { 'pdf_download_link': 'http://127.0.0.1:9/r/3' } } }");

        /// <summary>
        /// Plays the user of the modal forms shown on this thread: acts once on the first form of type T shown,
        /// then closes it; closes the message boxes shown meanwhile (from a second timer, as the first is busy).
        /// </summary>
        static IDisposable WhenShown<T>(Action<T> act) where T : Form
        {
            // Disposing the container disposes both timers, which stops them, at the end of the
            // using block.
            var timers = new System.ComponentModel.Container();
            var forms = new Timer { Interval = 100 };
            var boxes = new Timer { Interval = 100 };
            timers.Add(forms);
            timers.Add(boxes);
            // Set before act runs, so a tick that fires while act is still running cannot pick the
            // same form up again.
            bool done = false;
            forms.Tick += (s, e) =>
            {
                // Only visible forms count, which skips a form constructed but not yet shown by
                // ShowDialog.
                if (!done && Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible) is T form)
                {
                    done = true;
                    act(form);
                    // Closing ends the ShowDialog loop, which returns control to the test.
                    form.Close();
                }
            };
            boxes.Tick += (s, e) =>
            {
                // Matched by the type name string. ToList copies the list first, because closing a
                // form changes Application.OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    box.Close();
            };
            forms.Start();
            boxes.Start();
            return timers;
        }

        /// <summary>
        /// Searches child controls at every depth. Single throws unless exactly one control has
        /// that name.
        /// </summary>
        static DataGridView Grid(Form form) => (DataGridView)form.Controls.Find("mesDesRatDataGrid", true).Single();

        /// <summary>
        /// Skips the blank new-row placeholder. Empty cells map to null rather than an empty
        /// string.
        /// </summary>
        static List<string[]> Rows(DataGridView grid) => grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
            .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray()).ToList();

        [Fact]
        public void GetRatioListFailsAMemberWithARatioOverOne()
        {
            // The static parser alone, with no forms: it turns the answer into column headers, row
            // cells, report links and each member's largest ratio.
            DesignDisplayUtil.GetRatioList(Results(), out List<string> columns, out List<string[]> rows,
                out Dictionary<string, string> reports, out Dictionary<string, double> maxRatios);

            Assert.Equal(new[] { "Member ID(s)", "Axial", "Moment Z", "Moment Y", "Shear Z", "Shear Y",
                "Combined Axial & Moment", "Slenderness", "Displacement", "Status", "Report" }, columns);
            // Member 3 sits at exactly 1.0 and still passes, while member 2 at 1.25 and 1.65
            // fails.
            Assert.Equal(new[] { "Pass", "Fail", "Pass" }, rows.Select(r => r[9]));
            Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r[0]));
            // The Report cell shows "Download-" plus the member ID, and the link itself goes into
            // reports.
            Assert.Equal("Download-2", rows[1][10]);
            Assert.Equal("http://127.0.0.1:9/r/2", reports["2"]);
            Assert.Equal(1.65, maxRatios["2"]);
            Assert.Equal(1.0, maxRatios["3"]);

            // a code that checks axial tension and compression apart: the larger of the two counts
            JObject split = Results();
            // The whole summary is replaced, so only the two axial checks remain for member 1.
            split["summary"] = JObject.Parse("{ 'axial_tension': { '1': 1.2, '2': 0.1, '3': 0.1 }, 'axial_compression': { '1': 0.3, '2': 0.1, '3': 0.1 } }");
            DesignDisplayUtil.GetRatioList(split, out columns, out rows, out reports, out maxRatios);
            // 1.2 is the larger of tension 1.2 and compression 0.3. Their sum, 1.5, would have
            // failed this assertion.
            Assert.Equal(1.2, maxRatios["1"]);
        }

        [Fact]
        public void StatusFilterShowsTheRowsOfThatStatus()
        {
            var seen = new Dictionary<string, string[]>();
            // The form is built here from the fixed answer, so no server or document is needed.
            // Its third argument is the model path that the Excel download uses.
            using (var form = new S3DDesignResultsForm(Results(), null, "/tmp/x.rvt"))
            using (WhenShown<S3DDesignResultsForm>(f =>
            {
                var status = (TextBox)f.Controls.Find("Status", true).Single();
                foreach (string text in new[] { "Fail", "Pass", "" })
                {
                    // Setting Text filters the grid straight away, so the rows can be read back in
                    // the same tick. An empty status shows every row.
                    status.Text = text;
                    seen[text] = Rows(Grid(f)).Select(r => r[0]).ToArray();
                }
            }))
                form.ShowDialog();

            Assert.Equal(new[] { "2" }, seen["Fail"]);
            Assert.Equal(new[] { "1", "3" }, seen["Pass"]);
            Assert.Equal(new[] { "1", "2", "3" }, seen[""]);
        }

        [Fact]
        public void DownloadWritesTheTableToAnExcelFile()
        {
            // A fresh folder, so the single xlsx file found later can only be this test's.
            string dir = Path.Combine(Path.GetTempPath(), "design-xlsx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string rvt = Path.Combine(dir, "model.rvt");
            List<string[]> shown = null;
            using (var form = new S3DDesignResultsForm(Results(), null, rvt))
            using (WhenShown<S3DDesignResultsForm>(f =>
            {
                shown = Rows(Grid(f));
                FindButton(f, "Download").PerformClick();
            }))
                form.ShowDialog();

            // The workbook is written beside the model file, named after it with a suffix. Single
            // fails if none or several were written.
            string xlsx = Directory.GetFiles(dir, "model_SeldeZa_MemberDesignReport_*.xlsx").Single();
            using (var wb = new XLWorkbook(xlsx))
            {
                var sheet = wb.Worksheet("Member Design Ratios");
                // Reads columns 1 to 11, the 11 headers from GetRatioList, of each used row.
                var rows = sheet.RowsUsed().Select(r => r.Cells(1, 11).Select(c => c.GetString()).ToArray()).ToList();
                Assert.Equal("Member ID(s)", rows[0][0]);
                Assert.Equal("Status", rows[0][9]);
                // Every data row below the header must match the grid row for row, joined cell by
                // cell.
                Assert.Equal(shown.Select(r => string.Join("|", r)), rows.Skip(1).Select(r => string.Join("|", r)));
            }
        }

        /// <summary>
        /// Depth first: a control that is a Button with that text wins, otherwise its children are
        /// searched. FirstOrDefault stops at the first hit and returns null when nothing matches.
        /// </summary>
        static Button FindButton(Control parent, string text) => parent.Controls.Cast<Control>()
            .Select(c => c as Button != null && c.Text == text ? (Button)c : FindButton(c, text)).FirstOrDefault(b => b != null);
    }
}
