/*
 * Stores a version record keyed by a device type string, on top of BaseDb.
 */
using GalvaTro.Models.Base;
using Newtonsoft.Json;

namespace GalvaTro.Models.Scripts
{
    public class DynamicScriptVersion : BaseDb
    {
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
    }
}
