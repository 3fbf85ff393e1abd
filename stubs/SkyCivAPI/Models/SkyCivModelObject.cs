// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D model as it is written to JSON.
// Every part is present (empty when the model has none of it), as the S3D model has them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class SkyCivModelObject
    {
        [JsonProperty("project_name")]
        public string projectName { get; set; } = "";
        [JsonProperty("settings")]
        public ModelSettings Settings { get; set; } = new ModelSettings();
        [JsonProperty("nodes")]
        public Dictionary<string, Node> Nodes { get; set; } = new Dictionary<string, Node>();
        [JsonProperty("members")]
        public Dictionary<string, Member> Members { get; set; } = new Dictionary<string, Member>();
        [JsonProperty("plates")]
        public Dictionary<string, Plate> Plates { get; set; } = new Dictionary<string, Plate>();
        [JsonProperty("sections")]
        public Dictionary<string, Section> Sections { get; set; } = new Dictionary<string, Section>();
        [JsonProperty("materials")]
        public Dictionary<string, Material> Materials { get; set; } = new Dictionary<string, Material>();
        [JsonProperty("supports")]
        public Dictionary<string, Support> Supports { get; set; } = new Dictionary<string, Support>();
        [JsonProperty("point_loads")]
        public Dictionary<string, PL> PointLoads { get; set; } = new Dictionary<string, PL>();
        [JsonProperty("moments")]
        public Dictionary<string, Moment> Moments { get; set; } = new Dictionary<string, Moment>();
        [JsonProperty("distributed_loads")]
        public Dictionary<string, DL> DistributedLoads { get; set; } = new Dictionary<string, DL>();
        [JsonProperty("pressures")]
        public Dictionary<string, PlatePressure> Pressures { get; set; } = new Dictionary<string, PlatePressure>();
        [JsonProperty("self_weight")]
        public Dictionary<int, SelfWeight> SelfWeight { get; set; } = new Dictionary<int, SelfWeight>();
    }

    public class ModelSettings
    {
        // "METRIC" or "IMPERIAL": the system the units are chosen for (not part of the S3D JSON)
        [JsonIgnore]
        public string UnitSystem { get; set; } = "METRIC";
        [JsonProperty("units")]
        public APIUnits Units { get; set; } = new APIUnits("metric");

        private string verticalAxis = "Z";
        // "X", "Y" or "Z", kept upper case as S3D writes it
        [JsonProperty("vertical_axis")]
        public string VerticalAxis
        {
            get { return verticalAxis; }
            set { verticalAxis = value?.ToUpper(); }
        }
    }
}
