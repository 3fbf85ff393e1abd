using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NorteTec.Services;
using NorteTec.Util;

namespace ElleTro
{
    /// <summary>
    /// Imports an S3D model (.zip holding the model .json, and maybe an .rvt) into a new Revit document.
    /// The .zip comes from the journal data ("zip") when given, else from an open-file dialog.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RevitCommandImport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            string zipfileName;
            if (!commandData.JournalData.TryGetValue("zip", out zipfileName))
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Title = "Import an S3D model";
                    dialog.Filter = "S3D model (*.zip)|*.zip";
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return Result.Cancelled;
                    }
                    zipfileName = dialog.FileName;
                }
            }

            BaseUtil.ChangeStateAllItmes(commandData.Application, false);
            try
            {
                if (new DraneNiaService().HandleSkyCivObject(zipfileName, commandData))
                {
                    return Result.Succeeded;
                }
                message = "The S3D model could not be read: " + zipfileName;
                return Result.Failed;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                message = e.Message;
                return Result.Failed;
            }
            finally
            {
                BaseUtil.ChangeStateAllItmes(commandData.Application, true);
            }
        }
    }
}
