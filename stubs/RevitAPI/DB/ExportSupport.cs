// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): what the export to an S3D model reads besides
// the project model: the end releases of analytical members, analytical openings, load cases, the document's
// display unit system and unit formatting, structural assets, the floor's core thickness, rays cast at an
// element's faces, and the elements that generate faces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public enum DisplayUnit { IMPERIAL, METRIC }

    public partial class Document
    {
        /// <summary>The unit system the document shows its values in.</summary>
        public DisplayUnit DisplayUnitSystem => GetUnits().UnitSystem == UnitSystem.Metric ? DisplayUnit.METRIC : DisplayUnit.IMPERIAL;
    }

    public static partial class SpecTypeId
    {
        public static readonly ForgeTypeId MassDensity = new ForgeTypeId("autodesk.spec.aec.structural:massDensity");
    }

    public static class UnitFormatUtils
    {
        // Internal unit of mass density: kg/ft³. Shown in kg/m³ (metric) or lb/ft³ (imperial).
        const double Foot = 0.3048, Pound = 0.45359237;

        /// <summary>The value (internal units) as the document's units show it: number, space, unit symbol.</summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing)
        {
            if (!specTypeId.Equals(SpecTypeId.MassDensity)) throw new Exceptions.ArgumentException("The spec is not one the stand-in formats: " + specTypeId);
            bool metric = units.UnitSystem == UnitSystem.Metric;
            double shown = metric ? value / (Foot * Foot * Foot) : value / Pound;
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            format.NumberDecimalSeparator = units.DecimalSymbol == DecimalSymbol.Comma ? "," : ".";
            return shown.ToString("0.00", format) + (metric ? " kg/m³" : " lb/ft³");
        }
    }

    public enum StructuralAssetClass { Undefined, Basic, Generic, Metal, Concrete, Wood, Liquid, Gas, Plastic }

    public partial class StructuralAsset
    {
        public StructuralAsset(string name, StructuralAssetClass assetClass) { Name = name; StructuralAssetClass = assetClass; }
        public string Name { get; set; }
        public StructuralAssetClass StructuralAssetClass { get; }
    }

    public partial class PropertySetElement
    {
        /// <summary>A property set holding a structural asset, to give a material by its StructuralAssetId.</summary>
        public static PropertySetElement Create(Document document, StructuralAsset structuralAsset)
            => document.AddElement(new PropertySetElement { asset = structuralAsset, Name = structuralAsset.Name });
    }

    public partial class Element
    {
        /// <summary>The value of a read-only parameter that the element works out; null for stored ones.</summary>
        internal virtual object ComputedParameter(string name) => null;

        /// <summary>The display text of a parameter's value where it is not the stored value's own; else null.</summary>
        internal virtual string ValueString(Parameter parameter) => null;

        /// <summary>The elements whose geometry makes a face or edge of this element: the element itself.</summary>
        public ICollection<ElementId> GetGeneratingElementIds(GeometryObject geometryObject) => new List<ElementId> { Id };
    }

    public partial class Floor
    {
        /// <summary>The thickness of the core layers of the floor's type.</summary>
        internal override object ComputedParameter(string name)
        {
            if (name != nameof(BuiltInParameter.STRUCTURAL_FLOOR_CORE_THICKNESS)) return null;
            var structure = FloorType.GetCompoundStructure();
            var layers = structure.GetLayers();
            double core = 0;
            for (int i = structure.GetFirstCoreLayerIndex(); i <= structure.GetLastCoreLayerIndex(); i++) core += layers[i].Width;
            return core;
        }
    }

    public partial class Family
    {
        // What the structural section parameters of a family say; empty for families made in the project.
        public string StructuralCodeName { get; set; } = "";
        public string StructuralFamilyNameKey { get; set; } = "";
        public Structure.StructuralSections.StructuralSectionShape StructuralSectionShape { get; set; } = Structure.StructuralSections.StructuralSectionShape.NotDefined;
    }

    public partial class FamilyParameter
    {
        /// <summary>The family's parameters hold lengths.</summary>
        public StorageType StorageType => StorageType.Double;
    }

    public partial class FamilyType
    {
        public double? AsDouble(FamilyParameter familyParameter) => values.TryGetValue(familyParameter.Definition.Name, out var v) ? v : (double?)null;
        public int? AsInteger(FamilyParameter familyParameter) => (int?)AsDouble(familyParameter);
        public string AsString(FamilyParameter familyParameter) => null;
        public ElementId AsElementId(FamilyParameter familyParameter) => ElementId.InvalidElementId;
        public string AsValueString(FamilyParameter familyParameter) => AsDouble(familyParameter)?.ToString("0.###", CultureInfo.InvariantCulture);
    }

    public partial class CurveArray
    {
        [System.Runtime.CompilerServices.IndexerName("Curve")]
        public Curve this[int index] => get_Item(index);
    }

    /// <summary>A point placed in the model.</summary>
    public partial class ReferencePoint : Element
    {
        public XYZ Position { get; set; }
    }

    public enum ElementReferenceType { REFERENCE_TYPE_NONE, REFERENCE_TYPE_LINEAR, REFERENCE_TYPE_SURFACE, REFERENCE_TYPE_FOREIGN, REFERENCE_TYPE_INSTANCE, REFERENCE_TYPE_CUT_EDGE, REFERENCE_TYPE_MESH, REFERENCE_TYPE_SUBELEMENT }

    public partial class Reference
    {
        public ElementReferenceType ElementReferenceType { get; internal set; } = ElementReferenceType.REFERENCE_TYPE_NONE;
    }

    public enum FindReferenceTarget { Element, Mesh, Edge, Curve, Face, All }

    public class ReferenceWithContext
    {
        readonly Reference reference;
        internal ReferenceWithContext(Reference reference, double proximity) { this.reference = reference; Proximity = proximity; }
        public Reference GetReference() => reference;
        /// <summary>The distance from the ray's origin to the hit.</summary>
        public double Proximity { get; }
    }

    /// <summary>Casts rays at the faces of one element.</summary>
    public class ReferenceIntersector
    {
        readonly ElementId targetElementId;
        readonly FindReferenceTarget targetType;
        readonly Document document;

        public ReferenceIntersector(ElementId targetElementId, FindReferenceTarget targetType, View3D view3d)
        {
            this.targetElementId = targetElementId;
            this.targetType = targetType;
            document = view3d.Document;
        }

        /// <summary>Where the ray from origin along direction passes through the element's planar faces, nearest first.</summary>
        public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
        {
            var element = document.GetElement(targetElementId);
            var hits = new List<ReferenceWithContext>();
            if (element == null || (targetType != FindReferenceTarget.Face && targetType != FindReferenceTarget.All)) return hits;
            var ray = direction.Normalize();
            foreach (var face in Faces(element.get_Geometry(new Options())))
            {
                double along = ray.DotProduct(face.FaceNormal);
                if (Math.Abs(along) < 1e-12) continue;
                double t = (face.Origin - origin).DotProduct(face.FaceNormal) / along;
                var hit = origin + ray * t;
                if (t < 0 || !face.Contains(hit)) continue;
                hits.Add(new ReferenceWithContext(new Reference(element, hit) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE }, t));
            }
            return hits.OrderBy(h => h.Proximity).ToList();
        }

        static IEnumerable<PlanarFace> Faces(GeometryElement geometry)
        {
            if (geometry == null) yield break;
            foreach (var g in geometry)
            {
                if (g is Solid solid) foreach (var f in solid.Faces.OfType<PlanarFace>()) yield return f;
                if (g is GeometryInstance instance) foreach (var f in Faces(instance.GetInstanceGeometry())) yield return f;
            }
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public DB.Options NewGeometryOptions() => new DB.Options();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public partial class BoundaryConditions
    {
        static readonly string[] directionParameters =
        {
            nameof(BuiltInParameter.BOUNDARY_DIRECTION_X), nameof(BuiltInParameter.BOUNDARY_DIRECTION_Y), nameof(BuiltInParameter.BOUNDARY_DIRECTION_Z),
            nameof(BuiltInParameter.BOUNDARY_DIRECTION_ROT_X), nameof(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Y), nameof(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Z),
        };

        /// <summary>The direction parameters show their TranslationRotationValue: "Fixed", "Release", "Spring".</summary>
        internal override string ValueString(Parameter parameter)
            => directionParameters.Contains(parameter.Definition.Name) && parameter.HasValue ? ((TranslationRotationValue)parameter.AsInteger()).ToString() : null;
    }

    public enum AnalyticalElementSelector { StartOrBase, EndOrTop, Whole }

    /// <summary>The releases of one end of an analytical member: true where the force or moment is released.</summary>
    public class ReleaseConditions
    {
        public ReleaseConditions(AnalyticalElementSelector position, bool fx, bool fy, bool fz, bool mx, bool my, bool mz)
        {
            Position = position; Fx = fx; Fy = fy; Fz = fz; Mx = mx; My = my; Mz = mz;
        }

        public AnalyticalElementSelector Position { get; }
        public bool Fx { get; }
        public bool Fy { get; }
        public bool Fz { get; }
        public bool Mx { get; }
        public bool My { get; }
        public bool Mz { get; }
    }

    public partial class AnalyticalMember
    {
        // Both ends fixed until set, as Revit makes a new member.
        ReleaseConditions startRelease = new ReleaseConditions(AnalyticalElementSelector.StartOrBase, false, false, false, false, false, false);
        ReleaseConditions endRelease = new ReleaseConditions(AnalyticalElementSelector.EndOrTop, false, false, false, false, false, false);

        /// <summary>The release conditions of the start, then of the end.</summary>
        public IList<ReleaseConditions> GetReleaseConditions() => new List<ReleaseConditions> { startRelease, endRelease };

        public void SetReleaseConditions(ReleaseConditions releaseConditions)
        {
            if (releaseConditions.Position == AnalyticalElementSelector.EndOrTop) endRelease = releaseConditions;
            else startRelease = releaseConditions;
        }
    }

    public partial class AnalyticalOpening
    {
        /// <summary>An opening in an analytical panel, bounded by a closed loop in the panel's plane.</summary>
        public static AnalyticalOpening Create(Document document, CurveLoop profile, ElementId panelId)
        {
            if (!(document.GetElement(panelId) is AnalyticalPanel panel)) throw new Exceptions.ArgumentException("panelId is not an analytical panel.");
            if (profile.IsOpen()) throw new Exceptions.ArgumentException("The profile must be a closed curve loop.");
            var opening = document.AddElement(new AnalyticalOpening { outerContour = profile, Name = "Analytical Opening" });
            panel.openingIds.Add(opening.Id);
            return opening;
        }
    }

    public partial class LoadCase : Element
    {
        /// <summary>A load case; loads refer to it by LoadCaseId.</summary>
        public static LoadCase Create(Document document, string name, ElementId natureId, ElementId subcategoryId)
            => document.AddElement(new LoadCase { Name = name });
    }

    public partial class LineLoad
    {
        /// <summary>A uniform line load from one point to another, on no host.</summary>
        public static LineLoad Create(Document document, XYZ startPoint, XYZ endPoint, XYZ forceVector, XYZ momentVector, LineLoadType symbol, SketchPlane plane)
        {
            var load = new LineLoad { Curve = Line.CreateBound(startPoint, endPoint), ForceVector1 = forceVector, MomentVector1 = momentVector ?? XYZ.Zero, Name = "Line Load" };
            load.Category = Category.Of(BuiltInCategory.OST_LineLoads);
            document.AddElement(load);
            load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FX2).Set(forceVector.X);
            load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FY2).Set(forceVector.Y);
            load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FZ2).Set(forceVector.Z);
            return load;
        }
    }

    public abstract partial class LoadBase
    {
        public ElementId LoadCaseId { get; set; } = ElementId.InvalidElementId;
        public LoadCase LoadCase => Document.GetElement(LoadCaseId) as LoadCase;
        public string LoadCaseName => LoadCase?.Name ?? "";
    }
}
