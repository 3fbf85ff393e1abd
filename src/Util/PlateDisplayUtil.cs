/*
 * Turns plate analysis results held as JSON objects into tables and per-point values for display
 * in a Revit model. The min/max tables first group meshed plates under their parent plate with
 * GetParentChildPlateMapping. GetMinMaxPropertyDict then folds each child's value into a
 * per-parent minimum or maximum, and GetPlateMinMaxCombined writes one result column at a time
 * into a shared string grid whose row counters advance in step. The per-node tables instead write
 * four rows for each meshed plate, one per corner position. Each table method fills a preallocated
 * string[,] and converts it with the inherited ConvertToList and ConvertListToDataTable only when
 * at least one row was written, and returns null otherwise. GetVisualResults pairs one load case's
 * values with corner coordinates from GetMeshedPlates and keeps the largest value seen at each
 * point.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;
using NorteTec.Models;
using ElleTro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using static Autodesk.Revit.DB.SpecTypeId;



namespace NorteTec.Util
{
    /// <summary>
    /// Every member is static. The grid-to-table conversion and the value formatting helpers it
    /// calls (GetStringFormattedValue, GetDoubleFormattedValue, GetPlatePropertyValues,
    /// ConvertToList, ConvertListToDataTable) are inherited from S3DResultDisplayUtil rather than
    /// defined here.
    /// </summary>
    class PlateDisplayUtil : S3DResultDisplayUtil
    {
        /// <summary>
        /// Reads the "meshed_plates" object of the model JSON and maps each meshed plate's property
        /// name to the string form of its "parent_plate" value. Keys are meshed plate numbers and
        /// values are parent plate numbers, so several keys can share one value. Every min/max
        /// table method uses this map to group child results under a parent.
        /// </summary>
        public static Dictionary<string, string> GetParentChildPlateMapping(JObject inputJsonObject)
        {
            JToken[] analysisResultArray = inputJsonObject.Values().ToArray();
            Dictionary<string, string> parentChildPltDict = new Dictionary<string, string>();
            // Each element is a JProperty whose name is the meshed plate number and whose value is
            // an object holding at least "parent_plate". A model without a "meshed_plates" entry
            // makes the indexer return null and ToList throw.
            foreach (JToken jL in inputJsonObject["meshed_plates"].ToList())
            {
                string pltNumber = jL.ToObject<JProperty>().Name;
                string parentPlate = jL.ToObject<JProperty>().Value["parent_plate"].ToString();
                // Dictionary.Add throws ArgumentException if the same meshed plate name is added
                // twice. Repeated parent values are expected and allowed.
                parentChildPltDict.Add(pltNumber, parentPlate);
            }
            return parentChildPltDict;
        }

        /// <summary>
        /// Builds a table with one block per analysis result. Each block has a header row holding
        /// the load case name, then a Min row and a Max row for every parent plate that has major
        /// principal top values. Eight stress columns are filled from the result's "plate_minimums"
        /// and "plate_maximums", with child plates reduced to their parent's extreme value. The
        /// method returns null when no result yields any major principal top rows.
        /// </summary>
        public static DataTable GetPrincStressVonMisesDataTable(Dictionary<string, string> memberNodeDict, Dictionary<string, string> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> data = new List<string[]>();
            string[] columnNames = new string[] {
                    "Load Case", "Plate ID", "Major Principal Top (MPa)", "Major Principal Bottom (MPa)", "Minor Principal Top (MPa)",
                    "Minor Principal Bottom (MPa)", "Von Mises Top (MPa)", "Von Mises Bottom (MPa)"
                };
            // Only "Load Case" is typed explicitly as a string. A "Default" entry typed
            // System.Double is passed alongside it, and both go to ConvertListToDataTable together
            // with the column names.
            Dictionary<string, string> columnTypes = new Dictionary<string, string>();
            columnTypes.Add("Load Case", "System.String");
            columnTypes.Add("Default", "System.Double");
            DataTable plateStrengthMinMaxTable = null;
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            // Distinct parent numbers decide how many Min/Max row pairs a block can hold. For
            // example, children 11, 12 and 13 all mapped to parent "1" give a single key.
            List<string> parentPlateKeys = parentChildPltDict.Values.Distinct().ToList();
            // The row count is one header row plus two rows per parent, repeated for each result.
            // For example, 2 parents and 3 results give (1 + 2*2) * 3 = 15 rows. Cells that are
            // never written stay null.
            string[,] plateStrengthMinMax2D = new string[(1 + 2 * parentPlateKeys.Count) * analysisResultArray.Length, columnNames.Length];
            // Each output column has its own row counter because each column is filled by a
            // separate pass over a different JSON property. All counters start at 0 and move past
            // the header row together, and each then advances by two per parent. This keeps every
            // column on the same rows as long as each property yields the same parents in the same
            // order.
            int firstDCounterForMajorPrincipalTop = 0;
            int firstDCounterForMajorPrincipalBottom = 0;
            int firstDCounterForMinorPrincipalTop = 0;
            int firstDCounterForMinorPrincipalBottom = 0;
            int firstDCounterForVonMisesTop = 0;
            int firstDCounterForVonMisesBottom = 0;
            bool hasResults = false;
            string analysisResultName;
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                // Each element of analysisResuObject.Values() is one analysis result object,
                // expected to carry "name", "plate_minimums" and "plate_maximums".
                analysisResultName = (string)analysisResultArray[i]["name"];
                string type = (string)analysisResultArray[i]["type"];
                // The minimums and maximums lists are walked together by index further down, so
                // both must list the same properties in the same order.
                List<JToken> plateMinListForPrincStreVonMises = analysisResultArray[i]["plate_minimums"].ToList();
                List<JToken> plateMaxListForPrincStreVonMises = analysisResultArray[i]["plate_maximums"].ToList();
                // Load Case Name
                int firstDToUse = firstDCounterForMajorPrincipalTop;
                // The header row is placed at the major principal top counter. That column is the
                // one that writes the row labels and plate IDs, so its counter marks where the
                // block starts.
                plateStrengthMinMax2D[firstDToUse, 0] = analysisResultName;
                // All six counters step past the header row at once, so the first Min row of every
                // column lands on the row just below the load case name.
                firstDCounterForMajorPrincipalTop += 1;
                firstDCounterForMajorPrincipalBottom += 1;
                firstDCounterForMinorPrincipalTop += 1;
                firstDCounterForMinorPrincipalBottom += 1;
                firstDCounterForVonMisesTop += 1;
                firstDCounterForVonMisesBottom += 1;
                // assign everything else as null for the first row (load case name) row as we can have n rows for each member and the last row needs to be empty
                for (int k = 2; k < columnNames.Length; k++)
                {
                    plateStrengthMinMax2D[firstDToUse, k] = null;
                }
                // Index j pairs the j-th minimum property with the j-th maximum property. Only one
                // of the checks below matches a given name, so each pass fills at most one column.
                for (int j = 0; j < plateMinListForPrincStreVonMises.Count; j++)
                {
                    JProperty jMinProperty = plateMinListForPrincStreVonMises[j].ToObject<JProperty>();
                    JProperty jMaxProperty = plateMaxListForPrincStreVonMises[j].ToObject<JProperty>();
                    // Major principal top is the anchor column. Besides its value, it writes the
                    // "Min"/"Max" label in column 0 and the parent plate ID in column 1 that the
                    // other columns' rows share.
                    if (jMinProperty.Name.Equals("stress_major_principal_top"))
                    {
                        JToken[] stressMajorPrincipalTopMinArray = jMinProperty.Values().ToArray();
                        JToken[] stressMajorPrincipalTopMaxArray = jMaxProperty.Values().ToArray();
                        // Child plate values are collapsed per parent: the lowest child value is
                        // kept for the minimum and the highest for the maximum.
                        Dictionary<string, double> stressMajorPrincipalTopMinDict = GetMinMaxPropertyDict(parentChildPltDict, stressMajorPrincipalTopMinArray, "Min");
                        Dictionary<string, double> stressMajorPrincipalTopMaxDict = GetMinMaxPropertyDict(parentChildPltDict, stressMajorPrincipalTopMaxArray, "Max");
                        // Parents are visited in the order GetMinMaxPropertyDict first met them.
                        // Each parent writes a Min row and then a Max row, so parent k of a block
                        // occupies rows header+1+2k and header+2+2k.
                        foreach (string pltNumber in stressMajorPrincipalTopMinDict.Keys)
                        {
                            // hasResults is set only here, so a result set with no major principal
                            // top values for any mapped plate returns null even if other stress
                            // properties are present.
                            hasResults = true;
                            plateStrengthMinMax2D[firstDCounterForMajorPrincipalTop, 0] = "Min";
                            plateStrengthMinMax2D[firstDCounterForMajorPrincipalTop, 1] = pltNumber;
                            plateStrengthMinMax2D[firstDCounterForMajorPrincipalTop, 2] = GetStringFormattedValue(stressMajorPrincipalTopMinDict[pltNumber]);
                            firstDCounterForMajorPrincipalTop += 1;
                            plateStrengthMinMax2D[firstDCounterForMajorPrincipalTop, 0] = "Max";
                            plateStrengthMinMax2D[firstDCounterForMajorPrincipalTop, 1] = pltNumber;
                            plateStrengthMinMax2D[firstDCounterForMajorPrincipalTop, 2] = GetStringFormattedValue(stressMajorPrincipalTopMaxDict[pltNumber]);
                            firstDCounterForMajorPrincipalTop += 1;
                        }
                    }
                    // Each call writes only the value cells of its own column and returns the
                    // advanced counter when the property name matches. Otherwise the counter comes
                    // back unchanged. Columns 3 to 7 follow the header order in columnNames.
                    firstDCounterForMajorPrincipalBottom = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_major_principal_btm", firstDCounterForMajorPrincipalBottom,
                        jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    firstDCounterForMinorPrincipalTop = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_minor_principal_top", firstDCounterForMinorPrincipalTop,
                        jMinProperty, jMaxProperty, 4, parentChildPltDict);
                    firstDCounterForMinorPrincipalBottom = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_minor_principal_btm", firstDCounterForMinorPrincipalBottom,
                        jMinProperty, jMaxProperty, 5, parentChildPltDict);
                    firstDCounterForVonMisesTop = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_von_mises_top", firstDCounterForVonMisesTop,
                        jMinProperty, jMaxProperty, 6, parentChildPltDict);
                    firstDCounterForVonMisesBottom = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_von_mises_btm", firstDCounterForVonMisesBottom,
                        jMinProperty, jMaxProperty, 7, parentChildPltDict);
                }
            }
            // When nothing was written, the null table set at the start is returned, so callers
            // must handle a null DataTable.
            if (hasResults)
            {
                data = ConvertToList(plateStrengthMinMax2D, columnNames.Length);
                plateStrengthMinMaxTable = ConvertListToDataTable(data, columnNames, columnTypes);
            }
            return plateStrengthMinMaxTable;
        }

        /// <summary>
        /// Collects the corner nodes of every plate in the model's "plates" object and looks up
        /// each one in modifiedNodeDict. The result is keyed by node number string. A node shared
        /// by several plates appears once, holding the coordinate from the last plate that
        /// referenced it.
        /// </summary>
        public static Dictionary<string, XYZ> GetParentPlateNodes(JObject inputJsonModelObj, Dictionary<string, XYZ> modifiedNodeDict)
        {
            List<JToken> plateList = inputJsonModelObj["plates"].ToList();
            Dictionary<string, XYZ> parentPlateNodeDict = new Dictionary<string, XYZ>();
            string plateNodeA, plateNodeB, plateNodeC, plateNodeD;
            string pNodes = "";
            XYZ plateNodeANewXYZ, plateNodeBNewXYZ, plateNodeCNewXYZ, plateNodeDNewXYZ;
            foreach (JToken jL in plateList)
            {
                // The "nodes" value is read as a comma-separated string such as "1,2,3,4". The
                // first three entries must exist, or the array index throws
                // IndexOutOfRangeException.
                pNodes = jL.ToObject<JProperty>().Value["nodes"].ToString();
                plateNodeA = pNodes.Split(',')[0];
                plateNodeB = pNodes.Split(',')[1];
                plateNodeC = pNodes.Split(',')[2];
                // A three-node (triangular) plate has no fourth entry, so the third node is reused
                // as D. The duplicate assignment below then just rewrites the same key.
                plateNodeD = pNodes.Split(',').ElementAtOrDefault(3) ?? plateNodeC;
                string plN = jL.ToObject<JProperty>().Name;
                // A node number missing from modifiedNodeDict leaves the out value at null, and
                // that null is still stored under the node number.
                modifiedNodeDict.TryGetValue(plateNodeA ?? "", out plateNodeANewXYZ);
                parentPlateNodeDict[plateNodeA] = plateNodeANewXYZ;
                modifiedNodeDict.TryGetValue(plateNodeB ?? "", out plateNodeBNewXYZ);
                parentPlateNodeDict[plateNodeB] = plateNodeBNewXYZ;
                modifiedNodeDict.TryGetValue(plateNodeC ?? "", out plateNodeCNewXYZ);
                parentPlateNodeDict[plateNodeC] = plateNodeCNewXYZ;
                modifiedNodeDict.TryGetValue(plateNodeD ?? "", out plateNodeDNewXYZ);
                parentPlateNodeDict[plateNodeD] = plateNodeDNewXYZ;
            }
            return parentPlateNodeDict;
        }

        /// <summary>
        /// Fills one value column of a min/max grid when the paired JSON properties have the
        /// requested name. Child plate values are reduced per parent, as in the anchor column. It
        /// writes the minimum on the row at firstDCounter and the maximum on the next row for each
        /// parent, and returns the counter moved on by two per parent. For a non-matching name it
        /// writes nothing and returns firstDCounter unchanged, which is how callers can offer the
        /// same pair to every column.
        /// </summary>
        public static int GetPlateMinMaxCombined(string[,] plateBenShearMinMax2D, string propertyName, int firstDCounter, JProperty jMinProperty, JProperty jMaxProperty, int secondDCounter, Dictionary<string, string> parentChildPltDict)
        {
            // Only the minimum property's name is checked. The maximum property at the same index
            // is assumed to hold the same quantity.
            if (jMinProperty.Name.Equals(propertyName))
            {
                JToken[] stressBendingTopMinArray = jMinProperty.Values().ToArray();
                JToken[] stressBendingTopMaxArray = jMaxProperty.Values().ToArray();
                Dictionary<string, double> stressBendingTopMinDict = GetMinMaxPropertyDict(parentChildPltDict, stressBendingTopMinArray, "Min");
                Dictionary<string, double> stressBendingTopMaxDict = GetMinMaxPropertyDict(parentChildPltDict, stressBendingTopMaxArray, "Max");
                foreach (string pltNumber in stressBendingTopMinDict.Keys)
                {
                    // Parents come from the minimum dictionary. A parent found among the minimums
                    // but not among the maximums makes the maximum lookup below throw
                    // KeyNotFoundException.
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(stressBendingTopMinDict[pltNumber]);
                    firstDCounter += 1;
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(stressBendingTopMaxDict[pltNumber]);
                    firstDCounter += 1;
                }
                
            }
            return firstDCounter;
        }

        /// <summary>
        /// Same contract as the overload above, but without parent grouping. Every child entry in
        /// the property gets its own Min row and Max row, in the order the JSON lists them, and the
        /// values are formatted straight from the JSON tokens.
        /// </summary>
        public static int GetPlateMinMaxCombined(string[,] plateBenShearMinMax2D, string propertyName, int firstDCounter, JProperty jMinProperty, JProperty jMaxProperty, int secondDCounter)
        {
            if (jMinProperty.Name.Equals(propertyName))
            {
                JToken[] stressBendingTopMinArray = jMinProperty.Values().ToArray();
                JToken[] stressBendingTopMaxArray = jMaxProperty.Values().ToArray();
                // Minimum and maximum arrays are paired by position, so the maximum array must be
                // at least as long as the minimum array.
                for (int x = 0; x < stressBendingTopMinArray.Count(); x++)
                {
                    JProperty stressBendingTopMinProperty = stressBendingTopMinArray[x].ToObject<JProperty>();
                    JProperty stressBendingTopMaxProperty = stressBendingTopMaxArray[x].ToObject<JProperty>();
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(stressBendingTopMinProperty.Value);
                    firstDCounter += 1;
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(stressBendingTopMaxProperty.Value);
                    firstDCounter += 1;
                }
            }
            return firstDCounter;
        }

        /// <summary>
        /// Reduces per-meshed-plate values to one value per parent plate. Each entry's value is
        /// kept when it is lower (for "Min") or higher (for "Max") than what the parent already
        /// holds. For example, children 11 and 12 of parent 1 with values -3.2 and -5.0 give -5.0
        /// for "Min" and -3.2 for "Max". Dictionary keys are parent numbers in the order they are
        /// first met.
        /// </summary>
        private static Dictionary<string, double> GetMinMaxPropertyDict(Dictionary<string, string> parentChildPltDict, JToken[] propertyArr, string minMaxOperator)
        {
            Dictionary<string, double> minMaxPropertyDict = new Dictionary<string, double>();
            foreach (JToken j in propertyArr)
            {
                JProperty jProperty = j.ToObject<JProperty>();
                string pltNum = jProperty.Name;
                double propertyVal = GetDoubleFormattedValue(jProperty);
                string parentPltNum = null;
                // Plates absent from parentChildPltDict leave parentPltNum null and are skipped
                // entirely, so they never reach any table row.
                parentChildPltDict.TryGetValue(pltNum, out parentPltNum);
                if (parentPltNum != null)
                {
                    double minMaxPropertyValInDict = 0.0;
                    bool isPltInDict = minMaxPropertyDict.ContainsKey(parentPltNum);
                    // The first child seen for a parent seeds that parent's value unconditionally.
                    // Later children only replace it when the comparison below favours them.
                    if (isPltInDict)
                    {
                        minMaxPropertyDict.TryGetValue(parentPltNum, out minMaxPropertyValInDict);
                        // Any operator string other than "Min" or "Max" matches neither branch, so
                        // the first child's value is kept unchanged.
                        if (minMaxOperator != null && "Min".Equals(minMaxOperator)) // if it is the min operator
                        {
                            if (minMaxPropertyValInDict > propertyVal) minMaxPropertyDict[parentPltNum] = propertyVal;
                        }
                        if (minMaxOperator != null && "Max".Equals(minMaxOperator)) // if it is the max operator
                        {
                            if (minMaxPropertyValInDict < propertyVal) minMaxPropertyDict[parentPltNum] = propertyVal;
                        }
                    } else
                    {
                        // This seeding is why a parent's value is never compared against the 0.0
                        // default of minMaxPropertyValInDict.
                        minMaxPropertyDict[parentPltNum] = propertyVal;
                    }
                }
            }
            return minMaxPropertyDict;
        }

        /// <summary>
        /// Same block layout as the principal and von Mises table, with eight stress columns. The
        /// xx top property is the anchor that writes the load case header, the Min/Max labels and
        /// the parent IDs. Each block holds one header row and then two rows per parent plate, and
        /// the method returns null when no xx top rows were produced.
        /// </summary>
        public static DataTable GetBendingShearStressDataTable(Dictionary<string, string> memberNodeDict, Dictionary<string, string> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> data = new List<string[]>();
            string[] columnNames = new string[] {
                    "Load Case", "Plate ID", "Stress XX Top (MPa)", "Stress XX Bottom (MPa)", "Stress YY Top (MPa)",
                    "Stress YY Bottom (MPa)", "Stress XY Top (MPa)", "Stress XY Bottom (MPa)", "Shear Stress Top (MPa)",
                    "Shear Stress Bottom (MPa)"
                };
            Dictionary<string, string> columnTypes = new Dictionary<string, string>();
            columnTypes.Add("Load Case", "System.String");
            columnTypes.Add("Default", "System.Double");
            DataTable plateStrengthMinMaxTable = null;
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            // Sized exactly like the principal stress grid. For example, 4 parents and 2 results
            // give (1 + 2*4) * 2 = 18 rows.
            string[,] plateStrengthMinMax2D = new string[(1 + 2 * parentChildPltDict.Values.Distinct().Count()) * analysisResultArray.Length, columnNames.Length];
            int firstDCounterForStressXXTop = 0;
            int firstDCounterForStressXXBottom = 0;
            // The counters named XXY fill the xy columns 6 and 7. The YY counters fill columns 4
            // and 5, despite being declared after them.
            int firstDCounterForStressXXYTop = 0;
            int firstDCounterForStressXXYBottom = 0;
            int firstDCounterForStressYYTop = 0;
            int firstDCounterForStressYYBottom = 0;
            int firstDCounterForStressMaxShearTop = 0;
            int firstDCounterForStressMaxShearBottom = 0;
            bool hasResults = false;
            string analysisResultName;
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                analysisResultName = (string)analysisResultArray[i]["name"];
                string type = (string)analysisResultArray[i]["type"];
                List<JToken> plateMinListForBenMinDS = analysisResultArray[i]["plate_minimums"].ToList();
                List<JToken> plateMaxListForBenMinDS = analysisResultArray[i]["plate_maximums"].ToList();
                // Load Case Name
                int firstDToUse = firstDCounterForStressXXTop;
                // The header row is anchored on the xx top counter, which is the counter that also
                // writes labels and plate IDs below.
                plateStrengthMinMax2D[firstDToUse, 0] = analysisResultName;
                firstDCounterForStressXXTop += 1;
                firstDCounterForStressXXBottom += 1;
                firstDCounterForStressXXYTop += 1;
                firstDCounterForStressXXYBottom += 1;
                firstDCounterForStressYYTop += 1;
                firstDCounterForStressYYBottom += 1;
                firstDCounterForStressMaxShearTop += 1;
                firstDCounterForStressMaxShearBottom += 1;
                // assign everything else as null for the first row (load case name) row as we can have n rows for each member and the last row needs to be empty
                for (int k = 2; k < columnNames.Length; k++)
                {
                    plateStrengthMinMax2D[firstDToUse, k] = null;
                }
                for (int j = 0; j < plateMinListForBenMinDS.Count; j++)
                {
                    JProperty jMinProperty = plateMinListForBenMinDS[j].ToObject<JProperty>();
                    JProperty jMaxProperty = plateMaxListForBenMinDS[j].ToObject<JProperty>();
                    // stress_xx_top is the only property that sets hasResults and writes columns 0
                    // and 1. The other seven properties only add numbers to rows it has already
                    // labelled.
                    if (jMinProperty.Name.Equals("stress_xx_top"))
                    {
                        JToken[] stressBendingTopMinArray = jMinProperty.Values().ToArray();
                        JToken[] stressBendingTopMaxArray = jMaxProperty.Values().ToArray();
                        Dictionary<string, double> stressBendingTopMinDict = GetMinMaxPropertyDict(parentChildPltDict, stressBendingTopMinArray, "Min");
                        Dictionary<string, double> stressBendingTopMaxDict = GetMinMaxPropertyDict(parentChildPltDict, stressBendingTopMaxArray, "Max");
                        foreach (string pltNumber in stressBendingTopMinDict.Keys)
                        {
                            hasResults = true;
                            plateStrengthMinMax2D[firstDCounterForStressXXTop, 0] = "Min";
                            plateStrengthMinMax2D[firstDCounterForStressXXTop, 1] = pltNumber;
                            plateStrengthMinMax2D[firstDCounterForStressXXTop, 2] = GetStringFormattedValue(stressBendingTopMinDict[pltNumber]);
                            firstDCounterForStressXXTop += 1;
                            plateStrengthMinMax2D[firstDCounterForStressXXTop, 0] = "Max";
                            plateStrengthMinMax2D[firstDCounterForStressXXTop, 1] = pltNumber;
                            plateStrengthMinMax2D[firstDCounterForStressXXTop, 2] = GetStringFormattedValue(stressBendingTopMaxDict[pltNumber]);
                            firstDCounterForStressXXTop += 1;
                        }
                    }
                    // Column order here is 3 xx bottom, 4 yy top, 5 yy bottom, 6 xy top, 7 xy
                    // bottom, 8 max shear top, 9 max shear bottom, matching columnNames.
                    firstDCounterForStressXXBottom = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_xx_btm", firstDCounterForStressXXBottom, 
                        jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    firstDCounterForStressYYTop = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_yy_top", firstDCounterForStressYYTop, 
                        jMinProperty, jMaxProperty, 4, parentChildPltDict);
                    firstDCounterForStressYYBottom = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_yy_btm", firstDCounterForStressYYBottom, 
                        jMinProperty, jMaxProperty, 5, parentChildPltDict);
                    firstDCounterForStressXXYTop = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_xy_top", firstDCounterForStressXXYTop, 
                        jMinProperty, jMaxProperty, 6, parentChildPltDict);
                    firstDCounterForStressXXYBottom = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_xy_btm", firstDCounterForStressXXYBottom, 
                        jMinProperty, jMaxProperty, 7, parentChildPltDict);
                    firstDCounterForStressMaxShearTop = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_max_shear_top", firstDCounterForStressMaxShearTop, 
                        jMinProperty, jMaxProperty, 8, parentChildPltDict);
                    firstDCounterForStressMaxShearBottom = GetPlateMinMaxCombined(plateStrengthMinMax2D, "stress_max_shear_btm", firstDCounterForStressMaxShearBottom, 
                        jMinProperty, jMaxProperty, 9, parentChildPltDict);
                }
            }
            // As in the other min/max tables, a missing anchor property means a null return even
            // when other columns had data.
            if (hasResults)
            {
                data = ConvertToList(plateStrengthMinMax2D, columnNames.Length);
                plateStrengthMinMaxTable = ConvertListToDataTable(data, columnNames, columnTypes);
            }
            return plateStrengthMinMaxTable;
        }

        /// <summary>
        /// Builds the membrane and shear force min/max table per parent plate, with the same
        /// header-plus-pairs layout as the stress tables. force_x is the anchor column 2, and
        /// force_y, force_xy, force_xz and force_yz fill columns 3 to 6.
        /// </summary>
        public static DataTable GetMembShearForceDataTable(Dictionary<string, string> memberNodeDict, Dictionary<string, string> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> data = new List<string[]>();
            string[] columnNames = new string[] {
                    "Load Case", "Plate ID", "Membrane XX", "Membrane YY", "Membrane XY",
                    "Shear Force XZ", "Shear Force YZ"
                };
            Dictionary<string, string> columnTypes = new Dictionary<string, string>();
            columnTypes.Add("Load Case", "System.String");
            columnTypes.Add("Default", "System.Double");
            DataTable plateShearForceMinMaxTable = null;
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            // Rows are (1 + 2 * distinct parents) * results. For example, 3 parents and 1 result
            // give 7 rows.
            string[,] plateShearForceMinMax2D = new string[(1 + 2 * parentChildPltDict.Values.Distinct().Count()) * analysisResultArray.Length, columnNames.Length];
            int firstDCounterForForceX = 0;
            int firstDCounterForForceY = 0;
            int firstDCounterForForceXY = 0;
            int firstDCounterForForceXZ = 0;
            int firstDCounterForForceYZ = 0;
            bool hasResults = false;
            string analysisResultName;
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                analysisResultName = (string)analysisResultArray[i]["name"];
                string type = (string)analysisResultArray[i]["type"];
                List<JToken> plateMinListForBenMinDS = analysisResultArray[i]["plate_minimums"].ToList();
                List<JToken> plateMaxListForBenMinDS = analysisResultArray[i]["plate_maximums"].ToList();
                // Load Case Name
                int firstDToUse = firstDCounterForForceX;
                // The load case name goes on the row where the force_x counter currently points,
                // and all five counters then move past it together.
                plateShearForceMinMax2D[firstDToUse, 0] = analysisResultName;
                firstDCounterForForceX += 1;
                firstDCounterForForceY += 1;
                firstDCounterForForceXY += 1;
                firstDCounterForForceXZ += 1;
                firstDCounterForForceYZ += 1;
                // assign everything else as null for the first row (load case name) row as we can have n rows for each member and the last row needs to be empty
                for (int k = 2; k < columnNames.Length; k++)
                {
                    plateShearForceMinMax2D[firstDToUse, k] = null;
                }
                for (int j = 0; j < plateMinListForBenMinDS.Count; j++)
                {
                    JProperty jMinProperty = plateMinListForBenMinDS[j].ToObject<JProperty>();
                    JProperty jMaxProperty = plateMaxListForBenMinDS[j].ToObject<JProperty>();
                    // Only force_x sets hasResults, and only it writes the Min/Max label and the
                    // parent plate ID of each row pair.
                    if (jMinProperty.Name.Equals("force_x"))
                    {
                        JToken[] stressBendingTopMinArray = jMinProperty.Values().ToArray();
                        JToken[] stressBendingTopMaxArray = jMaxProperty.Values().ToArray();
                        Dictionary<string, double> stressBendingTopMinDict = GetMinMaxPropertyDict(parentChildPltDict, stressBendingTopMinArray, "Min");
                        Dictionary<string, double> stressBendingTopMaxDict = GetMinMaxPropertyDict(parentChildPltDict, stressBendingTopMaxArray, "Max");
                        foreach (string pltNumber in stressBendingTopMinDict.Keys)
                        {
                            hasResults = true;
                            plateShearForceMinMax2D[firstDCounterForForceX, 0] = "Min";
                            plateShearForceMinMax2D[firstDCounterForForceX, 1] = pltNumber;
                            plateShearForceMinMax2D[firstDCounterForForceX, 2] = GetStringFormattedValue(stressBendingTopMinDict[pltNumber]);
                            firstDCounterForForceX += 1;
                            plateShearForceMinMax2D[firstDCounterForForceX, 0] = "Max";
                            plateShearForceMinMax2D[firstDCounterForForceX, 1] = pltNumber;
                            plateShearForceMinMax2D[firstDCounterForForceX, 2] = GetStringFormattedValue(stressBendingTopMaxDict[pltNumber]);
                            firstDCounterForForceX += 1;
                        }
                    }
                    // The JSON name and target column of each remaining force are passed together.
                    // Swapping a column number here would move values under the wrong heading.
                    firstDCounterForForceY = GetPlateMinMaxCombined(plateShearForceMinMax2D, "force_y", firstDCounterForForceY, jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    firstDCounterForForceXY = GetPlateMinMaxCombined(plateShearForceMinMax2D, "force_xy", firstDCounterForForceXY, jMinProperty, jMaxProperty, 4, parentChildPltDict);
                    firstDCounterForForceXZ = GetPlateMinMaxCombined(plateShearForceMinMax2D, "force_xz", firstDCounterForForceXZ, jMinProperty, jMaxProperty, 5, parentChildPltDict);
                    firstDCounterForForceYZ = GetPlateMinMaxCombined(plateShearForceMinMax2D, "force_yz", firstDCounterForForceYZ, jMinProperty, jMaxProperty, 6, parentChildPltDict);
                }
            }
            // The method returns null unless at least one force_x value belonged to a mapped
            // plate.
            if (hasResults)
            {
                data = ConvertToList(plateShearForceMinMax2D, columnNames.Length);
                plateShearForceMinMaxTable = ConvertListToDataTable(data, columnNames, columnTypes);
            }
            return plateShearForceMinMaxTable;
        }

        /// <summary>
        /// Lists displacements per meshed plate and corner, without min/max reduction and without a
        /// separate header row. Each meshed plate in "displacement_x" gets four rows with the load
        /// case on every row. The meshed plate number appears on the first row only, and the "Node
        /// Number" column holds the corner position 1 to 4 rather than a model node ID. The y, z
        /// and sum components fill columns 4 to 6 of the same rows through their own counters.
        /// </summary>
        public static DataTable GetPlateDisplacementDataTable(Dictionary<string, string> memberNodeDict, Dictionary<string, string> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> data = new List<string[]>();
            string[] columnNames = new string[] {
                    "Load Case","Meshed Plate","Node Number","Global X","Global Y","Global Z", "Total"
                };
            Dictionary<string, string> columnTypes = new Dictionary<string, string>();
            columnTypes.Add("Load Case", "System.String");
            columnTypes.Add("Default", "System.Double");
            DataTable plateDisplacementDataTable = null;
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            // Four rows per meshed plate, summed over all results. For example, 2 results with 5
            // plates each give 4 * 10 = 40 rows. Every result must contain "plate_displacements"
            // with a "displacement_x" entry, or this sizing fails before any row is written.
            string[,] plateReactionMinMax2D = new string[4 * analysisResultArray.Sum(result => result["plate_displacements"]["displacement_x"].Count()), columnNames.Length];
            // One counter per component column. They stay aligned only if every component lists
            // the same plates in the same order as displacement_x.
            int firstDCounterForNodeTrans = 0, firstDCounterForForceGroupY = 0,
                firstDCounterForForceGroupZ = 0, firstDCounterForForceGroupSum = 0;
            bool hasResults = false;
            string analysisResultName;
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                analysisResultName = (string)analysisResultArray[i]["name"];
                string type = (string)analysisResultArray[i]["type"];
                List<JToken> plateDisplacementList = analysisResultArray[i]["plate_displacements"].ToList();
                // Each child of "plate_displacements" is one component property whose value maps
                // meshed plate numbers to a per-corner array.
                foreach (JToken j in plateDisplacementList)
                {
                    JProperty jTranslationProperty = j.ToObject<JProperty>();
                    // displacement_x is the anchor. It is the only component that sets hasResults
                    // and writes the load case, plate number and corner index columns.
                    if (jTranslationProperty.Name.Equals("displacement_x"))
                    {
                        foreach (JProperty jTranslationValues in jTranslationProperty.Values())
                        {
                            hasResults = true;
                            // The load case name is repeated on all four corner rows, unlike the
                            // min/max tables that show it once in a header row.
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 0] = analysisResultName;
                            string meshedPlateNo = jTranslationValues.ToObject<JProperty>().Name;
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 1] = meshedPlateNo;
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 2] = "1"; // first node
                            // The corner array must hold at least four entries. A shorter array
                            // makes the index throw ArgumentOutOfRangeException.
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 3] = GetStringFormattedValue(jTranslationValues.Value[0]);
                            firstDCounterForNodeTrans += 1;
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 0] = analysisResultName;
                            // Later corner rows leave the plate number blank, so a plate's four
                            // rows read as one group under the first.
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 1] = "";
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 2] = "2"; // second node
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 3] = GetStringFormattedValue(jTranslationValues.Value[1]);
                            firstDCounterForNodeTrans += 1;
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 1] = "";
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 2] = "3"; // third node
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 3] = GetStringFormattedValue(jTranslationValues.Value[2]);
                            firstDCounterForNodeTrans += 1;
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 1] = "";
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 2] = "4"; // fourth node
                            plateReactionMinMax2D[firstDCounterForNodeTrans, 3] = GetStringFormattedValue(jTranslationValues.Value[3]);
                            firstDCounterForNodeTrans += 1;
                        }
                    }
                    // GetPlatePropertyValues receives its own counter and column, and its return
                    // value is stored back into that counter. Displacement y, z and sum therefore
                    // land in columns 4, 5 and 6.
                    firstDCounterForForceGroupY = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupY, jTranslationProperty, "displacement_y", 4);
                    firstDCounterForForceGroupZ = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupZ, jTranslationProperty, "displacement_z", 5);
                    firstDCounterForForceGroupSum = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupSum, jTranslationProperty, "displacement_sum", 6);

                }
            }
            // When no displacement_x entries exist in any result, the method returns null.
            if (hasResults)
            {
                data = ConvertToList(plateReactionMinMax2D, columnNames.Length);
                plateDisplacementDataTable = ConvertListToDataTable(data, columnNames, columnTypes);
            }
            
            return plateDisplacementDataTable;
        }

        /// <summary>
        /// Same four-rows-per-meshed-plate layout as the displacement table, built from
        /// "plate_forces". force_x anchors column 3, and force_y, force_xy, force_yz and force_xz
        /// fill columns 4 to 7. No parent grouping is applied, which is why this method takes no
        /// parent map.
        /// </summary>
        public static DataTable GetPlateForcesDataTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {
            List<string[]> data = new List<string[]>();
            string[] columnNames = new string[] {
                    "Load Case","Meshed Plate","Node","Force X","Force Y", "Force XY", "Force YZ", "Force XZ"
                };
            Dictionary<string, string> columnTypes = new Dictionary<string, string>();
            columnTypes.Add("Load Case", "System.String");
            columnTypes.Add("Default", "System.Double");
            DataTable plateForcesDataTable = null;
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            // Rows are four per meshed plate listed under force_x, summed over results, so every
            // result needs "plate_forces" with a "force_x" entry.
            string[,] plateReactionMinMax2D = new string[4 * analysisResultArray.Sum(result => result["plate_forces"]["force_x"].Count()), columnNames.Length];
            int firstDCounterForForceGroupX = 0, firstDCounterForForceGroupY = 0, firstDCounterForForceGroupXY = 0,
                firstDCounterForForceGroupYZ = 0, firstDCounterForForceGroupXZ = 0;
            bool hasResults = false;
            string analysisResultName;
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                analysisResultName = (string)analysisResultArray[i]["name"];
                string type = (string)analysisResultArray[i]["type"];
                List<JToken> plateForcesList = analysisResultArray[i]["plate_forces"].ToList();
                foreach (JToken j in plateForcesList)
                {
                    JProperty jTranslationProperty = j.ToObject<JProperty>();
                    // Only force_x sets hasResults and writes the load case, meshed plate and
                    // corner columns. The other forces only add numbers to those rows.
                    if (jTranslationProperty.Name.Equals("force_x"))
                    {
                        foreach (JProperty jTranslationValues in jTranslationProperty.Values())
                        {
                            hasResults = true;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 0] = analysisResultName;
                            string meshedPlateNo = jTranslationValues.ToObject<JProperty>().Name;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 1] = meshedPlateNo;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 2] = "1"; // first node
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 3] = GetStringFormattedValue(jTranslationValues.Value[0]);
                            firstDCounterForForceGroupX += 1;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 1] = "";
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 2] = "2"; // second node
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 3] = GetStringFormattedValue(jTranslationValues.Value[1]);
                            firstDCounterForForceGroupX += 1;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 1] = "";
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 2] = "3"; // third node
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 3] = GetStringFormattedValue(jTranslationValues.Value[2]);
                            firstDCounterForForceGroupX += 1;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 1] = "";
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 2] = "4"; // fourth node
                            plateReactionMinMax2D[firstDCounterForForceGroupX, 3] = GetStringFormattedValue(jTranslationValues.Value[3]);
                            firstDCounterForForceGroupX += 1;
                        }
                    } 
                    // The yz force is written to column 6 and xz to column 7, following the "Force
                    // YZ", "Force XZ" order of columnNames rather than the order in the membrane
                    // and shear table.
                    firstDCounterForForceGroupY = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupY, jTranslationProperty, "force_y", 4);
                    firstDCounterForForceGroupXY = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupXY, jTranslationProperty, "force_xy", 5);
                    firstDCounterForForceGroupYZ = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupYZ, jTranslationProperty, "force_yz", 6);
                    firstDCounterForForceGroupXZ = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupXZ, jTranslationProperty, "force_xz", 7);
                }
            }
            if (hasResults)
            {
                data = ConvertToList(plateReactionMinMax2D, columnNames.Length);
                plateForcesDataTable = ConvertListToDataTable(data, columnNames, columnTypes);
            }

            return plateForcesDataTable;
        }

        /// <summary>
        /// Per-corner moment table from "plate_forces", in the same four-rows-per-plate layout.
        /// moment_x is the anchor in column 3, and moment_y and moment_xy fill columns 4 and 5.
        /// </summary>
        public static DataTable GetPlateNodalMomentsDataTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {
            List<string[]> data = new List<string[]>();
            string[] columnNames = new string[] {
                    "Load Case","Meshed Plate","Node Number","Moment X (kN-m)","Moment Y (kN-m)", "Moment XY (kN-m)"
                };
            Dictionary<string, string> columnTypes = new Dictionary<string, string>();
            columnTypes.Add("Load Case", "System.String");
            // Unlike the other tables here, "Meshed Plate" is also typed as a string, so its
            // numeric-looking plate numbers and blank cells are not given the Default type.
            columnTypes.Add("Meshed Plate", "System.String");
            columnTypes.Add("Default", "System.Double");
            DataTable plateNodalMomentsDataTable = null;
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            // Rows are sized from the moment_x entry of each result's "plate_forces", four rows
            // per listed plate.
            string[,] plateReactionMinMax2D = new string[4 * analysisResultArray.Sum(result => result["plate_forces"]["moment_x"].Count()), columnNames.Length];
            int firstDCounterForForceGroupMX = 0, firstDCounterForForceGroupMY = 0, firstDCounterForForceGroupMXY = 0;
            bool hasResults = false;
            string analysisResultName;
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                analysisResultName = (string)analysisResultArray[i]["name"];
                string type = (string)analysisResultArray[i]["type"];
                List<JToken> plateForcesList = analysisResultArray[i]["plate_forces"].ToList();
                foreach (JToken j in plateForcesList)
                {
                    JProperty jTranslationProperty = j.ToObject<JProperty>();
                    // moment_x is the only property that sets hasResults and labels the rows.
                    // moment_y and moment_xy fill values on those rows through their own counters.
                    if (jTranslationProperty.Name.Equals("moment_x"))
                    {
                        foreach (JProperty jTranslationValues in jTranslationProperty.Values())
                        {
                            hasResults = true;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 0] = analysisResultName;
                            string meshedPlateNo = jTranslationValues.ToObject<JProperty>().Name;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 1] = meshedPlateNo;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 2] = "1"; // first node
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 3] = GetStringFormattedValue(jTranslationValues.Value[0]);
                            firstDCounterForForceGroupMX += 1;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 1] = "";
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 2] = "2"; // second node
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 3] = GetStringFormattedValue(jTranslationValues.Value[1]);
                            firstDCounterForForceGroupMX += 1;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 1] = "";
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 2] = "3"; // third node
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 3] = GetStringFormattedValue(jTranslationValues.Value[2]);
                            firstDCounterForForceGroupMX += 1;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 0] = analysisResultName;
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 1] = "";
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 2] = "4"; // fourth node
                            plateReactionMinMax2D[firstDCounterForForceGroupMX, 3] = GetStringFormattedValue(jTranslationValues.Value[3]);
                            firstDCounterForForceGroupMX += 1;
                        }
                    }
                    // Moment y goes to column 4 and moment xy to column 5. Each counter advances
                    // independently from row 0.
                    firstDCounterForForceGroupMY = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupMY, jTranslationProperty, "moment_y", 4);
                    firstDCounterForForceGroupMXY = GetPlatePropertyValues(plateReactionMinMax2D, firstDCounterForForceGroupMXY, jTranslationProperty, "moment_xy", 5);
                }
            }
            if (hasResults)
            {
                data = ConvertToList(plateReactionMinMax2D, columnNames.Length);
                plateNodalMomentsDataTable = ConvertListToDataTable(data, columnNames, columnTypes);
            }

            return plateNodalMomentsDataTable;
        }

        /// <summary>
        /// Min/max moment table per parent plate built from "plate_minimums" and "plate_maximums".
        /// moment_x anchors column 2, and moment_y and moment_xy fill columns 3 and 4. It uses the
        /// same header-plus-pairs block layout as the stress and force min/max tables, and returns
        /// null without moment_x rows.
        /// </summary>
        public static DataTable GetPlateGlobalMomentsDataTable(Dictionary<string, string> memberNodeDict, Dictionary<string, string> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> data = new List<string[]>();
            string[] columnNames = new string[] {
                    "Load Case", "Plate ID", "Moment X (kN-m)", "Moment Y (kN-m)", "Moment XY (kN-m)"
                };
            Dictionary<string, string> columnTypes = new Dictionary<string, string>();
            columnTypes.Add("Load Case", "System.String");
            columnTypes.Add("Default", "System.Double");
            DataTable plateGlobalForcesMinMaxDataTable = null;
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            // Sized as (1 + 2 * distinct parents) * results. For example, 2 parents and 2 results
            // give 10 rows.
            string[,] plateGlobalForcesMinMax2D = new string[(1 + 2 * parentChildPltDict.Values.Distinct().Count()) * analysisResultArray.Length, columnNames.Length];
            int firstDCounterForGlobalForcesMX = 0, firstDCounterForGlobalForcesMY = 0, firstDCounterForGlobalForcesMXY = 0;
            bool hasResults = false;
            string analysisResultName;
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                analysisResultName = (string)analysisResultArray[i]["name"];
                string type = (string)analysisResultArray[i]["type"];
                List<JToken> plateMinListForServMin = analysisResultArray[i]["plate_minimums"].ToList();
                List<JToken> plateMaxListForServMin = analysisResultArray[i]["plate_maximums"].ToList();
                // Load Case Name
                int firstDToUse = firstDCounterForGlobalForcesMX;
                plateGlobalForcesMinMax2D[firstDToUse, 0] = analysisResultName;
                firstDCounterForGlobalForcesMX += 1;
                firstDCounterForGlobalForcesMY += 1;
                firstDCounterForGlobalForcesMXY += 1;
                // assign everything else as null for the first row (load case name) row as we can have n rows for each member and the last row needs to be empty
                for (int k = 2; k < columnNames.Length; k++)
                {
                    plateGlobalForcesMinMax2D[firstDToUse, k] = null;
                }
                for (int j = 0; j < plateMinListForServMin.Count; j++)
                {
                    JProperty jMinProperty = plateMinListForServMin[j].ToObject<JProperty>();
                    JProperty jMaxProperty = plateMaxListForServMin[j].ToObject<JProperty>();
                    // Only a moment_x pair writes labels and parent IDs and sets hasResults.
                    if (jMinProperty.Name.Equals("moment_x"))
                    {
                        JToken[] momentsXMinArray = jMinProperty.Values().ToArray();
                        JToken[] momentsXMaxArray = jMaxProperty.Values().ToArray();
                        Dictionary<string, double> momentXMinDict = GetMinMaxPropertyDict(parentChildPltDict, momentsXMinArray, "Min");
                        Dictionary<string, double> momentXMaxDict = GetMinMaxPropertyDict(parentChildPltDict, momentsXMaxArray, "Max");
                        
                        foreach (string pltNumber in momentXMinDict.Keys)
                        {
                            hasResults = true;
                            plateGlobalForcesMinMax2D[firstDCounterForGlobalForcesMX, 0] = "Min";
                            plateGlobalForcesMinMax2D[firstDCounterForGlobalForcesMX, 1] = pltNumber;
                            plateGlobalForcesMinMax2D[firstDCounterForGlobalForcesMX, 2] = GetStringFormattedValue(momentXMinDict[pltNumber]);
                            firstDCounterForGlobalForcesMX += 1;
                            plateGlobalForcesMinMax2D[firstDCounterForGlobalForcesMX, 0] = "Max";
                            plateGlobalForcesMinMax2D[firstDCounterForGlobalForcesMX, 1] = pltNumber;
                            plateGlobalForcesMinMax2D[firstDCounterForGlobalForcesMX, 2] = GetStringFormattedValue(momentXMaxDict[pltNumber]);
                            firstDCounterForGlobalForcesMX += 1;
                        }
                    }

                    // The other two moments are written into the rows that moment_x labelled,
                    // using their own counters that started at the same header row.
                    firstDCounterForGlobalForcesMY = GetPlateMinMaxCombined(plateGlobalForcesMinMax2D, "moment_y", firstDCounterForGlobalForcesMY, 
                        jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    firstDCounterForGlobalForcesMXY = GetPlateMinMaxCombined(plateGlobalForcesMinMax2D, "moment_xy", firstDCounterForGlobalForcesMXY, 
                        jMinProperty, jMaxProperty, 4, parentChildPltDict);
                    
                }
            }
            if (hasResults)
            {
                data = ConvertToList(plateGlobalForcesMinMax2D, columnNames.Length);
                plateGlobalForcesMinMaxDataTable = ConvertListToDataTable(data, columnNames, columnTypes);
            }

            return plateGlobalForcesMinMaxDataTable;
        }

        /// <summary>
        /// Returns corner coordinates for meshed plates, keyed by meshed plate name. With a null
        /// face, every meshed plate is returned. With a face, the method gathers the face's edge
        /// endpoints as numbered nodes and then finds the first model plate whose corners resolve
        /// to at least three distinct node IDs through NodeUtil.GetExistingID. Only meshed plates
        /// whose parent is that plate are returned. Corner coordinates come from modifiedNodeDict,
        /// not from the face.
        /// </summary>
        public static Dictionary<string, List<XYZ>> GetMeshedPlates(JObject inputJsonModelObj, Dictionary<string, XYZ> modifiedNodeDict, Autodesk.Revit.DB.Face face)
        {
            // The scale factor stays 1.0 unless the exported unit system is null or "METRIC", in
            // which case the factor BaseUtil returns for metres is used. It scales JSON
            // coordinates before they are matched against the face nodes.
            double analysisUnit = 1.0;
            if (RevitCommandExport.unit_system == null || RevitCommandExport.unit_system == "METRIC")
            {
                analysisUnit = BaseUtil.GetConversionUnit("Meters", "to");
            }
            // With no face, there are no curve loops, so the node list stays empty and the plate
            // loop below matches against nothing. The face == null check later still lets every
            // meshed plate through.
            var curveLoops = face != null ? face.GetEdgesAsCurveLoops() : new List<CurveLoop>();
            List<XYZ> plateNodesXYZs = new List<XYZ>();
            List<Node> allMemberNodesSkyCiv = new List<Node>();
            int newNodeCounterId = 1;
            int idOfNode1, idOfNode2, idOfNode3, idOfNode4;
            // getting all Revit Nodes
            foreach (CurveLoop cL in curveLoops)
            {
                CurveLoopIterator curveLoopIterator = cL.GetCurveLoopIterator();
                // The iterator is reset before walking so enumeration starts from the loop's first
                // curve.
                curveLoopIterator.Reset();
                while (curveLoopIterator.MoveNext())
                {
                    Curve ng = curveLoopIterator.Current;                    
                    // get unchanged node
                    XYZ firstPoint = ng.GetEndPoint(0);
                    // Endpoints are rounded to five decimals so that the shared endpoint of
                    // adjacent curves compares equal. For example, 1.0000049 and 1.0000001 both
                    // become 1.0 and yield one node.
                    firstPoint = new XYZ(Math.Round(firstPoint.X, 5), Math.Round(firstPoint.Y, 5), Math.Round(firstPoint.Z, 5));
                    XYZ secondPoint = ng.GetEndPoint(1);
                    secondPoint = new XYZ(Math.Round(secondPoint.X, 5), Math.Round(secondPoint.Y, 5), Math.Round(secondPoint.Z, 5));
                    // first node
                    if (plateNodesXYZs.Any(fp => fp.X == firstPoint.X && fp.Y == firstPoint.Y && fp.Z == firstPoint.Z) == false)
                    {
                        plateNodesXYZs.Add(firstPoint);
                        // Nodes are numbered from 1 in the order their points are first met. Those
                        // numbers are what GetExistingID can return for the model's plate corners.
                        allMemberNodesSkyCiv.Add(new Node(newNodeCounterId++, firstPoint.X, firstPoint.Y, firstPoint.Z));
                    }
                    // second node
                    if (plateNodesXYZs.Any(fp => fp.X == secondPoint.X && fp.Y == secondPoint.Y && fp.Z == secondPoint.Z) == false)
                    {
                        plateNodesXYZs.Add(secondPoint);
                        allMemberNodesSkyCiv.Add(new Node(newNodeCounterId++, secondPoint.X, secondPoint.Y, secondPoint.Z));
                    }
                }
            }
            // The model's "nodes" object is searched by property name to find each plate corner's
            // coordinates.
            List<JToken> analysisResultList = inputJsonModelObj["nodes"].ToList();
            List<JToken> plateList = inputJsonModelObj["plates"].ToList();
            string plateNodeA = "", plateNodeB = "", plateNodeC = "", plateNodeD = "";
                int keyToAdd = 0;
                foreach (JToken j in plateList)
                {
                    // Corner numbers come from the comma-separated "nodes" string. A three-node
                    // plate reuses its third corner as the fourth.
                    string pNodes = j.ToObject<JProperty>().Value["nodes"].ToString();
                    plateNodeA = pNodes.Split(',')[0];
                    plateNodeB = pNodes.Split(',')[1];
                    plateNodeC = pNodes.Split(',')[2];
                    plateNodeD = pNodes.Split(',').ElementAtOrDefault(3) ?? plateNodeC;
                    // Find returns null when no node has that name. The ToObject calls below then
                    // throw, so every plate corner must exist in "nodes".
                    JToken plateNodeARevit = analysisResultList.Find(x => x.ToObject<JProperty>().Name == plateNodeA);
                    JToken plateNodeBRevit = analysisResultList.Find(x => x.ToObject<JProperty>().Name == plateNodeB);
                    JToken plateNodeCRevit = analysisResultList.Find(x => x.ToObject<JProperty>().Name == plateNodeC);
                    JToken plateNodeDRevit = analysisResultList.Find(x => x.ToObject<JProperty>().Name == plateNodeD);

                    JProperty jPlateNodeAProp = plateNodeARevit.ToObject<JProperty>();
                    JProperty jPlateNodeBProp = plateNodeBRevit.ToObject<JProperty>();
                    JProperty jPlateNodeCProp = plateNodeCRevit.ToObject<JProperty>();
                    JProperty jPlateNodeDProp = plateNodeDRevit.ToObject<JProperty>();

                    // Coordinates are parsed with the invariant culture, so a decimal point is
                    // expected regardless of the machine's locale, and then scaled by analysisUnit
                    // before the lookup against the face nodes.
                    int nodeID1 = NodeUtil.GetExistingID((double.Parse(jPlateNodeAProp.Value["x"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), (double.Parse(jPlateNodeAProp.Value["y"].ToString(), CultureInfo.InvariantCulture)) * analysisUnit, (double.Parse(jPlateNodeAProp.Value["z"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), allMemberNodesSkyCiv);
                    int nodeID2 = NodeUtil.GetExistingID((double.Parse(jPlateNodeBProp.Value["x"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), (double.Parse(jPlateNodeBProp.Value["y"].ToString(), CultureInfo.InvariantCulture)) * analysisUnit, (double.Parse(jPlateNodeBProp.Value["z"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), allMemberNodesSkyCiv);
                    int nodeID3 = NodeUtil.GetExistingID((double.Parse(jPlateNodeCProp.Value["x"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), (double.Parse(jPlateNodeCProp.Value["y"].ToString(), CultureInfo.InvariantCulture)) * analysisUnit, (double.Parse(jPlateNodeCProp.Value["z"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), allMemberNodesSkyCiv);
                    int nodeID4 = NodeUtil.GetExistingID((double.Parse(jPlateNodeDProp.Value["x"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), (double.Parse(jPlateNodeDProp.Value["y"].ToString(), CultureInfo.InvariantCulture)) * analysisUnit, (double.Parse(jPlateNodeDProp.Value["z"].ToString(), CultureInfo.InvariantCulture) * analysisUnit), allMemberNodesSkyCiv);
                    // check if the uniqueNodes are less than 3
                    int[] nodeIDOfPlaneMemberArray = { nodeID1, nodeID2, nodeID3, nodeID4 };
                    // Repeated IDs collapse here. For example, corner IDs {3, 3, 5, 5} give two
                    // distinct values, so that plate is not chosen.
                    List<int> uniqueNodes = nodeIDOfPlaneMemberArray.Distinct().ToList();
                    // Three or four distinct IDs are required. The plate's property name must then
                    // parse as an integer, or int.Parse throws FormatException.
                    if (uniqueNodes.Count >= 3 )
                    {
                        // You must create 3-4 node elements, not a line or point element!
                        keyToAdd = int.Parse(j.ToObject<JProperty>().Name.ToString());
                    }
                    // The loop stops at the first qualifying plate with a positive number. If none
                    // qualifies, keyToAdd stays 0 and only meshed plates whose parent resolves to
                    // 0 can pass the filter below.
                    if (keyToAdd > 0) break;
                }
            // Each meshed plate entry is expected to carry "parent_plate" and "node_A" to
            // "node_D".
            List<JToken> meshedPlateList = inputJsonModelObj["meshed_plates"].ToList();
            Dictionary<string, List<XYZ>> meshedPlateList3D = new Dictionary<string, List<XYZ>>();
            idOfNode1 = 0;
            // parentPlate is declared outside the loop. An entry with an empty "parent_plate"
            // therefore keeps the value from the previous entry, or 0 for the first entry.
            int parentPlate = 0;
            foreach (JToken j in meshedPlateList)
            {
                string parentPltStr = j.ToObject<JProperty>().Value["parent_plate"].ToString();
                if (parentPltStr != "" && parentPltStr != null) parentPlate = int.Parse(parentPltStr);
                // With a face, meshed plates of any other parent are left out of the result.
                if (face == null || parentPlate == keyToAdd)
                {
                    List<XYZ> xyzForPlateArr = new List<XYZ>(4);
                    string plateName = j.ToObject<JProperty>().Name;
                    // A node value that does not parse as an integer leaves the ID at 0, which is
                    // then looked up as "0".
                    int.TryParse(j.ToObject<JProperty>().Value["node_A"].ToString(), out idOfNode1);
                    // An unresolved node still adds a null entry for corners A to C, so corner
                    // positions stay aligned with the result arrays indexed by position in
                    // GetVisualResults.
                    modifiedNodeDict.TryGetValue(idOfNode1.ToString() ?? "", out XYZ nd1);
                    xyzForPlateArr.Add(nd1);
                    int.TryParse(j.ToObject<JProperty>().Value["node_B"].ToString(), out idOfNode2);
                    modifiedNodeDict.TryGetValue(idOfNode2.ToString() ?? "", out XYZ nd2);
                    xyzForPlateArr.Add(nd2);
                    int.TryParse(j.ToObject<JProperty>().Value["node_C"].ToString(), out idOfNode3);
                    modifiedNodeDict.TryGetValue(idOfNode3.ToString() ?? "", out XYZ nd3);
                    xyzForPlateArr.Add(nd3);
                    int.TryParse(j.ToObject<JProperty>().Value["node_D"].ToString(), out idOfNode4);
                    modifiedNodeDict.TryGetValue(idOfNode4.ToString() ?? "", out XYZ nd4);
                    // Corner D is added only when it resolves, so triangular meshed plates end up
                    // with three points instead of four.
                    if (nd4 != null) xyzForPlateArr.Add(nd4);
                    // Dictionary.Add throws if two meshed plates share a name.
                    meshedPlateList3D.Add(plateName, xyzForPlateArr);
                }
            }
            return meshedPlateList3D;
        }

        /// <summary>
        /// Flattens the corner node numbers of every meshed plate into one list of strings, four
        /// per plate in A, B, C, D order. Duplicates are kept, so shared corners appear once per
        /// plate that uses them.
        /// </summary>
        public static List<string> GetMeshedPlateNodes(JObject inputJsonModelObj, Dictionary<string, XYZ> modifiedNodeDict)
        {
            List<JToken> analysisResultList = inputJsonModelObj["meshed_plates"].ToList();
            List<string> meshedNodes3DList = new List<string>();
            int idOfNode1, idOfNode2, idOfNode3, idOfNode4;
            idOfNode1 = 0;
            foreach (JToken j in analysisResultList)
            {
                // A value that cannot be parsed becomes "0" rather than being skipped, so each
                // plate always adds exactly four entries.
                int.TryParse(j.ToObject<JProperty>().Value["node_A"].ToString(), out idOfNode1);
                meshedNodes3DList.Add(idOfNode1.ToString() ?? "");
                int.TryParse(j.ToObject<JProperty>().Value["node_B"].ToString(), out idOfNode2);
                meshedNodes3DList.Add(idOfNode2.ToString() ?? "");
                int.TryParse(j.ToObject<JProperty>().Value["node_C"].ToString(), out idOfNode3);
                meshedNodes3DList.Add(idOfNode3.ToString() ?? "");
                int.TryParse(j.ToObject<JProperty>().Value["node_D"].ToString(), out idOfNode4);
                meshedNodes3DList.Add(idOfNode4.ToString() ?? "");
            }
            return meshedNodes3DList;
        }

        /// <summary>
        /// Produces the value at each corner point for one visualization type and one load case.
        /// The method gets the face's nodes from NodeUtil.GetModifiedNodesForFace and the meshed
        /// plate corners from GetMeshedPlates, and picks the JSON group and property for the
        /// requested type. It then walks each result whose name equals the load case. Each corner
        /// gets the value at the same index of the plate's result array, and a point shared by
        /// several plates keeps the largest value seen.
        /// </summary>
        public static Dictionary<XYZ, List<double>> GetVisualResults(VisualizationContext analysisVisualContext, JObject analysisResuObject, JObject inputJsonModelObj, Face face)
        {            
            // visualizationType must be one of the sixteen display names added to
            // visualPropTypeDict below. The switch sets a result group only for those names.
            string visualResultName = analysisVisualContext.visualizationType;
            string analysisResultNamtToFind = analysisVisualContext.LoadCase;
            // get all the nodes for that face
            Dictionary<string, XYZ> modifiedNodeDictForFace = NodeUtil.GetModifiedNodesForFace(inputJsonModelObj, face);
            // get list of all the meshed plates
            Dictionary<string, List<XYZ>> meshedPlates3D = GetMeshedPlates(inputJsonModelObj, modifiedNodeDictForFace, face);
            // Every result in analysisResuObject is scanned, not just the first match, so results
            // sharing the load case name all feed the same points.
            JToken[] analysisResultArray = analysisResuObject.Values().ToArray();
            Dictionary<XYZ, List<double>> visualResultDict = new Dictionary<XYZ, List<double>>();
            Dictionary<string, string> visualPropTypeDict = new Dictionary<string, string>();
            // Display names map to JSON property names. All four stress entries use the
            // top-surface values.
            visualPropTypeDict.Add("Displacement X", "displacement_x");
            visualPropTypeDict.Add("Displacement Y", "displacement_y");
            visualPropTypeDict.Add("Displacement Z", "displacement_z");
            visualPropTypeDict.Add("Displacement Sum", "displacement_sum");
            visualPropTypeDict.Add("Membrane Force X", "force_x");
            visualPropTypeDict.Add("Membrane Force Y", "force_y");
            visualPropTypeDict.Add("Membrane Force XY", "force_xy");
            visualPropTypeDict.Add("Shear Force XZ", "force_xz");
            visualPropTypeDict.Add("Shear Force YZ", "force_yz");
            visualPropTypeDict.Add("Moment X", "moment_x");
            visualPropTypeDict.Add("Moment Y", "moment_y");
            visualPropTypeDict.Add("Moment XY", "moment_xy");
            visualPropTypeDict.Add("Shear Stress XY", "stress_xy_top");
            visualPropTypeDict.Add("Von Mises Stress", "stress_von_mises_top");
            visualPropTypeDict.Add("Major Principal Stress", "stress_major_principal_top");
            visualPropTypeDict.Add("Minor Principal Stress", "stress_minor_principal_top");
            string visualJObjName = null;
            // An unknown display name leaves visualJObjName null, so no property name can match it
            // later.
            visualPropTypeDict.TryGetValue(visualResultName, out visualJObjName);
            string visualJObjArrayName = null;
            // The JSON group holding the chosen property is fixed by the display name:
            // displacements, forces and moments, or stresses.
            switch (visualResultName)
            {
                case "Displacement X":
                case "Displacement Y":
                case "Displacement Z":
                case "Displacement Sum":
                    visualJObjArrayName = "plate_displacements";
                    break;
                case "Shear Force XZ":
                case "Shear Force YZ":
                case "Membrane Force X":
                case "Membrane Force Y":
                case "Membrane Force XY":
                case "Moment X":
                case "Moment Y":
                case "Moment XY":
                    visualJObjArrayName = "plate_forces";
                    break;
                case "Shear Stress XY":
                case "Von Mises Stress":
                case "Major Principal Stress":
                case "Minor Principal Stress":
                    visualJObjArrayName = "plate_stresses";
                    break;
            }
            for (int i = 0; i < analysisResultArray.Length; i++)
            {
                string prpStr = (string)analysisResultArray[i]["name"];
                // Name comparison is exact and case-sensitive through string.Equals.
                if (prpStr != null && prpStr.Equals(analysisResultNamtToFind))
                {
                    foreach (JToken j in analysisResultArray[i][visualJObjArrayName].ToList())
                    {
                        JProperty jTranslationProperty = j.ToObject<JProperty>();
                        // Only the one property chosen above is read from the group. The others
                        // are passed over.
                        if (jTranslationProperty.Name.Equals(visualJObjName))
                        {
                            foreach(JProperty jTranslationValues in jTranslationProperty.Values())
                            {
                                // A plate whose array is entirely null is skipped, so it neither
                                // adds points nor lowers existing ones.
                                if (!AllValuesAreNull(jTranslationValues))
                                {
                                    string pltNumber = jTranslationValues.ToObject<JProperty>().Name;
                                    List<XYZ> xyzArray = null;
                                    // Meshed plates not returned by GetMeshedPlates, such as those
                                    // of another parent plate when a face is given, leave xyzArray
                                    // null and are skipped.
                                    if (meshedPlates3D.ContainsKey(pltNumber))
                                    {
                                        meshedPlates3D.TryGetValue(pltNumber, out xyzArray);
                                    }
                                    if (xyzArray != null)
                                    {
                                        XYZ[] xyzToFindArr = xyzArray.ToArray();
                                        // The loop runs over the plate's corner points, three for
                                        // triangles and four otherwise. Each point at position id
                                        // takes the value at the same position of the result
                                        // array.
                                        for (int id = 0; id < xyzToFindArr.Count(); id++)
                                        {
                                            // A corner point can be null when its node was not
                                            // resolved. Dictionary keys cannot be null, so such a
                                            // point makes the Add below throw.
                                            double val = GetDoubleFormattedValue(jTranslationValues.Value[id]);
                                            XYZ xyzToFind = xyzToFindArr[id];
                                            // add the XYZ and values to a dictionary
                                            // if key in dict and the value is the max then add that value, or else skip
                                            // if key not in dict add key value
                                            if (visualResultDict.ContainsKey(xyzToFind) == false) // if dictionary does not contain key
                                            {
                                                // A new point starts a list holding its single
                                                // value.
                                                List<double> visualResultForXYZ = new List<double>();
                                                visualResultForXYZ.Add(val);
                                                visualResultDict.Add(xyzToFind, visualResultForXYZ);
                                            }
                                            else // if dictionary contains key
                                            {
                                                List<double> visualResultsInDict = null;
                                                bool isXYZfoundInDict = visualResultDict.TryGetValue(xyzToFind, out visualResultsInDict);
                                                // The list always holds one value, so Max() is that
                                                // value. For example, values 2.1 then 3.4 leave 3.4,
                                                // and values -1.0 then -4.0 leave -1.0, because the
                                                // signed largest value wins rather than the largest
                                                // magnitude.
                                                if (visualResultsInDict.Max() < val)
                                                {
                                                    visualResultsInDict.Clear();
                                                    visualResultsInDict.Add(val);
                                                }
                                                // Points come from the node dictionary, so a corner
                                                // shared by neighbouring plates is the same XYZ
                                                // object and updates the same entry. The remove and
                                                // re-add store back the same list object.
                                                visualResultDict.Remove(xyzToFind);
                                                visualResultDict.Add(xyzToFind, visualResultsInDict);
                                            }
                                        }
                                        
                                    }
                                    
                                }                                
                            }
                        }                        
                    }
                }
            }
            // An empty dictionary comes back when the load case or property is not found.
            return visualResultDict;
        }

        /// <summary>
        /// Returns true only for a JArray in which every element is a JSON null. An empty array
        /// also returns true, because All holds for no elements.
        /// </summary>
        private static bool AllValuesAreNull(JProperty property)
        {
            var arrayValue = property.Value as JArray;
            if (arrayValue != null)
            {
                // Check if every element is null
                return arrayValue.All(item => item.Type == JTokenType.Null);
            }
            // Any non-array value counts as not all null, so scalar values still reach the
            // indexing in GetVisualResults.
            return false;
        }
    }
}
