/*
 * Runs a member design check on the open document. The design code and the tagged property come
 * from the journal data when given, otherwise from modal forms. The model is built by
 * RevitCommandExport.BuildModel and also kept as JSON so the results can be matched back to its
 * members. The session id is shared through SessionContext, and every failure goes through Fail,
 * which sets the message and shows an error form.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Forms;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using SkyCivAPI.Models;

namespace ElleTro
{
    /// <summary>
    /// Checks the members of the active Revit document's structure on the S3D API: exports its S3D model as the export
    /// command does, runs the member design check for the design code on the API named in settings.json, shows the
    /// design results (or the error), then tags each member's ratio in the active view for the property picked.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RevitCommandDesign : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            // Called with false before the work and with true in the finally, so the state is
            // restored on every return and exception.
            BaseUtil.ChangeStateAllItmes(uiApp, false);
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                Document doc = uiDoc?.Document;
                if (doc == null)
                {
                    return Fail("There is no open document to check.", ref message);
                }

                string designCode;
                // A "code" entry in the journal data skips the input form, so scripted runs need
                // no interaction.
                if (!commandData.JournalData.TryGetValue("code", out designCode))
                {
                    S3DDesignInputForm inputForm = new S3DDesignInputForm();
                    inputForm.ShowDialog();
                    // The code is read from the form's context once it closes, whatever way it was
                    // closed.
                    designCode = inputForm.designContext.DesignCode;
                }

                // Set before BuildModel, because BuildModel reads it for units and conversions.
                RevitCommandExport.unit_system = doc.DisplayUnitSystem == DisplayUnit.METRIC ? "METRIC" : "IMPERIAL";
                SkyCivModelObject model = RevitCommandExport.BuildModel(doc);
                // A JSON copy of the exported model, taken before the request, that the
                // visualisation and the tagger use to look up members by their exported ids.
                JObject inputJsonModelObj = JObject.Parse(JsonConvert.SerializeObject(model));

                JObject settings = JObject.FromObject(DraneNiaService.getJson(@"settings.json"));
                var client = new SkyCivLocalClient((string)settings["api_url"]);
                var inputData = new APIInputData
                {
                    UserName = (string)settings["username"],
                    Key = (string)settings["key"],
                    Source = "revit",
                    SessionId = SessionContext.lastSessionId,
                    ModelObject = model,
                    DesignCode = designCode
                };
                SkyCivRequestObject request = client.GenerateDesignModelRequestObject(inputData);
                // off this thread: the forms shown before leave a UI context that the awaits must not wait for
                SkyCivAPIResponse response = Task.Run(() => client.PostForDesign(request, 5)).Result;
                // The stored session id is replaced only when the response carries one.
                if (response.LastSessionId != null)
                {
                    SessionContext.lastSessionId = response.LastSessionId;
                }
                // Any status other than "0", null included, counts as a failure.
                if (!"0".Equals(response.Status))
                {
                    return Fail(response.Msg, ref message);
                }

                // A response body that is not JSON throws here and ends in the catch.
                JObject designResuObject = JObject.Parse(response.ResponseData);
                // Modal: the tagging step below waits until this form is closed. For an unsaved
                // document the path passed is empty.
                new S3DDesignResultsForm(designResuObject, response.RespJsonObject, doc.PathName).ShowDialog();

                string property;
                // A "property" entry in the journal data skips the visualisation form.
                if (!commandData.JournalData.TryGetValue("property", out property))
                {
                    S3DDesignVisualizationForm visualizationForm = new S3DDesignVisualizationForm(designResuObject);
                    visualizationForm.ShowDialog();
                    property = visualizationForm.analysisVisualContext.visualizationType;
                }
                // A null or empty property, for example when the form is closed without a choice,
                // skips tagging, and the command still succeeds.
                if (!string.IsNullOrEmpty(property))
                {
                    DesignVisualizationMembers visualMembers = DesignDisplayUtil.GetVisualResults(designResuObject, inputJsonModelObj, property);
                    ModelTaggerService modelTaggerService = new ModelTaggerService();
                    // Existing tags on these members are removed first, so running the check again
                    // does not stack a second set of tags.
                    modelTaggerService.UnTagMembers(doc, uiDoc, inputJsonModelObj, visualMembers.MemberPropertyDict);
                    modelTaggerService.TagMembers(doc, uiDoc, inputJsonModelObj, visualMembers.MemberPropertyDict);
                    // Ratios are printed rounded to three decimals, for example 0.87654 prints as
                    // 0.877.
                    Console.WriteLine("RevitCommandDesign:: member ratios tagged (" + property + "): "
                        + string.Join(", ", visualMembers.MemberPropertyDict.Select(ratio => ratio.Key + " " + Math.Round(ratio.Value, 3))));
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Blocking on .Result wraps API errors in an AggregateException, so the inner
                // message is reported when there is one.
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
            new S3DDesignErrorForm(reason).ShowDialog();
            return Result.Failed;
        }
    }
}
