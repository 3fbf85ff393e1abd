// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): the properties worked out for a section.
namespace SkyCivAPI.Models
{
    public class SectionProperties
    {
        public double Area { get; set; }
        public double Iy { get; set; }
        public double Iz { get; set; }
        public double J { get; set; }
        // S3D shape name: "rectangle", "ibeam", "channel", ...
        public string shape { get; set; }
    }
}
