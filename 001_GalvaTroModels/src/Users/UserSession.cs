/*
 * Holds a logged-in user's session state: identity, level, login and expiry times, a feature
 * string, device-count entries and a block of software info strings. For JSON, only
 * DeviceNumberInfos is renamed and Password is left out; the other members keep their C# names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalvaTro.Models.Users
{
    public class UserSession
    {
        public string Id { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }

        /// <summary>
        /// 账号状态
        /// </summary>
        public UserState State { get; set; }

        /// <summary>
        /// 账号级别
        /// </summary>
        public UserLevel Level { get; set; }

        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// 功能
        /// </summary>
        public string Func { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// 到期时间
        /// </summary>
        public DateTime ExpirationTime { get; set; }

        /// <summary>
        /// 允许游戏个数
        /// </summary>
        public int AllowGameCount { get; set; }

        [JsonProperty("numberInfos")]
        public List<DeviceNumberInfo> DeviceNumberInfos { get; set; } = new List<DeviceNumberInfo>();

        /// <summary>
        /// Starts as an empty SoftInfo so its fields can be set without creating one first.
        /// </summary>
        public SoftInfo SoftInfo { get; set; } = new SoftInfo();
    }

    /// <summary>
    /// Groups three strings: a recharge link, contact text and a startup prompt.
    /// </summary>
    public class SoftInfo
    {

        public string RechargeUrl { get; set; }

        public string Contact { get; set; }

        public string StartupPrompt { get; set; }
    }
}
