/*
 * Stores a Data string keyed by Class and Account. Without JsonProperty attributes, its JSON keys
 * are the property names themselves.
 */
using GalvaTro.Models.Base;
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class PrivateData : BaseDb
    {
        public PrivateData()
        {
        }

        public string Class { get; set; }

        public string Account { get; set; }

        public string Data { get; set; }
    }
}
