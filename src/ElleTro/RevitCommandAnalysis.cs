using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using NorteTec.Forms;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using SkyCivAPI.Models;

namespace ElleTro
{
    /// <summary>
    /// Analyses the structure of the active Revit document on the S3D API: exports its S3D model as the export
    /// command does, solves it on the API named in settings.json, writes the results (.json) beside the document
    /// and tags the nodes and members in the active view.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RevitCommandAnalysis : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            BaseUtil.ChangeStateAllItmes(uiApp, false);
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                Document doc = uiDoc?.Document;
                if (doc == null)
                {
                    return Fail("There is no open document to analyse.", ref message);
                }

                RevitCommandExport.unit_system = doc.DisplayUnitSystem == DisplayUnit.METRIC ? "METRIC" : "IMPERIAL";
                SkyCivModelObject model = RevitCommandExport.BuildModel(doc);

                JObject settings = JObject.FromObject(DraneNiaService.getJson(@"settings.json"));
                var client = new SkyCivLocalClient((string)settings["api_url"]);
                var inputData = new APIInputData
                {
                    UserName = (string)settings["username"],
                    Key = (string)settings["key"],
                    Source = "revit",
                    SessionId = SessionContext.lastSessionId,
                    ModelObject = model,
                    AnalysisType = "linear",
                    JobName = doc.Title,
                    MeshGranularity = "3",
                    MeshingMethod = "auto",
                    PlatesIncluded = model.Plates.Count > 0,
                    NumberOfLC = "all"
                };
                SkyCivRequestObject request = client.GenerateAnalysisRequestObject(inputData);
                SkyCivAPIResponse response = client.PostForAnalysis(request, 5).Result;
                if (response.LastSessionId != null)
                {
                    SessionContext.lastSessionId = response.LastSessionId;
                }
                if (!"0".Equals(response.Status))
                {
                    return Fail(response.Msg, ref message);
                }

                string documentPath = doc.PathName != "" ? doc.PathName : Path.GetFullPath(doc.Title);
                string resultsPath = Path.ChangeExtension(documentPath, null) + "_results.json";
                File.WriteAllText(resultsPath, response.ResponseData);
                Console.WriteLine("RevitCommandAnalysis:: results written to " + resultsPath);

                JObject solvedModel = (JObject)response.RespJsonObject["functions"]
                    .First(f => "S3D.model.get".Equals((string)f["function"]))["data"];
                new ModelTaggerService().TagPoints(doc, uiDoc, solvedModel);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                return Fail(ex.InnerException?.Message ?? ex.Message, ref message);
            }
            finally
            {
                BaseUtil.ChangeStateAllItmes(uiApp, true);
            }
        }

        private static Result Fail(string reason, ref string message)
        {
            message = reason;
            new S3DAnalysisErrorForm(reason).ShowDialog();
            return Result.Failed;
        }
    }
}
