/*
 * Flattens structural analysis results into a DataTable of nodal displacements and rotations, with
 * one row per member end per load case. Each load case in the result JSON has a
 * member_displacements block keyed by quantity and then by member, holding values at positions
 * "0.0" and "100.0". These values become the member's first and second node rows. Node labels come
 * from the caller's member-to-node map, and the inherited helpers GetPropertyValues, ConvertToList
 * and ConvertListToDataTable fill the remaining columns and build the table.
 */
using SkyCivAPI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace NorteTec.Util
{
    public class NodeDisplayUtil : S3DResultDisplayUtil
    {
              
        public static DataTable GetNodalDisplacementsTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {
            List<string[]> dataList = new List<string[]>();

            string[] columnNamesArray = { "Load Case", "Member Number", "Node Number",
                                            "Displacement X (mm)", "Displacement Y (mm)", "Displacement Z (mm)",
                                            "Rotation X (rad)", "Rotation Y (rad)", "Rotation Z (rad)" };

            // Load Case is typed as text, and the Default entry of double is passed to
            // ConvertListToDataTable alongside it.
            Dictionary<string, string> columnNameTypeDict = new Dictionary<string, string>();
            columnNameTypeDict.Add("Load Case", "System.String");
            columnNameTypeDict.Add("Default", "System.Double");

            var jTokenArray = analysisResuObject.Values().ToArray();
            // There are two rows per member per load case, so 10 members and 3 load cases give 60
            // rows. Rows that are never filled stay null.
            string[,] dataArrayRaw = new string[memberNodeDict.Count * 2 * jTokenArray.Length, columnNamesArray.Length];

            // Each quantity keeps its own row cursor, and all cursors start at 0. A quantity's
            // values therefore fill its own column from the top, and rows line up only when every
            // quantity lists the same members in the same order.
            int displacementXRow = 0, displacementYRow = displacementXRow, displacementZRow = displacementYRow,
                rotationXRow = displacementZRow, rotationYRow = rotationXRow, rotationZRow = rotationYRow;

            string nodeString = "", memberNumber = "", nodeB = "";

            for (int i = 0; i < jTokenArray.Length; i++)
            { //loadcases
                string loadCaseName = (string)jTokenArray[i]["name"];
                string loadCaseType = (string)jTokenArray[i]["type"];
                foreach (JToken jToken in jTokenArray[i]["member_displacements"].ToList())
                {
                    JProperty jProperty = jToken.ToObject<JProperty>();
                    
                    // Only displacement_x writes the load case, member and node columns; the other
                    // quantities fill their value column alone.
                    if (jProperty.Name.Equals("displacement_x"))
                    { // if name is displacement_x then iterate to get values for all
                        foreach (JProperty property in jProperty.Values())
                        {
                            string memberNumKey = property.ToObject<JProperty>().Name;

                            //table allocation
                            dataArrayRaw[displacementXRow, 0] = loadCaseName;
                            dataArrayRaw[displacementXRow, 1] = memberNumKey;

                            if (memberNodeDict.ContainsKey(memberNumKey))
                            {
                                memberNodeDict.TryGetValue(memberNumKey, out nodeString);
                            }
                            if (nodeString != null)
                            {
                                // Map values hold two node labels joined by "####". Index 0 is the
                                // node at the member start, which pairs with the "0.0" result.
                                memberNumber = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }

                            dataArrayRaw[displacementXRow, 2] = memberNumber;
                            dataArrayRaw[displacementXRow, 3] = GetStringFormattedValue(property.Value["0.0"]);
                            displacementXRow++;

                            dataArrayRaw[displacementXRow, 0] = loadCaseName;
                            dataArrayRaw[displacementXRow, 1] = memberNumKey;
                            if (nodeString != null)
                            {
                                // Index 1 is the second node, paired with the "100.0" result, and
                                // it gives the member's second row.
                                nodeB = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                            dataArrayRaw[displacementXRow, 2] = nodeB;
                            dataArrayRaw[displacementXRow, 3] = GetStringFormattedValue(property.Value["100.0"]);
                            displacementXRow++;
                        }
                    }

                    // Each call gets its target column index and returns the advanced cursor,
                    // which the next member's values use.
                    displacementYRow = GetPropertyValues(dataArrayRaw, displacementYRow, jProperty, "displacement_y", 4);
                    displacementZRow = GetPropertyValues(dataArrayRaw, displacementZRow, jProperty, "displacement_z", 5);
                    rotationXRow = GetPropertyValues(dataArrayRaw, rotationXRow, jProperty, "rotation_x", 6);
                    rotationYRow = GetPropertyValues(dataArrayRaw, rotationYRow, jProperty, "rotation_y", 7);
                    rotationZRow = GetPropertyValues(dataArrayRaw, rotationZRow, jProperty, "rotation_z", 8);
                }
            }

            return ConvertListToDataTable(ConvertToList(dataArrayRaw, columnNamesArray.Length), columnNamesArray, columnNameTypeDict);
        }
    }
}
