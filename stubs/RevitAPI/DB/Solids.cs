// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): element geometry. Extrusions, floors and
// walls give a prism Solid built from their profile, with PlanarFaces and edge loops, for the code
// that reads faces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class UV
    {
        public static readonly UV Zero = new UV(0, 0);
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
        public static UV operator *(double f, UV a) => new UV(a.U * f, a.V * f);
    }

    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public View View { get; set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;

        internal static BoundingBoxXYZ Of(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            if (list.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)),
            };
        }
    }

    public abstract partial class GeometryObject
    {
        /// <summary>The points that bound this object, for bounding boxes.</summary>
        internal abstract IEnumerable<XYZ> Points();
        /// <summary>This object moved by a transform.</summary>
        internal abstract GeometryObject Transformed(Transform transform);
    }

    public abstract partial class Curve
    {
        internal override IEnumerable<XYZ> Points() => Tessellate();
        internal override GeometryObject Transformed(Transform transform) => CreateTransformed(transform);
    }

    public partial class Plane
    {
        internal override IEnumerable<XYZ> Points() => new[] { Origin };
        internal override GeometryObject Transformed(Transform t) => CreateByOriginAndBasis(t.OfPoint(Origin), t.OfVector(XVec), t.OfVector(YVec));
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public GeometryElement GetTransformed(Transform transform) => (GeometryElement)Transformed(transform);

        internal override IEnumerable<XYZ> Points() => objects.SelectMany(o => o.Points());
        internal override GeometryObject Transformed(Transform t) => new GeometryElement(objects.Select(o => o.Transformed(t)));
    }

    public class GeometryInstance : GeometryObject
    {
        readonly GeometryElement symbolGeometry;
        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform) { this.symbolGeometry = symbolGeometry; Transform = transform; }

        public Transform Transform { get; }
        public GeometryElement GetInstanceGeometry() => symbolGeometry.GetTransformed(Transform);

        internal override IEnumerable<XYZ> Points() => GetInstanceGeometry().Points();
        internal override GeometryObject Transformed(Transform t) => new GeometryInstance(symbolGeometry, t.Multiply(Transform));
    }

    public class Mesh : GeometryObject
    {
        readonly List<XYZ> vertices;
        internal Mesh(IEnumerable<XYZ> vertices) { this.vertices = vertices.ToList(); }
        public IList<XYZ> Vertices => vertices;
        /// <summary>
        /// Vertices are read as consecutive triples, one triangle each. A Revit mesh lists distinct
        /// vertices and indexes them from its triangles, so there the vertex count need not be
        /// three times NumTriangles.
        /// </summary>
        public int NumTriangles => vertices.Count / 3;
        internal override IEnumerable<XYZ> Points() => vertices;
        internal override GeometryObject Transformed(Transform t) => new Mesh(vertices.Select(t.OfPoint));
    }

    public class Edge : GeometryObject
    {
        readonly Curve curve;
        internal Edge(Curve curve) { this.curve = curve; }
        public Curve AsCurve() => curve;
        public double ApproximateLength => curve.Length;
        public IList<XYZ> Tessellate() => curve.Tessellate();
        public XYZ Evaluate(double parameter) => curve.Evaluate(parameter, true);
        public Reference Reference { get; internal set; }
        internal override IEnumerable<XYZ> Points() => curve.Tessellate();
        internal override GeometryObject Transformed(Transform t) => new Edge(curve.CreateTransformed(t)) { Reference = Reference };
    }

    public class EdgeArray : IEnumerable<Edge>
    {
        readonly List<Edge> edges = new List<Edge>();
        public EdgeArray() { }
        internal EdgeArray(IEnumerable<Edge> edges) { this.edges.AddRange(edges); }
        public int Size => edges.Count;
        public bool IsEmpty => edges.Count == 0;
        public Edge get_Item(int index) => edges[index];
        public void Append(Edge edge) => edges.Add(edge);
        public IEnumerator<Edge> GetEnumerator() => edges.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EdgeArrayArray : IEnumerable<EdgeArray>
    {
        readonly List<EdgeArray> loops;
        internal EdgeArrayArray(IEnumerable<EdgeArray> loops) { this.loops = loops.ToList(); }
        public int Size => loops.Count;
        public bool IsEmpty => loops.Count == 0;
        public EdgeArray get_Item(int index) => loops[index];
        public IEnumerator<EdgeArray> GetEnumerator() => loops.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
        public abstract EdgeArrayArray EdgeLoops { get; }
        public abstract XYZ ComputeNormal(UV point);
        public abstract SetComparisonResult Intersect(Curve curve);
        public IList<CurveLoop> GetEdgesAsCurveLoops() => EdgeLoops.Select(l => CurveLoop.Create(l.Select(e => e.AsCurve()).ToList())).ToList();
        public double Area { get; internal set; }
    }

    public class PlanarFace : Face
    {
        readonly List<List<Curve>> loops;

        /// <summary>A planar face bounded by loops of curves: the outer one first, then its holes.</summary>
        internal PlanarFace(XYZ normal, IEnumerable<IEnumerable<Curve>> loops, Reference reference)
        {
            this.loops = loops.Select(l => l.ToList()).ToList();
            FaceNormal = normal.Normalize();
            Origin = this.loops[0][0].GetEndPoint(0);
            XVector = (this.loops[0][0].GetEndPoint(1) - Origin).Normalize();
            YVector = FaceNormal.CrossProduct(XVector);
            Reference = reference;
            // The area comes from the tessellated loops, with the holes subtracted. A face bounded
            // by arcs therefore measures its chord polygon, slightly less than the exact area
            // Revit gives. A loop with fewer than three points gives 0.
            Area = Polygon(this.loops[0]).Count > 2 ? Math.Abs(SignedArea(Polygon(this.loops[0]))) - this.loops.Skip(1).Sum(l => Math.Abs(SignedArea(Polygon(l)))) : 0;
        }

        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }

        /// <summary>
        /// Each read builds new Edge objects with no Reference, so edges of these faces never carry
        /// references. Revit supplies edge references when geometry is requested with
        /// ComputeReferences.
        /// </summary>
        public override EdgeArrayArray EdgeLoops => new EdgeArrayArray(loops.Select(l => new EdgeArray(l.Select(c => new Edge(c)))));
        public override XYZ ComputeNormal(UV point) => FaceNormal;

        List<UV> Polygon(IEnumerable<Curve> loop)
            => loop.SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).Select(p => Project(p)).ToList();

        UV Project(XYZ p) { var d = p - Origin; return new UV(d.DotProduct(XVector), d.DotProduct(YVector)); }

        double SignedArea(List<UV> poly)
        {
            double a = 0;
            for (int i = 0; i < poly.Count; i++) { var p = poly[i]; var q = poly[(i + 1) % poly.Count]; a += p.U * q.V - q.U * p.V; }
            return a / 2;
        }

        static bool Inside(List<UV> poly, UV p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                var a = poly[i]; var b = poly[j];
                if ((a.V > p.V) != (b.V > p.V) && p.U < (b.U - a.U) * (p.V - a.V) / (b.V - a.V) + a.U) inside = !inside;
            }
            return inside;
        }

        /// <summary>Whether a point of the face's plane lies on the face, its boundary included.</summary>
        internal bool Contains(XYZ point)
        {
            var p = Project(point);
            if (loops.SelectMany(l => l).Any(c => DistanceToCurve(c, point) < 1e-6)) return true;
            return Inside(Polygon(loops[0]), p) && !loops.Skip(1).Any(l => Inside(Polygon(l), p));
        }

        static double DistanceToCurve(Curve c, XYZ p)
        {
            var pts = c.Tessellate();
            double best = double.MaxValue;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                var a = pts[i]; var ab = pts[i + 1] - a;
                var t = Math.Max(0, Math.Min(1, (p - a).DotProduct(ab) / ab.DotProduct(ab)));
                best = Math.Min(best, p.DistanceTo(a + ab * t));
            }
            return best;
        }

        /// <summary>Subset when the curve lies in the face, Overlap when it crosses or partly lies in it, else Disjoint.
        /// An unbound line counts where it passes within the face's extent.</summary>
        public override SetComparisonResult Intersect(Curve curve)
        {
            var points = curve.IsBound ? curve.Tessellate() : UnboundSamples((Line)curve);
            var inPlane = points.All(p => Math.Abs((p - Origin).DotProduct(FaceNormal)) < 1e-6);
            if (inPlane)
            {
                var inside = points.Count(Contains);
                if (curve.IsBound && inside == points.Count) return SetComparisonResult.Subset;
                return inside > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
            }
            for (int i = 0; i + 1 < points.Count; i++)
            {
                var a = points[i]; var b = points[i + 1];
                var da = (a - Origin).DotProduct(FaceNormal); var db = (b - Origin).DotProduct(FaceNormal);
                if (da * db > 0) continue;
                var hit = a + (b - a) * (da / (da - db));
                if (Contains(hit)) return SetComparisonResult.Overlap;
            }
            return SetComparisonResult.Disjoint;
        }

        IList<XYZ> UnboundSamples(Line line)
        {
            var extent = loops[0].SelectMany(c => c.Tessellate()).Max(p => p.DistanceTo(line.Origin)) + 1;
            return Enumerable.Range(0, 401).Select(i => line.Origin + line.Direction * (extent * (i / 200.0 - 1))).ToList();
        }

        internal override IEnumerable<XYZ> Points() => loops.SelectMany(l => l.SelectMany(c => c.Tessellate()));
        internal override GeometryObject Transformed(Transform t)
            => new PlanarFace(t.OfVector(FaceNormal), loops.Select(l => l.Select(c => c.CreateTransformed(t))), Reference);
    }

    public class FaceArray : IEnumerable<Face>
    {
        readonly List<Face> faces;
        internal FaceArray(IEnumerable<Face> faces) { this.faces = faces.ToList(); }
        public int Size => faces.Count;
        public bool IsEmpty => faces.Count == 0;
        public Face get_Item(int index) => faces[index];
        public IEnumerator<Face> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        readonly List<PlanarFace> faces;
        internal Solid(IEnumerable<PlanarFace> faces, double volume) { this.faces = faces.ToList(); Volume = volume; }

        public FaceArray Faces => new FaceArray(faces);
        /// <summary>
        /// Every face contributes its own loop edges, so an edge shared by two faces appears twice
        /// here. In Revit, Solid.Edges lists each edge of the solid once.
        /// </summary>
        public EdgeArray Edges => new EdgeArray(faces.SelectMany(f => f.EdgeLoops.SelectMany(l => l)));
        public double Volume { get; }
        /// <summary>
        /// This returns the centre of the bounding box, not the centre of mass that Revit computes.
        /// For an L-shaped prism the point may even lie outside the solid.
        /// </summary>
        public XYZ ComputeCentroid()
        {
            var pts = Points().ToList();
            var box = BoundingBoxXYZ.Of(pts);
            return (box.Min + box.Max) / 2;
        }

        /// <summary>
        /// The prism swept from a planar profile (outer loop first, then holes) along a vector:
        /// a bottom face, a top face and one side face for each curve of each loop (arcs faceted).
        /// </summary>
        internal static Solid Prism(IList<CurveLoop> profile, XYZ extrusion, Func<string, Reference> referenceOf = null)
        {
            var normal = profile[0].HasPlane() ? profile[0].GetPlane().Normal : XYZ.BasisZ;
            if (normal.DotProduct(extrusion) < 0) normal = normal.Negate();
            var up = Transform.CreateTranslation(extrusion);
            // As Revit orients a face's edge loops: the outer one counterclockwise about the face's normal, holes clockwise.
            var top = profile.Select((l, i) => l.IsCounterclockwise(normal) == (i == 0) ? l.ToList() : Reversed(l)).ToList();
            var faces = new List<PlanarFace>
            {
                new PlanarFace(normal.Negate(), top.Select(l => (IEnumerable<Curve>)Reversed(l)), referenceOf?.Invoke("bottom")),
                new PlanarFace(normal, top.Select(l => l.Select(c => c.CreateTransformed(up))), referenceOf?.Invoke("top")),
            };
            // The lower cap first, then the upper one.
            if (extrusion.Z < 0) faces.Reverse();
            foreach (var loop in profile)
                foreach (var curve in loop)
                {
                    var pts = curve.Tessellate();
                    for (int i = 0; i + 1 < pts.Count; i++)
                    {
                        var a = pts[i]; var b = pts[i + 1];
                        var side = (b - a).CrossProduct(extrusion).Normalize();
                        var mid = (a + b) / 2;
                        var centre = loop.SelectMany(c => c.Tessellate()).Aggregate(XYZ.Zero, (s, p) => s + p) / loop.Sum(c => c.Tessellate().Count);
                        // Outward: away from the loop's centre for the outer loop, towards it for holes.
                        var outward = (mid - centre).DotProduct(side) > 0;
                        if (loop != profile[0]) outward = !outward;
                        if (!outward) side = side.Negate();
                        var edges = new Curve[] { Line.CreateBound(a, b), Line.CreateBound(b, b + extrusion), Line.CreateBound(b + extrusion, a + extrusion), Line.CreateBound(a + extrusion, a) };
                        faces.Add(new PlanarFace(side, new[] { edges }, referenceOf?.Invoke("side")));
                    }
                }
            return new Solid(faces, faces[0].Area * Math.Abs(extrusion.DotProduct(normal)));
        }

        static List<Curve> Reversed(IEnumerable<Curve> loop) => loop.Reverse().Select(c => c.CreateReversed()).ToList();

        internal override IEnumerable<XYZ> Points() => faces.SelectMany(f => f.Points());
        internal override GeometryObject Transformed(Transform t) => new Solid(faces.Select(f => (PlanarFace)f.Transformed(t)), Volume);
    }

    public partial class Element
    {
        /// <summary>The element's geometry in model coordinates; none by default.</summary>
        internal virtual IEnumerable<GeometryObject> Geometry() => Enumerable.Empty<GeometryObject>();

        /// <summary>
        /// The options are ignored: neither View nor ComputeReferences has any effect. Faces carry
        /// whatever references the element's geometry gave them, whereas Revit leaves references
        /// null unless ComputeReferences is set.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            var objects = Geometry().ToList();
            return objects.Count == 0 ? null : new GeometryElement(objects);
        }

        /// <summary>
        /// The view is ignored, and the box spans every point of the tessellated geometry in model
        /// coordinates. In Revit, passing a view gives the box as it applies to that view.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => BoundingBoxXYZ.Of(Geometry().SelectMany(g => g.Points()));
    }
}
