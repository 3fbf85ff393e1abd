/*
 * Holds an integer array of colored rows, null until assigned.
 */
using System.Windows.Forms;



namespace NorteTec.Models
{
    public class DataGridOptions
    {
        public int[] coloredRows { set; get; }
    }
}
