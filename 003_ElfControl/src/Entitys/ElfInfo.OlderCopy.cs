/*
 * Represents one controlled device. LiteDB persists it, and JSON maps it using the device's own
 * field names. Control lazily picks one of three socket controllers based on SoftType and caches
 * each kind separately. The Ip and Port setters push both values to whichever controller is
 * current. Assigning LuaStatus derives IsConnect and IsCanRun, IsConnect false clears IsCharging,
 * and IsChecked mirrors this device's Id in RuntimeData.SelectedElfIds. Run sends either the
 * device's own Config or its group's Config, together with the script folder, to the controller.
 * OwnConfig and MoveGroup change or reset that per-device Config and save it through the
 * providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Providers;
using ElfControl.Servers;
using ElfControl.Servers.EasyClick;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchElf;
using ElfControl.Servers.TouchSprite;
using LiteDB;
using Newtonsoft.Json;

namespace ElfControl.Entitys
{
    public class ElfInfo : DtoDomain
    {
        /// <summary>
        /// There is one field per controller kind. Each kind is created at most once per instance
        /// and keeps its state if SoftType later switches away and back.
        /// </summary>
        private IAPIElfControl _controlTouchSprite;
        private IAPIElfControl _controlTouchElf;
        private IAPIElfControl _controlEasyClick;
        private int _port;

        [JsonIgnore]
        [BsonIgnore]
        public string LuaVersion;

        [JsonIgnore]
        [BsonIgnore]
        public IAPIElfControl Control
        {
            get
            {
                switch (SoftType)
                {
                    case SoftType.TouchSprite:
                        if (_controlTouchSprite != null) return _controlTouchSprite;
                        return _controlTouchSprite = new ElfControlSocket();
                    case SoftType.TouchElf:
                        if (_controlTouchElf != null) return _controlTouchElf;
                        return _controlTouchElf = new TouchElfControlSocket();
                    case SoftType.EasyClick:
                        if (_controlEasyClick != null) return _controlEasyClick;
                        // The EasyClick controller receives DeviceId only when it is constructed.
                        // A later change to DeviceId does not reach an already cached controller.
                        return _controlEasyClick = new EasyClickControlSocket(DeviceId);
                    default:
                        // Any SoftType other than the three handled ones makes every Control
                        // access throw. This includes the Ip and Port setters, which both use
                        // Control.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }


        [JsonIgnore]
        [BsonIgnore]
        public bool IsChecked
        {
            get { return GetProperty(() => IsChecked); }
            set
            {
                SetProperty(() => IsChecked, value, () =>
                {
                    // The Id is removed first and added back only when checked. Repeated checks
                    // therefore never add a second entry, and unchecking always takes the Id out.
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

        public SoftType SoftType { get; set; }

        /// <summary>
        /// csv配置
        /// </summary>
        public Dictionary<string, object> Config
        {
            get { return GetProperty(() => Config); }
            set { SetProperty(() => Config, value); }
        }

        public ShowUICfg ShowUiCFG { get; set; }

        /// <summary>
        /// 配置是否发生版本变更
        /// </summary>
        public int ConfigHashCode { get; set; }

        public string GroupId { get; set; }

        [JsonIgnore]
        [BsonIgnore]
        public GroupInfo Group
        {
            get { return GetProperty(() => Group); }
            set { SetProperty(() => Group, value); }
        }

        [JsonIgnore]
        [BsonIgnore]
        public bool IsConnect
        {
            get { return GetProperty(() => IsConnect); }
            set
            {
                SetProperty(() => IsConnect, value, () =>
                {
                    if (!IsConnect)
                    {
                        // A disconnected device reports its charging state as unknown (null), not
                        // as false.
                        IsCharging = null;
                    }
                });
            }
        }

        public bool IsCanRun
        {
            get => GetProperty(() => IsCanRun);
            set => SetProperty(() => IsCanRun, value);
        }

        [JsonIgnore]
        [BsonIgnore]
        public LuaStatus LuaStatus
        {
            get => GetProperty(() => LuaStatus);
            set
            {
                // The derived updates below run on every assignment, not only when the value
                // changes. Error or Timeout sets IsCanRun false and leaves IsConnect alone. Run
                // sets the device connected and not runnable. Free sets it connected and runnable.
                // Any other status only sets it connected.
                SetProperty(() => LuaStatus, value);
                if (value != LuaStatus.Error && value != LuaStatus.Timeout)
                {
                    IsConnect = true;
                    if (value == LuaStatus.Run)
                    {
                        //只跑一次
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
                else
                {
                    IsCanRun = false;
                }
            }
        }

        [JsonProperty("deviceid")]
        public string DeviceId { get; set; }

        [JsonProperty("osType")]
        public string OsType { get; set; }

        [JsonProperty("tsversion")]
        public string TsVersion { get; set; }

        [JsonProperty("clientType")]
        public int ClientType { get; set; }

        [JsonProperty("sysver")]
        public string SysVer
        {
            get => GetProperty(() => SysVer);
            set => SetProperty(() => SysVer, value);
        }

        [JsonProperty("devname")]
        public string DevName
        {
            get => GetProperty(() => DevName);
            set => SetProperty(() => DevName, value);
        }

        [JsonProperty("devalias")]
        public string DevAlias
        {
            get => GetProperty(() => DevAlias);
            set => SetProperty(() => DevAlias, value);
        }

        public string Remark
        {
            get => GetProperty(() => Remark);
            set => SetProperty(() => Remark, value);
        }

        [JsonIgnore]
        [BsonIgnore]
        public string Test
        {
            get => GetProperty(() => Test);
            set => SetProperty(() => Test, value);
        }

        public string UserStatus
        {
            get => GetProperty(() => UserStatus);
            set => SetProperty(() => UserStatus, value);
        }

        public string Auth
        {
            get => GetProperty(() => Auth);
            set => SetProperty(() => Auth, value);
        }

        [JsonProperty("ip")]
        public string Ip
        {
            get => GetProperty(() => Ip);
            // Control.Init always receives the current Ip and Port together. Whichever of the two
            // is assigned second completes the pair, and Init goes to the controller for the
            // SoftType current at that moment.
            set => SetProperty(() => Ip, value, () => { Control.Init(Ip, Port); });
        }

        public string Coords
        {
            get => GetProperty(() => Coords);
            set => SetProperty(() => Coords, value);
        }

        [JsonProperty("port")]
        public int Port
        {
            // Port is backed by a plain field instead of GetProperty/SetProperty. Its setter calls
            // Control.Init on every assignment, even when the value is unchanged.
            get => _port;
            set
            {
                _port = value;
                Control.Init(Ip, Port);
            }
        }

        [JsonIgnore]
        [BsonIgnore]
        public Window ShowWindow
        {
            get => GetProperty(() => ShowWindow);
            set => SetProperty(() => ShowWindow, value);
        }

        [JsonIgnore]
        [BsonIgnore]
        public bool? IsCharging
        {
            get => GetProperty(() => IsCharging);
            set => SetProperty(() => IsCharging, value);
        }

        [JsonIgnore]
        [BsonIgnore]
        public bool IsOpenServer
        {
            get => GetProperty(() => IsOpenServer);
            set => SetProperty(() => IsOpenServer, value);
        }

        [JsonIgnore]
        [BsonIgnore]
        public int BatteryLevel
        {
            get => GetProperty(() => BatteryLevel);
            set => SetProperty(() => BatteryLevel, value);
        }

        [JsonIgnore]
        [BsonIgnore]
        public DateTime? BatteryTime
        {
            get => GetProperty(() => BatteryTime);
            set => SetProperty(() => BatteryTime, value);
        }

        public void InitGroup()
        {
            // Resolves GroupId against the loaded groups. An Id that matches no group clears both
            // the Id and Group, and the device is saved so the stale link is not loaded again.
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

        public void RefreshConfig()
        {
            // Only a per-device Config is refreshed here. When Config is null the group's config
            // is used instead, and Run refreshes that through Group.RefreshGroupConfig.
            if (Config == null) return;

            var content = Group?.Script?.UIContent;
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }

            // A result of zero leaves ConfigHashCode and storage untouched. Any other value
            // becomes the new ConfigHashCode and the device is saved.
            var hashcode = ElfConfigServer.DiffDefaultConfig(content, Config, ConfigHashCode);
            if (hashcode != 0)
            {
                ConfigHashCode = hashcode;
                SingleInstance<ElfInfoProvider>.Instance.Update(this);
            }
        }

        public async System.Threading.Tasks.Task Run(LockRunType runType = LockRunType.None, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                // LockRun is recorded before the connection check, so even an offline device gets
                // runType stored. LockRunTime is stamped only for a real lock.
                Control.LockRun = runType;
                if (runType != LockRunType.None)
                {
                    Control.LockRunTime = DateTime.Now;
                }

                // A disconnected device returns without running and without logging anything.
                if (IsConnect)
                {
                    if (Config != null)
                    {
                        //刷新csv配置
                        RefreshConfig();

                        // Group.Script is used without a null check. Any exception here, including
                        // one from a missing group or script, is logged by the catch blocks below
                        // and never reaches the caller.
                        ShowUiCFG = Control.CreateUiShowConfig(Group.Script.UIContent, Config);
                        // The _REMARK_ and _DEVALIAS_ keys are written into the same dictionary
                        // that Config or Group.Config holds. They therefore stay in it after the
                        // run.
                        SetConfig(Config);
                        await Control.RunAsync(Group.Script.Folder, Config, ShowUiCFG, cancellationToken);
                    }
                    else
                    {
                        //刷新csv配置
                        Group.RefreshGroupConfig();

                        ShowUiCFG = Control.CreateUiShowConfig(Group.Script.UIContent, Group.Config);
                        SetConfig(Group.Config);
                        await Control.RunAsync(Group.Script.Folder, Group.Config, ShowUiCFG, cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                this.LogDebug(e, "操作已取消");
            }
            catch (Exception e)
            {
                this.LogError(e, "Run");
            }
        }

        public async System.Threading.Tasks.Task RunLast()
        {
            // Reruns the script directly through the controller, with no config refresh,
            // connection check or exception handling.
            await Control.RunLua();
        }

        public void OwnConfig()
        {
            if (Group?.Script == null) return;
            // The UI content is captured when the editor opens, so the hash stored on save matches
            // the content that was shown.
            var uiContent = Group.Script.UIContent;

            // The editor starts from the device's own config and otherwise from the group's
            // config. The first callback saves the result as a device override. The second
            // callback removes the override so the device falls back to the group config.
            ElfConfigServer.ShowConfigUI(Group?.Script.UIContent, Config ?? Group?.Config, false,
                async (d) =>
                {
                    if (d?.Data != null)
                    {
                        Config = d.Data;
                        // This is the hash that RefreshConfig later passes to
                        // ElfConfigServer.DiffDefaultConfig to detect a changed UI definition.
                        ConfigHashCode = uiContent.GetHashCode();
                        SingleInstance<ElfInfoProvider>.Instance.Update(this);

                        if (Group != null)
                        {
                            Group.SetDeviceConfig(this);
                            SingleInstance<GroupProvider>.Instance.Update(Group);
                        }

                        // A script that is already running receives both the main config and the
                        // specialty config right away, but only when the editor asked for sync.
                        if (IsConnect && LuaStatus == LuaStatus.Run && d.IsSync)
                        {
                            await Control.UploadConfigFile(Config);
                            await Control.UploadConfigFile(d.SpecialtyConfig, d.SpecialtyId);
                        }
                    }
                },
                () =>
                {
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

        private void SetConfig(Dictionary<string, object> config)
        {
            if (config != null)
            {
                // These keys are overwritten on each run, so the script always sees the current
                // Remark and DevAlias.
                config["_REMARK_"] = Remark;
                config["_DEVALIAS_"] = DevAlias;
            }
        }

        public Dictionary<string, object> GetDeviceConfig()
        {
            // Precedence is the device override, then the group config, then null when neither
            // exists.
            if (Config != null) return Config;
            if (Group != null && Group.Config != null) return Group.Config;
            return null;
        }

        public async System.Threading.Tasks.Task MoveGroup(GroupInfo targetGroup, bool isRefresh = false)
        {
            //重置配置
            Config = null;
            // The per-device config is cleared first. TryRecoverDeviceConfig is then called on the
            // target group while Group still points at the old one.
            ConfigHashCode = 0;
            targetGroup.TryRecoverDeviceConfig(this);

            Group = targetGroup;
            GroupId = targetGroup.Id;
            // The device's status is queried through its controller after the move. The refresh
            // event is published on the UI thread only when requested.
            await Control.GetStatus(this, 4000);
            if (isRefresh)
            {
                DispatcherHelper.Invoke(() => { WpfExtensionMethods.GetEvent<RefreshGroupEvent>(1).Publish(); });
            }
        }
    }
}
