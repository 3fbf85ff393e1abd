// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D member, kept under its id in "members".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class Member
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("node_A")]
        public int NodeA { get; set; }
        [JsonProperty("node_B")]
        public int NodeB { get; set; }
        [JsonProperty("section_id")]
        public int SectionId { get; set; }
        [JsonProperty("rotation_angle")]
        public double RotationAngle { get; set; }
        // Release codes of each end: F (fixed) or R (released) for Fx, Fy, Fz, Mx, My, Mz.
        [JsonProperty("fixity_A")]
        public string FixityA { get; set; } = "FFFFFF";
        [JsonProperty("fixity_B")]
        public string FixityB { get; set; } = "FFFFFF";
        [JsonProperty("offset_Ax")]
        public double Offset_Ax { get; set; }
        [JsonProperty("offset_Ay")]
        public double Offset_Ay { get; set; }
        [JsonProperty("offset_Az")]
        public double Offset_Az { get; set; }
        [JsonProperty("offset_Bx")]
        public double Offset_Bx { get; set; }
        [JsonProperty("offset_By")]
        public double Offset_By { get; set; }
        [JsonProperty("offset_Bz")]
        public double Offset_Bz { get; set; }

        public Member(int index, int nodeA, int nodeB, int sectionId)
        {
            Index = index;
            NodeA = nodeA;
            NodeB = nodeB;
            SectionId = sectionId;
        }
    }
}
