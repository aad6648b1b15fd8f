/*
 * GameConfigBase gives each config an identity made of Id, UserId, Key and an optional TaskType.
 * All four are JsonIgnore, so JSON carries only the settings of subclasses, and the owner must set
 * identity after loading. DeviceGameConfigBase and ShoutConfigBase add device name matching and a
 * list of NumberInfo entries. MonitorConfig and MonitorState hold the monitor settings and the
 * monitor's runtime counters.
 */
using GalvaTro.Models.Datas;
using GalvaTro.Models.Eifs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalvaTro.Models.Games
{
    public class GameConfigBase
    {
        public GameConfigBase()
        {
            // Each new instance, including one Newtonsoft builds while reading JSON, gets a fresh
            // 32-digit hex Guid without hyphens. Deserialized configs therefore get a new Id
            // unless the caller sets it again.
            Id = Guid.NewGuid().ToString("N");
        }

        [JsonIgnore]
        public string Id { get; set; }

        [JsonIgnore]
        public string UserId { get; set; }

        [JsonIgnore]
        public string Key { get; set; }

        /// <summary>
        /// Nullable, so null means the config is not tied to a task type.
        /// </summary>
        [JsonIgnore]
        public TaskType? TaskType { get; set; }
    }


    public class DeviceGameConfigBase:GameConfigBase
    {
        public DeviceGameConfigBase()
        {
        }

        /// <summary>
        /// 匹配要处理的设备
        /// </summary>
        [JsonProperty("deviceNameFormat")]
        public string DeviceNameFormat { get; set; }

        /// <summary>
        /// 要处理的设备名列表
        /// </summary>
        [JsonIgnore]
        public List<string> DeviceNames { get; set; } = new List<string>();
    }


    public class ShoutConfigBase:GameConfigBase
    {
        public ShoutConfigBase()
        {
        }
        /// <summary>
        /// 要大话的号码
        /// </summary>
        [JsonProperty("numberInfo")]
        [Attributes.EifIgnore]
        public List<NumberInfo> NumberInfos { get; set; } = new List<NumberInfo>();
    }


    public class NumberInfo
    {
        [JsonProperty("checked")]
        public bool Checked { get; set; }

        /// <summary>
        /// Number and Remark default to empty strings rather than null.
        /// </summary>
        [JsonProperty("number")]
        public string Number { get; set; } = "";

        [JsonProperty("remark")]
        public string Remark { get; set; } = "";
    }


    /// <summary>
    /// Monitor settings stored as JSON; SwitchMinute defaults to 15, and the other members start at
    /// their type defaults.
    /// </summary>
    public class MonitorConfig
    {
        public MonitorConfig()
        { 
        }

        [JsonProperty("isRunAllow")]
        public bool IsRunAllow { get; set; }

        /// <summary>
        /// 切换时长,分钟
        /// </summary>
        [JsonProperty("switchMinute")]
        public int SwitchMinute { get; set; } = 15;

        [JsonProperty("problemOpera")]
        public ProblemOpera ProblemOpera { get;set; }

        [JsonProperty("switchDict")]
        public SwitchDirection SwitchDict { get; set; }

        [JsonProperty("receiveEmail")]
        public string ReceiveEmail { get; set; }

        [JsonProperty("isErrorSend")]
        public bool IsErrorSend { get; set; }
    }


    /// <summary>
    /// Per-user monitor status holding run flags, run times and three counters.
    /// </summary>
    public class MonitorState :Datas.InfoBase
    {
        [JsonProperty("isRunMonitor")]
        public bool IsRunMonitor { get;set; }

        /// <summary>
        /// Also has JsonIgnore, which Newtonsoft honours over JsonProperty, so the time is left out
        /// of JSON; RunReceiveTime is handled the same way.
        /// </summary>
        [JsonProperty("runMonitorTime")]
        [JsonIgnore]
        public DateTime RunMonitorTime { get; set; }

        [JsonProperty("isRunReceive")]
        public bool IsRunReceive { get; set; }

        [JsonProperty("runReceiveTime")]
        [JsonIgnore]
        public DateTime RunReceiveTime { get; set; }

        [JsonProperty("addCount")]
        public int AddCount { get; set; }

        [JsonProperty("pinFanCount")]
        public int PinFanCount { get; set; }

        [JsonProperty("yiChangCount")]
        public int YiChangCount { get; set; }
    }
}
