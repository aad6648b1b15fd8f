using System;
using Newtonsoft.Json;

namespace ElfControl.Entitys
{
    /// <summary>
    /// JSON names are fixed by JsonProperty, so renaming properties keeps the wire format.
    /// </summary>
    public class ElfUpdateInfo
    {
        /// <summary>
        /// A field with JsonIgnore, so it is never read from or written to the JSON.
        /// </summary>
        [JsonIgnore]
        public string UIContent;

        [JsonProperty("moduleId")]
        public string ModuleId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("desc")]
        public string Desc { get; set; }

        [JsonProperty("uiUrl")]
        public string UiUrl { get; set; }

        [JsonProperty("resUrl")]
        public string ResUrl { get; set; }

        [JsonProperty("platform")]
        public int Platform { get; set; }
    }
}
