using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ElleTro;
using SkyCivAPI.Models;

namespace NorteTec.Util
{
    public partial class MemberUtil
    {
        /// <summary>
        /// The members that lie, both their nodes, on the line from startPoint to endPoint (Revit internal units),
        /// in order from startPoint: the members a line load spans.
        /// </summary>
        public static List<int> GetIntermediateMembers(XYZ startPoint, XYZ endPoint, List<Node> nodes, List<Member> members)
        {
            XYZ start = ToModelUnits(startPoint);
            XYZ end = ToModelUnits(endPoint);
            var intermediate = new List<KeyValuePair<double, int>>();
            foreach (Member member in members)
            {
                if (!TryGetEnds(member, nodes, out XYZ a, out XYZ b))
                {
                    continue;
                }
                if (IsOnSegment(a, start, end) && IsOnSegment(b, start, end))
                {
                    intermediate.Add(new KeyValuePair<double, int>(Math.Min(a.DistanceTo(start), b.DistanceTo(start)), member.Index));
                }
            }
            return intermediate.OrderBy(m => m.Key).Select(m => m.Value).ToList();
        }

        /// <summary>
        /// The member on which the line from startPoint to endPoint (Revit internal units) lies, as a part of it
        /// that splits it; -1 when no one member holds both points.
        /// </summary>
        public static int SplitMembers(XYZ startPoint, XYZ endPoint, List<Node> nodes, List<Member> members)
        {
            XYZ start = ToModelUnits(startPoint);
            XYZ end = ToModelUnits(endPoint);
            foreach (Member member in members)
            {
                if (!TryGetEnds(member, nodes, out XYZ a, out XYZ b))
                {
                    continue;
                }
                if (IsOnSegment(start, a, b) && IsOnSegment(end, a, b))
                {
                    return member.Index;
                }
            }
            return -1;
        }

        private static bool TryGetEnds(Member member, List<Node> nodes, out XYZ a, out XYZ b)
        {
            Node nodeA = nodes.FirstOrDefault(n => n.Index == member.NodeA);
            Node nodeB = nodes.FirstOrDefault(n => n.Index == member.NodeB);
            a = nodeA == null ? null : new XYZ(nodeA.X, nodeA.Y, nodeA.Z);
            b = nodeB == null ? null : new XYZ(nodeB.X, nodeB.Y, nodeB.Z);
            return a != null && b != null;
        }

        // The nodes hold metres in a metric export, feet in an imperial one (as NodeUtil.findID converts).
        private static XYZ ToModelUnits(XYZ point)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("Meters", "from");
            }
            return point * scale;
        }

        private static bool IsOnSegment(XYZ point, XYZ start, XYZ end)
        {
            double precision = 0.01;
            XYZ segment = end - start;
            double lengthSquared = segment.DotProduct(segment);
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, (point - start).DotProduct(segment) / lengthSquared));
            return point.DistanceTo(start + segment * t) < precision;
        }
    }
}
