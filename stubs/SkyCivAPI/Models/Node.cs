// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D node.
// In the S3D model a node sits under its id in "nodes": { "1": { "x": .., "y": .., "z": .. } }.
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class Node
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("x")]
        public double X { get; set; }
        [JsonProperty("y")]
        public double Y { get; set; }
        [JsonProperty("z")]
        public double Z { get; set; }

        public Node(int index, double x, double y, double z)
        {
            Index = index;
            X = x;
            Y = y;
            Z = z;
        }
    }
}
