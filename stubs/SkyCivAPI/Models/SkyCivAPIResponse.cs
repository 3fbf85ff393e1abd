// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): what came back from the S3D API.
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace SkyCivAPI.Models
{
    public class SkyCivAPIResponse
    {
        public HttpResponseMessage responseMessage { get; set; }
        public JObject RespJsonObject { get; set; }
        public string LastSessionId { get; set; }
        // "0" when the API did what was asked
        public string Status { get; set; }
        public string Msg { get; set; }
        public string ResponseData { get; set; }
        public bool Completed { get; set; }
    }
}
