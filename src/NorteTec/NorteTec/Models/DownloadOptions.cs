/*
 * Groups data grids keyed by string with the file name and path for a download.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorteTec.Models
{
    public class DownloadOptions
    {
        public Dictionary<string, DataGridView> dataGridViewDict { get; set; }
        public string downloadFileName { set; get; }
        public string path { get; set; }
    }
}
