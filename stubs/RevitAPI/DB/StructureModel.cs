// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the structural model of a project: analytical
// members and panels, family instances placed as columns and beams with their parameters, structural sections,
// point boundary conditions.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;

namespace Autodesk.Revit.DB
{
    public partial class Reference
    {
        internal Reference(Element element, XYZ point) : this(element) { GlobalPoint = point; }
        /// <summary>The point referred to, for references to a point of an element.</summary>
        public XYZ GlobalPoint { get; }
    }

    public partial class FamilySymbol
    {
        StructuralSection structuralSection;
        public bool IsActive { get; private set; }
        public void Activate() { IsActive = true; }
        public StructuralSection GetStructuralSection() => structuralSection;
        public void SetStructuralSection(StructuralSection section) { structuralSection = section; }
    }

    public partial class FamilyInstance
    {
        static readonly BuiltInParameter[] columnParameters =
        {
            BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM,
            BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM,
        };
        static readonly BuiltInParameter[] beamParameters =
        {
            BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, BuiltInParameter.YZ_JUSTIFICATION, BuiltInParameter.Y_OFFSET_VALUE, BuiltInParameter.Z_OFFSET_VALUE,
            BuiltInParameter.START_Y_OFFSET_VALUE, BuiltInParameter.END_Y_OFFSET_VALUE, BuiltInParameter.START_Z_OFFSET_VALUE, BuiltInParameter.END_Z_OFFSET_VALUE,
            BuiltInParameter.START_EXTENSION, BuiltInParameter.END_EXTENSION, BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH,
            BuiltInParameter.STRUCTURAL_FRAME_REL_CUT2_PARAM, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM,
        };

        public StructuralType StructuralType { get; internal set; } = StructuralType.NonStructural;
        public ElementId StructuralMaterialId => get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)?.AsElementId() ?? ElementId.InvalidElementId;

        /// <summary>Columns and beams have the parameters of their kind; other instances any.</summary>
        internal override bool HasParameter(BuiltInParameter parameterId)
            => StructuralType == StructuralType.Column ? columnParameters.Contains(parameterId)
             : StructuralType == StructuralType.Beam ? beamParameters.Contains(parameterId)
             : true;

        string LevelName(BuiltInParameter p) => Document.GetElement(get_Parameter(p)?.AsElementId())?.Name ?? "-";

