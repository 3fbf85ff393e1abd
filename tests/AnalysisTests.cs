using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using NorteTec.Services;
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
    }
}
