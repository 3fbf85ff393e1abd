/*
 * Builds request objects for a remote structural analysis API, posts them as JSON and turns each
 * reply into a SkyCivAPIResponse. Each Generate method copies credentials and the session id from
 * an APIInputData into the request's Auth block. Most of them also append an ordered list of named
 * Function calls that opens a kept-open session before any model work. The matching Post method
 * serializes the request, sends it to _apiUrl and picks status, message, data and session id out
 * of the parsed reply. PostRequest returns the reply uninterpreted, PostModel reads the top-level
 * response block, and PostForAnalysis and PostForDesign search the per-function results for the
 * calls their generators added. Each Post call creates and disposes its own HttpClient, so the
 * only state shared between calls is the URL and the two credential fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace NorteTec.Services
{
    public class SkyCivLocalClient
    {

        internal string _apiUrl;
        internal bool isTest;

        /// <summary>
        /// GeneratePostAnalysisModelRequestObject and GenerateDesignModelRequestObject overwrite
        /// these with the input's user name and key on every call, so they hold whatever the latest
        /// of those calls received; the other generators leave them untouched.
        /// </summary>
        public string username = "";
        public string token_ID = "";

        public string filepath = "";
        public string filename = "";

        /// <summary>
        /// The address given here is used unchanged as the POST target by every Post method; no
        /// path is appended.
        /// </summary>
        public SkyCivLocalClient(string apiUrl = "https://api.skyciv.com:8085/v3")
        {
            _apiUrl = apiUrl;
        }

        /// <summary>
        /// Builds a request carrying only credentials, the session id and, when given, a
        /// caller-made function list; with functions null the request keeps whatever Functions
        /// value a new SkyCivRequestObject starts with, and Auth is expected to exist already.
        /// </summary>
        public SkyCivRequestObject GenerateRequestObject(APIInputData inputData, List<Function> functions = null)
        {
            var request = new SkyCivRequestObject();

            // These locals shadow the public username field, so this method leaves the stored
            // credentials as they were.
            var username = inputData.UserName;
            var api_key = inputData.Key;
            var source = inputData.Source;
            request.Auth.Username = username;
            request.Auth.Key = api_key;
            request.Auth.Source = source;

            if (functions != null)
            {
                request.Functions = functions;
            }

            if (inputData.SessionId != null || !"".Equals(inputData.SessionId))
            {
                request.Auth.SessionId = inputData.SessionId;
            }

            return request;
        }

        /// <summary>
        /// Returns the reply with no interpretation: RespJsonObject holds the parsed body and
        /// responseMessage the HTTP response, while Status, Msg, ResponseData and Completed are not
        /// set here. The HTTP status code is not checked, so an error reply is still parsed as long
        /// as its body is JSON.
        /// </summary>
        public async Task<SkyCivAPIResponse> PostRequest(SkyCivRequestObject request, int timeout)
        {
            var apiResponse = new SkyCivAPIResponse();
            try
            {
                using (var client = new HttpClient())
                {
                    // StringContent built without an encoding or media type sends the JSON as
                    // UTF-8 text/plain.
                    var writeApiBody = new StringContent(JsonConvert.SerializeObject(request));

                    // timeout is in minutes, so 5 gives a five-minute limit; it has to be set
                    // before PostAsync because HttpClient rejects Timeout changes once a request
                    // has started, and 0 or a negative value makes the setter throw
                    // ArgumentOutOfRangeException.
                    client.Timeout = TimeSpan.FromMinutes(timeout);

                    var response = await client.PostAsync(_apiUrl, writeApiBody);
                    // A body that is not a JSON object makes JObject.Parse throw, and the
                    // exception reaches the caller.
                    JObject resObject = JObject.Parse(await response.Content.ReadAsStringAsync());

                    apiResponse.responseMessage = response;
                    apiResponse.RespJsonObject = resObject;

                    return apiResponse;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the top-level response block for status, msg and data, plus the session id of a
        /// successful S3D.session.start entry. The reply must contain a functions array and a
        /// response object with status and msg, or the indexers and Count throw.
        /// </summary>
        public async Task<SkyCivAPIResponse> PostModel(SkyCivRequestObject request, int timeout)
        {

            try
            {
                using (var client = new HttpClient())
                {
                    var apiResponse = new SkyCivAPIResponse();

                    var writeApiBody = new StringContent(JsonConvert.SerializeObject(request));

                    client.Timeout = TimeSpan.FromMinutes(timeout);

                    var response = await client.PostAsync(_apiUrl, writeApiBody);
                    JObject resObject = JObject.Parse(await response.Content.ReadAsStringAsync());



                    // Only an S3D.session.start entry whose status is "0" sets LastSessionId; if
                    // several match the last one wins, and a failed start leaves LastSessionId
                    // unset.
                    for (int i = 0; i < resObject["functions"].Count(); i++)
                    {
                        if (resObject["functions"][i]["function"] != null && "S3D.session.start".Equals((resObject["functions"][i]["function"]).ToString()))
                        {
                            if (resObject["functions"][i] != null && ((resObject["functions"][i]["status"]).ToString()).Equals("0"))
                            {
                                string sid = (resObject["functions"][i]["session_id"]).ToString();
                                apiResponse.LastSessionId = sid;
                            }
                        }
                    }

                    var status = (resObject["response"]["status"]).ToString();
                    apiResponse.Status = status;

                    // This fixed default string is what ResponseData receives when the reply has
                    // no response.data.
                    var data = "https://dev.skyciv.com/structural";
                    StringBuilder sb = new StringBuilder("");
                    // An array is flattened to text, with each element's JSON on its own line and
                    // a trailing newline: ["a","b"] becomes a, newline, b, newline. Any other
                    // token is converted with ToObject<string>.
                    if (resObject["response"]["data"] != null)
                    {
                        if (resObject["response"]["data"] is JArray)
                        {
                            for (int i = 0; i < resObject["response"]["data"].Count(); i++)
                            {
                                var arraydata = resObject["response"]["data"][i].ToString();
                                sb.Append(arraydata).Append(Environment.NewLine);
                            }
                            data = sb.ToString();
                        }
                        else
                        {
                            data = resObject["response"]["data"].ToObject<string>();
                        }

                    }


                    // Msg comes only from the top-level response, never from an individual
                    // function entry.
                    var msg = (resObject["response"]["msg"]).ToObject<string>();
                    apiResponse.ResponseData = data;
                    apiResponse.Msg = msg;
                    apiResponse.responseMessage = response;
                    // Completed marks that the reply was parsed, not that the remote call
                    // succeeded; callers still have to check Status.
                    apiResponse.Completed = true;

                    return apiResponse;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }



        /// <summary>
        /// Builds the full analysis pipeline in call order: start a kept-open session, set the
        /// model, mesh only when PlatesIncluded is true, solve, read the model back, then request a
        /// PDF analysis report. PostForAnalysis later finds the solve and report results by these
        /// function names.
        /// </summary>
        public SkyCivRequestObject GenerateAnalysisRequestObject(APIInputData inputData)
        {
            var request = new SkyCivRequestObject();
            var ModelObject = inputData.ModelObject;
            string modelstring = null;
            // The serialized ModelObject takes precedence, and JsonModel is used when no
            // ModelObject is set, so a caller supplying both gets the object version.
            if (ModelObject != null)
            {
                modelstring = JsonConvert.SerializeObject(ModelObject);

            }
            if (modelstring == null || modelstring.Equals(""))
            {
                modelstring = inputData.JsonModel;
            }

            string username = inputData.UserName;
            String analysisType = inputData.AnalysisType;
            String key = inputData.Key;
            String jobName = inputData.JobName;
            String meshGranularity = inputData.MeshGranularity;
            String meshingMethod = inputData.MeshingMethod;

            request.Auth.Username = username;
            request.Auth.Key = key;
            request.Auth.Source = inputData.Source;
            if (inputData.SessionId != null || !"".Equals(inputData.SessionId))
            {
                request.Auth.SessionId = inputData.SessionId;
            }
            List<Function> functions = new List<Function>();
            var keepParams = new Dictionary<string, string>
            {
                { "keep_open", "true" }
            };
            // Each of the three pipeline generators opens the same kept-open session first, and
            // the Post methods return that entry's session_id as LastSessionId.
            functions.Add(new Function("S3D.session.start", keepParams));
            var modelparams = new Dictionary<string, string>
            {
                { "s3d_model", modelstring }
            };
            functions.Add(new Function("S3D.model.set", modelparams));


            // Built unconditionally but added only when PlatesIncluded is true; without plates the
            // list goes from S3D.model.set straight to S3D.model.solve.
            var meshParams = new Dictionary<string, string>
            {
                { "granularity", meshGranularity },
                { "method", meshingMethod }
            };
            if (inputData.PlatesIncluded)
            {
                functions.Add(new Function("S3D.model.mesh", meshParams));
            }

            // format json asks for the solve results as JSON; PostForAnalysis returns that entry's
            // data as ResponseData on success.
            var solveParams = new Dictionary<string, string>
            {
                { "analysis_type", analysisType },
                { "repair_model", "true" },
                { "force_plate_mesh", "true" },
                { "format", "json" }
            };
            functions.Add(new Function("S3D.model.solve", solveParams));
            functions.Add(new Function("S3D.model.get", new Dictionary<string, string>()));
            // NumberOfLC is passed through as a string under load_combinations without any
            // validation.
            var numberOfLoadCombinations = inputData.NumberOfLC;
            var reportParams = new Dictionary<string, string>
            {
                { "job_name", jobName },
                { "file_type", "pdf" },
                { "load_combinations", numberOfLoadCombinations }
            };
            Report r = new Report();
            r.JobName = jobName;
            r.FileType = SkyCivAPI.Constant.APIConstants.Enums.FileType.Pdf;
            Sections s = new Sections();
            r.Sections = s;
            functions.Add(new Function("S3D.results.getAnalysisReport", reportParams));

            request.Functions = functions;


            return request;
        }
        /// <summary>
        /// Posts an analysis request and derives a single status from the per-function results of
        /// S3D.model.solve and S3D.results.getAnalysisReport. Both write status as the loop meets
        /// them in array order, so the later of the two entries decides it.
        /// </summary>
        public async Task<SkyCivAPIResponse> PostForAnalysis(SkyCivRequestObject request, int timeout)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var skyCivAPIResponse = new SkyCivAPIResponse();
                    var writeApiBody = new StringContent(JsonConvert.SerializeObject(request));

                    client.Timeout = TimeSpan.FromMinutes(timeout);

                    var response = await client.PostAsync(_apiUrl, writeApiBody);
                    JObject resObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                    skyCivAPIResponse.RespJsonObject = resObject;
                    skyCivAPIResponse.responseMessage = response;

                    var data = "https://dev.skyciv.com/structural";
                    string status = null;
                    bool functionFound = false;
                    string errorModelRepairStatus = "";
                    string errorModelRepairMsg = "";
                    string modelRepairStatus = "";
                    string errorAnalysisReportStatus = "";
                    var errorAnalysisReportMsg = "";


                    // Unlike PostModel, every S3D.session.start entry sets LastSessionId whatever
                    // its status, and each such entry is expected to carry a session_id field.
                    for (int i = 0; i < resObject["functions"].Count(); i++)
                    {

                        if (resObject["functions"][i]["function"] != null)
                        {
                            if ("S3D.model.solve".Equals((resObject["functions"][i]["function"]).ToString()))
                            {
                                status = (resObject["functions"][i]["status"]).ToString();
                                // errorModelRepairStatus ends up holding the solve entry's data,
                                // which becomes ResponseData on success.
                                modelRepairStatus = (resObject["functions"][i]["status"]).ToString();
                                errorModelRepairMsg = (resObject["functions"][i]["msg"]).ToString();
                                data = (resObject["functions"][i]["data"]).ToString();
                                errorModelRepairStatus = data;
                                functionFound = true;
                            }
                            if ("S3D.results.getAnalysisReport".Equals((resObject["functions"][i]["function"]).ToString()))
                            {
                                status = (resObject["functions"][i]["status"]).ToString();
                                errorAnalysisReportMsg = (resObject["functions"][i]["msg"]).ToString();
                                errorAnalysisReportStatus = (resObject["functions"][i]["status"]).ToString();
                            }
                            if ("S3D.session.start".Equals((resObject["functions"][i]["function"]).ToString()))
                            {
                                string sid = (resObject["functions"][i]["session_id"]).ToString();
                                skyCivAPIResponse.LastSessionId = sid;
                            }
                        }

                    }
                    // functionFound tracks only the solve entry, so a reply holding just the
                    // report entry still has its status replaced by response.status.
                    if (!functionFound)
                    {
                        status = (resObject["response"]["status"]).ToString();
                    }

                    
                    // Trace: solve "0" and report "0" give status "0" with ResponseData set to the
                    // solve data; solve "0" and report "1" skip the first two branches and report
                    // the report's msg and status; solve "1" with no report takes the solve msg
                    // and status. Only the success branch sets ResponseData, and only the last
                    // branch reads response.msg.
                    skyCivAPIResponse.Status = status;

                    if (status != null && "0".Equals(status))
                    {
                        data = errorModelRepairStatus;
                        skyCivAPIResponse.ResponseData = data;
                    }
                    else if (modelRepairStatus != null && !"0".Equals(modelRepairStatus) && !"".Equals(modelRepairStatus))
                    {
                        skyCivAPIResponse.Msg = errorModelRepairMsg;
                        skyCivAPIResponse.Status = modelRepairStatus;
                    }
                    else if (errorAnalysisReportStatus != null && !"0".Equals(errorAnalysisReportStatus) && !"".Equals(errorAnalysisReportStatus))
                    {
                        skyCivAPIResponse.Msg = errorAnalysisReportMsg;
                        skyCivAPIResponse.Status = errorAnalysisReportStatus;
                    }
                    else
                    {
                        var msg = (resObject["response"]["msg"]).ToString();
                        skyCivAPIResponse.Msg = msg;
                    }


                    skyCivAPIResponse.Completed = true;

                    return skyCivAPIResponse;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Only the exact, case-sensitive value "METRIC" selects metric units, so "metric", null or
        /// any other text yields imperial, while UnitSystem still stores the value exactly as
        /// given.
        /// </summary>
        public SkyCivModelObject GenerateNewBlankModel(string modelName, string unitSystem)
        {
            var ModelObject = new SkyCivModelObject();

            //Construct Blank Model Objects   
            ModelObject.projectName = modelName;
            ModelObject.Settings.UnitSystem = unitSystem;

            var selectedUnitSystem = ModelObject.Settings.UnitSystem;
            if (selectedUnitSystem == "METRIC")
            {
                ModelObject.Settings.Units = new APIUnits("metric");
            }
            else
            {
                ModelObject.Settings.Units = new APIUnits("imperial");
            }
            // The vertical axis is set to z for every unit system.
            ModelObject.Settings.VerticalAxis = "z";
            return ModelObject;
        }

        /// <summary>
        /// Builds a shorter pipeline than GenerateAnalysisRequestObject: start the session, set the
        /// model, solve, with no meshing, no model read-back, no report and no force_plate_mesh. It
        /// also stores the user name and key in the public username and token_ID fields.
        /// </summary>
        public SkyCivRequestObject GeneratePostAnalysisModelRequestObject(APIInputData inputData)
        {

            var request = new SkyCivRequestObject();
            var ModelObject = inputData.ModelObject;
            string modelstring = null;
            if (ModelObject != null)
            {
                modelstring = JsonConvert.SerializeObject(ModelObject);

            }
            if (modelstring == null || modelstring.Equals(""))
            {
                modelstring = inputData.JsonModel;
            }
            username = inputData.UserName;
            token_ID = inputData.Key;

            String analysisType = inputData.AnalysisType;

            request.Auth.Username = username;
            request.Auth.Key = token_ID;
            request.Auth.Source = inputData.Source;
            if (inputData.SessionId != null || !"".Equals(inputData.SessionId))
            {
                request.Auth.SessionId = inputData.SessionId;
            }
            List<Function> functions = new List<Function>();
            var keepParams = new Dictionary<string, string>
            {
                { "keep_open", "true" }
            };

            functions.Add(new Function("S3D.session.start", keepParams));

            var modelparams = new Dictionary<string, string>
            {
                { "s3d_model", modelstring }
            };
            functions.Add(new Function("S3D.model.set", modelparams));


            var solveParams = new Dictionary<string, string>
            {
                { "analysis_type", analysisType },
                { "repair_model", "true" },
                { "format", "json" }
            };
            functions.Add(new Function("S3D.model.solve", solveParams));

            request.Functions = functions;


            return request;
        }

        /// <summary>
        /// Builds a two-function request: session start, then S3D.design.member.check, which
        /// carries the model and design code itself instead of a separate S3D.model.set call.
        /// PostForDesign relies on this order when it reads index 1. Like the post-analysis
        /// generator, it overwrites username and token_ID.
        /// </summary>
        public SkyCivRequestObject GenerateDesignModelRequestObject(APIInputData inputData)
        {

            var request = new SkyCivRequestObject();
            var ModelObject = inputData.ModelObject;
            string modelstring = null;
            if (ModelObject != null)
            {
                modelstring = JsonConvert.SerializeObject(ModelObject);

            }
            if (modelstring == null || modelstring.Equals(""))
            {
                modelstring = inputData.JsonModel;
            }
            username = inputData.UserName;
            token_ID = inputData.Key;

            String designCode = inputData.DesignCode;

            request.Auth.Username = username;
            request.Auth.Key = token_ID;
            request.Auth.Source = inputData.Source;
            if (inputData.SessionId != null || !"".Equals(inputData.SessionId))
            {
                request.Auth.SessionId = inputData.SessionId;
            }
            List<Function> functions = new List<Function>();
            var keepParams = new Dictionary<string, string>
            {
                { "keep_open", "true" }
            };

            functions.Add(new Function("S3D.session.start", keepParams));

            var modelparams = new Dictionary<string, string>
            {
                { "s3d_model", modelstring },
                { "design_code" , designCode }
            };
            functions.Add(new Function("S3D.design.member.check", modelparams));


            request.Functions = functions;


            return request;
        }

        /// <summary>
        /// Posts a design request and reports the S3D.design.member.check result; the top-level
        /// response.status is used only when the reply has no such entry.
        /// </summary>
        public async Task<SkyCivAPIResponse> PostForDesign(SkyCivRequestObject request, int timeout)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var skyCivAPIResponse = new SkyCivAPIResponse();
                    var writeApiBody = new StringContent(JsonConvert.SerializeObject(request));

                    client.Timeout = TimeSpan.FromMinutes(timeout);

                    var response = await client.PostAsync(_apiUrl, writeApiBody);
                    JObject resObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                    skyCivAPIResponse.RespJsonObject = resObject;
                    skyCivAPIResponse.responseMessage = response;

                    var data = "https://dev.skyciv.com/structural";
                    string status = null;
                    bool functionFound = false;
                    string designMemberErrorStatus = "";
                    string designMemberStatus = "";
                    string designMemberMsg = "";



                    for (int i = 0; i < resObject["functions"].Count(); i++)
                    {
                        if (resObject["functions"][i]["function"] != null)
                        {
                            if ("S3D.design.member.check".Equals((resObject["functions"][i]["function"]).ToString()))
                            {
                                status = (resObject["functions"][i]["status"]).ToString();
                                designMemberStatus = (resObject["functions"][i]["status"]).ToString(); ;
                                designMemberMsg = (resObject["functions"][i]["msg"]).ToString();
                                functionFound = true;
                            }
                            if ("S3D.session.start".Equals((resObject["functions"][i]["function"]).ToString()))
                            {
                                string sid = (resObject["functions"][i]["session_id"]).ToString();
                                skyCivAPIResponse.LastSessionId = sid;
                            }
                        }

                    }

                    if (!functionFound)
                    {
                        status = (resObject["response"]["status"]).ToString();
                    }

                    skyCivAPIResponse.Status = status;

                    // On success, data and msg come from functions[1], which is where
                    // S3D.design.member.check sits in the list GenerateDesignModelRequestObject
                    // builds; a request with another function order would read a different entry
                    // here.
                    if (status != null && "0".Equals(status))
                    {
                        data = (resObject["functions"][1]["data"]).ToString();
                        string designMemberDataMsg = (resObject["functions"][1]["msg"]).ToObject<string>();
                        skyCivAPIResponse.ResponseData = data;
                        skyCivAPIResponse.Msg = designMemberDataMsg;
                    }
                    else if (designMemberStatus != null && !"0".Equals(designMemberStatus) && !"".Equals(designMemberStatus))
                    {
                        // A failed check reports its own msg and keeps the Status already taken
                        // from the same entry, while ResponseData stays unset.
                        skyCivAPIResponse.Msg = designMemberMsg;
                    }
                    else
                    {
                        // Reached only when the reply has no check entry and response.status is
                        // not "0".
                        var msg = (resObject["response"]["msg"]).ToString();
                        skyCivAPIResponse.Msg = msg;
                    }


                    // Completed is set on every path that gets this far, whether or not the check
                    // passed.
                    skyCivAPIResponse.Completed = true;

                    return skyCivAPIResponse;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
