using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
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
        readonly Process process;

        public ApiServer()
        {
            Url = (string)JObject.Parse(File.ReadAllText("settings.json"))["api_url"];
            int port = new Uri(Url).Port;
            if (Listening(port)) return;
            process = Process.Start(new ProcessStartInfo("mono", "SkyCivServer.exe " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(200);
        }

        public string Url { get; }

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
            if (process != null && !process.HasExited) process.Kill();
            process?.WaitForExit();
        }
    }

    [CollectionDefinition("S3D API server")]
    public class ApiServerCollection : ICollectionFixture<ApiServer> { }

    [Collection("S3D API server")]
    public class AnalysisTests
    {
        readonly ApiServer server;

        public AnalysisTests(ApiServer server) { this.server = server; }

        [Fact]
        public void ARequestWithoutCredentialsIsRefused()
        {
            var client = new SkyCivLocalClient(server.Url);
            var model = new JObject { ["nodes"] = new JObject { ["1"] = new JObject { ["x"] = 0, ["y"] = 0, ["z"] = 0 } } };
            var request = client.GenerateAnalysisRequestObject(new APIInputData { UserName = "", Key = "", JsonModel = model.ToString(), AnalysisType = "linear" });

            SkyCivAPIResponse response = client.PostForAnalysis(request, 1).Result;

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
        public void TheNodalDisplacementTableListsBothEndsOfEachMemberFromTheResults()
        {
            var client = new SkyCivLocalClient(server.Url);
            var request = client.GenerateAnalysisRequestObject(new APIInputData { UserName = "u", Key = "k", JsonModel = BeamModel().ToString(), AnalysisType = "linear" });
            SkyCivAPIResponse response = client.PostForAnalysis(request, 1).Result;
            Assert.Equal("0", response.Status);
            JObject results = JObject.Parse(response.ResponseData);
            JObject model = (JObject)response.RespJsonObject["functions"].First(f => (string)f["function"] == "S3D.model.get")["data"];

            DataTable table = NodeDisplayUtil.GetNodalDisplacementsTable(NodeDisplayUtil.GetMemberNodeMapping(model), results);

            // node 3 moves by its load times its distance from the support: -10 * 8 in Y
            var rows = table.Rows.Cast<DataRow>().Select(r => $"{r[0]} {r[1]} {r[2]} {r[3]} {r[4]} {r[5]}").ToList();
            Assert.Equal(new[] { "LG 1 1 0 0 0", "LG 1 2 0 0 0", "LG 2 2 0 0 0", "LG 2 3 0 -80 0" }, rows);
        }
    }
}
