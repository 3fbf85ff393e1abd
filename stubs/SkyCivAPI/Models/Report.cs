// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): the options of an S3D analysis report.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SkyCivAPI.Constant;

namespace SkyCivAPI.Models
{
    public class Report
    {
        [JsonProperty("job_name")]
        public string JobName { get; set; }
        [JsonProperty("file_type")]
        [JsonConverter(typeof(StringEnumConverter), true)]
        public APIConstants.Enums.FileType FileType { get; set; }
        [JsonProperty("sections")]
        public Sections Sections { get; set; }
    }

    // the report's sections (the report's defaults)
    public class Sections
    {
    }
}
