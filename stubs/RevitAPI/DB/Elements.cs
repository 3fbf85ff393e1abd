// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the element classes of the in-memory model.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }

    public partial class Family : Element { }
    public partial class FamilySymbol : ElementType
    {
        /// <summary>The family's geometry in its own coordinates, set when the family is loaded.</summary>
        internal List<GeometryObject> symbolGeometry = new List<GeometryObject>();

        public Family Family { get; internal set; }
        public string FamilyName => Family?.Name;
    }

    public partial class FamilyInstance : Element
    {
        public FamilySymbol Symbol { get; set; }
        /// <summary>Where the family's geometry is placed in the model, set when the instance is created.</summary>
        internal Transform placement = Transform.Identity;
        public override ElementId GetTypeId() => Symbol?.Id ?? ElementId.InvalidElementId;
    }
    public partial class Level : Element { }
    public partial class ReferencePlane : Element { }
    public partial class SketchPlane : Element { }
    public partial class Sketch : Element { }
    public partial class CurveElement : Element { }
    public partial class ModelLine : CurveElement { }
    public partial class DetailLine : CurveElement { }
    public partial class Dimension : Element { }
    public partial class TextNote : Element { }
    public partial class GraphicsStyle : Element { }
    public partial class LinePatternElement : Element { }
    public partial class BasePoint : Element { }
    public partial class Phase : Element { }
    public partial class PrintSetting : Element { }
    public partial class ProjectInfo : Element { }
    public partial class WallType : ElementType { }
    public partial class View : Element { }
    public partial class ViewPlan : View { }
    public partial class ViewDrafting : View { }
    public partial class ViewSheet : View { }
    public class FillPattern { }
    public class LinePattern { }
}
