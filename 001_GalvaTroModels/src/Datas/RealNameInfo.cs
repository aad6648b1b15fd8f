/*
 * Per-user record of a Name and Number with a binding count, state and lock flag.
 */
using Newtonsoft.Json;
using System;

namespace GalvaTro.Models.Datas
{
    public class RealNameInfo : InfoBase
    {
        public RealNameInfo()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("bindingCount")]
        public int BindingCount { get; set; }

        [JsonProperty("state")]
        public RealNameState State { get; set; }

        [JsonProperty("isLock")]
        public bool IsLock { get; set; }

        /// <summary>
        /// JsonIgnore keeps the lock time out of JSON, so it is lost on a JSON round trip while
        /// IsLock is kept.
        /// </summary>
        [JsonIgnore]
        public DateTime LockDateTime { get; set; }
    }
}
