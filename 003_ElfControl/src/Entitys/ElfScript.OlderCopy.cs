/*
 * Describes one script: its local folder, optional cloud metadata, version tracking and the UI
 * config content. The Version and NewVersion setters each recompute IsHasNewVersion, so the flag
 * is correct whichever is assigned last. When IsAutoUIBinding is on, UIContent comes from
 * script.json in Folder through a cache that is reread after four seconds. A missing file turns
 * auto binding off.
 */
using GalvaTro.Models.Base;
using GalvaTro.Util.Extensions;
using LiteDB;
using System;
using System.IO;
using System.Text;

namespace ElfControl.Entitys
{
    /// <summary>
    /// ElfControl脚本
    /// </summary>
    public class ElfScript : DtoDomain
    {
        private string _uiContent;
        /// <summary>
        /// _refreshTime and _content together form the file cache. _uiContent is the value
        /// UIContent returns, and reads or the setter overwrite it.
        /// </summary>
        private DateTime? _refreshTime; //UIContent容缓存时间
        private string _content; //UIContent容缓存

        /// <summary>
        /// 顺序
        /// </summary>
        public int Index
        {
            get { return GetProperty(() => Index); }
            set { SetProperty(() => Index, value); }
        }

        /// <summary>
        /// 运行状态
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// 名字
        /// </summary>
        public string Name
        {
            get { return GetProperty(() => Name); }
            set { SetProperty(() => Name, value); }
        }

        /// <summary>
        /// ElfControl脚本运行类型
        /// </summary>
        public ElfScriptType Type { get; set; }

        public SoftType SoftType { get; set; }

        /// <summary>
        /// 文件夹路径
        /// </summary>
        public string Folder
        {
            get => GetProperty(() => Folder);
            set => SetProperty(() => Folder, value);
        }

        /// <summary>
        /// 远程地址Url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 远程地址-云端脚本模块ID
        /// </summary>
        public string ModuleId { get; set; }

        /// <summary>
        /// 远程地址-云端脚本详细说明
        /// </summary>
        public string Desc
        {
            get => GetProperty(() => Desc);
            set => SetProperty(() => Desc, value);
        }

        /// <summary>
        /// 远程地址-云端脚本新版本号
        /// </summary>
        public string NewVersion
        {
            get => GetProperty(() => NewVersion);
            // IsHasNewVersion is a plain inequality check. Both null gives false, and NewVersion
            // "1.1" against Version "1.0" gives true.
            set => SetProperty(() => NewVersion, value, () => { IsHasNewVersion = NewVersion != Version; });
        }

        /// <summary>
        /// 脚本版本号
        /// </summary>
        public override string Version
        {
            get => GetProperty(() => Version);
            set => SetProperty(() => Version, value, () => { IsHasNewVersion = NewVersion != Version; });
        }

        /// <summary>
        /// 是否有新版
        /// </summary>
        [BsonIgnore]
        public bool IsHasNewVersion
        {
            get => GetProperty(() => IsHasNewVersion);
            set => SetProperty(() => IsHasNewVersion, value);
        }

        /// <summary>
        /// 远程地址-云端脚本是否强制更新到最新版
        /// </summary>
        public bool IsAutoUpdate
        {
            get => GetProperty(() => IsAutoUpdate);
            set => SetProperty(() => IsAutoUpdate, value);
        }

        /// <summary>
        /// 是否自动设置配置UI
        /// </summary>
        public bool IsAutoUIBinding
        {
            get => GetProperty(() => IsAutoUIBinding);
            set => SetProperty(() => IsAutoUIBinding, value);
        }

        public string UIContent
        {
            get
            {
                // With auto binding on, each read goes through the file cache and replaces any
                // value assigned through the setter. With auto binding off, the assigned value is
                // returned as it is.
                if (IsAutoUIBinding)
                {
                    ReadScriptJson();
                }

                return _uiContent;
            }
            set => _uiContent = value;
        }

        /// <summary>
        /// Lua文件Md5
        /// </summary>
        public string FileMd5 { get; set; }

        /// <summary>
        /// 读取script.json赋值给UIContent ,自动判断设置IsAutoUIBinding
        /// </summary>
        /// <returns></returns>
        public bool ReadScriptJson()
        {
            _uiContent = ReadScriptJsonByCache();
            // An empty result, from a missing or empty script.json, switches auto binding off.
            // Later reads then return the stored empty string until ReadScriptJson is called
            // again.
            IsAutoUIBinding = _uiContent != string.Empty;
            return IsAutoUIBinding;
        }

        private string ReadScriptJsonByCache()
        {
            // The file is reread when it has never been read or when four or more seconds have
            // passed. For example, a read at t=0 is cached, t=3 returns the cached text and t=4
            // reads the file again.
            if (_refreshTime == null || (DateTime.Now - _refreshTime.Value).TotalSeconds >= 4)
            {
                // Folder must be set, because Path.Combine throws on null. Changing Folder does
                // not invalidate the cache, so the old content can be returned for up to four
                // seconds.
                string jsonFile = Path.Combine(Folder, "script.json");
                _content = File.Exists(jsonFile) ? File.ReadAllText(jsonFile, Encoding.UTF8) : string.Empty;
                _refreshTime = DateTime.Now;
                return _content;
            }
            else
            {
                return _content;
            }
        }
    }
}
