/*
 * Geometry helpers that link analysis model nodes with Revit XYZ points. Nodes from the model JSON
 * are read into XYZ points keyed by node id. They are scaled by a unit factor when the shared unit
 * setting is METRIC or unset, and for a planar face they are also shifted by the negated face
 * origin. Member end points from that map give midpoints or points at a percentage along each
 * member. Lookups against a Node list match coordinates within 0.01 on each axis and return the
 * first hit, and findID appends a new node when nothing matches. Plate vertices are ordered by
 * angle around a centre, in the coordinate plane they share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using SkyCivAPI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using Autodesk.Revit.DB.Structure;
using ElleTro;
using ElleTro.Extensions;
using NorteTec.Models;


namespace NorteTec.Util
{
    public class NodeUtil : S3DResultDisplayUtil
    {

        /// <summary>
        /// The private constructor blocks instances; every member of the class is static.
        /// </summary>
        private NodeUtil()
        {

        }

        //to support the plate
        public static List<Node> removeDuplicates(List<Node> nodesList)
        {
            // Rounds each node's coordinates to 5 decimals in place, so the caller's Node objects
            // change too. A node is kept only when containsID finds no match for its coordinates
            // among the nodes already kept, so the first occurrence wins and list order is
            // preserved.
            List<Node> tmpNodelist = new List<Node>();
            foreach (Node node in nodesList)
            {
                node.X = Math.Round(node.X, 5);
                node.Y = Math.Round(node.Y, 5);
                node.Z = Math.Round(node.Z, 5);
                if (!(Math.Round(node.X, 5).containsID(Math.Round(node.Y, 5), Math.Round(node.Z, 5), tmpNodelist)))
                {
                    tmpNodelist.Add(node);
                }

            }
            return tmpNodelist;

        }

        /// <summary>
        /// When unit_factor is left at 1 and the setting is METRIC, the factor is replaced by the
        /// meters conversion. A call with only the list and three coordinates binds to the overload
        /// below, which has no factor, so this one runs only when a factor is passed explicitly.
        /// Returns the first node within 0.01 on every axis, or null.
        /// </summary>
        public static Node GetNodeFromCoords(List<Node> nodeList, double X, double Y, double Z, double unit_factor = 1.0)
        {
            double precision = 0.01;

            // grab correct unit_factor
            if (unit_factor == 1 && RevitCommandExport.unit_system == "METRIC")
            {
                unit_factor = BaseUtil.GetConversionUnit("Meters", "from");
            }

            Node getNode = null;
            foreach (Node node in nodeList)
            {
                if (Math.Abs(node.X - (X * unit_factor)) <= precision && Math.Abs(node.Y - (Y * unit_factor)) <= precision && Math.Abs(node.Z - (Z * unit_factor)) <= precision)
                {
                    getNode = node;
                    break;
                }
            }
            return getNode;
        }

        /// <summary>
        /// Matches raw coordinates with no unit scaling. The bound is inclusive, so a gap of
        /// exactly 0.01 still matches.
        /// </summary>
        public static Node GetNodeFromCoords(List<Node> nodeList, double X, double Y, double Z)
        {
            double precision = 0.01;
            Node getNode = null;
            foreach (Node node in nodeList)
            {
                if (Math.Abs(node.X - X) <= precision && Math.Abs(node.Y - Y) <= precision && Math.Abs(node.Z - Z) <= precision)
                {
                    getNode = node;
                    break;
                }
            }
            return getNode;
        }

        /// <summary>
        /// The 0.01 tolerance is inclusive and checked on each axis separately, not on the distance
        /// between the points.
        /// </summary>
        public static bool IsEqual(XYZ a, XYZ b)
        {
            double precision = 0.01;
            bool isEqual = false;
            if (Math.Abs(a.X - b.X) <= precision && Math.Abs(a.Y - b.Y) <= precision && Math.Abs(a.Z - b.Z) <= precision)
            {
                isEqual = true;
            }
            return isEqual;
        }

        /// <summary>
        /// Unlike the XYZ overload, this bound is strict, so values exactly 0.01 apart are not
        /// equal.
        /// </summary>
        public static bool IsEqual(double a, double b)
        {
            double precision = 0.01;
            bool isEqual = false;
            if (Math.Abs(a - b) < precision)
            {
                isEqual = true;
            }
            return isEqual;
        }

        /// <summary>
        /// Joins the three coordinates with slashes using default double formatting, for example
        /// 1.5/0/3.
        /// </summary>
        public static string PointString(XYZ XYZpoint)
        {
            return XYZpoint.X.ToString() + "/" + XYZpoint.Y.ToString() + "/" + XYZpoint.Z.ToString();
        }

        /// <summary>
        /// Scales the query point to node units when the setting is METRIC and rounds each
        /// coordinate to 5 decimals. Returns the first node within 0.01 on every axis, or null.
        /// </summary>
        public static Node IsExists(XYZ findXYZ, List<Node> nodeList)
        {
            double precision = 0.01;
            double unit_factor = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_factor = BaseUtil.GetConversionUnit("Meters", "from");
            }

            foreach (Node node in nodeList)
            {
                if (Math.Abs(node.X - Math.Round(findXYZ.X * unit_factor, 5)) <= precision && Math.Abs(node.Y - Math.Round(findXYZ.Y * unit_factor, 5)) <= precision && Math.Abs(node.Z - Math.Round(findXYZ.Z * unit_factor, 5)) <= precision)
                {
                    return node;
                }
            }
            return null;
        }

        //added for get existing node id
        public static int GetExistingID(double x, double y, double z, List<Node> nodes)
        {
            //NO unit conversion is done because we are already converted
            double converted = 1;
            // Uses a strict 0.01 tolerance. Returns the Index of the first matching node, or 0
            // when none matches, and never adds a node.
            double precision = 0.01;

            int nodeID = 0;

            for (int j = 0; j < nodes.Count(); j++)
            {
                Node m_Node = nodes[j];
                if (Math.Abs(m_Node.X - (x * converted)) < precision &&
                    Math.Abs(m_Node.Y - (y * converted)) < precision &&
                    Math.Abs(m_Node.Z - (z * converted)) < precision)
                {
                    nodeID = m_Node.Index;
                    break;
                }
            }

            return nodeID;
        }

        /// <summary>
        /// Gives the midpoint of every member, keyed by member id, using node positions from
        /// GetModifiedNodes. A node id missing from nodes leaves its point null, and GetCenterPoint
        /// then throws NullReferenceException.
        /// </summary>
        public static Dictionary<string, XYZ> GetMemberCenterCoordMapping(JObject inputJsonObject)
        {
            var jTokenArray = inputJsonObject.Values().ToArray();
            Dictionary<string, XYZ> memberCoordMapping = new Dictionary<string, XYZ>();
            Dictionary<string, XYZ> modifiedNodes = GetModifiedNodes(inputJsonObject);
            XYZ startPoint, endPoint = null;

            foreach (JToken jToken in inputJsonObject["members"].ToList())
            {
                string memberNumKey = jToken.ToObject<JProperty>().Name;
                string nodeA = jToken.ToObject<JProperty>().Value["node_A"].ToString();
                modifiedNodes.TryGetValue(nodeA, out startPoint);
                string nodeB = jToken.ToObject<JProperty>().Value["node_B"].ToString();
                modifiedNodes.TryGetValue(nodeB, out endPoint);
                XYZ centerPoint = GetCenterPoint(startPoint, endPoint);
                memberCoordMapping.Add(memberNumKey, centerPoint);
            }

            return memberCoordMapping;
        }


        /// <summary>
        /// Walks the members the same way as GetMemberCenterCoordMapping, but each point lies
        /// percentage percent of the way from node_A to node_B.
        /// </summary>
        public static Dictionary<string, XYZ> GetMemberCoordPercentageMapping(JObject inputJsonObject, int percentage)
        {
            var jTokenArray = inputJsonObject.Values().ToArray();
            Dictionary<string, XYZ> memberCoordMapping = new Dictionary<string, XYZ>();
            Dictionary<string, XYZ> modifiedNodes = GetModifiedNodes(inputJsonObject);
            XYZ startPoint, endPoint = null;

            foreach (JToken jToken in inputJsonObject["members"].ToList())
            {
                string memberNumKey = jToken.ToObject<JProperty>().Name;
                string nodeA = jToken.ToObject<JProperty>().Value["node_A"].ToString();
                modifiedNodes.TryGetValue(nodeA, out startPoint);
                string nodeB = jToken.ToObject<JProperty>().Value["node_B"].ToString();
                modifiedNodes.TryGetValue(nodeB, out endPoint);
                XYZ centerPoint = GetCenterPoint(startPoint, endPoint, percentage);
                memberCoordMapping.Add(memberNumKey, centerPoint);
            }

            return memberCoordMapping;
        }


        /*
         * when input node is from falling plane, transform node position according to 
         * face center
         */
        public static Dictionary<string, XYZ> GetModifiedNodes(JObject inputJsonObject)
        {
            var jTokenArray = inputJsonObject.Values().ToArray();

            Dictionary<string, XYZ> modifiedNodes = new Dictionary<string, XYZ>();

            double unit_factor = 1.0;
            // The factor applies when the setting is null as well as METRIC. Other lookups in this
            // class use the "from" direction of the same conversion instead.
            if (RevitCommandExport.unit_system == null || RevitCommandExport.unit_system == "METRIC")
            {
                //RETURNS UNITS IN METRES
                unit_factor = BaseUtil.GetConversionUnit("Meters", "to");
            }

            double nodeX, nodeY, nodeZ = 0.0;
            foreach (JToken jToken in inputJsonObject["nodes"].ToList())
            {
                string nodeNumKey = jToken.ToObject<JProperty>().Name;

                // A value that fails to parse leaves the coordinate at 0 instead of throwing.
                // Parsing follows the current culture.
                double.TryParse(jToken.ToObject<JProperty>().Value["x"].ToString(), out nodeX);
                double.TryParse(jToken.ToObject<JProperty>().Value["y"].ToString(), out nodeY);
                double.TryParse(jToken.ToObject<JProperty>().Value["z"].ToString(), out nodeZ);

                // Node ids are JSON property names, which are unique within the object, so Add
                // does not collide.
                modifiedNodes.Add(nodeNumKey, new XYZ(nodeX * unit_factor, nodeY * unit_factor, nodeZ * unit_factor));
            }
            return modifiedNodes;
        }

        /// <summary>
        /// Works like GetModifiedNodes, but each point is also moved by the negated origin of a
        /// planar face. Any other face type gets no shift.
        /// </summary>
        public static Dictionary<string, XYZ> GetModifiedNodesForFace(JObject inputJsonObject, Face face)
        {


            double unit_factor = 1.0;
            if (RevitCommandExport.unit_system == null || RevitCommandExport.unit_system == "METRIC")
            {
                //RETURNS UNITS IN METRES
                unit_factor = BaseUtil.GetConversionUnit("Meters", "to");
            }

            var jTokenArray = inputJsonObject.Values().ToArray();

            Dictionary<string, XYZ> modifiedNodes = new Dictionary<string, XYZ>();
            double faceOriginX = 0.0, faceOriginY = 0.0, faceOriginZ = 0.0;
            if (face is Autodesk.Revit.DB.PlanarFace)
            {
                XYZ faceCenter = (face as Autodesk.Revit.DB.PlanarFace).Origin;
                // A zero component stays zero, so the offset never becomes negative zero. For
                // example, an origin of (2, 0, -1) gives an offset of (-2, 0, 1).
                faceOriginX = faceCenter.X != 0.0 ? faceCenter.X * -1 : faceCenter.X;
                faceOriginY = faceCenter.Y != 0.0 ? faceCenter.Y * -1 : faceCenter.Y;
                faceOriginZ = faceCenter.Z != 0.0 ? faceCenter.Z * -1 : faceCenter.Z;
            }

            double nodeX, nodeY, nodeZ = 0.0;

            foreach (JToken jToken in inputJsonObject["nodes"].ToList())
            {
                string nodeNumKey = jToken.ToObject<JProperty>().Name;

                double.TryParse(jToken.ToObject<JProperty>().Value["x"].ToString(), out nodeX);
                double.TryParse(jToken.ToObject<JProperty>().Value["y"].ToString(), out nodeY);
                double.TryParse(jToken.ToObject<JProperty>().Value["z"].ToString(), out nodeZ);

                modifiedNodes.Add(nodeNumKey, new XYZ(nodeX * unit_factor + faceOriginX, nodeY * unit_factor + faceOriginY, nodeZ * unit_factor + faceOriginZ));
            }
            return modifiedNodes;
        }


        /// <summary>
        /// On each axis, coordinates closer than 0.01 keep the start value instead of the average.
        /// For example, (0,0,0) and (4,0.005,2) give (2,0,1).
        /// </summary>
        public static XYZ GetCenterPoint(XYZ startPt, XYZ endPt)
        {
            double sdwireZ;
            double sdwireY = 0.0, sdwireX;
            double startPtX = startPt.X;
            double startPtY = startPt.Y;
            double startPtZ = startPt.Z;
            double endPtX = endPt.X;
            double endPtY = endPt.Y;
            double endPtZ = endPt.Z;

            sdwireX = IsEqual(startPtX, endPtX) ? startPtX : (startPtX + endPtX) / 2;
            sdwireY = IsEqual(startPtY, endPtY) ? startPtY : (startPtY + endPtY) / 2;
            sdwireZ = IsEqual(startPtZ, endPtZ) ? startPtZ : (startPtZ + endPtZ) / 2;
            return new XYZ(sdwireX, sdwireY, sdwireZ);
        }


        /// <summary>
        /// Interpolates linearly from start toward end; with percentage 25, x from 0 to 8 gives 2.
        /// Axes within 0.01 keep the start value. Values outside 0 to 100 extrapolate past the
        /// member ends.
        /// </summary>
        public static XYZ GetCenterPoint(XYZ startPt, XYZ endPt, int percentage)
        {
            double sdwireZ;
            double sdwireY = 0.0, sdwireX;
            double startPtX = startPt.X;
            double startPtY = startPt.Y;
            double startPtZ = startPt.Z;
            double endPtX = endPt.X;
            double endPtY = endPt.Y;
            double endPtZ = endPt.Z;
            sdwireX = IsEqual(startPtX, endPtX) ? startPtX : startPtX + (endPtX - startPtX) * percentage / 100d;
            sdwireY = IsEqual(startPtY, endPtY) ? startPtY : startPtY + (endPtY - startPtY) * percentage / 100d;
            sdwireZ = IsEqual(startPtZ, endPtZ) ? startPtZ : startPtZ + (endPtZ - startPtZ) * percentage / 100d;
            return new XYZ(sdwireX, sdwireY, sdwireZ);
        }

        /// <summary>
        /// Builds one displacement value per node point for the chosen axis. The UI label selects
        /// the result key, each member's "0.0" value goes to its first node and its "100.0" value
        /// to its second. Load cases and members are walked in order and the first value for a
        /// point wins, so later load cases never overwrite it. An unknown label leaves the key
        /// null, no property matches, and the result is empty.
        /// </summary>
        public static Dictionary<XYZ, double> GetNodalDisplacements(string analysisType, JObject analysisResuObject, JObject inputJsonModelObj)
        {
            Dictionary<string, string> memberNodeDict = GetMemberNodeMapping(inputJsonModelObj);
            var jTokenArray = analysisResuObject.Values().ToArray();
            Dictionary<string, XYZ> modifiedNodes = GetModifiedNodes(inputJsonModelObj);

            Dictionary<XYZ, double> displacementMapping = new Dictionary<XYZ, double>();

            string nodeString = "", nodeAString = "", nodeBString = "";
            XYZ nodeA, nodeB = null;
            Dictionary<string, string> uiValueToKeyDict = new Dictionary<string, string>();
            uiValueToKeyDict.Add("X Displacements", "displacement_x");
            uiValueToKeyDict.Add("Y Displacements", "displacement_y");
            uiValueToKeyDict.Add("Z Displacements", "displacement_z");

            string keyToCompare = null;
            uiValueToKeyDict.TryGetValue(analysisType, out keyToCompare);

            for (int i = 0; i < jTokenArray.Length; i++)
            {
                //loadcases
                foreach (JToken jToken in jTokenArray[i]["member_displacements"].ToList())
                {
                    JProperty jProperty = jToken.ToObject<JProperty>();

                    if (jProperty.Name.Equals(keyToCompare))
                    {
                        // if name is displacement_x then iterate to get values for all
                        foreach (JProperty property in jProperty.Values())
                        {
                            string memberNumKey = property.ToObject<JProperty>().Name;

                            if (memberNodeDict.ContainsKey(memberNumKey))
                            {
                                memberNodeDict.TryGetValue(memberNumKey, out nodeString);
                            }
                            if (nodeString != null)
                            {
                                nodeAString = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }

                            modifiedNodes.TryGetValue(nodeAString, out nodeA);

                            // GetModifiedNodes returns one XYZ object per node id. A node shared
                            // by two members therefore finds the same key here and is recorded
                            // only once.
                            if (!displacementMapping.ContainsKey(nodeA))
                            {
                                displacementMapping.Add(nodeA, GetDoubleFormattedValue(property.Value["0.0"]));
                            }


                            if (nodeString != null)
                            {
                                nodeBString = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                            modifiedNodes.TryGetValue(nodeBString, out nodeB);
                            if (!displacementMapping.ContainsKey(nodeB))
                            {
                                displacementMapping.Add(nodeB, GetDoubleFormattedValue(property.Value["100.0"]));
                            }

                        }
                    }
                }
            }
            return displacementMapping;
        }


        /// <summary>
        /// Returns the Index of the first node within a strict 0.01 of the point. The point is
        /// scaled when the setting is METRIC; with doConversion false it is used as given.
        /// </summary>
        public static int findID(double x, double y, double z, List<Node> nodes, bool doConversion = true)
        {
            double converted = 1.0;
            if (doConversion && RevitCommandExport.unit_system == "METRIC")
            {
                converted = BaseUtil.GetConversionUnit("Meters", "from");
            }

            double precision = 0.01;

            int nodeID = 0;

            bool foundNode = false;
            for (int j = 0; j < nodes.Count(); j++)
            {
                Node m_Node = nodes[j];
                if (Math.Abs(m_Node.X - (x * converted)) < precision && Math.Abs(m_Node.Y - (y * converted)) < precision && Math.Abs(m_Node.Z - (z * converted)) < precision)
                {
                    nodeID = m_Node.Index;
                    foundNode = true;
                    break;
                }
            }

            // When nothing matched, a new node is appended to the caller's list with index Count +
            // 1 and the scaled coordinates. For example, 4 nodes give index 5, and later calls
            // then find the new node.
            if (!foundNode)
            {
                int idx = nodes.Count() + 1;
                nodes.Add(new Node(idx, x * converted, y * converted, z * converted));
                nodeID = idx;

            }

            return nodeID;
        }

        //find centroid of a plane from arraylist
        public static XYZ FindCentroid(List<XYZ> points)
        {
            // Null points add nothing to the sums. An empty list gives NaN coordinates, since 0/0
            // is NaN for doubles.
            double sum_x = 0, sum_y = 0, sum_z = 0;
            foreach (XYZ point in points)
            {
                if (point != null)
                {
                    sum_x = sum_x + point.X;
                    sum_y = sum_y + point.Y;
                    sum_z = sum_z + point.Z;
                }
            }

            return new XYZ((sum_x / points.Count()), (sum_y / points.Count()), (sum_z / points.Count()));
        }

        //Sort the nodes in clock wise order with xyz points as input
        public static List<Node> SortNodes(List<Node> nodes, ShapeType shapeType, XYZ referencePoint)
        {
            // Sorts copies of the node coordinates, then maps each sorted point back to its node
            // after rounding to 4 decimals. The lookup uses the four-argument GetNodeFromCoords,
            // and a point with no node within 0.01 adds null.
            List<XYZ> points = new List<XYZ>();
            foreach (Node node in nodes)
            {
                points.Add(new XYZ(node.X, node.Y, node.Z));
            }

            List<XYZ> sortedPoints = SortVertices(points, shapeType, referencePoint);
            List<Node> sortedNodes = new List<Node>();

            foreach (XYZ sortedPoint in sortedPoints)
            {
                Node getNode = GetNodeFromCoords(nodes, Math.Round(sortedPoint.X, 4), Math.Round(sortedPoint.Y, 4), Math.Round(sortedPoint.Z, 4));
                sortedNodes.Add(getNode);
            }
            return sortedNodes;
        }

        //Sort points in clock wise order
        public static List<XYZ> SortVertices(List<XYZ> points, ShapeType shapeType, XYZ referencePoint = null)
        {
            // A LINE shape is sorted around the given reference point; other shapes use the
            // centroid of the points.
            XYZ center = shapeType == ShapeType.LINE ? referencePoint : FindCentroid(points);

            // An empty list throws here, and a null first point returns the list unsorted.
            XYZ p0 = (points.ToArray())[0];
            if (p0 != null)
            {
                double p0_x = p0.X;
                double p0_y = p0.Y;
                double p0_z = p0.Z;

                bool isSameX = true, isSameY = true, isSameZ = true;
                // An exact comparison finds the axes that every point shares. That plane decides
                // which two coordinates feed the angle.
                for (int c = 1; c < points.Count; c++)
                {

                    if (points[c].X != p0_x)
                    {
                        isSameX = false;
                    }
                    if (points[c].Y != p0_y)
                    {
                        isSameY = false;
                    }
                    if (points[c].Z != p0_z)
                    {
                        isSameZ = false;
                    }
                }


                // Because X is the first argument to Atan2, the angle is measured from the +Y
                // direction. Points are ordered by ascending angle in degrees, from -180 up to
                // 180.
                if (isSameZ)
                {
                    //sort points for xy plane vertices
                    points.Sort(delegate (XYZ a, XYZ b)
                    {
                        double angleA = Math.Atan2(a.X - center.X, a.Y - center.Y) * 180 / Math.PI;
                        double angleB = Math.Atan2(b.X - center.X, b.Y - center.Y) * 180 / Math.PI;
                        // Check angle
                        if (angleA < angleB) return -1;
                        if (angleA > angleB) return 1;
                        return 0;
                    });
                }

                // If more than one axis is constant, as for points on a line, each matching sort
                // runs and the last one decides the order. If no axis is constant, the list is
                // returned unsorted.
                if (isSameX)
                {
                    points.Sort(delegate (XYZ a, XYZ b)
                    {
                        double angleA = Math.Atan2(a.Y - center.Y, a.Z - center.Z) * 180 / Math.PI;
                        double angleB = Math.Atan2(b.Y - center.Y, b.Z - center.Z) * 180 / Math.PI;
                        // Check angle
                        if (angleA < angleB) return -1;
                        if (angleA > angleB) return 1;
                        return 0;
                    });
                }


                if (isSameY)
                {
                    points.Sort(delegate (XYZ a, XYZ b)
                    {
                        double angleA = Math.Atan2(a.X - center.X, a.Z - center.Z) * 180 / Math.PI;
                        double angleB = Math.Atan2(b.X - center.X, b.Z - center.Z) * 180 / Math.PI;
                        // Check angle
                        if (angleA < angleB) return -1;
                        if (angleA > angleB) return 1;
                        return 0;
                    });
                }
            }
            // List.Sort works in place, so the caller's list is itself reordered and returned.
            return points;
        }

        /// <summary>
        /// Returns the straight-line Euclidean distance between the two points.
        /// </summary>
        public static double GetDist2points(XYZ p1, XYZ p2)
        {
            var differenceVec = new XYZ(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            return Math.Sqrt(differenceVec.X * differenceVec.X + differenceVec.Y * differenceVec.Y + differenceVec.Z * differenceVec.Z);
        }
    }
}
