/*
 * Models a structural model for JSON exchange, with node coordinate lists, members, sections,
 * materials, supports, settings, point loads and plates; only dataVersion, job_id and settings
 * start with values.
 */
using Newtonsoft.Json;
using SkyCivAPI.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace NorteTec.Models
{
    public class StructureObject
    {
        [JsonProperty("dataVersion")]
        public int dataVersion { get; set; } = 19;
        [JsonProperty("job_id")]
        public string job_id { get; set; } = "";
        [JsonProperty("details")]
        public List<Object> details { get; set; }
        [JsonProperty("nodes")]
        public List<List<double>> nodes { get; set; }
        /// <summary>
        /// This property is written and read under the JSON key "elements".
        /// </summary>
        [JsonProperty("elements")]
        public List<Member> members { get; set; }
        [JsonProperty("sections")]
        public List<Section> sections { get; set; }
        [JsonProperty("materials")]
        public List<Material> materials { get; set; }
        [JsonProperty("supports")]
        public List<Support> supports { get; set; }
        [JsonProperty("settings")]
        public Settings settings { get; set; } = new Settings();
        [JsonProperty("PL")]
        public List<PL> PL { get; set; }
        [JsonProperty("plates")]
        public List<Plate> plates { get; set; }

        /// <summary>
        /// Returns a fresh StructureObject when the file is missing and the untyped Newtonsoft
        /// object tree, not a StructureObject, when the file parses. After any read or parse error
        /// it returns null and writes the exception to the console.
        /// </summary>
        public static dynamic Parse(string jsonPath)
        {
            try
            {
                if (!File.Exists(jsonPath))
                    return new StructureObject();
                var fileContents = File.ReadAllText(jsonPath);
                return JsonConvert.DeserializeObject(fileContents);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception when parsing json file: " + ex);
                return null;
            }
        }
    }
}
