// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the graphic overrides that a view keeps
// for single elements, and the UI document's active view.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class OverrideGraphicSettings
    {
        public Color ProjectionLineColor { get; private set; }
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
    }

    public partial class View
    {
        readonly Dictionary<ElementId, OverrideGraphicSettings> overrides = new Dictionary<ElementId, OverrideGraphicSettings>();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
            => overrides[elementId] = overrideGraphicSettings;

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId)
            => overrides.TryGetValue(elementId, out var o) ? o : new OverrideGraphicSettings();

        internal override string Describe()
            => overrides.Count == 0 ? null : "overrides: " + string.Join(", ", overrides.Select(kv => $"{kv.Key} line {kv.Value.ProjectionLineColor}"));
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        public Autodesk.Revit.DB.View ActiveView => Document.ActiveView;
    }
}
