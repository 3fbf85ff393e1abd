/*
 * Turns an S3D section shape name into a new column family creator, built with the given unit
 * system and name; Instance holds one shared factory.
 */
using CreateRevitFamilies.RvtFamily;
using CreateRevitFamilies.RvtFamily.Type;

namespace NorteTec.RvtFamily
{
    /// <summary>Gives the column family creator for an S3D section shape; null for a shape without one.</summary>
    public class ShapeCreatorFactory
    {
        public static ShapeCreatorFactory Instance { get; } = new ShapeCreatorFactory();

        public IFamilyCreateColumnShape GetShapeCreatorInstance(string shape, string unitSystem, string name)
        {
            // Matching is exact and case-sensitive, so a shape such as "circle", "lipped channel"
            // or "Rectangle" gives null, and callers must check for null before using the creator.
            switch (shape)
            {
                case "rectangle": return new FamilyCreateColumnRectShape(unitSystem, name);
                case "ibeam": return new FamilyCreateColumnIShape(unitSystem, name);
                case "channel": return new FamilyCreateColumnCShape(unitSystem, name);
                case "angle": return new FamilyCreateColumnLShape(unitSystem, name);
                case "tbeam": return new FamilyCreateColumnTShape(unitSystem, name);
                case "hollow circle": return new FamilyCreateColumnCHSShape(unitSystem, name);
                case "hollow rectangle": return new FamilyCreateColumnRHSShape(unitSystem, name);
                default: return null;
            }
        }
    }
}
