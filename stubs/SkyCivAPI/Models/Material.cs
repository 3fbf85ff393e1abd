// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D material, kept under its id in "materials".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class Material
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        // "steel", "concrete", "wood" or "other"
        [JsonProperty("class")]
        public string Class { get; set; }
        // a field: MaterialUtil parses into it with double.TryParse(.., out material.Density)
        [JsonProperty("density")]
        public double Density;
        [JsonProperty("elasticity_modulus")]
        public double Elasticity_modulus { get; set; }
        [JsonProperty("poissons_ratio")]
        public double Poissons_ratio { get; set; }
        [JsonProperty("yield_strength")]
        public double YieldStrength { get; set; }
        [JsonProperty("ultimate_strength")]
        public double UltimateStrength { get; set; }

        public Material(int index, string name)
        {
            Index = index;
            Name = name;
        }
    }
}
