// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D point load on a node, kept under its id in "point_loads".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class PL
    {
        [JsonIgnore]
        public int Index { get; set; }
        // "n": on a node
        [JsonProperty("type")]
        public string Type { get; set; } = "n";
        [JsonProperty("node")]
        public int Node { get; set; }
        [JsonProperty("x_mag")]
        public double X_mag { get; set; }
        [JsonProperty("y_mag")]
        public double Y_mag { get; set; }
        [JsonProperty("z_mag")]
        public double Z_mag { get; set; }
        [JsonProperty("load_group")]
        public string LoadGroup { get; set; } = "";

        public PL(int index)
        {
            Index = index;
        }
    }
}
