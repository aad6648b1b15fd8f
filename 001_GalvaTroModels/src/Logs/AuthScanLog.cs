/*
 * Holds one log entry with an order number, a simulator name, a message and a scan result state,
 * serialized under short camel-case JSON names on top of the InfoBase members.
 */
using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using Newtonsoft.Json;

namespace GalvaTro.Models.Logs
{
    public class AuthScanLog : InfoBase
    {
        /// <summary>
        /// 订单号
        /// </summary>
        [JsonProperty("orderNo")]
        public string OrderNo
        {
            get;
            set;
        }

        /// <summary>
        /// 模拟器名称
        /// </summary>
        [JsonProperty("simName")]
        public string SimulatorName { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("state")]
        public ScanResultState State { get; set; }
    }
}
