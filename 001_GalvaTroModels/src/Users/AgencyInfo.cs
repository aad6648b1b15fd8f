using Newtonsoft.Json;

namespace GalvaTro.Models.Users
{
    /// <summary>
    /// 代理信息
    /// </summary>
    public class AgencyInfo
    {
        /// <summary>
        /// 可结算现金
        /// </summary>
        [JsonProperty("existingMoney")]
        public decimal ExistingMoney { get; set; }

        /// <summary>
        /// 总业绩
        /// </summary>
        [JsonProperty("consumptionMoney")]
        public decimal ConsumptionMoney { get; set; }

        /// <summary>
        /// 代理等级
        /// </summary>
        [JsonProperty("level")]
        public AgencyLevel Level { get; set; }
    }
}
