/*
 * Models one networked phone as a persisted entity that also carries live UI state, and sends
 * every device command through a connection object chosen by SoftType. Assigning Ip or Port
 * re-initialises that connection at once. LuaStatus reports from the device drive IsConnect and
 * IsCanRun, which keeps run availability in step with the device. Script settings come from the
 * device's own Config when present, otherwise from the group's Config, and Run, OwnConfig and
 * MoveGroup keep to that choice while saving changes through ElfInfoProvider and GroupProvider.
 * Group itself is not stored and is filled from GroupId by InitGroup or MoveGroup.
 */
using GalvaTro.Models;
using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using GalvaTro.Util;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.Servers;
using ElfControl.Servers.EasyClick;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchElf;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;
using System.Windows;

namespace ElfControl.Entitys
{
    ///<summary>
    ///基本配置信息
    ///</summary>
    public class ElfInfo : DtoDomain
    {
        #region Temp Property

        /// <summary>
        /// 本地侧 触摸精灵与触摸物理键端口不一致，新建物理键连接时，用于自动创建一台触摸物理键
        /// </summary>
        public string HidPort
        {
            // Read by the EasyClick connection only when Control first creates it, and by
            // RebindHid, so a later change reaches the connection only through RebindHid.
            get { return GetProperty(() => HidPort); }
            set { SetProperty(() => HidPort, value, () => { }); }
        }

