// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): geometry as real vector maths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        const double Tolerance = 1e-9;

        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ() : this(0, 0, 0) { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        /// <summary>
        /// Here any index other than 0 or 1 reads Z, while Revit throws for an index outside 0 to
        /// 2.
        /// </summary>
        public double this[int index] => index == 0 ? X : index == 1 ? Y : Z;

        public XYZ Add(XYZ o) => new XYZ(X + o.X, Y + o.Y, Z + o.Z);
        public XYZ Subtract(XYZ o) => new XYZ(X - o.X, Y - o.Y, Z - o.Z);
        public XYZ Multiply(double f) => new XYZ(X * f, Y * f, Z * f);
        public XYZ Divide(double f) => new XYZ(X / f, Y / f, Z / f);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() { var l = GetLength(); return l < Tolerance ? this : Divide(l); }
        public bool IsZeroLength() => GetLength() < Tolerance;
        public double DistanceTo(XYZ o) => Subtract(o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-6);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) <= tolerance;

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double f) => a.Multiply(f);
        public static XYZ operator *(double f, XYZ a) => a.Multiply(f);
        public static XYZ operator /(XYZ a, double f) => a.Divide(f);

        public override string ToString() => FormattableString.Invariant($"({X:0.#########}, {Y:0.#########}, {Z:0.#########})");
    }

    public class Transform
    {
        public Transform(Transform source) { Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ; }
        Transform() { }

        public static Transform Identity => new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };
        public static Transform CreateTranslation(XYZ vector) { var t = Identity; t.Origin = vector; return t; }
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var u = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + u.CrossProduct(v) * Math.Sin(angle) + u * (u.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform { BasisX = Rot(XYZ.BasisX), BasisY = Rot(XYZ.BasisY), BasisZ = Rot(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public Transform Multiply(Transform right)
            => new Transform { Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ) };
        public Transform Inverse
        {
            get
            {
                // Rows of the inverse of the (orthonormal or general) 3x3 matrix, by cofactors.
                var c0 = BasisY.CrossProduct(BasisZ); var c1 = BasisZ.CrossProduct(BasisX); var c2 = BasisX.CrossProduct(BasisY);
                var det = BasisX.DotProduct(c0);
                var bx = new XYZ(c0.X, c1.X, c2.X) / det; var by = new XYZ(c0.Y, c1.Y, c2.Y) / det; var bz = new XYZ(c0.Z, c1.Z, c2.Z) / det;
                var t = new Transform { BasisX = bx, BasisY = by, BasisZ = bz };
                t.Origin = -t.OfVector(Origin);
                return t;
            }
        }
    }

    public abstract partial class Curve : GeometryObject
    {
        public bool IsBound { get; protected set; } = true;
        public abstract XYZ GetEndPoint(int index);
        /// <summary>The point at a normalized parameter in [0, 1] along the curve.</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract double Length { get; }
        public double ApproximateLength => Length;
        public abstract Curve CreateTransformed(Transform transform);
        public abstract Curve CreateReversed();
        public virtual IList<XYZ> Tessellate() => new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };
        public Reference Reference { get; internal set; }
    }

    public partial class Line : Curve
    {
        XYZ start, end;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // The length check here uses 1e-9, far tighter than Revit's short-curve tolerance, so
            // lines that Revit rejects as too short are still created by this stub.
            if (endpoint1.IsAlmostEqualTo(endpoint2, 1e-9))
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line { start = endpoint1, end = endpoint2 };
        }
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line { start = origin, end = origin + direction, IsBound = false };

        public XYZ Origin => start;
        public XYZ Direction => (end - start).Normalize();
        public override XYZ GetEndPoint(int index) => index == 0 ? start : end;
        public override XYZ Evaluate(double parameter, bool normalized) => start + (end - start) * (normalized ? parameter : parameter / Length);
        public override double Length => start.DistanceTo(end);
        public override Curve CreateTransformed(Transform transform) => new Line { start = transform.OfPoint(start), end = transform.OfPoint(end), IsBound = IsBound };
        public override Curve CreateReversed() => new Line { start = end, end = start, IsBound = IsBound };
    }

    public partial class Arc : Curve
    {
        public XYZ Center { get; private set; }
        public double Radius { get; private set; }
        public XYZ XDirection { get; private set; }
        public XYZ YDirection { get; private set; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);
        double startAngle, endAngle;

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
            => new Arc { Center = center, Radius = radius, startAngle = startAngle, endAngle = endAngle, XDirection = xAxis.Normalize(), YDirection = yAxis.Normalize() };

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
            => Create(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);

        /// <summary>The arc through three points: from end0 to end1 passing pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var a = end0 - pointOnArc; var b = end1 - pointOnArc;
            var n = a.CrossProduct(b);
            if (n.IsZeroLength()) throw new Exceptions.ArgumentsInconsistentException("The points are collinear.");
            var center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(n) / (2 * n.DotProduct(n));
            var x = (end0 - center).Normalize();
            var normal = (end0 - center).CrossProduct(pointOnArc - center).Normalize();
            var y = normal.CrossProduct(x);
            var arc = new Arc { Center = center, Radius = center.DistanceTo(end0), XDirection = x, YDirection = y };
            double Angle(XYZ p) { var d = p - center; var t = Math.Atan2(d.DotProduct(y), d.DotProduct(x)); return t < 0 ? t + 2 * Math.PI : t; }
            arc.endAngle = Angle(end1);
            return arc;
        }

        XYZ At(double angle) => Center + XDirection * (Radius * Math.Cos(angle)) + YDirection * (Radius * Math.Sin(angle));
        public override XYZ GetEndPoint(int index) => At(index == 0 ? startAngle : endAngle);
        public override XYZ Evaluate(double parameter, bool normalized)
            => At(normalized ? startAngle + parameter * (endAngle - startAngle) : startAngle + parameter / Radius);
        public override double Length => Radius * Math.Abs(endAngle - startAngle);
        public override Curve CreateTransformed(Transform t)
            => new Arc { Center = t.OfPoint(Center), Radius = Radius, startAngle = startAngle, endAngle = endAngle, XDirection = t.OfVector(XDirection), YDirection = t.OfVector(YDirection) };
        public override Curve CreateReversed()
            => new Arc { Center = Center, Radius = Radius, startAngle = -endAngle, endAngle = -startAngle, XDirection = XDirection, YDirection = -YDirection };
        public override IList<XYZ> Tessellate()
            => Enumerable.Range(0, 17).Select(i => Evaluate(i / 16.0, true)).ToList();
    }

    public partial class Plane : GeometryObject
    {
        public XYZ Origin { get; private set; }
        public XYZ Normal { get; private set; }
        public XYZ XVec { get; private set; }
        public XYZ YVec { get; private set; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            var x = Math.Abs(n.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(n).Normalize();
            if (Math.Abs(n.Z) > 0.9) x = (x - n * x.DotProduct(n)).Normalize();
            return new Plane { Origin = origin, Normal = n, XVec = x, YVec = n.CrossProduct(x) };
        }

        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
            => new Plane { Origin = origin, XVec = basisX.Normalize(), YVec = basisY.Normalize(), Normal = basisX.CrossProduct(basisY).Normalize() };

    }

    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves) { var l = new CurveLoop(); foreach (var c in curves) l.Append(c); return l; }
        public static CurveLoop CreateViaTransform(CurveLoop loop, Transform transform) => Create(loop.Select(c => c.CreateTransformed(transform)).ToList());

        /// <summary>
        /// Revit throws when an appended curve does not start where the loop ends; this stub
        /// accepts any curve, and IsOpen checks only the join from the last curve back to the
        /// first.
        /// </summary>
        public void Append(Curve curve) => curves.Add(curve);
        public int NumberOfCurves() => curves.Count;
        public bool IsOpen() => curves.Count == 0 || !curves.Last().GetEndPoint(1).IsAlmostEqualTo(curves[0].GetEndPoint(0));
        public CurveLoopIterator GetCurveLoopIterator() => new CurveLoopIterator(curves);

        public bool HasPlane() => TryPlane() != null;
        public Plane GetPlane() => TryPlane() ?? throw new Exceptions.InvalidOperationException("The curve loop is not planar.");

        Plane TryPlane()
        {
            var points = curves.SelectMany(c => c.Tessellate()).ToList();
            if (points.Count < 3) return null;
            // Newell's method gives the normal of a planar polygon, oriented by its winding.
            var n = XYZ.Zero;
            for (int i = 0; i < points.Count; i++)
            {
                var a = points[i]; var b = points[(i + 1) % points.Count];
                n += new XYZ((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            if (n.IsZeroLength()) return null;
            n = n.Normalize();
            var origin = points[0];
            if (points.Any(p => Math.Abs((p - origin).DotProduct(n)) > 1e-6)) return null;
            var x = (curves[0].GetEndPoint(1) - curves[0].GetEndPoint(0)).Normalize();
            return Plane.CreateByOriginAndBasis(origin, x, n.CrossProduct(x));
        }

        public bool IsCounterclockwise(XYZ normal) => HasPlane() && GetPlane().Normal.DotProduct(normal) > 0;

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveLoopIterator : IEnumerator<Curve>
    {
        readonly List<Curve> curves; int index = -1;
        internal CurveLoopIterator(List<Curve> curves) { this.curves = curves; }
        public Curve Current => curves[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < curves.Count;
        public void Reset() => index = -1;
        public void Dispose() { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>
    /// This stub derives from System.ArgumentException; Revit's class derives from Revit's own
    /// ArgumentException, so catch clauses for the System type see it differently.
    /// </summary>
    public class ArgumentsInconsistentException : System.ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
}
