// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): direct shapes, elements that hold the
// geometry objects they are given.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class DirectShape : Element
    {
        List<GeometryObject> shape = new List<GeometryObject>();

        public string ApplicationId { get; set; }
        public string ApplicationDataId { get; set; }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            if (!document.IsModifiable)
                throw new Exceptions.InvalidOperationException("Attempt to modify the model outside of transaction.");
            // This stub accepts any category id, unlike Revit, which throws for one that
            // DirectShape.IsValidCategoryId rejects.
            return document.AddElement(new DirectShape { Category = Category.Of((BuiltInCategory)categoryId.Value) });
        }

        public void SetShape(IList<GeometryObject> shape) => this.shape = shape.ToList();

        internal override IEnumerable<GeometryObject> Geometry() => shape;

        internal override void Move(XYZ translation)
        {
            var t = Transform.CreateTranslation(translation);
            shape = shape.Select(o => o.Transformed(t)).ToList();
        }

        internal override string Describe()
            => Category?.Name + " shape: " + string.Join(", ", shape.Select(o => o is Curve c
                ? $"{o.GetType().Name} {c.GetEndPoint(0)}-{c.GetEndPoint(1)}"
                : o.GetType().Name));
    }
}
