/*
 * Binding flag plus the bound UserId; it derives from no base class, so its UserId is its own
 * field.
 */
using Newtonsoft.Json;

namespace GalvaTro.Models.Eifs
{
    public class BindingInfo
    {
        public BindingInfo()
        {
        }


        [JsonProperty("isBinding")]
        public bool IsBinding { get; set; }

        /// <summary>
        /// 绑定的用户Id
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }
    }
}
