// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D support, kept under its id in "supports".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class Support
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("node")]
        public int Node { get; set; }
        // six letters for X, Y, Z, rotation X, Y, Z: F (fixed), R (released), S (spring, stiffness below)
        [JsonProperty("restraint_code")]
        public string RestraintCode { get; set; }
        [JsonProperty("tx")]
        public double Tx { get; set; }
        [JsonProperty("ty")]
        public double Ty { get; set; }
        [JsonProperty("tz")]
        public double Tz { get; set; }
        [JsonProperty("rx")]
        public double Rx { get; set; }
        [JsonProperty("ry")]
        public double Ry { get; set; }
        [JsonProperty("rz")]
        public double Rz { get; set; }

        public Support(int index, int node, string restraintCode, double tx, double ty, double tz, double rx, double ry, double rz)
        {
            Index = index;
            Node = node;
            RestraintCode = restraintCode;
            Tx = tx;
            Ty = ty;
            Tz = tz;
            Rx = rx;
            Ry = ry;
            Rz = rz;
        }
    }
}
