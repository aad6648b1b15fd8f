/*
 * Observable model of one simulator device. Most properties read and write through BaseDb's
 * GetProperty and SetProperty helpers, which are keyed by a lambda that selects the property.
 * ConnectTime, SwitchLogin and CouponDate are plain auto-properties that bypass those helpers. Cvr
 * has no storage of its own: it is computed from ShoutCount and ReplyCount, and both setters raise
 * a change for it. CompareTo orders simulators by Name, so lists of them can be sorted.
 */
using System.Linq.Expressions;
using GalvaTro.Models.Base;
using Newtonsoft.Json;
using GalvaTro.Models.Util;
using System;

namespace GalvaTro.Models.Eifs
{
    /// <summary>
    /// 模拟器
    /// </summary>
    public class Simulator : BaseDb,IComparable
    {
        public Simulator()
        {
            // Starts Msg as an empty string, so text built from it never begins as null.
            Msg = "";
        }

        /// <summary>
        /// 版本
        /// </summary>
        [JsonProperty("version")]
        public override string Version
        {
            get { return GetProperty(() => Version); }
            set { SetProperty(() => Version, value); }
        }

        /// <summary>
        /// 操作系统版本
        /// </summary>
        [JsonProperty("os")]
        public string Os
        {
            get { return GetProperty(() => Os); }
            set { SetProperty(() => Os, value); }
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        [JsonIgnore]
        public bool IsChecked
        {
            get { return GetProperty(() => IsChecked); }
            set { SetProperty(() => IsChecked, value); }
        }


        [JsonProperty("name")]
        public string Name
        {
            get { return GetProperty(() => Name); }
            set { SetProperty(() => Name, value); }
        }

        [JsonProperty("userId")]
        public string UserId
        {
            get { return GetProperty(() => UserId); }
            set { SetProperty(() => UserId, value); }
        }

        /// <summary>
        /// 连接ADB是否可用
        /// </summary>
        [JsonProperty("isConnect")]
        public bool IsConnect
        {
            get { return GetProperty(() => IsConnect); }
            // Besides the value, SetProperty receives a callback that sets ConnectTime to the
            // current local time.
            set { SetProperty(() => IsConnect, value, () =>
            {
                ConnectTime = DateTime.Now;
            }); }
        }

        [JsonProperty("connectTime")]
        public DateTime ConnectTime { get; set; } = DateTime.Now;

        [JsonProperty("switchLogin")]
        public int SwitchLogin { get; set; } = 1;

        [JsonProperty("state")]
        public GameState State
        {
            get { return GetProperty(() => State); }
            set { SetProperty(() => State, value); }
        }

        [JsonProperty("msg")]
        public string Msg
        {
            get { return GetProperty(()=>Msg); }
            set { SetProperty(()=>Msg, value); }
        }

        /// <summary>
        /// 任务名
        /// </summary>
        [JsonProperty("taskName")]
        public string TaskName
        {
            get { return GetProperty(() => TaskName); }
            set { SetProperty(() => TaskName, value); }
        }


        [JsonProperty("remark")]
        public string Remark
        {
            get { return GetProperty(()=>Remark); }
            set
            {
                SetProperty(()=>Remark, value);
            }
        }


        [JsonProperty("shoutCount")]
        public int ShoutCount
        {
            get { return GetProperty(()=>ShoutCount); }
            set
            {
                SetProperty(()=>ShoutCount, value);
                // Cvr depends on this value but has no setter, so the change for it is raised here
                // by hand.
                RaisePropertyChanged(() => Cvr);
            }
        }


        [JsonProperty("replyCount")]
        public int ReplyCount
        {
            get { return GetProperty(()=>ReplyCount); }
            set
            {
                SetProperty(()=>ReplyCount, value);
                // Raised for the same reason as in ShoutCount, since Cvr divides ReplyCount by
                // ShoutCount.
                RaisePropertyChanged(()=>Cvr);
            }
        }

        [JsonProperty("cvr")]
        public double Cvr
        {
            get
            {
                // With ShoutCount at zero, the ratio would be Infinity or NaN, so 0 is returned
                // instead.
                if (ShoutCount != 0)
                {
                    // Rounds through text to three decimals: ReplyCount 1 and ShoutCount 3 give
                    // 0.3333…, formatted as "0.000" and parsed back to 0.333. The property is
                    // written to JSON but never read back, since it has no setter.
                    return double.Parse((ReplyCount * 1.0/ShoutCount).ToString("0.000"));
                }

                return 0;
            }
        }

        [JsonProperty("ip")]
        public string Ip
        {
            get { return GetProperty(()=>Ip); }
            set { SetProperty(()=>Ip, value); }
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        [JsonProperty("deviceType")]
        public DeviceType DeviceType
        {
            get { return GetProperty(() => DeviceType); }
            set { SetProperty(() => DeviceType, value); }
        }

        [JsonProperty("assistLogin")]
        public AssistLogin AssistLogin
        {
            get { return GetProperty(() => AssistLogin); }
            set { SetProperty(() => AssistLogin, value); }
        }


        /// <summary>
        /// 领取优惠券时间
        /// </summary>
        [JsonProperty("couponDate")]
        public string CouponDate { get; set; }


        /// <summary>
        /// Any object that is not a Simulator, including null, returns -1, so this instance sorts
        /// before it.
        /// </summary>
        public int CompareTo(object obj)
        {
            var item = obj as Simulator;
            if (item != null)
            {
                // Compares only the Name values, using StringLogicalComparer.Compare.
                return StringLogicalComparer.Compare(Name, item.Name);
            }

            return -1;
        }
    }
}
