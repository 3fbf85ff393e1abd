// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): which categories hold model elements
// with material quantities.
namespace Autodesk.Revit.DB
{
    public partial class Category
    {
        public bool HasMaterialQuantities
        {
            get
            {
                switch (BuiltInCategory)
                {
                    case BuiltInCategory.OST_GenericModel:
                    case BuiltInCategory.OST_StructuralColumns:
                    case BuiltInCategory.OST_StructuralFraming:
                    case BuiltInCategory.OST_StructuralFoundation:
                    case BuiltInCategory.OST_Walls:
                    case BuiltInCategory.OST_Floors:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
