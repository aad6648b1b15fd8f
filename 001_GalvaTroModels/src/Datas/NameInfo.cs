/*
 * Per-user name entry with an IsUse flag that records whether the name has been used.
 */
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class NameInfo: InfoBase
    {
        public NameInfo()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isUse")]
        public bool IsUse { get; set; }
    }
}
