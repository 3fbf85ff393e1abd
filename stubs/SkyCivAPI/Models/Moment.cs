// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D moment on a node, kept under its id in "moments".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class Moment
    {
        [JsonIgnore]
        public int Index { get; set; }
        // "n": on a node
        [JsonProperty("type")]
        public string Type { get; set; } = "n";
        [JsonProperty("node")]
        public int Node { get; set; }
        [JsonProperty("x_mag")]
        public double XMag { get; set; }
        [JsonProperty("y_mag")]
        public double YMag { get; set; }
        [JsonProperty("z_mag")]
        public double ZMag { get; set; }
        [JsonProperty("load_group")]
        public string LoadGroup { get; set; } = "";

        public Moment(int index)
        {
            Index = index;
        }
    }
}
