// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): what a request to the S3D API is built from.
namespace SkyCivAPI.Models
{
    public class APIInputData
    {
        public string UserName { get; set; }
        public string Key { get; set; }
        public string Source { get; set; }
        public string SessionId { get; set; }
        // the model, as an object or else as JSON text
        public SkyCivModelObject ModelObject { get; set; }
        public string JsonModel { get; set; }
        public string AnalysisType { get; set; }
        public string JobName { get; set; }
        public string MeshGranularity { get; set; }
        public string MeshingMethod { get; set; }
        public bool PlatesIncluded { get; set; }
        public string NumberOfLC { get; set; }
        public string DesignCode { get; set; }
    }
}
