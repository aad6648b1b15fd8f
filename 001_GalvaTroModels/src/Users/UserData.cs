/*
 * Stores a user account in LiteDB through BaseDb and exposes it as JSON, deriving the active
 * device allowance and the latest expiry from its list of device-count entries. JSON and the
 * database see different members: AgencyInfo is kept out of LiteDB, while EncPwd and UnBindingDate
 * are kept out of JSON only.
 */
using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using GalvaTro.Models.Eifs.UserSetting;
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaTro.Models.Users
{
    public class UserData : BaseDb
    {
        /// <summary>
        /// Sums Number over entries whose expiry is now or later, recomputed on each read. For
        /// example, entries {2, tomorrow} and {3, yesterday} give 2, and an empty list gives 0.
        /// </summary>
        [JsonProperty("allowCount")]
        public int AllowCount => DeviceNumberInfos.Where(x => x.ExpirationTime >= DateTime.Now).Sum(x => x.Number);


        /// <summary>
        /// 到期最长时间
        /// </summary>
        [JsonProperty("expMaxDateTime")]
        public DateTime ExpirationMaxTime => DeviceNumberInfos.Count > 0 ? DeviceNumberInfos.Max(x => x.ExpirationTime) : DateTime.Now;

        /// <summary>
        /// 平台
        /// </summary>
        [JsonProperty("platform")]
        public string Platform { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        [JsonProperty("account")]
        public string Account { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        [JsonProperty("regDateTime")]
        public DateTime RegisterTime { get; set; }

        /// <summary>
        /// 登录连续出错次数
        /// </summary>
        [JsonProperty("loginErrCount")]
        public int LoginErrCount { get; set; }

        /// <summary>
        /// 登录连续出错时间
        /// </summary>
        [JsonProperty("loginDateTime")]
        public DateTime LoginDateTime { get; set; }

        /// <summary>
        /// 登录错误时间
        /// </summary>
        [JsonProperty("loginErrDateTime")]
        public DateTime LoginErrDateTime { get; set; }

        /// <summary>
        /// 是否在线
        /// </summary>
        [JsonProperty("isOnline")]
        public bool IsOnline { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty("remark")]
        public string Remark { get; set; }

        /// <summary>
        /// 账号状态
        /// </summary>
        [JsonProperty("state")]
        public UserState State { get; set; }

        /// <summary>
        /// 账号级别
        /// </summary>
        [JsonProperty("level")]
        public UserLevel UserLevel { get; set; }

        /// <summary>
        /// 代理后台信息
        /// </summary>
        [JsonProperty("agency")]
        [BsonIgnore]
        public AgencyInfo AgencyInfo { get; set; }

        /// <summary>
        /// 父级Id
        /// </summary>
        [JsonProperty("pid")]
        public string Pid { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string ComputerUUID { get; set; }

        /// <summary>
        /// 功能
        /// </summary>
        [JsonProperty("func")]
        public string Func { get; set; }


        [JsonProperty("tag")]
        public object Tag { get; set; }

        /// <summary>
        /// 请求参数
        /// </summary>
        [JsonProperty("request")]
        public Dictionary<string, object> Request { get; set; }

        /// <summary>
        /// Ignored by JSON but, lacking BsonIgnore, still mapped by LiteDB.
        /// </summary>
        [JsonIgnore]
        public string EncPwd { get; set; }


        /// <summary>
        /// Likewise kept out of JSON only; it stays DateTime.MinValue until set.
        /// </summary>
        [JsonIgnore]
        public DateTime UnBindingDate { get; set; }

        /// <summary>
        /// Feeds both AllowCount and ExpirationMaxTime, which falls back to the current time when
        /// the list is empty. Starting with an empty list keeps both getters from failing on a new
        /// object, though a JSON null would still make them throw.
        /// </summary>
        [JsonProperty("numberInfos")]
        public List<DeviceNumberInfo> DeviceNumberInfos { get; set; } = new List<DeviceNumberInfo>();

        /// <summary>
        /// 计时配置
        /// </summary>
        public TimeConfig TimeConfig { get; set; } = new TimeConfig();


    }
}
