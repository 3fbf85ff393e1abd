// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): what family code creates in a family document:
// reference planes, sketch planes, extrusions and sweeps (prism solids of their profiles, with faces that
// carry references), alignments and dimensions (measured between the reference planes they reference),
// and the curve and reference arrays these take.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>The view that owns a view-specific element; invalid for model elements.</summary>
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        internal override bool Passes(Element element) => type.IsInstanceOfType(element);
    }

    public partial class Level
    {
        public Reference GetPlaneReference() => new Reference(this);
    }

    /// <summary>A plane through the line from its bubble end to its free end, spanned by that line and the cut vector.</summary>
    public partial class ReferencePlane
    {
        readonly XYZ cutVector;

        internal ReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVector)
        {
            if (bubbleEnd.IsAlmostEqualTo(freeEnd)) throw new Exceptions.ArgumentException("The bubble end and the free end are too close.");
            BubbleEnd = bubbleEnd;
            FreeEnd = freeEnd;
            this.cutVector = cutVector.Normalize();
        }

        /// <summary>An unnamed reference plane reads "Reference Plane", as in Revit.</summary>
        public override string Name { get => string.IsNullOrEmpty(base.Name) ? "Reference Plane" : base.Name; set => base.Name = value; }
        public XYZ BubbleEnd { get; set; }
        public XYZ FreeEnd { get; set; }
        public XYZ Direction => (FreeEnd - BubbleEnd).Normalize();
        public XYZ Normal => Direction.CrossProduct(cutVector).Normalize();

        public Plane GetPlane() => Plane.CreateByOriginAndBasis((BubbleEnd + FreeEnd) / 2, Direction, Normal.CrossProduct(Direction));
        public Reference GetReference() => new Reference(this);

        internal override void Move(XYZ translation) { BubbleEnd += translation; FreeEnd += translation; }
        internal override string Describe() => $"from {BubbleEnd} to {FreeEnd}, normal {Normal}";
    }

    public partial class SketchPlane
    {
        Plane plane;
        public Plane GetPlane() => plane;
        public static SketchPlane Create(Document document, Plane plane) => document.AddElement(new SketchPlane { plane = plane });
    }

    /// <summary>Solid or void form of a family.</summary>
    public abstract class GenericForm : Element
    {
        public bool IsSolid { get; internal set; }

        internal override string Describe()
        {
            var box = get_BoundingBox(null);
            return $"{(IsSolid ? "solid" : "void")}{(box == null ? "" : $", from {box.Min} to {box.Max}")}";
        }
    }

    /// <summary>A profile on a sketch plane extruded along the plane's normal from StartOffset to EndOffset.</summary>
    public class Extrusion : GenericForm
    {
        internal List<CurveLoop> profile;
        internal XYZ normal;

        public double StartOffset { get; internal set; }
        public double EndOffset { get; internal set; }

        internal override IEnumerable<GeometryObject> Geometry()
        {
            var start = Transform.CreateTranslation(normal * StartOffset);
            var loops = profile.Select(l => CurveLoop.CreateViaTransform(l, start)).ToList();
            yield return Solid.Prism(loops, normal * (EndOffset - StartOffset), face => new Reference(this));
        }

        internal override void Move(XYZ translation)
            => profile = profile.Select(l => CurveLoop.CreateViaTransform(l, Transform.CreateTranslation(translation))).ToList();
    }

    /// <summary>
    /// A profile swept along a path of lines. The profile is drawn in XY; at the start of each path line it
    /// stands across the line: profile X along Z x (line direction), profile Y up from it.
    /// </summary>
    public class Sweep : GenericForm
    {
        internal List<CurveLoop> profile;
        internal List<Curve> path;

        internal override IEnumerable<GeometryObject> Geometry()
        {
            // Each path curve is swept here as the straight segment between its two end points, so
            // an arc in the path gives a prism along its chord rather than the curved sweep Revit
            // builds.
            foreach (var curve in path)
            {
                var a = curve.GetEndPoint(0); var b = curve.GetEndPoint(1);
                var along = (b - a).Normalize();
                var across = XYZ.BasisZ.CrossProduct(along);
                across = across.IsZeroLength() ? XYZ.BasisX : across.Normalize();
                var frame = Transform.Identity;
                frame.Origin = a; frame.BasisX = across; frame.BasisY = along.CrossProduct(across); frame.BasisZ = along;
                yield return Solid.Prism(profile.Select(l => CurveLoop.CreateViaTransform(l, frame)).ToList(), b - a, face => new Reference(this));
            }
        }

        internal override void Move(XYZ translation)
            => path = path.Select(c => c.CreateTransformed(Transform.CreateTranslation(translation))).ToList();
    }

    public enum ProfilePlaneLocation { Start, Middle, End }

    public abstract class SweepProfile { }

    public class CurveLoopsProfile : SweepProfile
    {
        internal CurveLoopsProfile(CurveArrArray profile) { Profile = profile; }
        public CurveArrArray Profile { get; set; }
    }

    /// <summary>An alignment (two references locked together) or a dimension measured along a line.</summary>
    public partial class Dimension
    {
        internal readonly List<Reference> references = new List<Reference>();
        internal Line line;
        internal bool isAlignment;

        public View View { get; internal set; }
        public FamilyParameter FamilyLabel { get; set; }
        public ReferenceArray References { get { var a = new ReferenceArray(); foreach (var r in references) a.Append(r); return a; } }

        /// <summary>The distance along the dimension line between the two reference planes it references.</summary>
        public double? Value
        {
            get
            {
                // Unlike Revit, which measures a dimension between whatever references it holds,
                // this stub gives a value only between exactly two reference planes crossed by the
                // dimension line, and null for any other case.
                if (isAlignment || references.Count != 2) return null;
                var planes = references.Select(r => Document.GetElement(r.ElementId) as ReferencePlane).ToList();
                if (planes.Any(p => p == null)) return null;
                var d = line.Direction;
                var at = planes.Select(p => p.Normal.DotProduct(d)).ToList();
                if (at.Any(x => Math.Abs(x) < 1e-9)) return null;
                var t = planes.Select((p, i) => (p.GetPlane().Origin - line.Origin).DotProduct(p.Normal) / at[i]).ToList();
                return Math.Abs(t[1] - t[0]);
            }
        }

        internal override string Describe()
        {
            string Of(Reference r) { var e = Document.GetElement(r.ElementId); return string.IsNullOrEmpty(e?.Name) ? $"{e?.GetType().Name} {r.ElementId}" : e.Name; }
            var refs = string.Join(" and ", references.Select(Of));
            if (isAlignment) return "aligns " + refs;
            var value = Value;
            return $"{refs}{(value == null ? "" : " = " + value.Value.ToString("0.######", CultureInfo.InvariantCulture))}{(FamilyLabel == null ? "" : ", label " + FamilyLabel.Definition.Name)}";
        }
    }

    public partial class CurveArray : IEnumerable<Curve>
    {
        readonly List<Curve> curves = new List<Curve>();
        public void Append(Curve curve) => curves.Add(curve);
        public int Size => curves.Count;
        public bool IsEmpty => curves.Count == 0;
        public Curve get_Item(int index) => curves[index];
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class CurveArrArray : IEnumerable<CurveArray>
    {
        readonly List<CurveArray> arrays = new List<CurveArray>();
        public void Append(CurveArray curveArray) => arrays.Add(curveArray);
        public int Size => arrays.Count;
        public bool IsEmpty => arrays.Count == 0;
        public CurveArray get_Item(int index) => arrays[index];
        public IEnumerator<CurveArray> GetEnumerator() => arrays.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal List<CurveLoop> Loops() => arrays.Select(a => CurveLoop.Create(a.ToList())).ToList();
    }

    public partial class ReferenceArray : IEnumerable<Reference>
    {
        readonly List<Reference> references = new List<Reference>();
        public void Append(Reference reference) => references.Add(reference);
        public int Size => references.Count;
        public bool IsEmpty => references.Count == 0;
        public Reference get_Item(int index) => references[index];
        public IEnumerator<Reference> GetEnumerator() => references.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class ReferencePointArray { }
}

namespace Autodesk.Revit.Creation
{
    public abstract partial class ItemFactoryBase
    {
        /// <summary>Locks two references together (in the family code: a face of a form to a level).</summary>
        public DB.Dimension NewAlignment(DB.View view, DB.Reference reference1, DB.Reference reference2)
        {
            if (reference1 == null || reference2 == null) throw new Exceptions.ArgumentNullException("reference");
            var alignment = document.AddElement(new DB.Dimension { View = view, isAlignment = true });
            alignment.references.Add(reference1);
            alignment.references.Add(reference2);
            alignment.OwnerViewId = view?.Id ?? DB.ElementId.InvalidElementId;
            return alignment;
        }

        public DB.Dimension NewDimension(DB.View view, DB.Line line, DB.ReferenceArray references)
        {
            if (references.Size < 2) throw new Exceptions.ArgumentException("A dimension needs two references.");
            var dimension = document.AddElement(new DB.Dimension { View = view, line = line });
            dimension.references.AddRange(references);
            dimension.OwnerViewId = view?.Id ?? DB.ElementId.InvalidElementId;
            return dimension;
        }
    }

    public partial class FamilyItemFactory
    {
        /// <summary>
        /// The view argument is ignored in this stub; Revit uses it as the view where the reference
        /// plane is visible.
        /// </summary>
        public DB.ReferencePlane NewReferencePlane(DB.XYZ bubbleEnd, DB.XYZ freeEnd, DB.XYZ cutVec, DB.View pView)
            => document.AddElement(new DB.ReferencePlane(bubbleEnd, freeEnd, cutVec));

        /// <summary>An extrusion of closed loops (outer first, then holes) lying on the sketch plane, along its normal.</summary>
        public DB.Extrusion NewExtrusion(bool isSolid, DB.CurveArrArray profile, DB.SketchPlane sketchPlane, double end)
        {
            if (profile == null || profile.IsEmpty || profile.Any(a => a.IsEmpty)) throw new Exceptions.ArgumentException("The profile is empty.");
            var loops = profile.Loops();
            if (loops.Any(l => l.IsOpen())) throw new Exceptions.ArgumentException("The profile is not closed.");
            return document.AddElement(new DB.Extrusion { IsSolid = isSolid, profile = loops, normal = sketchPlane.GetPlane().Normal, EndOffset = end });
        }

        public DB.Sweep NewSweep(bool isSolid, DB.CurveArray path, DB.SketchPlane pathPlane, DB.SweepProfile profile,
            int profileLocationCurveIndex, DB.ProfilePlaneLocation profilePlaneLocation)
        {
            // This stub takes only curve-loop profiles: any other SweepProfile fails the cast with
            // InvalidCastException. The path plane, profile curve index and profile plane location
            // are ignored here, whereas Revit places the profile at that path curve and location.
            var loops = ((DB.CurveLoopsProfile)profile).Profile.Loops();
            if (loops.Count == 0 || loops.Any(l => l.NumberOfCurves() == 0 || l.IsOpen())) throw new Exceptions.ArgumentException("The profile is not closed.");
            return document.AddElement(new DB.Sweep { IsSolid = isSolid, profile = loops, path = path.ToList() });
        }
    }

    public partial class Application
    {
        public DB.CurveArray NewCurveArray() => new DB.CurveArray();
        public DB.CurveArrArray NewCurveArrArray() => new DB.CurveArrArray();
        public DB.CurveLoopsProfile NewCurveLoopsProfile(DB.CurveArrArray curves) => new DB.CurveLoopsProfile(curves);
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>
    /// This stub derives from System.ArgumentNullException; Revit's class of this name derives from
    /// Revit's own ArgumentException instead, so a catch written for either base type behaves
    /// differently against the two.
    /// </summary>
    public class ArgumentNullException : System.ArgumentNullException
    {
        public ArgumentNullException(string paramName) : base(paramName) { }
    }
}
