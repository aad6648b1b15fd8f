/*
 * Per-user pair that links a Source string to a Reply string.
 */
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class CallTacticsInfo : InfoBase
    {
        public CallTacticsInfo()
        {
        }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("reply")]
        public string Reply { get; set; }
    }
}
