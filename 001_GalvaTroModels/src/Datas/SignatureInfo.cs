/*
 * Per-user record that holds one Signature string.
 */
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class SignatureInfo : InfoBase
    {
        public SignatureInfo()
        {
        }

        [JsonProperty("signature")]
        public string Signature { get; set; }
    }
}
