// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the analytical model and its
// association with physical elements.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public abstract partial class AnalyticalElement : Element
    {
        public virtual Transform GetTransform() => Transform.Identity;
    }

    public partial class AnalyticalMember : AnalyticalElement { }

    public partial class AnalyticalPanel : AnalyticalElement
    {
        internal CurveLoop outerContour;
        internal readonly List<ElementId> openingIds = new List<ElementId>();

        public CurveLoop GetOuterContour() => outerContour;
        public ISet<ElementId> GetAnalyticalOpeningsIds() => new HashSet<ElementId>(openingIds.Where(id => Document.GetElement(id) != null));
    }

    public partial class AnalyticalOpening : AnalyticalElement
    {
        internal CurveLoop outerContour;
        public CurveLoop GetOuterContour() => outerContour;
    }

    /// <summary>Pairs of associated analytical and physical element ids, kept per document.</summary>
    public partial class AnalyticalToPhysicalAssociationManager
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Document, AnalyticalToPhysicalAssociationManager> managers
            = new System.Runtime.CompilerServices.ConditionalWeakTable<Document, AnalyticalToPhysicalAssociationManager>();
        readonly Document document;
        readonly Dictionary<ElementId, ElementId> pairs = new Dictionary<ElementId, ElementId>();

        AnalyticalToPhysicalAssociationManager(Document document) { this.document = document; }

        public static AnalyticalToPhysicalAssociationManager GetAnalyticalToPhysicalAssociationManager(Document document)
            => managers.GetValue(document, d => new AnalyticalToPhysicalAssociationManager(d));

        public void AddAssociation(ElementId analyticalElementId, ElementId physicalElementId)
        {
            // Any two ids are accepted here, with no check that one names an analytical element
            // and the other a physical one; Revit's manager throws an ArgumentException for ids it
            // cannot associate.
            pairs[analyticalElementId] = physicalElementId;
            pairs[physicalElementId] = analyticalElementId;
        }

        public ElementId GetAssociatedElementId(ElementId elementId)
            => pairs.TryGetValue(elementId, out var other) && document.GetElement(other) != null ? other : ElementId.InvalidElementId;

    }
}
