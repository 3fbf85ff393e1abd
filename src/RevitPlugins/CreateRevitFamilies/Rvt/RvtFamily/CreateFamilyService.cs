/*
 * Builds a new Revit structural family from a FamilyCreationModel. CreateFamily chooses a family
 * template, either from the model or from the unit system, and opens a family document from it. It
 * then sets that document's units and hands the model, now carrying the document in FamilyDoc, to
 * a shape creator chosen by the first polygon's shape name. After the shape is drawn it assigns
 * the column or framing category. Any error is rethrown as one exception with a prefixed message.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using CreateRevitFamilies.Models;
using NorteTec.RvtFamily;
using System;

namespace CreateRevitFamilies.RvtFamily
{
    public class CreateFamilyService
    {
        private Autodesk.Revit.ApplicationServices.Application m_revit;
        /// <summary>
        /// Holds the family document of the most recent CreateFamily call; each call replaces it,
        /// and the same document is passed on through FamilyCreationModel.FamilyDoc.
        /// </summary>
        private Document m_familyDocument;
        private Autodesk.Revit.Creation.FamilyItemFactory m_creationFamily;
        private int m_errCount;
        private string m_errorInfo = "";

        public CreateFamilyService()
        {
        }

        public string CreateFamily(FamilyCreationModel familyCreationModel)
        {
            StructuralType structuralType = familyCreationModel.StructuralType;
            // Section is dynamic, so aux.polygons and shape are resolved at run time; a missing
            // member or an empty polygon list throws, and the catch below rewraps that exception.
            dynamic section = familyCreationModel.Section;
            string unitSystem = familyCreationModel.UnitSystem;
            string returnMessage = "Success";
            string templateName = "";
            string typeName = familyCreationModel.FamilyName;
            m_revit = familyCreationModel.RevitApp;

            try
            {
                // Select shtructural family type based on unit system and set the
                // the templare name
                if (familyCreationModel.TemplateName == null || familyCreationModel.TemplateName == "")
                {
                    // Any unit system other than exactly "metric" falls back to the imperial
                    // column template.
                    templateName = "metric".Equals(unitSystem) ? ElleTro.RevitApp.FAMILY_METRIC_COLUMN_TEMPLATE : ElleTro.RevitApp.FAMILY_IMPERIAL_COLUMN_TEMPLATE;
                }
                else
                {
                    templateName = familyCreationModel.TemplateName;
                }

                // Only the template constants can reach this check empty, because an empty model
                // value was already sent to the constant branch.
                if(templateName == "")
                {
                    throw new Exception("Template Name is Blank. Please check your inputs and try again");
                }

                m_familyDocument = m_revit.NewFamilyDocument(templateName);
                if (m_familyDocument == null)
                {
                    returnMessage = "Cannot open family document";
                }
                else
                {
                    m_creationFamily = m_familyDocument.FamilyCreate;

                    //SET THE UNITS AS PER THE UNITY SYSTEM
                    Transaction t2 = new Transaction(m_familyDocument, "Setting Units");
                    // Revit allows document changes only inside a started transaction, so the
                    // units here and the category later are each set in their own committed
                    // transaction.
                    Units units = new Units("metric".Equals(unitSystem) ? UnitSystem.Metric : UnitSystem.Imperial);
                    t2.Start();
                    m_familyDocument.SetUnits(units);
                    t2.Commit();


                    // These early returns leave the new family document open with no shape and no
                    // category, and the caller only gets "failure".
                    if (section.aux.polygons == null )
                    {
                        return "failure";
                    }
                    else
                    {
                            if (section.aux.polygons[0].shape == null)
                            {
                                return "failure";
                            }
                            else
                            {
                                // The shape creator reads the document from the model, so
                                // FamilyDoc must be set before Execute runs.
                                familyCreationModel.FamilyDoc= m_familyDocument;
                                var shapeName = (string)section.aux.polygons[0].shape;

                                ShapeCreatorFactory.Instance.GetShapeCreatorInstance(shapeName, unitSystem, typeName).Execute(familyCreationModel);

                                //SET THE CATEGORY OF THE FAMILY CREATED
                                Transaction t3 = new Transaction(m_familyDocument, "Setting Category");
                                t3.Start();
                                Family familyObj = m_familyDocument.OwnerFamily;

                                // Any structural type other than Column, such as Beam, is filed
                                // under Structural Framing.
                                if (structuralType == StructuralType.Column)
                                {
                                    familyObj.FamilyCategory = Category.GetCategory(m_familyDocument, new ElementId(BuiltInCategory.OST_StructuralColumns));
                                }
                                else
                                {
                                    familyObj.FamilyCategory = Category.GetCategory(m_familyDocument, new ElementId(BuiltInCategory.OST_StructuralFraming));
                                }

                                
                                t3.Commit();
                            }

                        returnMessage = "Success";                        
                    }                
                }
            }

            catch (Exception e)
            {
                // The original exception is kept as the inner exception, so its stack trace is
                // preserved.
                throw new Exception("Problem in Creating the Family::" + e.Message, e);
            }
            return returnMessage;
        }
    }
}
