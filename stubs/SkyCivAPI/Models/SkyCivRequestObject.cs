// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): the body of a request to the S3D API:
// { "auth": { "username", "key", "session_id"?, "source"? }, "functions": [ { "function", "arguments" } ] }.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    public class SkyCivRequestObject
    {
        [JsonProperty("auth")]
        public SkyCivAuth Auth { get; set; } = new SkyCivAuth();
        [JsonProperty("functions")]
        public List<Function> Functions { get; set; } = new List<Function>();
    }

    public class SkyCivAuth
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        // a session to continue; left out of the request when there is none
        [JsonProperty("session_id")]
        public string SessionId { get; set; }
        [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
        public string Source { get; set; }

        public bool ShouldSerializeSessionId()
        {
            return !string.IsNullOrEmpty(SessionId);
        }
    }

    public class Function
    {
        [JsonProperty("function")]
        public string Name { get; set; }
        [JsonProperty("arguments")]
        public Dictionary<string, string> Arguments { get; set; }

        public Function(string name, Dictionary<string, string> arguments)
        {
            Name = name;
            Arguments = arguments;
        }
    }
}
