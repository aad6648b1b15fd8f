/*
 * Represents a device group that can have a script, a group-wide config and per-device config
 * snapshots. Its member devices are found by filtering RuntimeData.ElfInfos, by name for system
 * groups and by Id for custom groups. Changes that must persist end with
 * GroupProvider.Update(this). RefreshGroupConfig reconciles the stored configs against the script
 * UI, and InitScript resolves ScriptId against RuntimeData.Scripts, clearing everything when the
 * script is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Providers;
using ElfControl.Servers.TouchSprite;
using LiteDB;
using Newtonsoft.Json;

namespace ElfControl.Entitys
{
    public class GroupInfo : DtoDomain
    {
        /// <summary>
        /// Defaults to Custom; a System group whose Name is not one of the two names handled in
        /// GetElfInfos makes that method throw.
        /// </summary>
        public GroupType Type { get; set; } = GroupType.Custom;

        public GroupInfo()
        {
            IsVisible = true;
        }

        public string Name
        {
            get => GetProperty(() => Name);
            set => SetProperty(() => Name, value);
        }

        public bool IsVisible
        {
            get => GetProperty(() => IsVisible);
            set => SetProperty(() => IsVisible, value);
        }

        public int Sort { get; set; }

        public int Count
        {
            get => GetProperty(() => Count);
            set => SetProperty(() => Count, value);
        }

        public string ScriptId { get; set; }

        /// <summary>
        /// Kept out of LiteDB and JSON; only ScriptId is stored, and InitScript sets Script from
        /// it.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public ElfScript Script
        {
            get => GetProperty(() => Script);
            set => SetProperty(() => Script, value);
        }

        public int ScreenDirection
        {
            get => GetProperty(() => ScreenDirection);
            // The callback runs in this order: it publishes the new direction, applies it to each
            // member device image, and then saves the group.
            set => SetProperty(() => ScreenDirection, value, () =>
            {
                this.GetEvent<RotateEvent>().Publish((ScreenDirection)ScreenDirection);
                ChangeScreenDirection((ScreenDirection)ScreenDirection);
                SingleInstance<GroupProvider>.Instance.Update(this);
            });
        }

        public Dictionary<string, object> Config
        {
            get => GetProperty(() => Config);
            set => SetProperty(() => Config, value);
        }

        /// <summary>
        /// 配置文件hash值
        /// </summary>
        public int ConfigHashCode { get; set; }

        /// <summary>
        /// 组内配置
        /// </summary>
        public Dictionary<string, GroupConfig> OwnConfigs { get; set; }

        /// <summary>
        /// 保存设备配置到分组
        /// </summary>
        /// <param name="info"></param>
        public void SetDeviceConfig(ElfInfo info)
        {
            if (OwnConfigs == null)
            {
                OwnConfigs = new Dictionary<string, GroupConfig>();
            }

            // Any earlier entry for the same device id is replaced.
            OwnConfigs[info.Id] = new GroupConfig()
            {
                Config = info.Config,
                ConfigHashCode = info.ConfigHashCode
            };
        }

        /// <summary>
        /// 尝试从分组配置中恢复
        /// </summary>
        /// <param name="info"></param>
        public void TryRecoverDeviceConfig(ElfInfo info)
        {
            // Leaves info unchanged when nothing was saved for that device.
            if (OwnConfigs != null)
            {
                if (OwnConfigs.ContainsKey(info.Id))
                {
                    info.Config = OwnConfigs[info.Id].Config;
                    info.ConfigHashCode = OwnConfigs[info.Id].ConfigHashCode;
                }
            }
        }

        /// <summary>
        /// 删除设备配置
        /// </summary>
        /// <param name="info"></param>
        public void DelDeviceConfig(ElfInfo info)
        {
            if (OwnConfigs != null)
            {
                if (OwnConfigs.ContainsKey(info.Id))
                {
                    OwnConfigs.Remove(info.Id);
                }
            }
        }


        public IEnumerable<ElfInfo> GetElfInfos()
        {
            // Returns an empty list rather than null when runtime devices are not loaded yet.
            if (RuntimeData.ElfInfos == null)
            {
                return new List<ElfInfo>();
            }

            // System groups are told apart by their two built-in names, one returning every device
            // and the other returning those with a null GroupId; custom groups match GroupId to
            // this Id. The Where results are lazy and are evaluated each time they are enumerated.
            return Type switch
            {
                GroupType.System => Name switch
                {
                    "全部设备" => RuntimeData.ElfInfos,
                    "未分组设备" => RuntimeData.ElfInfos.Where(x => x.GroupId == null),
                    _ => throw new ArgumentOutOfRangeException()
                },
                GroupType.Custom => RuntimeData.ElfInfos.Where(x => x.GroupId == Id),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public void ChangeScreenDirection(ScreenDirection direction)
        {
            foreach (var elf in GetElfInfos())
            {
                var elfImage = ElfImageProvider.GetElfImage(elf);
                // Devices without an image are skipped.
                if (elfImage != null) elfImage.ScreenDirection = direction;
            }
        }

        /// <summary>
        /// 刷新组配置 UI 更改导致配置不一致
        /// </summary>
        public void RefreshGroupConfig()
        {
            // There is nothing to reconcile without a group config or a non-blank script UI.
            if (Config == null) return;
            var ui = Script?.UIContent;
            if (string.IsNullOrWhiteSpace(ui)) return;

            bool isModify = false;
            // A return of 0 is treated as unchanged, and any other value is stored as the new
            // hash.
            var hashCode = ElfConfigServer.DiffDefaultConfig(ui, Config, ConfigHashCode);
            if (hashCode != 0)
            {
                ConfigHashCode = hashCode;
                isModify = true;
            }

            if (OwnConfigs != null)
            {
                // Only members of the values change, never the keys, so updating inside the
                // foreach does not break the enumeration.
                foreach (var pair in OwnConfigs)
                {
                    var deviceHashCode = ElfConfigServer.DiffDefaultConfig(ui, pair.Value.Config, pair.Value.ConfigHashCode);
                    if (deviceHashCode != 0)
                    {
                        pair.Value.ConfigHashCode = deviceHashCode;
                        isModify = true;
                    }
                }
            }

            // Saves once at most, and only if the group config or any device config changed.
            if (isModify)
            {
                SingleInstance<GroupProvider>.Instance.Update(this);
            }
        }

        /// <summary>
        /// 刷新分组脚本
        /// </summary>
        public void InitScript()
        {
            // A null ScriptId means the group has no script and is left alone.
            if (ScriptId != null)
            {
                var script = RuntimeData.Scripts.FirstOrDefault(x => x.Id == ScriptId);
                if (script != null)
                {
                    Script = script;
                }
                else
                {
                    // The script id no longer matches a loaded script, so the script and all
                    // configs tied to it are cleared and saved.
                    ScriptId = null;
                    Script = null;
                    Config = null;
                    OwnConfigs = null;
                    SingleInstance<GroupProvider>.Instance.Update(this);
                }
            }
        }

        /// <summary>
        /// 暂时清除分组脚本和配置
        /// </summary>
        public void DeleteGroup()
        {
            // Unlike DeleteGroupConfig, this also clears the script and the per-device configs,
            // but it leaves ConfigHashCode unchanged.
            Script = null;
            ScriptId = null;
            Config = null;
            OwnConfigs = null;
            SingleInstance<GroupProvider>.Instance.Update(this);
        }

        /// <summary>
        /// 清除分组配置
        /// </summary>
        public void DeleteGroupConfig()
        {
            // Keeps Script and OwnConfigs; only the group-wide config and its hash are reset.
            ConfigHashCode = 0;
            Config = null;
            SingleInstance<GroupProvider>.Instance.Update(this);
        }
    }
}
