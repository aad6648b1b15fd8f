/*
 * Per-user record of one scan order tied to a simulator, tracking its state, message, scan count,
 * creation time and an optional scan time.
 */
using GalvaTro.Models.Attributes;
using Newtonsoft.Json;
using System;

namespace GalvaTro.Models.Datas
{
    public class AuthScanInfo: InfoBase
    {
        public AuthScanInfo()
        {
        }
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; }



        [JsonProperty("simId")]
        public string SimulatorId { get; set; }

        [JsonProperty("simName")]
        public string SimulatorName { get; set; }

        [JsonProperty("state")]
        public AuthScanState State { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("count")]
        public int ScanCount { get; set; }

        [JsonProperty("cTime")]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Nullable, so null stands for a record that has no scan time.
        /// </summary>
        [JsonProperty("scanTime")]
        public DateTime? ScanTime { get; set; }

        /// <summary>
        /// JsonIgnore keeps this flag out of the JSON, so every deserialized object starts with
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool Getting { get; set; }
    }
}
