// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D distributed load on a member,
// kept under its id in "distributed_loads"; positions are percentages of the member's length.
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class DL
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("member")]
        public int Member { get; set; }
        [JsonProperty("x_mag_A")]
        public double X_mag_A { get; set; }
        [JsonProperty("y_mag_A")]
        public double Y_mag_A { get; set; }
        [JsonProperty("z_mag_A")]
        public double Z_mag_A { get; set; }
        [JsonProperty("x_mag_B")]
        public double X_mag_B { get; set; }
        [JsonProperty("y_mag_B")]
        public double Y_mag_B { get; set; }
        [JsonProperty("z_mag_B")]
        public double Z_mag_B { get; set; }
        [JsonProperty("position_A")]
        public double Position_A { get; set; }
        [JsonProperty("position_B")]
        public double Position_B { get; set; } = 100;
        [JsonProperty("load_group")]
        public string load_group { get; set; } = "";
        [JsonProperty("axes")]
        public string Axes { get; set; } = "global";

        public DL(int index)
        {
            Index = index;
        }
    }
}
