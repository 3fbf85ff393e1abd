using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace CreateRevitFamilies.Models
{
    /// <summary>What a family is made from: the project, the family document, the S3D section and how to name it.</summary>
    public class FamilyCreationModel
    {
        public Application RevitApp { get; set; }
        public Document RevitDoc { get; set; }
        public Document FamilyDoc { get; set; }
        public dynamic Section { get; set; }
        public StructuralType StructuralType { get; set; }
        public string UnitSystem { get; set; }
        public string FamilyName { get; set; }
        public string TemplateName { get; set; }
    }
}
