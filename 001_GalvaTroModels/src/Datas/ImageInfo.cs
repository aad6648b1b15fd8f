/*
 * Per-user image record that links a FileName to an Account.
 */
using GalvaTro.Models.Attributes;
using LiteDB;
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class ImageInfo : InfoBase
    {
        public ImageInfo()
        {
        }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }

        /// <summary>
        /// BsonIgnore keeps Url out of the LiteDB store while JSON still carries it, so objects
        /// loaded from the database have a null Url until it is filled in.
        /// </summary>
        [JsonProperty("url")]
        [BsonIgnore]
        public string Url { get; set; }
    }
}
