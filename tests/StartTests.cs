/*
 * Tests that starting the Revit host gives one "SeldeZa" ribbon panel whose items can all be
 * disabled, that the unit factor is meters per foot, and that GroupingUtil picks members parallel
 * to a vector. The grouping tests build their input with Model and either pass it to GroupByVector
 * directly or write its structure to disk for Main.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NorteTec.Util;
using Xunit;

namespace SeldeZa.Tests
{
    public class StartTests
    {
        [Fact]
        public void OnStartupCreatesTheSeldeZaPanel()
        {
            var uiApplication = RevitHost.Program.Start();

            // Single throws unless exactly one ribbon panel exists, so this also checks that
            // startup adds no other panel.
            var panel = uiApplication.GetRibbonPanels().Single();
            Assert.Equal("SeldeZa", panel.Name);
            BaseUtil.ChangeStateAllItmes(uiApplication, false);
            Assert.All(panel.GetItems(), item => Assert.False(item.Enabled));
        }

        [Fact]
        public void GetUnitFactorCompilesAgainstRevitApiAndGivesMetersPerFoot()
        {
            // The factor must match 0.3048 to 9 decimal places.
            Assert.Equal(0.3048, SeldeZaUnitUtil.GetUnitFactor(), 9);
        }

        /// <summary>
        /// Each member gets its own origin node and end node: for the third entry, member 3 joins
        /// node 5 at (0, 0, 0) to node 6 at the given point. The vector is always (0, 0, 1).
        /// </summary>
        static JObject Model(string lengthUnit, params double[][] ends)
        {
            var nodes = new JObject();
            var members = new JObject();
            for (int i = 0; i < ends.Length; i++)
            {
                nodes[(2 * i + 1).ToString()] = new JObject { ["x"] = 0, ["y"] = 0, ["z"] = 0 };
                nodes[(2 * i + 2).ToString()] = new JObject { ["x"] = ends[i][0], ["y"] = ends[i][1], ["z"] = ends[i][2] };
                members[(i + 1).ToString()] = new JObject { ["node_A"] = 2 * i + 1, ["node_B"] = 2 * i + 2 };
            }
            var structure = new JObject
            {
                ["settings"] = new JObject { ["units"] = new JObject { ["length"] = lengthUnit } },
                ["nodes"] = nodes,
                ["members"] = members,
            };
            return new JObject { ["structure"] = structure, ["unfiltered_ids"] = null, ["vector"] = new JArray(0, 0, 1) };
        }

        [Fact]
        public void GroupByVectorPicksTheMembersParallelToTheVector()
        {
            // 1 vertical, 2 vertical downwards, 3 horizontal, 4 sloped at 45 degrees.
            var args = Model("ft", new[] { 0, 0, 3.0 }, new[] { 0, 0, -2.0 }, new[] { 4.0, 0, 0 }, new[] { 1.0, 0, 1.0 });

            // Both vertical members are expected, so pointing with or against the vector does not
            // matter, while the horizontal and sloped ones are left out.
            Assert.Equal(new[] { 1, 2 }, GroupingUtil.GroupByVector(args));
            // Member 1 deleted: the others keep their ids.
            ((JObject)args["structure"]["members"]).Remove("1");
            Assert.Equal(new[] { 2 }, GroupingUtil.GroupByVector(args));
        }

        [Fact]
        public void GroupByVectorWidensTheToleranceForMetricModels()
        {
            // Leans 1.03 degrees off vertical: past the 1 degree angle, inside the metric 0.02 tolerance only.
            var leaning = new[] { 0.018, 0, 0.99984 };

            Assert.Equal(new[] { 1 }, GroupingUtil.GroupByVector(Model("m", leaning)));
            Assert.Empty(GroupingUtil.GroupByVector(Model("ft", leaning)));
        }

        [Fact]
        public void GroupingMainReadsTheModelAtItsPath()
        {
            var folder = Path.Combine("D:", "dev", "code_repo", "api", "nuget", "ConsoleApp1");
            Directory.CreateDirectory(folder);
            // Only the structure is written, without the vector wrapper. Member 1 is vertical and
            // member 2 is horizontal, so Main is expected to print just "1".
            File.WriteAllText(Path.Combine(folder, "model.json"), Model("m", new[] { 0, 0, 3.0 }, new[] { 2.0, 0, 0 })["structure"].ToString());
            var output = new StringWriter();
            System.Console.SetOut(output);
            // Standard output is restored in finally, so later tests print to the console even if
            // Main throws.
            try { GroupingUtil.Main(new string[0]); }
            finally { System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true }); }

            Assert.Equal("1", output.ToString());
        }
    }
}
