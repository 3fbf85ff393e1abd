/*
 * Turns the IFC elements the user picks into direct shapes. The pick is filtered by
 * IFCSelectionFilter, and IFCImporterService does every conversion inside one transaction. Errors
 * set only Revit's message; no error form is shown.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;

namespace ElleTro
{
    /// <summary>
    /// Converts the IFC elements that the user picks to direct shapes.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RevitCommandConvertIFC : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            // Turned off before the pick and restored in the finally on every exit path.
            BaseUtil.ChangeStateAllItmes(uiApp, false);
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                Document doc = uiDoc.Document;
                // Cancelling the pick throws, and the catch turns that into Result.Failed.
                IList<Reference> pickedRefs = uiDoc.Selection.PickObjects(ObjectType.Element, new IFCSelectionFilter(), "Select the IFC elements to convert");
                ElementSet elementsSelected = new ElementSet();
                foreach (Reference pickedRef in pickedRefs)
                {
                    elementsSelected.Insert(doc.GetElement(pickedRef.ElementId));
                }

                // When ConvertIFC throws, Commit is never reached, and disposing the started
                // transaction rolls back any changes it made.
                using (Transaction tran = new Transaction(doc, "Convert IFC elements"))
                {
                    tran.Start();
                    new IFCImporterService().ConvertIFC(doc, elementsSelected);
                    tran.Commit();
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }
            finally
            {
                BaseUtil.ChangeStateAllItmes(uiApp, true);
            }
        }
    }
}
