/*
 * Reads a three-coordinate node from parsed JSON and turns it into a Revit point, scaled by the
 * length factor held in DraneNiaService. A node may be a JSON array indexed 0 to 2. It may also be
 * an object with x, y and z keys, given directly or as the first child of a property.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using NorteTec.Services;
using System;

namespace NorteTec.Util
{
    public class SeldeZaNodeHandler
    {
        /// <summary>
        /// Any other node type yields 0. For keyed nodes, every index above 1 reads the z key.
        /// </summary>
        public static double GetNodeValue(object nodeVar, int index)
        {
            Type type = nodeVar.GetType();
            double value = 0;
            if (type == typeof(JArray))
            {
                value = ((JArray)nodeVar).Value<double>(index);
            }
            else if (type == typeof(Newtonsoft.Json.Linq.JObject))
            {
                string key = index switch { 0 => "x", 1 => "y", _ => "z" };
                value = ((JObject)nodeVar)[key].Value<double>();
            }
            else if (type == typeof(Newtonsoft.Json.Linq.JProperty))
            {
                string key = index switch { 0 => "x", 1 => "y", _ => "z" };
                value = ((JProperty)nodeVar).First[key].Value<double>();
            }
            return value;
        }

        /// <summary>
        /// With Z vertical the point becomes (y, -x, z), and with Y vertical it becomes (x, -z, y).
        /// Any other axis value returns null. For example, with Z vertical and a factor of 1, the
        /// node [1, 2, 3] gives (2, -1, 3).
        /// </summary>
        public static XYZ ConvertNodeWithAxis(dynamic node, string vertical_axis)
        {
            XYZ xyz = null;
            double coordX = GetNodeValue(node, 0);
            double coordY = GetNodeValue(node, 1);
            double coordZ = GetNodeValue(node, 2);
            if (vertical_axis == "Z")
            {
                xyz = new XYZ(
                      DraneNiaService.length_conv_factor * coordY,
                      DraneNiaService.length_conv_factor * -coordX,
                      DraneNiaService.length_conv_factor * coordZ
                   );
            }
            else if (vertical_axis == "Y")
            {
                xyz = new XYZ(
                     DraneNiaService.length_conv_factor * coordX,
                     DraneNiaService.length_conv_factor * -coordZ,
                     DraneNiaService.length_conv_factor * coordY
                     );
            }
            return xyz;
        }
        /// <summary>
        /// Scales each coordinate by the length factor and keeps the node's axis order.
        /// </summary>
        public static XYZ ConvertNode(dynamic node, string vertical_axis)
        {
            double coordX = GetNodeValue(node, 0);
            double coordY = GetNodeValue(node, 1);
            double coordZ = GetNodeValue(node, 2);

            XYZ xyz = new XYZ(
                           DraneNiaService.length_conv_factor * coordX,
                           DraneNiaService.length_conv_factor * coordY,
                           DraneNiaService.length_conv_factor * coordZ
                        );

            return xyz;
        }
    }
}