        internal override string Describe()
        {
            var material = Document.GetElement(StructuralMaterialId)?.Name ?? "-";
            var section = Symbol?.GetStructuralSection()?.StructuralSectionGeneralShape.ToString() ?? "-";
            var family = $"family {Symbol?.FamilyName}, type {Symbol?.Name}, section {section}, material {material}";
            if (StructuralType == StructuralType.Column && Location is LocationPoint point)
                return $"column, {family}, at {Document.Point(point.Point)}, base {LevelName(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM)}, top {LevelName(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM)}, rotation {Document.Num(point.Rotation)} rad";
            if (StructuralType == StructuralType.Beam && Location is LocationCurve curve)
                return $"beam, {family}, from {Document.Point(curve.Curve.GetEndPoint(0))} to {Document.Point(curve.Curve.GetEndPoint(1))}, level {LevelName(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM)}";
            return family;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        /// <summary>A column (or other point-placed instance) at a point, its base on the level.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            var instance = NewInstance(symbol, structuralType);
            var point = new LocationPoint(location);
            instance.Location = point;
            instance.placement = Transform.CreateTranslation(location);
            point.Rotated = t => instance.placement = t.Multiply(instance.placement);
            document.AddElement(instance);
            if (structuralType == StructuralType.Column && level != null)
            {
                var above = new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>()
                    .Where(l => l.Elevation > level.Elevation).OrderBy(l => l.Elevation).FirstOrDefault() ?? level;
                instance.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM).Set(level.Id);
                instance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).Set(above.Id);
            }
            if (level != null) instance.LevelId = level.Id;
            return instance;
        }

        /// <summary>A beam (or brace) along a curve; the family's length axis (X) runs along the curve.</summary>
        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            var instance = NewInstance(symbol, structuralType);
            instance.Location = new LocationCurve(curve);
            var start = curve.GetEndPoint(0);
            var x = (curve.GetEndPoint(1) - start).Normalize();
            var y = (Math.Abs(x.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ).CrossProduct(x).Normalize();
            instance.placement = Transform.Identity;
            instance.placement.Origin = start; instance.placement.BasisX = x; instance.placement.BasisY = y; instance.placement.BasisZ = x.CrossProduct(y);
            document.AddElement(instance);
            if (level != null)
            {
                instance.LevelId = level.Id;
                instance.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM).Set(level.Id);
            }
            if (structuralType == StructuralType.Beam)
            {
                instance.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION).SetValueString("Uniform");
                // Revit computes the cut length from the member's geometry, keeps it read-only and
                // updates it; this stub writes the curve's length once at creation, so the value
                // does not follow later changes.
                instance.get_Parameter(BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH).Set(curve.Length);
            }
            return instance;
        }

        FamilyInstance NewInstance(FamilySymbol symbol, StructuralType structuralType)
        {
            if (symbol == null) throw new ArgumentNullException(nameof(symbol));
            if (!symbol.IsActive) throw new Exceptions.InvalidOperationException("The symbol is not active.");
            var category = symbol.Category ?? Category.Of(structuralType == StructuralType.Column ? BuiltInCategory.OST_StructuralColumns : BuiltInCategory.OST_StructuralFraming);
            return new FamilyInstance { Symbol = symbol, Name = symbol.Name, StructuralType = structuralType, Category = category };
        }

        /// <summary>Point boundary conditions at a referenced point of an analytical element.</summary>
        public BoundaryConditions NewPointBoundaryConditions(Reference reference,
            TranslationRotationValue X_Translation, double X_TranslationSpringModulus,
            TranslationRotationValue Y_Translation, double Y_TranslationSpringModulus,
            TranslationRotationValue Z_Translation, double Z_TranslationSpringModulus,
            TranslationRotationValue X_Rotation, double X_RotationSpringModulus,
            TranslationRotationValue Y_Rotation, double Y_RotationSpringModulus,
            TranslationRotationValue Z_Rotation, double Z_RotationSpringModulus)
        {
            if (reference?.GlobalPoint == null) throw new Exceptions.ArgumentException("The reference is not a point of an analytical element.");
            var bc = new BoundaryConditions { HostElementId = reference.ElementId, Point = reference.GlobalPoint, Name = "Boundary Conditions" };
            bc.Category = Category.Of(BuiltInCategory.OST_BoundaryConditions);
            document.AddElement(bc);
            void Set(BuiltInParameter direction, BuiltInParameter restraint, TranslationRotationValue value, double modulus)
            {
                bc.get_Parameter(direction).Set((int)value);
                bc.get_Parameter(restraint).Set(modulus);
            }
            Set(BuiltInParameter.BOUNDARY_DIRECTION_X, BuiltInParameter.BOUNDARY_RESTRAINT_X, X_Translation, X_TranslationSpringModulus);
            Set(BuiltInParameter.BOUNDARY_DIRECTION_Y, BuiltInParameter.BOUNDARY_RESTRAINT_Y, Y_Translation, Y_TranslationSpringModulus);
            Set(BuiltInParameter.BOUNDARY_DIRECTION_Z, BuiltInParameter.BOUNDARY_RESTRAINT_Z, Z_Translation, Z_TranslationSpringModulus);
            Set(BuiltInParameter.BOUNDARY_DIRECTION_ROT_X, BuiltInParameter.BOUNDARY_RESTRAINT_ROT_X, X_Rotation, X_RotationSpringModulus);
            Set(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Y, BuiltInParameter.BOUNDARY_RESTRAINT_ROT_Y, Y_Rotation, Y_RotationSpringModulus);
            Set(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Z, BuiltInParameter.BOUNDARY_RESTRAINT_ROT_Z, Z_Rotation, Z_RotationSpringModulus);
            return bc;
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum AnalyticalStructuralRole { StructuralRoleUnset, StructuralRoleBeam, StructuralRoleColumn, StructuralRoleMember, StructuralRoleFloor, StructuralRoleWall, StructuralRolePanel }
    public enum AnalyzeAs { NotApplicable, Gravity, Lateral, GravityLateral, Hanger, Mat, NotForModel, SlabOneWay, SlabTwoWay, SlabOnGrade }
    public enum AnalyticalCurveSelector { WholeCurve, StartPoint, EndPoint }
    /// <summary>Fixed = 0, Release = 1, Spring = 2, as the boundary condition's direction parameters hold them.</summary>
    public enum TranslationRotationValue { Fixed, Release, Spring }
    public enum BoundaryConditionsType { Point, Line, Area }

    public class AnalyticalModelSelector
    {
        public AnalyticalModelSelector(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
        public AnalyticalCurveSelector CurveSelector { get; set; } = AnalyticalCurveSelector.WholeCurve;
    }

    public abstract partial class AnalyticalElement
    {
        public virtual Curve GetCurve() => null;

        /// <summary>A reference to the element's curve, or to its start or end point.</summary>
        public Reference GetReference(AnalyticalModelSelector selector)
        {
            var curve = GetCurve() ?? throw new Exceptions.InvalidOperationException("The element has no curve.");
            switch (selector.CurveSelector)
            {
                case AnalyticalCurveSelector.StartPoint: return new Reference(this, curve.GetEndPoint(0));
                case AnalyticalCurveSelector.EndPoint: return new Reference(this, curve.GetEndPoint(1));
                default: return new Reference(this);
            }
        }
    }

    public partial class AnalyticalMember
    {
        Curve curve;

        public AnalyticalStructuralRole StructuralRole { get; set; } = AnalyticalStructuralRole.StructuralRoleMember;
        public AnalyzeAs AnalyzeAs { get; set; } = AnalyzeAs.NotApplicable;
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;

        public override Curve GetCurve() => curve;

        /// <summary>An analytical member along a curve; the project's parameter "Member Number" comes with it.</summary>
        public static AnalyticalMember Create(Document document, Curve curve)
        {
            var member = new AnalyticalMember { curve = curve, Name = "Analytical Member", Category = Category.Of(BuiltInCategory.OST_AnalyticalMember) };
            member.Param("Member Number", "Member Number");
            return document.AddElement(member);
        }

        internal override string Describe()
            => $"{StructuralRole.ToString().Replace("StructuralRole", "").ToLower()} from {Document.Point(curve.GetEndPoint(0))} to {Document.Point(curve.GetEndPoint(1))}" +
               $", physical {AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(Document).GetAssociatedElementId(Id)}";
    }

    public partial class AnalyticalPanel
    {
        public AnalyticalStructuralRole StructuralRole { get; set; } = AnalyticalStructuralRole.StructuralRolePanel;

        public static AnalyticalPanel Create(Document document, CurveLoop profile)
        {
            if (profile.IsOpen() || !profile.HasPlane()) throw new Exceptions.ArgumentException("The profile must be a closed planar curve loop.");
            return document.AddElement(new AnalyticalPanel { outerContour = profile, Name = "Analytical Panel", Category = Category.Of(BuiltInCategory.OST_AnalyticalPanel) });
        }

        internal override string Describe()
            => "contour " + string.Join(" ", outerContour.Select(c => Document.Point(c.GetEndPoint(0)))) +
               $", physical {AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(Document).GetAssociatedElementId(Id)}";
    }

    public partial class BoundaryConditions : Element
    {
        public ElementId HostElementId { get; internal set; }
        public XYZ Point { get; internal set; }
        /// <summary>
        /// This stub always returns Point, whereas Revit reports each condition's actual type,
        /// which can also be Line or Area.
        /// </summary>
        public BoundaryConditionsType GetBoundaryConditionsType() => BoundaryConditionsType.Point;

        string Code(BuiltInParameter p) => "FRS"[get_Parameter(p).AsInteger()].ToString();

        internal override string Describe()
            => $"point {Document.Point(Point)} of {HostElementId}, restraints " +
               Code(BuiltInParameter.BOUNDARY_DIRECTION_X) + Code(BuiltInParameter.BOUNDARY_DIRECTION_Y) + Code(BuiltInParameter.BOUNDARY_DIRECTION_Z) +
               Code(BuiltInParameter.BOUNDARY_DIRECTION_ROT_X) + Code(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Y) + Code(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Z);
    }
}

namespace Autodesk.Revit.DB.Structure.StructuralSections
{
    public enum StructuralSectionGeneralShape { NotDefined, GeneralI, GeneralT, GeneralH, GeneralR, GeneralS, GeneralF, GeneralU, GeneralW, GeneralC, GeneralLA, GeneralLZ, GeneralCEx }
    /// <summary>
    /// This enum holds only NotDefined, whereas Revit's enum lists the specific section shapes, so
    /// no section here can carry a specific shape.
    /// </summary>
    public enum StructuralSectionShape { NotDefined }

    /// <summary>A section's properties in internal units (ft, ft², ft⁴).</summary>
    public partial class StructuralSection
    {
        public StructuralSection() : this(StructuralSectionGeneralShape.NotDefined) { }
        protected StructuralSection(StructuralSectionGeneralShape shape) { StructuralSectionGeneralShape = shape; }

        public StructuralSectionGeneralShape StructuralSectionGeneralShape { get; }
        public StructuralSectionShape StructuralSectionShape { get; set; } = StructuralSectionShape.NotDefined;
        public string StructuralSectionShapeName { get; set; } = "";
        public double SectionArea { get; set; }
        public double MomentOfInertiaStrongAxis { get; set; }
        public double MomentOfInertiaWeakAxis { get; set; }
        public double TorsionalMomentOfInertia { get; set; }
    }

    public class StructuralSectionGeneralF : StructuralSection
    {
        public StructuralSectionGeneralF() : base(StructuralSectionGeneralShape.GeneralF) { }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class StructuralSectionGeneralH : StructuralSection
    {
        public StructuralSectionGeneralH() : base(StructuralSectionGeneralShape.GeneralH) { }
        public double Width { get; set; }
        public double Height { get; set; }
        public double WallNominalThickness { get; set; }
    }

    public class StructuralSectionGeneralS : StructuralSection
    {
        public StructuralSectionGeneralS() : base(StructuralSectionGeneralShape.GeneralS) { }
        public double Diameter { get; set; }
    }

    public class StructuralSectionGeneralR : StructuralSection
    {
        public StructuralSectionGeneralR() : base(StructuralSectionGeneralShape.GeneralR) { }
        public double Diameter { get; set; }
        public double WallNominalThickness { get; set; }
    }

    /// <summary>The flanged shapes: I, channel (U), T and angle (W).</summary>
    public abstract class StructuralSectionFlanged : StructuralSection
    {
        protected StructuralSectionFlanged(StructuralSectionGeneralShape shape) : base(shape) { }
        public double Width { get; set; }
        public double Height { get; set; }
        public double FlangeThickness { get; set; }
        public double WebThickness { get; set; }
    }

    public class StructuralSectionGeneralI : StructuralSectionFlanged { public StructuralSectionGeneralI() : base(StructuralSectionGeneralShape.GeneralI) { } }
    public class StructuralSectionGeneralU : StructuralSectionFlanged { public StructuralSectionGeneralU() : base(StructuralSectionGeneralShape.GeneralU) { } }
    public class StructuralSectionGeneralT : StructuralSectionFlanged { public StructuralSectionGeneralT() : base(StructuralSectionGeneralShape.GeneralT) { } }
    public class StructuralSectionGeneralW : StructuralSectionFlanged { public StructuralSectionGeneralW() : base(StructuralSectionGeneralShape.GeneralW) { } }
}
