/*
 * Abstract base that adds a UserId to BaseDb, tying each derived record to one user under the JSON
 * key "userId".
 */
using GalvaTro.Models.Attributes;
using GalvaTro.Models.Base;
using GalvaTro.Models.Games;
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public abstract class InfoBase : BaseDb
    {
        protected InfoBase()
        {

        }

        [JsonProperty("userId")]
        [EifIgnore]
        public string UserId { get; set; }
    }
}
