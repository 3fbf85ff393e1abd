using System;
using System.Collections.Generic;
using System.Linq;
using SkyCivAPI.Models;

namespace ConcaveHull
{
    /// <summary>The hull of a plate's nodes: setConvHull gives the edges of their convex hull in hull_edges.</summary>
    public static class Hull
    {
        public static List<Line> hull_edges = new List<Line>();
        public static List<Line> hull_concave_edges = new List<Line>();

        /// <summary>
        /// Sets hull_edges to the convex hull of the nodes, in order around it (monotone chain), seen in the
        /// plane of the two coordinates in which the nodes spread most.
        /// </summary>
        public static void setConvHull(List<Node> nodes)
        {
            Func<Node, double>[] axes = { n => n.X, n => n.Y, n => n.Z };
            var planar = axes.OrderByDescending(a => nodes.Count == 0 ? 0 : nodes.Max(a) - nodes.Min(a)).Take(2).ToArray();
            Func<Node, double> u = planar[0], v = planar[1];
            var sorted = nodes.OrderBy(u).ThenBy(v).ToList();
            if (sorted.Count < 3)
            {
                return;
            }

            double Cross(Node o, Node a, Node b) => (u(a) - u(o)) * (v(b) - v(o)) - (v(a) - v(o)) * (u(b) - u(o));
            var hull = new List<Node>();
            foreach (var pass in new[] { sorted, Enumerable.Reverse(sorted).ToList() })
            {
                int start = hull.Count;
                foreach (Node node in pass)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], node) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(node);
                }
                hull.RemoveAt(hull.Count - 1);
            }

            for (int i = 0; i < hull.Count; i++)
            {
                hull_edges.Add(new Line(hull[i], hull[(i + 1) % hull.Count]));
            }
        }
    }
}
