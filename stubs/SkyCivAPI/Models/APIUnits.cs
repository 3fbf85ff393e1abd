// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): the units of an S3D model ("settings"."units").
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class APIUnits
    {
        [JsonProperty("length")]
        public string Length { get; set; }
        [JsonProperty("section_length")]
        public string SectionLength { get; set; }
        [JsonProperty("material_strength")]
        public string MaterialStrength { get; set; }
        [JsonProperty("density")]
        public string Density { get; set; }
        [JsonProperty("force")]
        public string Force { get; set; }
        [JsonProperty("moment")]
        public string Moment { get; set; }
        [JsonProperty("pressure")]
        public string Pressure { get; set; }
        [JsonProperty("mass")]
        public string Mass { get; set; }
        [JsonProperty("translation")]
        public string Translation { get; set; }
        [JsonProperty("stress")]
        public string Stress { get; set; }

        // unitSystem: "imperial", else metric
        public APIUnits(string unitSystem)
        {
            if ("imperial".Equals(unitSystem?.ToLower()))
            {
                Length = "ft";
                SectionLength = "in";
                MaterialStrength = "ksi";
                Density = "lb/ft3";
                Force = "kip";
                Moment = "kip-ft";
                Pressure = "ksf";
                Mass = "kip";
                Translation = "in";
                Stress = "ksi";
            }
            else
            {
                Length = "m";
                SectionLength = "mm";
                MaterialStrength = "MPa";
                Density = "kg/m3";
                Force = "kN";
                Moment = "kN-m";
                Pressure = "MPa";
                Mass = "kg";
                Translation = "mm";
                Stress = "MPa";
            }
        }
    }
}
