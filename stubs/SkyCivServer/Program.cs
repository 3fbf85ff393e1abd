// Stand-in for the S3D API server (SeldeZa's / SkyCiv's structural engine behind
// "https://api.skyciv.com:8085/v3", the default URL of NorteTec.Services.SkyCivLocalClient).
// The real server and its analysis engine cannot be had here and are not rebuilt.
//
// It listens on 127.0.0.1 only (port from the first argument, default 8085), path /v3, and answers
// the request form the client posts: {"auth": {"username", "key", "session_id"?}, "options",
// "functions": [{"function", "arguments"}]} with {"response": {...last function...},
// "functions": [{"function", "status", "msg", "data", "session_id"?}, ...]}. Status 0 is success;
// the first function that fails (status 1, msg) ends the request, as on the real server.
// Any non-empty username and key are accepted; a request without them is refused, as is a design check
// without a design code.
//
// It does NO analysis. S3D.model.solve and S3D.design.member.check derive their values plainly from
// the model they were sent, so each value can be traced to its node, member or plate
// (PlainModel.cs says exactly how): a node moves by the load lumped at it times its distance
// from the nearest support; a member carries its own loads; ratios come from the member's length,
// section and those loads. A model without supports is unstable and its solve fails.
// The report links it hands out are served here as plain text that lists those derivations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SkyCivServer
{
    /// <summary>
    /// Sessions are kept in the static sessions dictionary, keyed by Id and tied to the username
    /// that started them, for as long as the process runs. Main serves one request at a time:
    /// Handle sends report GETs to the stored text and /v3 POSTs to Answer, which checks auth and
    /// passes each function to Run. SetModel stores the parsed model and its PlainModel and clears
    /// Solved.
    /// </summary>
    class Session
    {
        public string Id, Username;
        public JObject Model;
        public PlainModel Plain;
        public bool Solved;
        public Dictionary<string, string> Reports = new Dictionary<string, string>();
    }

    class Program
    {
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        static string baseUrl;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            baseUrl = "http://127.0.0.1:" + port + "/v3";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Console.WriteLine("S3D API stand-in (no analysis) listening on " + baseUrl);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try { Handle(ctx); }
                catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
                finally { ctx.Response.Close(); }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            if (ctx.Request.HttpMethod == "GET" && path.StartsWith("/v3/reports/"))
            {
                // /v3/reports/<session>/<report name>: a report link handed out earlier
                string[] parts = path.Substring("/v3/reports/".Length).Split(new[] { '/' }, 2);
                string text = null;
                if (parts.Length == 2 && sessions.TryGetValue(parts[0], out Session s))
                    s.Reports.TryGetValue(Uri.UnescapeDataString(parts[1]), out text);
                Write(ctx, text == null ? 404 : 200, "text/plain", text ?? "No such report.\n");
                return;
            }
            if (ctx.Request.HttpMethod != "POST" || path != "/v3")
            {
                Write(ctx, 404, "text/plain", "POST the request to /v3.\n");
                return;
            }
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject answer = Answer(body);
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + string.Join(", ",
                ((JArray)answer["functions"]).Select(f => f["function"] + ":" + f["status"])) + " -> " + answer["response"]["msg"]);
            Write(ctx, 200, "application/json", answer.ToString(Formatting.None));
        }

        static void Write(HttpListenerContext ctx, int code, string type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static JObject Result(int status, string msg, JToken data = null)
        {
            return new JObject { ["status"] = status, ["msg"] = msg, ["data"] = data ?? JValue.CreateNull() };
        }

        static JObject Answer(string body)
        {
            var functionsOut = new JArray();
            JObject request;
            try { request = JObject.Parse(body); }
            catch (JsonException ex) { return Refuse(functionsOut, "The request is not valid JSON: " + ex.Message); }

            string username = (string)request["auth"]?["username"];
            string key = (string)request["auth"]?["key"];
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(key))
                return Refuse(functionsOut, "Authentication failed: auth.username and auth.key are required.");

            Session session = null;
            string sid = (string)request["auth"]?["session_id"];
            if (!string.IsNullOrEmpty(sid) && sessions.TryGetValue(sid, out Session known) && known.Username == username)
                session = known;

            var functions = request["functions"] as JArray;
            if (functions == null || functions.Count == 0)
                return Refuse(functionsOut, "The request names no functions.");
            if (session == null && !string.IsNullOrEmpty(sid) && (string)functions[0]["function"] != "S3D.session.start")
                return Refuse(functionsOut, "Session " + sid + " is not open: start one with S3D.session.start.");

            JObject last = null;
            foreach (JToken f in functions)
            {
                string name = (string)f["function"];
                JObject arguments = f["arguments"] as JObject ?? new JObject();
                try { last = Run(name, arguments, username, ref session); }
                catch (Exception ex) { last = Result(1, name + " failed: " + ex.Message); }
                var withName = new JObject { ["function"] = name };
                foreach (JProperty p in last.Properties()) withName.Add(p.Name, p.Value);
                last = withName;
                functionsOut.Add(last);
                if ((int)last["status"] != 0) break;
            }
            return new JObject { ["response"] = last.DeepClone(), ["functions"] = functionsOut };
        }

        static JObject Refuse(JArray functionsOut, string msg)
        {
            return new JObject { ["response"] = Result(1, msg), ["functions"] = functionsOut };
        }

        static JObject Run(string name, JObject arguments, string username, ref Session session)
        {
            if (name == "S3D.session.start")
            {
                session = new Session { Id = Guid.NewGuid().ToString("N"), Username = username };
                sessions[session.Id] = session;
                JObject started = Result(0, "Session started.", session.Id);
                started["session_id"] = session.Id;
                return started;
            }
            if (session == null)
                return Result(1, "No session: call S3D.session.start first or pass auth.session_id.");

            switch (name)
            {
                case "S3D.model.set":
                    return SetModel(session, arguments["s3d_model"]);
                case "S3D.model.mesh":
                    if (session.Model == null) return Result(1, "No model: call S3D.model.set first.");
                    session.Plain.Mesh();
                    return Result(0, "Meshed " + session.Plain.Plates.Count + " plate(s): each plate is one mesh element.",
                        session.Model["meshed_plates"]);
                case "S3D.model.solve":
                    if (session.Model == null) return Result(1, "No model: call S3D.model.set first.");
                    string unstable = session.Plain.Unstable();
                    if (unstable != null) return Result(1, unstable);
                    session.Plain.Mesh();
                    JObject results = session.Plain.Solve(out string analysisReport);
                    session.Solved = true;
                    session.Reports["analysis"] = analysisReport;
                    return Result(0, "Solved " + results.Count + " load case(s)/combination(s) (stand-in: values derived plainly, no analysis).", results);
                case "S3D.model.get":
                    if (session.Model == null) return Result(1, "No model: call S3D.model.set first.");
                    return Result(0, "Model returned.", session.Model);
                case "S3D.results.getAnalysisReport":
                    if (!session.Solved) return Result(1, "No results: call S3D.model.solve first.");
                    return Result(0, "Analysis report ready (plain text).", baseUrl + "/reports/" + session.Id + "/analysis");
                case "S3D.design.member.check":
                    string code = (string)arguments["design_code"];
                    if (string.IsNullOrEmpty(code))
                        return Result(1, "No design code: S3D.design.member.check needs arguments.design_code (such as AISC_360-16_LRFD).");
                    if (arguments["s3d_model"] != null)
                    {
                        JObject set = SetModel(session, arguments["s3d_model"]);
                        if ((int)set["status"] != 0) return set;
                    }
                    if (session.Model == null) return Result(1, "No model: pass s3d_model or call S3D.model.set first.");
                    string cannot = session.Plain.Unstable();
                    if (cannot != null) return Result(1, cannot);
                    JObject design = session.Plain.Design(code, baseUrl + "/reports/" + session.Id + "/design/", session.Reports, out string designMsg);
                    return design == null ? Result(1, designMsg) : Result(0, designMsg, design);
                default:
                    return Result(1, "Unknown function " + name + ".");
            }
        }

        static JObject SetModel(Session session, JToken given)
        {
            JObject model;
            try
            {
                model = given is JObject o ? (JObject)o.DeepClone()
                    : given != null && given.Type == JTokenType.String ? JObject.Parse((string)given) : null;
            }
            catch (JsonException ex) { return Result(1, "The model could not be read: " + ex.Message); }
            if (model == null) return Result(1, "The model could not be read: s3d_model is missing.");
            if (!(model["nodes"] is JObject nodes) || nodes.Count == 0)
                return Result(1, "The model has no nodes.");
            PlainModel plain;
            try { plain = new PlainModel(model); }
            catch (Exception ex) { return Result(1, "The model could not be read: " + ex.Message); }
            session.Model = model;
            session.Plain = plain;
            session.Solved = false;
            return Result(0, "Model set: " + plain.Nodes.Count + " node(s), " + plain.Members.Count + " member(s), "
                + plain.Plates.Count + " plate(s), " + plain.Supports.Count + " support(s).");
        }
    }
}
