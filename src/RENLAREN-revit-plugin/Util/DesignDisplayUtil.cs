/*
 * Turns the JSON result of a structural member design check into a table of per-member ratios and
 * a map of node points to the ratio to show there. GetVisualResults calls GetRatioList, which
 * reads the summary at position 1 of the result object's values and the report links at position
 * 5, and builds column headers, one string row per member, a report-link map and a per-member
 * maximum ratio. GetVisualResults then picks the requested column out of those rows and spreads
 * each member's ratio onto its start and end node points. The points come from
 * NodeUtil.GetModifiedNodes and the member-to-node mapping from GetMemberNodeMapping, so both must
 * be built from the same input model as the design result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Constant;
using NorteTec.Models;
using NorteTec.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using static NorteTec.Constant.DesignResultConstants;

namespace NorteTec.Util
{
    /// <summary>
    /// Stateless helper: both methods are static and keep nothing between calls, so every result is
    /// rebuilt from the JSON passed in.
    /// </summary>
    public class DesignDisplayUtil : S3DResultDisplayUtil
    {
        /// <summary>
        /// The property argument must match one of the column headers built by GetRatioList, such
        /// as "Moment Z" or "Combined Axial &amp; Moment". If it matches none, every member gets a
        /// ratio of 0.0 instead of an error.
        /// </summary>
        public static DesignVisualizationMembers GetVisualResults(JObject designResultObject, JObject inputJsonModelObj, string property)
        {
            DesignVisualizationMembers designVisualMembers = new DesignVisualizationMembers();

            Dictionary<string, XYZ> nodeModifiedDict = NodeUtil.GetModifiedNodes(inputJsonModelObj);
            // Each mapping value holds the start and end node ids of one member joined by "####",
            // and the loop below splits it to find the two node points.
            Dictionary<string, string> memberNodeDict = GetMemberNodeMapping(inputJsonModelObj);

            var summaryResultJToken = designResultObject.Values().ToArray();
            Dictionary<XYZ, double> displayDict = new Dictionary<XYZ, double>();
            string memberId = "";
            string startNode = "";
            string endNode = "";
            XYZ startPoint;
            XYZ endPoint = null;
            Dictionary<string, double> propertyDict = new Dictionary<string, double>();

            List<string[]> ratioList = null;
            Dictionary<string, string> reportDict = new Dictionary<string, string>();
            Dictionary<string, double> maxDict = new Dictionary<string, double>();
            List<string> columnNameList = null;
            // Only the column names, the rows and the max map are used here. The report links come
            // back too but this method does not read them.
            GetRatioList(designResultObject, out columnNameList, out ratioList, out reportDict, out maxDict);
            // The header list starts with "Member ID(s)", so this index also addresses the same
            // cell in each row. The ID sits at index 0 and the check values follow it.
            int propertyColumn = columnNameList.IndexOf(property);

            // maxDict has one key per member row, so iterating it visits each member exactly once,
            // in the order the rows were added.
            foreach (var item in maxDict)
            {
                var memberName = "";
                var ratio = 0.0;
                memberName = item.Key;
                // The row is found by matching its first cell, the member ID, and the cell at the
                // property column is converted to a number. For example, with headers [Member
                // ID(s), Axial, Moment Z, Status, Report] and property "Moment Z", cell 2 of the
                // member's row is used.
                ratio = propertyColumn < 0 ? 0.0 : GetDoubleFormattedValue(ratioList.Find(row => row[0] == memberName)[propertyColumn]);
                // memberId is declared outside the loop, and it changes only when the member has
                // an entry in the mapping.
                if (memberNodeDict.ContainsKey(memberName))
                {
                    memberNodeDict.TryGetValue(memberName, out memberId);
                }
                // maxDict keys are unique, so each member name is added once, holding the ratio
                // for the chosen column.
                if (!propertyDict.ContainsKey(memberName))
                {
                    propertyDict.Add(memberName, ratio);
                }

                if (memberId != null)
                {
                    // RemoveEmptyEntries drops empty pieces, so "12####34" gives ["12", "34"].
                    // Element 0 is the start node and element 1 is the end node.
                    startNode = memberId.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                }
                // TryGetValue sets startPoint to null when the node id is not among the modified
                // nodes.
                nodeModifiedDict.TryGetValue(startNode, out startPoint);
                if (memberId != null)
                {
                    endNode = memberId.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                }
                nodeModifiedDict.TryGetValue(endNode, out endPoint);

                // A point shared by several members keeps the first ratio stored for it, unless a
                // later member's ratio is at least 1.0. For 0.4 then 0.8 the point shows 0.4, and
                // for 0.4 then 1.2 it shows 1.2.
                if (!displayDict.ContainsKey(startPoint))
                {
                    displayDict.Add(startPoint, ratio);
                }
                else if (ratio >= 1.0)
                {
                    displayDict.Remove(startPoint);
                    displayDict.Add(startPoint, ratio);
                }

                // The end point follows the same rule as the start point: first value wins unless
                // a later ratio reaches 1.0.
                if (!displayDict.ContainsKey(endPoint))
                {
                    displayDict.Add(endPoint, ratio);
                }
                else if (ratio >= 1.0)
                {
                    displayDict.Remove(endPoint);
                    displayDict.Add(endPoint, ratio);
                }
            }
            // DisplayDict drives the per-point display and MemberPropertyDict keeps the chosen
            // ratio per member name.
            designVisualMembers.DisplayDict = displayDict;
            designVisualMembers.MemberPropertyDict = propertyDict;
            return designVisualMembers;
        }

        /// <summary>
        /// All four outputs are always assigned fresh. columnNameList holds the headers, list holds
        /// one string row per member, reportDict maps a key to its PDF download link, and
        /// maxPropertyDict maps each member to its largest check value.
        /// </summary>
        public static void GetRatioList(JObject designResuObject, out List<string> columnNameList, out List<string[]> list,
            out Dictionary<string, string> reportDict, out Dictionary<string, double> maxPropertyDict)
        {
            reportDict = new Dictionary<string, string>();
            maxPropertyDict = new Dictionary<string, double>();
            list = new List<string[]>();
            // The result object's values are read by position: index 1 is the summary of checks
            // and index 5 holds the per-member report entries. The object must therefore have at
            // least six top-level properties in that order.
            var summaryResultJToken = designResuObject.Values().ToArray();
            // Each child of the summary is a JProperty named after one check, such as "axial" or
            // "moment_z", whose value maps member IDs to ratios.
            var jArr = summaryResultJToken[1].ToList();

            List<JToken> axialJSonList = null;
            List<JToken> axialTensionJsonList = null;
            List<JToken> axialCompJsonList = null;
            List<JToken> momentZJsonList = null;
            List<JToken> momentYJsonList = null;
            List<JToken> shearZJsonList = null;
            List<JToken> shearYJsonList = null;
            List<JToken> combineJsonList = null;
            List<JToken> slendernessJsonList = null;
            List<JToken> deflectionJsonList = null;

            columnNameList = new List<string>();
            columnNameList.Add("Member ID(s)");
            // Headers are added in the order the checks appear in the JSON. Names not in this list
            // get neither a header nor a row cell.
            for (int j = 0; j < jArr.Count; j++)
            {
                var jProp = jArr[j].ToObject<JProperty>();
                if (jProp.Name.Equals("axial"))
                {
                    // Children of a JProperty is its single value, so element [0] of each stored
                    // list is the object mapping member IDs to that check's ratio.
                    axialJSonList = jArr[j].Children().ToList();
                    columnNameList.Add("Axial");
                }
                else if (jProp.Name.Equals("axial_tension"))
                {
                    axialTensionJsonList = jArr[j].Children().ToList();
                    columnNameList.Add(DesignResultConstants.ColumnNameConstants.COLUMN_NM_AXIAL_TENSION);
                }
                else if (jProp.Name.Equals("axial_compression"))
                {
                    axialCompJsonList = jArr[j].Children().ToList();
                    columnNameList.Add(DesignResultConstants.ColumnNameConstants.COLUMN_NM_AXIAL_COMPRESSION);
                }
                else if (jProp.Name.Equals("moment_z"))
                {
                    momentZJsonList = jArr[j].Children().ToList();
                    columnNameList.Add("Moment Z");
                }
                else if (jProp.Name.Equals("moment_y"))
                {
                    momentYJsonList = jArr[j].Children().ToList();
                    columnNameList.Add("Moment Y");
                }
                else if (jProp.Name.Equals("shear_z"))
                {
                    shearZJsonList = jArr[j].Children().ToList();
                    columnNameList.Add("Shear Z");
                }
                else if (jProp.Name.Equals("shear_y"))
                {
                    shearYJsonList = jArr[j].Children().ToList();
                    columnNameList.Add("Shear Y");
                }
                else if (jProp.Name.Equals("combined"))
                {
                    combineJsonList = jArr[j].Children().ToList();
                    columnNameList.Add("Combined Axial & Moment");
                }
                else if (jProp.Name.Equals("slender"))
                {
                    slendernessJsonList = jArr[j].Children().ToList();
                    columnNameList.Add("Slenderness");
                }
                else if (jProp.Name.Equals("displacement"))
                {
                    deflectionJsonList = jArr[j].Children().ToList();
                    columnNameList.Add("Displacement");
                }
            }
            // Status and Report always close the header list, matching the last two cells written
            // into each row.
            columnNameList.Add("Status");
            columnNameList.Add("Report");

            // This buffer is shared by all rows and has one slot per header. Each row writes the
            // same slots, so no values carry over from the previous member. The slots never
            // written stay 0, which means a member's maximum is never below 0.
            double[] arr = new double[columnNameList.Count];

            var pdfDownloadLinkJson = summaryResultJToken[5].ToList();
            // Each entry at position 5 must be a JProperty, and a repeated name would make
            // ToDictionary throw.
            var dict = pdfDownloadLinkJson.Select(u => u as JProperty).ToDictionary(k => k.Name, v => v.Value);

            foreach (var item in dict)
            {
                // Every report entry must have a pdf_download_link field, stored as text under the
                // entry's name.
                reportDict.Add(item.Key, item.Value["pdf_download_link"].ToString());
            }

            // The member list for the rows is taken from the first "axial" or "axial_tension"
            // check only. The break after it stops the loop, so the other checks are only read
            // through the lists captured above.
            foreach (var item in jArr)
            {
                var jProp = item.ToObject<JProperty>();
                var key = "";
                if (jProp.Name.Equals("axial") || jProp.Name.Equals("axial_tension"))
                {
                    // Each member entry of that check is read as a JProperty whose name is the
                    // member ID used to index every other check.
                    foreach (JProperty itemOne in jProp.Values())
                    {
                        string[] arrayRow = new string[columnNameList.Count];
                        // i walks the string cells of the row, starting at the ID in cell 0. k
                        // walks the numeric buffer and advances once per check present.
                        int i = 0;
                        int k = 0;
                        key = itemOne.Name;
                        String value = "";
                        if (itemOne.Value != null)
                        {
                            value = GetStringFormattedValue(itemOne.Value);
                        }
                        // A row starts as Pass and becomes Fail if any present check has a numeric
                        // ratio strictly above 1.0.
                        string status = "Pass";
                        arrayRow[i] = key;

                        if (axialJSonList != null && axialJSonList.Count > 0)
                        {
                            // A "Not Required" value is never parsed or counted as a failure.
                            // Other values are parsed with the invariant culture, so "1.05" fails
                            // and "1.0" passes whatever the machine's locale.
                            if (!axialJSonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(axialJSonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            // The axial check is the only one written to arr[k] without advancing
                            // k first, so it fills slot 0. When axial is absent, the first check
                            // written lands in slot 1.
                            arr[k] = GetDoubleFormattedValue(axialJSonList[0][key]);
                            arrayRow[++i] = GetStringFormattedValue(axialJSonList[0][key].ToString());
                        }
                        // Every remaining check uses the same pattern: it is tested only if it was
                        // present in the summary, and then fills the next row cell and the next
                        // numeric slot.
                        if (axialTensionJsonList != null && axialTensionJsonList.Count > 0)
                        {
                            if (!axialTensionJsonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(axialTensionJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arr[++k] = GetDoubleFormattedValue(axialTensionJsonList[0][key]);
                            arrayRow[++i] = GetStringFormattedValue(axialTensionJsonList[0][key].ToString());
                        }
                        if (axialCompJsonList != null && axialCompJsonList.Count > 0)
                        {
                            if (!axialCompJsonList[0][key].ToString().Equals("Not Required") &&
                                double.Parse(axialCompJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arr[++k] = GetDoubleFormattedValue(axialCompJsonList[0][key]);
                            arrayRow[++i] = GetStringFormattedValue(axialCompJsonList[0][key].ToString());
                        }
                        if (momentZJsonList != null && momentZJsonList.Count > 0)
                        {
                            if (!momentZJsonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(momentZJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            // For the moment, shear, combined, slenderness and displacement
                            // checks, the string cell is written before the numeric slot, but i
                            // and k still advance once each.
                            arrayRow[++i] = GetStringFormattedValue(momentZJsonList[0][key].ToString());
                            arr[++k] = GetDoubleFormattedValue(momentZJsonList[0][key]);
                        }
                        if (momentYJsonList != null && momentYJsonList.Count > 0)
                        {
                            if (!momentYJsonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(momentYJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arrayRow[++i] = GetStringFormattedValue(momentYJsonList[0][key].ToString());
                            arr[++k] = GetDoubleFormattedValue(momentYJsonList[0][key]);
                        }
                        if (shearZJsonList != null && shearZJsonList.Count > 0)
                        {
                            if (!shearZJsonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(shearZJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arrayRow[++i] = GetStringFormattedValue(shearZJsonList[0][key].ToString());
                            arr[++k] = GetDoubleFormattedValue(shearZJsonList[0][key]);
                        }
                        if (shearYJsonList != null && shearYJsonList.Count > 0)
                        {
                            if (!shearYJsonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(shearYJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arrayRow[++i] = GetStringFormattedValue(shearYJsonList[0][key].ToString());
                            arr[++k] = GetDoubleFormattedValue(shearYJsonList[0][key]);
                        }
                        if (combineJsonList != null && combineJsonList.Count > 0)
                        {
                            if (!combineJsonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(combineJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arrayRow[++i] = GetStringFormattedValue(combineJsonList[0][key].ToString());
                            arr[++k] = GetDoubleFormattedValue(combineJsonList[0][key]);
                        }
                        if (slendernessJsonList != null && slendernessJsonList.Count > 0)
                        {
                            if (!slendernessJsonList[0][key].ToString().Equals("Not Required")
                                && double.Parse(slendernessJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arrayRow[++i] = GetStringFormattedValue(slendernessJsonList[0][key].ToString());
                            arr[++k] = GetDoubleFormattedValue(slendernessJsonList[0][key]);
                        }
                        if (deflectionJsonList != null && deflectionJsonList.Count > 0)
                        {
                            if (!deflectionJsonList[0][key].ToString().Equals("Not Required") 
                                && double.Parse(deflectionJsonList[0][key].ToString(), System.Globalization.CultureInfo.InvariantCulture) > 1.0)
                            {
                                status = "Fail";
                            }
                            arrayRow[++i] = GetStringFormattedValue(deflectionJsonList[0][key].ToString());
                            arr[++k] = GetDoubleFormattedValue(deflectionJsonList[0][key]);
                        }
                        // After the check cells, the row ends with the status and then the report
                        // label, filling the last two header positions.
                        arrayRow[++i] = status;
                        // Add throws if the same member ID appears twice in the driving check. The
                        // stored maximum is taken over all checks present for the member.
                        maxPropertyDict.Add(key, arr.Max());
                        // The Report cell holds a label built from the member ID, and the link
                        // itself is kept separately in reportDict under its entry name.
                        arrayRow[++i] = "Download-" + key;
                        list.Add(arrayRow);
                    }
                    // Leaving the loop here builds the rows from a single check only, even if both
                    // "axial" and "axial_tension" are present.
                    break;
                }
            }
        }
    }
}
