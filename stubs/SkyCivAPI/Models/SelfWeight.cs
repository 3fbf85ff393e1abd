// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): the S3D self weight of a load group, kept under its id
// in "self_weight": gravity factors along x, y, z. Default: -1 g along z, the vertical axis of a model taken from Revit.
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class SelfWeight
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("x")]
        public double X { get; set; }
        [JsonProperty("y")]
        public double Y { get; set; }
        [JsonProperty("z")]
        public double Z { get; set; } = -1;
        [JsonProperty("LG")]
        public string LoadGroup { get; set; }

        public SelfWeight(int index, string loadGroup)
        {
            Index = index;
            LoadGroup = loadGroup;
        }
    }
}
