using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace NorteTec.Util
{
    /// <summary>Base of the result display utils: value formatting and the tables of results.</summary>
    public class S3DResultDisplayUtil
    {
        protected S3DResultDisplayUtil()
        {
        }

        // a result value as text: numbers rounded to 3 decimals, other values as they are
        public static string GetStringFormattedValue(object value)
        {
            if (value == null)
            {
                return "";
            }
            double number;
            if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return Math.Round(number, 3).ToString(CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        // a result value as a number rounded to 3 decimals; 0 when it is not a number
        public static double GetDoubleFormattedValue(object value)
        {
            double number;
            if (value != null && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return Math.Round(number, 3);
            }
            return 0;
        }

        // the filled rows of a 2D array
        public static List<string[]> ConvertToList(string[,] dataArray, int columnCount)
        {
            List<string[]> data = new List<string[]>();
            for (int row = 0; row < dataArray.GetLength(0); row++)
            {
                string[] dataRow = new string[columnCount];
                for (int column = 0; column < columnCount; column++)
                {
                    dataRow[column] = dataArray[row, column];
                }
                if (dataRow.Any(value => value != null))
                {
                    data.Add(dataRow);
                }
            }
            return data;
        }

        public static DataTable ConvertListToDataTable(List<string[]> data, string[] columnNames)
        {
            return ConvertListToDataTable(data, columnNames, new Dictionary<string, string>());
        }

        // a table of the rows, with the column types given by column name ("Default" for the others; string when none)
        public static DataTable ConvertListToDataTable(List<string[]> data, string[] columnNames, Dictionary<string, string> columnTypes)
        {
            DataTable table = new DataTable();
            foreach (string columnName in columnNames)
            {
                string typeName;
                if (!columnTypes.TryGetValue(columnName, out typeName) && !columnTypes.TryGetValue("Default", out typeName))
                {
                    typeName = "System.String";
                }
                table.Columns.Add(columnName, Type.GetType(typeName));
            }

            foreach (string[] dataRow in data)
            {
                DataRow row = table.NewRow();
                for (int column = 0; column < columnNames.Length && column < dataRow.Length; column++)
                {
                    if (table.Columns[column].DataType == typeof(double))
                    {
                        double number;
                        if (double.TryParse(dataRow[column], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        {
                            row[column] = number;
                        }
                    }
                    else
                    {
                        row[column] = dataRow[column];
                    }
                }
                table.Rows.Add(row);
            }
            return table;
        }

        // writes the start (0.0) and end (100.0) values of each member for the named result into a column
        public static int GetPropertyValues(string[,] dataArray, int row, JProperty jProperty, string propertyName, int column)
        {
            if (jProperty.Name.Equals(propertyName))
            {
                foreach (JProperty property in jProperty.Values())
                {
                    dataArray[row, column] = GetStringFormattedValue(property.Value["0.0"]);
                    row++;
                    dataArray[row, column] = GetStringFormattedValue(property.Value["100.0"]);
                    row++;
                }
            }
            return row;
        }

        // writes the values at the four nodes of each meshed plate for the named result into a column
        public static int GetPlatePropertyValues(string[,] dataArray, int row, JProperty jProperty, string propertyName, int column)
        {
            if (jProperty.Name.Equals(propertyName))
            {
                foreach (JProperty property in jProperty.Values())
                {
                    for (int node = 0; node < 4; node++)
                    {
                        dataArray[row, column] = GetStringFormattedValue(property.Value[node]);
                        row++;
                    }
                }
            }
            return row;
        }

        // member number -> "nodeA####nodeB"
        public static Dictionary<string, string> GetMemberNodeMapping(JObject inputJsonObject)
        {
            Dictionary<string, string> memberNodeMapping = new Dictionary<string, string>();
            foreach (JProperty member in inputJsonObject["members"].Children<JProperty>())
            {
                memberNodeMapping[member.Name] = member.Value["node_A"] + "####" + member.Value["node_B"];
            }
            return memberNodeMapping;
        }
    }
}
