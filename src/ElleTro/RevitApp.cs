/*
 * Builds the add-in's ribbon at startup: one panel with five push buttons, each naming a command
 * class in this same assembly by its full type name, which Revit instantiates when the button is
 * pressed. Shutdown has nothing to undo and simply reports success.
 */
using System.Reflection;
using Autodesk.Revit.UI;

namespace ElleTro
{
    public class RevitApp : IExternalApplication
    {
        /// <summary>
        /// Fixed absolute paths to the structural project template and to the beam, metric column
        /// and imperial column family templates.
        /// </summary>
        public const string REVIT_FILE_TEMPLATE = @"C:\ProgramData\Autodesk\RVT 2024\Templates\English\Structural Analysis-DefaultMetric.rte";
        public const string FAMILY_BEAM_TEMPLATE = @"C:\ProgramData\Autodesk\RVT 2024\Family Templates\English\Metric Structural Framing - Beams and Braces.rft";
        public const string FAMILY_METRIC_COLUMN_TEMPLATE = @"C:\ProgramData\Autodesk\RVT 2024\Family Templates\English\Metric Structural Column.rft";
        public const string FAMILY_IMPERIAL_COLUMN_TEMPLATE = @"C:\ProgramData\Autodesk\RVT 2024\Family Templates\English_I\Structural Column.rft";

        public Result OnStartup(UIControlledApplication application)
        {
            RibbonPanel panel = application.CreateRibbonPanel("SeldeZa");
            // Every button points at this assembly's file, so each class name string must stay
            // equal to its command type's full name, or the button no longer reaches its command.
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            panel.AddItem(new PushButtonData("RevitCommandImport", "Import S3D model", assemblyPath, "ElleTro.RevitCommandImport"));
            panel.AddItem(new PushButtonData("ConvertIFC", "Convert IFC", assemblyPath, "ElleTro.RevitCommandConvertIFC"));
            panel.AddItem(new PushButtonData("RevitCommandExport", "Export to S3D", assemblyPath, "ElleTro.RevitCommandExport"));
            panel.AddItem(new PushButtonData("RevitCommandAnalysis", "Analyse on S3D", assemblyPath, "ElleTro.RevitCommandAnalysis"));
            panel.AddItem(new PushButtonData("RevitCommandDesign", "Design check", assemblyPath, "ElleTro.RevitCommandDesign"));
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
