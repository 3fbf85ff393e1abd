/*
 * Holds a shape name with its named dimension values.
 */
using System.Collections.Generic;

namespace NorteTec.Util
{
    public class DimensionInfo
    {
        public string Shape { get; set; }
        public Dictionary<string, double> DimsDict { get; set; }
    }
}
