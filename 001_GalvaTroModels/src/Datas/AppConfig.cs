/*
 * Application settings held as plain strings with built-in defaults, so a fresh instance is usable
 * before any stored values load. It derives from BaseDb and has no JsonProperty attributes, so
 * serialized keys match the property names.
 */
using GalvaTro.Models.Attributes;
using GalvaTro.Models.Base;
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class AppConfig : BaseDb
    {
        /// <summary>
        /// 联系方式
        /// </summary>
        public string Contact { get; set; } = "BUG反馈、功能定制，请联系唯一客服QQ： 10000001";


        public string RechargeUrl { get; set; } = "http://shop.example";

        public string GatewayUrl { get; set; } =
            "http://203.0.113.10:88/AppEn.php?appid=YOUR_APP_ID&m=YOUR_APP_KEY";

        public string SoftId { get; set; } = "YOUR_SOFT_ID";

        public string AppId { get; set; } = "YOUR_APP_ID";

        public string AppSecret { get; set; } = "YOUR_APP_SECRET";

        /// <summary>
        /// Kept as text rather than bool, so callers must compare or parse the string; the default
        /// is "true".
        /// </summary>
        public string AllowReg { get; set; } = "true";


        /// <summary>
        /// 注册失败日志
        /// </summary>
        public string RegError { get; set; } = "注册功能已停止开放";

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string StartupPrompt { get; set; } = "";
    }
}
