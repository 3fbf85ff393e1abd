// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D plate, kept under its id in "plates".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class Plate
    {
        [JsonIgnore]
        public int Index { get; set; }
        // what the plate was made from ("wall", "floor")
        [JsonProperty("name")]
        public string Name { get; set; }
        // the plate's node ids in order, comma separated: "1,2,3,4"
        [JsonProperty("nodes")]
        public string nodesStr { get; set; } = "";
        // each hole as its node ids, comma separated
        [JsonProperty("holes")]
        public string[] Holes { get; set; } = new string[0];
        [JsonProperty("thickness")]
        public double Thickness { get; set; }
        [JsonProperty("material_id")]
        public int MaterialId { get; set; }
        // "auto", "mindlin" or "kirchhoff"
        [JsonProperty("type")]
        public string Type { get; set; } = "auto";
        [JsonProperty("offset")]
        public double Offset { get; set; }

        public Plate(int index, string name)
        {
            Index = index;
            Name = name;
        }
    }
}
