// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): an S3D section, kept under its id in "sections".
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class Section
    {
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("material_id")]
        public int MaterialId { get; set; }
        [JsonProperty("area")]
        public double Area { get; set; }
        [JsonProperty("Iy")]
        public double Iy { get; set; }
        [JsonProperty("Iz")]
        public double Iz { get; set; }
        [JsonProperty("J")]
        public double J { get; set; }
        // the section's shape (S3D "aux": selection, polygons with dimensions and points); none when it is loaded by name
        [JsonProperty("aux", NullValueHandling = NullValueHandling.Ignore)]
        public SectionSubItem SectionSubItem { get; set; }
        // a section taken from the library by name
        [JsonProperty("load_section", NullValueHandling = NullValueHandling.Ignore)]
        public string LoadSection { get; set; }

        public Section(int index, string name)
        {
            Index = index;
            Name = name;
        }
    }
}
