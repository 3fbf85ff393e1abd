// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D pressure on a plate, kept under its id in "pressures".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class PlatePressure
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("plate_id")]
        public int PlateId { get; set; }
        [JsonProperty("axes")]
        public string Axes { get; set; } = "global";
        [JsonProperty("x_mag")]
        public double XMag { get; set; }
        [JsonProperty("y_mag")]
        public double YMag { get; set; }
        [JsonProperty("z_mag")]
        public double ZMag { get; set; }
        [JsonProperty("load_group")]
        public string LoadGroup { get; set; } = "";

        public PlatePressure(int index)
        {
            Index = index;
        }
    }
}
