// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): a family instance's geometry, the
// geometry of its symbol placed in the model by the instance's transform.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FamilyInstance
    {
        /// <summary>One geometry instance: the symbol's geometry and the instance's placement.</summary>
        internal override IEnumerable<GeometryObject> Geometry()
        {
            if (Symbol == null || Symbol.symbolGeometry.Count == 0) return Enumerable.Empty<GeometryObject>();
            return new[] { new GeometryInstance(new GeometryElement(Symbol.symbolGeometry), placement) };
        }

        /// <summary>The symbol's geometry in the family's own coordinates, without the instance's transform.</summary>
        public GeometryElement GetOriginalGeometry(Options options) => new GeometryElement(Symbol.symbolGeometry);

        public Transform GetTransform() => new Transform(placement);
    }
}
