using System;
using System.Collections.Generic;
using System.Linq;
using SkyCivAPI.Models;

namespace NorteTec.Util
{
    public class PlateUtil
    {
        /// <summary>
        /// Whether the nodes named in a plate's node list ("3,4,7,8") lie in one plane, as a plate must:
        /// the plane through the first three nodes not in one line, within the nodes' 0.01 precision.
        /// </summary>
        public static bool IsPlatePointsInSamePlane(string plateNodesStr, List<Node> nodes)
        {
            double precision = 0.01;
            List<Node> plateNodes = plateNodesStr.Split(',')
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(id => nodes.FirstOrDefault(n => n.Index == int.Parse(id)))
                .ToList();
            if (plateNodes.Count < 3 || plateNodes.Contains(null))
            {
                return false;
            }

            Node origin = plateNodes[0];
            double[] Vector(Node n) => new[] { n.X - origin.X, n.Y - origin.Y, n.Z - origin.Z };
            double[] a = Vector(plateNodes[1]);
            foreach (Node node in plateNodes.Skip(2))
            {
                double[] b = Vector(node);
                double[] normal = { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
                double length = Math.Sqrt(normal.Sum(c => c * c));
                if (length <= 1e-6 * Math.Sqrt(a.Sum(c => c * c) * b.Sum(c => c * c)))
                {
                    continue;
                }

                return plateNodes.All(n =>
                {
                    double[] d = Vector(n);
                    return Math.Abs(d[0] * normal[0] + d[1] * normal[1] + d[2] * normal[2]) / length < precision;
                });
            }
            return false;
        }
    }
}
