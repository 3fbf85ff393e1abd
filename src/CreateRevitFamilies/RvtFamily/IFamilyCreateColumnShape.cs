using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;

namespace CreateRevitFamilies.RvtFamily
{
    /// <summary>Builds a column family of one section shape in the family document of the model, and saves it.</summary>
    public interface IFamilyCreateColumnShape
    {
        Result Execute(FamilyCreationModel familyCreationModel);
    }
}
