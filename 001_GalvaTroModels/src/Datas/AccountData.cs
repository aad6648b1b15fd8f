/*
 * Serializable account records that share the base fields of AccountDataBase. AccountData adds a
 * password and counters, and GameAccountData extends it with game progress plus a list of per-Qu
 * snapshots. WxAccountData and TargetAccountData derive straight from the base, so they carry
 * neither password counters nor game fields. Every property maps to a fixed JSON key through
 * JsonProperty, except WxAccountData.LockDateTime.
 */
using GalvaTro.Models.Attributes;
using GalvaTro.Models.Eifs;
using GalvaTro.Models.Games;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalvaTro.Models.Datas
{
    /// <summary>
    /// Account that carries a password, AddCount and ReplyCount counters, and IsUpdate and IsLogin
    /// flags on top of the shared base fields.
    /// </summary>
    public class AccountData : AccountDataBase
    {
        public AccountData()
        {
        }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("addCount")]
        public int AddCount { get; set; }

        [JsonProperty("replyCount")]
        public int ReplyCount { get; set; }

        [JsonProperty("isUpdate")]
        public bool IsUpdate { get;set; }

        [JsonProperty("isLogin")]
        public bool IsLogin { get; set; }
    }


    /// <summary>
    /// Account identified by WxId, with a device name, a lock flag and a login state that starts as
    /// LoginState.Unknown.
    /// </summary>
    public class WxAccountData : AccountDataBase
    {
        public WxAccountData()
        {
        }

        [JsonProperty("open")]
        public bool Open { get; set; }

        [JsonProperty("no")]
        public int No { get; set; }

        [JsonProperty("devName")]
        public string DeviceName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("wxid")]
        public string WxId { get; set; }

        [JsonProperty("isLock")]
        public bool IsLock { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft writes it under its own name,
        /// "LockDateTime", instead of a camel-case key.
        /// </summary>
        public DateTime LockDateTime { get; set; }

        [JsonProperty("loginState")]
        public LoginState LoginState { get; set; } = LoginState.Unknown;
    }

    /// <summary>
    /// Inherits Password and the counters from AccountData, and adds its own Open, No, DeviceName
    /// and LoginState members.
    /// </summary>
    public class GameAccountData : AccountData
    {
        public GameAccountData()
        {
        }

        [JsonProperty("open")]
        public bool Open { get; set; }

        [JsonProperty("no")]
        public int No { get; set; }

        [JsonProperty("bi")]
        public decimal Bi { get; set; }

        /// <summary>
        /// The JSON key "yuanbao" differs from the property name, so stored data must use that key.
        /// </summary>
        [JsonProperty("yuanbao")]
        public decimal Money { get; set; }

        [JsonProperty("vip")]
        public int Vip { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("finishTask")]
        public bool FinishTask { get; set; }

        [JsonProperty("regDate")]
        public string RegDate { get; set; }

        [JsonProperty("devName")]
        public string DeviceName { get; set; } = string.Empty;

        [JsonProperty("quNumber")]
        public string Qu { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty list rather than null, so code can add entries without first checking
        /// for null.
        /// </summary>
        [JsonProperty("mquList")]
        public List<MQuInfo> MQuList { get; set; } = new List<MQuInfo>();


        /// <summary>
        /// 分配优先级
        /// </summary>
        [JsonProperty("allotPriority")]
        public int AllotPriority { get; set; } = 1;


        [JsonProperty("loginState")]
        public LoginState LoginState { get; set; } = LoginState.Unknown;
    }

    /// <summary>
    /// One entry of GameAccountData.MQuList, holding the same progress fields as the account itself
    /// for a single Qu value.
    /// </summary>
    public class MQuInfo
    {
        [JsonProperty("open")]
        public bool Open { get; set; } = true;

        [JsonProperty("bi")]
        public decimal Bi { get; set; }

        [JsonProperty("yuanbao")]
        public decimal Money { get; set; }

        [JsonProperty("vip")]
        public int Vip { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("finishTask")]
        public bool FinishTask { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("quNumber")]
        public string Qu { get; set; } = string.Empty;
    }

    /// <summary>
    /// Account whose only extra field is a Handlers string.
    /// </summary>
    public class TargetAccountData : AccountDataBase
    {
        public TargetAccountData()
        {
        }

        [JsonProperty("handlers")]
        public string Handlers { get; set; }
    }

}