        /// <summary>
        /// Returns one cached connection per SoftType, created on first use, so switching SoftType
        /// away and back reuses the same instance for each kind. The EasyClick connection takes
        /// DeviceId and HidPort only at creation, so both must be set before Control is first read,
        /// which also happens on every Ip or Port assignment. A SoftType outside the three handled
        /// values throws ArgumentOutOfRangeException, and so does any Ip or Port assignment made
        /// while SoftType holds such a value.
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public IAPIElfControl Control
        {
            get
            {
                switch (SoftType)
                {
                    case SoftType.TouchSprite:
                        return _controlTouchSprite ?? (_controlTouchSprite = new ElfControlSocket());
                    case SoftType.TouchElf:
                        return _controlTouchElf ?? (_controlTouchElf = new TouchElfControlSocket());
                    case SoftType.EasyClick:
                        if (_controlEasyClick == null)
                        {
                            _controlEasyClick = new EasyClickControlSocket(DeviceId);
                            ((EasyClickControlSocket)_controlEasyClick).DeviceHidPort = HidPort;
                        }
                        return _controlEasyClick;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// 本地侧 显示是否选中、应用前端
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public bool IsChecked
        {
            get { return GetProperty(() => IsChecked); }
            set
            {
                // Keeps RuntimeData.SelectedElfIds in step with the checkbox: the Id is removed
                // first and added back only when checked, so checking twice does not add it twice
                // and unchecking takes it out.
                SetProperty(() => IsChecked, value, () =>
                {
                    if (RuntimeData.SelectedElfIds.Contains(Id))
                    {
                        RuntimeData.SelectedElfIds.Remove(Id);
                    }

                    if (IsChecked)
                    {
                        RuntimeData.SelectedElfIds.Add(Id);
                    }
                });
            }
        }

        /// <summary>
        /// 本地侧和远程侧 脚本控制端类型
        /// </summary> 
        public SoftType SoftType { get; set; }

        /// <summary>
        /// 若硬件控制端端口已更换，则刷新物理键端口连接关系
        /// </summary>
        public void RebindHid()
        {
            // Only EasyClick connections have a HID side, and other types skip this entirely; the
            // new port is applied and the old HID link dropped before Init rereads Ip and Port.
            if(Control is EasyClickControlSocket socket)
            {
                socket.DeviceHidPort = HidPort;
                socket.DisableHid();
                //无论前面逻辑有无改变，都需要刷新连接配置
                socket.Init(Ip, Port);
            }
        }

        /// <summary>
        /// iOS 镜像设备
        /// DeviceId 形如 mirror:{host}:{屏幕索引}
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public bool IsMirrorPilot
        {
            get
            {
                // The prefix test ignores case, so a DeviceId such as "Mirror:host:0" matches; a
                // null or empty DeviceId is never a mirror.
                return !string.IsNullOrEmpty(DeviceId) && DeviceId.StartsWith("mirror:", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// 本地侧 显示控制端是触动精灵或者是触摸键
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public string SoftTypeName
        {
            get
            {
                // Mirror devices show as IosMirror whatever SoftType holds, and enum values
                // without a case here fall back to their ToString text.
                if (IsMirrorPilot)
                {
                    return "IosMirror";
                }
                switch (SoftType)
                {
                    case SoftType.TouchSprite:
                        return "触动精灵";
                    case SoftType.TouchElf:
                        return "触摸精灵";
                    case SoftType.EasyClick:
                        return "EasyClick";
                    default:
                        return SoftType.ToString();
                }
            }
        }

        #endregion

        #region 远程属性数据持久化，不需要被编辑

        #region 通用本地与云端

        #region 本地与云端

        /// <summary>
        /// 自定义参数配置数据，键是Key，值是参数值
        /// </summary>
        public Dictionary<string, object> Config
        {
            // Null means the device has no settings of its own and uses Group.Config; Run,
            // OwnConfig, GetDeviceConfig and MoveGroup all depend on that meaning.
            get { return GetProperty(() => Config); }
            set { SetProperty(() => Config, value); }
        }

        /// <summary>
        /// 展示UI配置
        /// </summary>
        public ShowUICfg ShowUiCFG { get; set; }

        /// <summary>
        /// 设备单品参数hash，通过hash判定UI界面json是否发生了变更
        /// </summary>
        public int ConfigHashCode { get; set; }

        /// <summary>
        /// 分组Id
        /// </summary>
        public string GroupId { get; set; }

        #endregion

        #region 本地

        /// <summary>
        /// 分组数据
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public GroupInfo Group
        {
            get { return GetProperty(() => Group); }
            set { SetProperty(() => Group, value); }
        }

        /// <summary>
        /// 标示设备状态是否是已连接的
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public bool IsConnect
        {
            get { return GetProperty(() => IsConnect); }
            set
            {
                // IsCharging becomes null rather than false, so an offline device shows no
                // charging state instead of the last one received.
                SetProperty(() => IsConnect, value, () =>
                {
                    //如果设备离线，强行赋值空
                    if (!IsConnect)
                    {
                        IsCharging = null;
                    }
                });
            }
        }

        /// <summary>
        /// 标记了是否可能运行Lua脚本
        /// </summary>
        public bool IsCanRun
        {
            get { return GetProperty(() => IsCanRun); }
            set { SetProperty(() => IsCanRun, value); }
        }

        /// <summary>
        /// 设备脚本状态
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public LuaStatus LuaStatus
        {
            get { return GetProperty(() => LuaStatus); }
            set
            {
                SetProperty(() => LuaStatus, value);
                // Error, Timeout and Disconnect only block new runs and leave IsConnect untouched. Any other
                // status shows the device answered, so IsConnect is set true. Run uses up a
                // LockOnce lock by resetting it to None and blocks further runs, Free allows runs
                // again, and other statuses keep IsCanRun as it was.
                if (value == LuaStatus.Error || value == LuaStatus.Timeout || value == LuaStatus.Disconnect)
                {
                    IsCanRun = false;
                }
                else
                {
                    IsConnect = true;
                    if (value == LuaStatus.Run)
                    {
                        if (Control.LockRun == LockRunType.LockOnce)
                        {
                            Control.LockRun = LockRunType.None;
                        }
                        IsCanRun = false;
                    }
                    else if (value == LuaStatus.Free)
                    {
                        IsCanRun = true;
                    }
                }
            }
        }

        #endregion

        #endregion

        #region 通用远程
        /// <summary>
        /// 设备的唯一标识
        /// </summary>
        [JsonProperty("deviceid")]
        public string DeviceId { get; set; }

        /// <summary>
        /// 标识安卓平台或者ios平台
        /// </summary>
        [JsonProperty("osType")]
        public string OsType { get; set; }

        /// <summary>
        /// 触动精灵版本
        /// </summary>
        [JsonProperty("tsversion")]
        public string TsVersion { get; set; }

        /// <summary>
        /// 标记软件类型
        /// </summary>
        [JsonProperty("clientType")]
        public int ClientType { get; set; }

        /// <summary>
        /// 系统版本
        /// </summary>
        [JsonProperty("sysver")]
        public string SysVer
        {
            get { return GetProperty(() => SysVer); }
            set { SetProperty(() => SysVer, value); }
        }

        /// <summary>
        /// 设备品牌型号
        /// </summary>
        [JsonProperty("devname")]
        public string DevName
        {
            get { return GetProperty(() => DevName); }
            set { SetProperty(() => DevName, value); }
        }

        /// <summary>
        /// 设备别名
        /// </summary>
        [JsonProperty("devalias")]
        public string DevAlias
        {
            get { return GetProperty(() => DevAlias); }
            set { SetProperty(() => DevAlias, value); }
        }
        #endregion

        #region 自定义远程
        /// <summary>
        /// 设备备注
        /// </summary>
        public string Remark
        {
            get { return GetProperty(() => Remark); }
            set { SetProperty(() => Remark, value); }
        }

        [JsonIgnore, BsonIgnore]
        public string Test
        {
            get { return GetProperty(() => Test); }
            set { SetProperty(() => Test, value); }
        }

        /// <summary>
        /// 万能ID是否在线
        /// </summary>
        public string UserStatus
        {
            get { return GetProperty(() => UserStatus); }
            set { SetProperty(() => UserStatus, value); }
        }

        /// <summary>
        /// 万能ID授权数据
        /// </summary>
        public string Auth
        {
            get { return GetProperty(() => Auth); }
            set { SetProperty(() => Auth, value); }
        }

        /// <summary>
        /// 设备IP地址
        /// </summary>
        [JsonProperty("ip")]
        public string Ip
        {
            get { return GetProperty(() => Ip); }
            set
            {
                // Every Ip assignment re-initialises the connection with the current Port, so when
                // Ip arrives before Port, Init runs once with the earlier port and again after
                // Port is set.
                SetProperty(() => Ip, value, () =>
                {
                    Control.Init(Ip, Port);
                });
            }
        }

        /// <summary>
        /// 存储上一次的坐标数据
        /// </summary>
        public string Coords
        {
            get { return GetProperty(() => Coords); }
            set { SetProperty(() => Coords, value); }
        }
        #endregion

        #region 通用属性

        /// <summary>
        /// 设备监听的端口
        /// </summary>
        [JsonProperty("port")]
        public int Port
        {
            get { return _port; }
            set
            {
                // Port lives in a plain field instead of GetProperty/SetProperty, and every
                // assignment calls Init, even one that repeats the current value.
                _port = value;
                Control.Init(Ip, Port);
            }
        }

        #endregion
        #endregion

        #region 本地数据，不存储
        /// <summary>
        /// 远程实时操作屏幕设备弹窗
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public Window ShowWindow
        {
            get { return GetProperty(() => ShowWindow); }
            set { SetProperty(() => ShowWindow, value); }
        }

        /// <summary>
        /// 设备充电状态，含无线充电
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public bool? IsCharging
        {
            get { return GetProperty(() => IsCharging); }
            set { SetProperty(() => IsCharging, value); }
        }

        /// <summary>
        /// 设备服务是否开启
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public bool IsOpenServer
        {
            // Mirror devices always report the service as open; the stored value only matters for
            // other devices.
            get { return IsMirrorPilot || GetProperty(() => IsOpenServer); }
            set { SetProperty(() => IsOpenServer, value); }
        }

        /// <summary>
        /// 设备充电电池电量数据
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public int BatteryLevel
        {
            get { return GetProperty(() => BatteryLevel); }
            set { SetProperty(() => BatteryLevel, value); }
        }

        /// <summary>
        /// 设备充电量数据获取时间
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public DateTime? BatteryTime
        {
            get { return GetProperty(() => BatteryTime); }
            set { SetProperty(() => BatteryTime, value); }
        }
        #endregion

        #region Fields

        /// <summary>
        /// One connection slot per SoftType, filled lazily by Control and never cleared here, so a
        /// connection outlives a change of SoftType.
        /// </summary>
        private IAPIElfControl _controlTouchSprite;
        private IAPIElfControl _controlTouchElf;
        private IAPIElfControl _controlEasyClick;
        private int _port;

        [JsonIgnore, BsonIgnore]
        public string LuaVersion;

        #endregion

        #region Event

        /// <summary>
        /// Resolves Group from GroupId. A GroupId with no match in RuntimeData.GroupInfos is
        /// cleared and the device saved, so the unmatched id is not loaded again; a null GroupId
        /// leaves Group unchanged.
        /// </summary>
        public void InitGroup()
        {
            if (GroupId != null)
            {
                var group = RuntimeData.GroupInfos.FirstOrDefault(x => x.Id == GroupId);
                if (group != null)
                {
                    Group = group;
                }
                else
                {
                    GroupId = null;
                    Group = null;
                    SingleInstance<ElfInfoProvider>.Instance.Update(this);
                }
            }
        }

        /// <summary>
        /// 刷新当前单品配置
        /// </summary>
        public void RefreshConfig()
        {
            // Does nothing without a device Config or a non-blank UI json from the group's script.
            // A nonzero result from ElfConfigServer.DiffDefaultConfig becomes the new
            // ConfigHashCode and the device is saved; zero leaves both as they were.
            if (Config == null)
                return;
            var json = Group?.Script?.UIContent;
            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }
            var hash = ElfConfigServer.DiffDefaultConfig(json, Config, ConfigHashCode);
            if (hash != 0)
            {
                ConfigHashCode = hash;
                SingleInstance<ElfInfoProvider>.Instance.Update(this);
            }
        }

        /// <summary>
        /// 脚本运行任务
        /// </summary>
        /// <param name="runType">锁定在线，单次锁定，取消锁定</param>
        /// <param name="cancellationToken">脚本执行无返回超时的取消</param>
        /// <returns></returns>
        public async Task Run(LockRunType runType = LockRunType.None, CancellationToken cancellationToken = default)
        {
            // Every failure ends in the catch blocks below: cancellation through cancellationToken
            // is logged at debug level and anything else as an error, so the returned task never
            // faults.
            try
            {
                // LockRun is written on every call, so a plain run clears an earlier lock;
                // LockRunTime is stamped only when a lock is requested.
                Control.LockRun = runType;
                if (runType != LockRunType.None)
                {
                    Control.LockRunTime = DateTime.Now;
                }
                // A disconnected device is skipped without error and the task still completes
                // normally.
                if (IsConnect)
                {
                    // The device's own Config wins over Group.Config, and both paths need Group
                    // and Group.Script set. Each path refreshes its settings first, builds
                    // ShowUiCFG from the script's UI json, adds the remark and alias keys, then
                    // sends the script folder and settings to the device.
                    if (Config != null)
                    {
                        RefreshConfig();
                        ShowUiCFG = Control.CreateUiShowConfig(Group.Script.UIContent, Config);
                        SetConfig(Config);
                        await Control.RunAsync(Group.Script.Folder, Config, ShowUiCFG, cancellationToken);
                    }
                    else
                    {
                        // SetConfig writes into Group.Config itself, which every device of the
                        // group without its own Config shares, so the remark and alias keys there
                        // hold the values of whichever such device ran last.
                        Group.RefreshGroupConfig();
                        ShowUiCFG = Control.CreateUiShowConfig(Group.Script.UIContent, Group.Config);
                        SetConfig(Group.Config);
                        await Control.RunAsync(Group.Script.Folder, Group.Config, ShowUiCFG, cancellationToken);
                    }
                }
            }
            catch(OperationCanceledException e)
            {
                this.LogDebug(e, "操作已取消");
            }
            catch (Exception e)
            {
                this.LogError(e, "Run");
            }
        }

        public async Task RunLast()
        {
            await Control.RunLua(null, null, default(CancellationToken));
        }

        /// <summary>
        /// 打开自定义参数窗口
        /// </summary>
        public void OwnConfig()
        {
            // Needs a group with a script. The dialog is seeded with the device's Config or, when
            // that is null, the group's Config.
            if (Group?.Script == null)
                return;
            // json is captured here, so the ConfigHashCode saved later is the hash of the UI json
            // shown when the dialog opened.
            string json = Group.Script.UIContent;
            Dictionary<string, object> data = Config ?? Group?.Config;
            ElfConfigServer.ShowConfigUI(Group?.Script.UIContent, data, false, async d =>
             {
                 // A save stores the returned data as this device's own Config, saves the device,
                 // registers it with the group through SetDeviceConfig and saves the group.
                 if (d?.Data != null)
                 {
                     Config = d.Data;
                     ConfigHashCode = json.GetHashCode();
                     SingleInstance<ElfInfoProvider>.Instance.Update(this);
                     if (Group != null)
                     {
                         Group.SetDeviceConfig(this);
                         SingleInstance<GroupProvider>.Instance.Update(Group);
                     }
                     // Changes reach a running script only when the device is connected, LuaStatus
                     // is Run and the dialog asked for sync; the main config is uploaded before
                     // the one tagged with SpecialtyId.
                     if(IsConnect && LuaStatus == LuaStatus.Run)
                     {
                         if (d.IsSync)
                         {
                             await Control.UploadConfigFile(Config);
                             await Control.UploadConfigFile(d.SpecialtyConfig, d.SpecialtyId);
                         }
                     }
                 }
             }, () =>
             {
                 // The second callback drops the device's own settings so it falls back to
                 // Group.Config, resets ConfigHashCode to 0, removes the device from the group
                 // with DelDeviceConfig and saves both.
                 Config = null;
                 ConfigHashCode = 0;
                 SingleInstance<ElfInfoProvider>.Instance.Update(this);
                 if (Group != null)
                 {
                     Group.DelDeviceConfig(this);
                     SingleInstance<GroupProvider>.Instance.Update(Group);
                 }
             });
        }

        /// <summary>
        /// Puts the _REMARK_ and _DEVALIAS_ keys into the given dictionary itself, replacing
        /// earlier values; a null dictionary is ignored.
        /// </summary>
        private void SetConfig(Dictionary<string, object> config)
        {
            if (config != null)
            {
                config["_REMARK_"] = Remark;
                config["_DEVALIAS_"] = DevAlias;
            }
        }

        /// <summary>
        /// 获取当前设备配置（单品优先，否则分组）
        /// </summary>
        public Dictionary<string, object> GetDeviceConfig()
        {
            // Same priority as Run but without RefreshConfig or RefreshGroupConfig, so the
            // settings come back as stored; null when neither device nor group has any.
            if (Config != null)
                return Config;
            if (Group != null && Group.Config != null)
                return Group.Config;
            return null;
        }

        #endregion

        /// <summary>
        /// Drops the device's own settings first, so TryRecoverDeviceConfig on the target group
        /// acts on a device with no Config, and does so before Group and GroupId switch.
        /// </summary>
        public async Task MoveGroup(GroupInfo targetGroup, bool isRefresh = false)
        {
            Config = null;
            ConfigHashCode = 0;
            targetGroup.TryRecoverDeviceConfig(this);
            Group = targetGroup;
            GroupId = targetGroup.Id;
            // The status query runs after the switch, so GetStatus receives the device already in
            // its new group.
            await Control.GetStatus(this, 4000);
            if (isRefresh)
            {
                // RefreshGroupEvent is published only when isRefresh is true, and DispatcherHelper
                // runs it on the UI thread.
                DispatcherHelper.Invoke(() =>
                {
                    this.GetEvent<RefreshGroupEvent>().Publish();
                });
            }
        }
    }

    ///<summary>
    ///</summary>
    public class DtoDomain : BaseDb
    {
        /// <summary>
        /// Account is the only member DtoDomain adds to BaseDb; ElfInfo, AIYOLO and ElfScript
        /// derive from DtoDomain and so carry it.
        /// </summary>
        public string Account { get; set; }
    }
}
