/*
 * Copies each named grid into its own worksheet of one new workbook and saves it to the path in
 * the download options. It then shows a confirmation message and returns a status string.
 */
using ClosedXML.Excel;
using NorteTec.Models;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace NorteTec.Services
{
    public class ExcelExporterService
    {
        public string GenerateAndExportExcel(DownloadOptions downloadOptions)
        {
            Dictionary<string, DataGridView> dataGridViewDict = downloadOptions.dataGridViewDict;
            using (XLWorkbook wb = new XLWorkbook())
            {
                foreach (KeyValuePair<string, DataGridView> kvp in dataGridViewDict)
                {
                    DataTable dt = new DataTable();
                    foreach (DataGridViewColumn column in kvp.Value.Columns)
                    {
                        // The header text becomes the column name. DataTable rejects duplicate
                        // column names, so a grid with repeated headers throws here.
                        dt.Columns.Add(column.HeaderText, column.ValueType);
                    }

                    foreach (DataGridViewRow row in kvp.Value.Rows)
                    {
                        // Each grid row first adds an empty table row, which is then filled by
                        // column index. Null cell values are stored as DBNull.
                        dt.Rows.Add();
                        foreach (DataGridViewCell cell in row.Cells)
                        {
                            dt.Rows[dt.Rows.Count - 1][cell.ColumnIndex] = cell.Value != null ? cell.Value : System.DBNull.Value;
                        }
                    }
                    // Each dictionary key becomes the name of its worksheet.
                    wb.Worksheets.Add(dt, kvp.Key);
                }
                wb.SaveAs(downloadOptions.downloadFileName);
                
            }
            MessageBox.Show("Data Exported Successfully At " + downloadOptions.downloadFileName);
            return "Success";
        }
    }
}
