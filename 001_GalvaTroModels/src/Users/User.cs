/*
 * Models a user as exchanged in JSON, with account details, dates, an online flag, free-form
 * request data and a list of device-count entries that each carry their own expiry.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace GalvaTro.Models.Users
{
    public class User
    {

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty("account")]
        public string Account { get; set; }

        /// <summary>
        /// 当前版本
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 用户状态
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }

        /// <summary>
        /// 允许游戏个数
        /// </summary>
        [JsonProperty("allowGameCount")]
        public int AllowGameCount { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        [JsonProperty("regdate")]
        public DateTime RegDate { get; set; }

        /// <summary>
        /// 到期时间
        /// </summary>
        [JsonProperty("expdate")]
        public DateTime ExpDate { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty("remark")]
        public string Remark { get; set; }

        /// <summary>
        /// 是否在线
        /// </summary>
        [JsonProperty("isOnline")]
        public bool IsOnline { get; set; }

        [JsonProperty("request")]
        public Dictionary<string, object> Request { get; set; }

        /// <summary>
        /// 格式转换
        /// </summary>
        public string deviceinfoformat
        {
            // Builds one "N台=D天;" segment per entry, where D is the whole days left until expiry,
            // truncated toward zero by the int cast and negative once expired. For example, 3
            // devices expiring in 10.5 days give "3台=10天;". An empty list gives an empty string, a
            // null list throws, and the result changes with the clock on each read.
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (var n in DeviceNumberInfos)
                {
                    sb.Append($"{n.Number}台={(int)(n.ExpirationTime - DateTime.Now).TotalDays}天;");
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// 平台
        /// </summary>
        [JsonProperty("platform")]
        public string Platform { get; set; }

        /// <summary>
        /// Starts as an empty list so it can be enumerated without a null check, unless JSON sets
        /// it to null.
        /// </summary>
        [JsonProperty("numberInfos")]
        public List<DeviceNumberInfo> DeviceNumberInfos { get; set; } = new List<DeviceNumberInfo>();
    }

    /// <summary>
    /// Pairs a device count with the time that allowance expires.
    /// </summary>
    public class DeviceNumberInfo
    {
        public int Number { get; set; }

        public DateTime ExpirationTime { get; set; }
    }
}
