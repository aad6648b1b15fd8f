/*
 * Maps update metadata to and from JSON with Newtonsoft, each property bound to a camelCase key.
 */
using System;
using Newtonsoft.Json;

namespace ElfControl.Entitys
{
    public class ElfUpdateInfo
    {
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
        /// <summary>
        /// Excluded from JSON, so deserialization never fills it; code has to assign it after
        /// loading.
        /// </summary>
        [JsonIgnore]
        public string UIContent;
    }
}
