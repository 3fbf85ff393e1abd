// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): structural loads: point loads, line loads on a
// host member's curve, area loads on outlines. Forces in internal units (kg·ft/s², per ft, per ft²).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public abstract partial class LoadBase : Element
    {
        public ElementId HostElementId { get; internal set; } = ElementId.InvalidElementId;
        public bool IsHosted => HostElementId != ElementId.InvalidElementId;
        protected string Host => IsHosted ? $" on {HostElementId}" : "";
    }

    public partial class PointLoadType : ElementType { }
    public partial class LineLoadType : ElementType { }
    public partial class AreaLoadType : ElementType { }

    public partial class PointLoad : LoadBase
    {
        public XYZ Point { get; internal set; }
        public XYZ ForceVector { get; internal set; }
        public XYZ MomentVector { get; internal set; }

        /// <summary>
        /// The symbol argument is not used, here or in the line and area load Create methods, so no
        /// load gets a load type. Revit gives the new load the type passed in.
        /// </summary>
        public static PointLoad Create(Document document, ElementId hostElemId, XYZ point, XYZ forceVector, XYZ momentVector, PointLoadType symbol)
        {
            if (hostElemId != null && hostElemId != ElementId.InvalidElementId && document.GetElement(hostElemId) == null)
                throw new Exceptions.ArgumentException("hostElemId is not an element of the document.");
            var load = new PointLoad { Point = point, ForceVector = forceVector, MomentVector = momentVector ?? XYZ.Zero, Name = "Point Load" };
            load.HostElementId = hostElemId ?? ElementId.InvalidElementId;
            load.Category = Category.Of(BuiltInCategory.OST_PointLoads);
            return document.AddElement(load);
        }

        internal override string Describe() => $"at {Document.Point(Point)}{Host}, force {Document.Point(ForceVector)}, moment {Document.Point(MomentVector)}";
    }

    public partial class LineLoad : LoadBase
    {
        public Curve Curve { get; internal set; }
        public XYZ ForceVector1 { get; internal set; }
        public XYZ MomentVector1 { get; internal set; }
        /// <summary>The force at the end, from the end force parameters.</summary>
        public XYZ ForceVector2 => new XYZ(get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FX2).AsDouble(),
            get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FY2).AsDouble(), get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FZ2).AsDouble());
        public XYZ StartPoint => Curve.GetEndPoint(0);
        public XYZ EndPoint => Curve.GetEndPoint(1);

        /// <summary>A uniform line load along the whole curve of its host member.</summary>
        public static LineLoad Create(Document document, ElementId hostElemId, XYZ forceVector1, XYZ momentVector1, LineLoadType symbol)
        {
            var host = hostElemId == null ? null : document.GetElement(hostElemId);
            var curve = (host?.Location as LocationCurve)?.Curve ?? (host as AnalyticalElement)?.GetCurve();
            if (curve == null) throw new Exceptions.ArgumentException("hostElemId is not a member with a curve.");
            var load = new LineLoad { Curve = curve, ForceVector1 = forceVector1, MomentVector1 = momentVector1 ?? XYZ.Zero, HostElementId = hostElemId, Name = "Line Load" };
            load.Category = Category.Of(BuiltInCategory.OST_LineLoads);
            document.AddElement(load);
            // The end force is copied from forceVector1, so a line load made here always starts
            // uniform. ForceVector2 differs only after the FX2, FY2 and FZ2 parameters are set
            // again.
            load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FX2).Set(forceVector1.X);
            load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FY2).Set(forceVector1.Y);
            load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FZ2).Set(forceVector1.Z);
            return load;
        }

        internal override string Describe()
            => $"from {Document.Point(StartPoint)} to {Document.Point(EndPoint)}{Host}, force {Document.Point(ForceVector1)} to {Document.Point(ForceVector2)}, moment {Document.Point(MomentVector1)}";
    }

    public partial class AreaLoad : LoadBase
    {
        List<CurveLoop> loops;
        public XYZ ForceVector1 { get; internal set; }
        public IList<CurveLoop> GetLoops() => loops.ToList();

        public static AreaLoad Create(Document document, IList<CurveLoop> loops, XYZ forceVector, AreaLoadType symbol)
        {
            if (loops == null || loops.Count == 0 || loops.Any(l => l.IsOpen())) throw new Exceptions.ArgumentException("The loops must be closed.");
            var load = new AreaLoad { loops = loops.ToList(), ForceVector1 = forceVector, Name = "Area Load" };
            load.Category = Category.Of(BuiltInCategory.OST_AreaLoads);
            return document.AddElement(load);
        }

        internal override string Describe()
            => $"force {Document.Point(ForceVector1)} on " + string.Join(" ", loops[0].Select(c => Document.Point(c.GetEndPoint(0))));
    }
}
