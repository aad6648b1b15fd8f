/*
 * Describes one script package: where its files live, which SoftType it targets, and its installed
 * and available versions. Setting either Version or NewVersion recomputes IsHasNewVersion, so the
 * flag comes out right whichever of the two is set first. When IsAutoUIBinding is on, UIContent
 * comes from script.json in Folder through a cache that rereads the file at most once every 4
 * seconds.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace ElfControl.Entitys
{
    public class ElfScript : DtoDomain
    {
        public int Index { get { return GetProperty(() => Index); } set { SetProperty(() => Index, value); } }
        /// <summary>
        /// 按空格分割的搜索关键字
        /// </summary>
        public string Keyword { get; set; }
        public string Name { get { return GetProperty(() => Name); } set { SetProperty(() => Name, value); } }
        /// <summary>
        /// 数据类型
        /// </summary>
        public ElfScriptType Type { get; set; }
        /// <summary>
        /// 标记该脚本属于哪个系统开发的
        /// </summary>
        public SoftType SoftType { get; set; }
        /// <summary>
        /// 脚本所在文件夹的绝对路径
        /// </summary>
        public string Folder { get { return GetProperty(() => Folder); } set { SetProperty(() => Folder, value); } }
        /// <summary>
        /// 脚本压缩包地址
        /// </summary>
        public string Url { get; set; }
        public string ModuleId { get; set; }
        public string Desc { get { return GetProperty(() => Desc); } set { SetProperty(() => Desc, value); } }
        public string NewVersion
        {
            get { return GetProperty(() => NewVersion); }
            set
            {
                // Plain string inequality: Version "1.0" with NewVersion "1.1" sets the flag, and
                // two nulls clear it.
                SetProperty(() => NewVersion, value, () =>
                {
                    IsHasNewVersion = NewVersion != Version;
                });
            }
        }

        /// <summary>
        /// Overrides the base Version so that its setter also recomputes IsHasNewVersion.
        /// </summary>
        public override string Version {
            get { return GetProperty(() => Version); }
            set
            {
                SetProperty(() => Version, value, () =>
                {
                    IsHasNewVersion = NewVersion != Version;
                });
            }
        }

        [LiteDB.BsonIgnore]
        public bool IsHasNewVersion { get { return GetProperty(() => IsHasNewVersion); } set { SetProperty(() => IsHasNewVersion, value); } }
        /// <summary>
        /// 在脚本有新版本的情况下，是否当动运行时自动更新脚本
        /// </summary>
        public bool IsAutoUpdate { get { return GetProperty(() => IsAutoUpdate); } set { SetProperty(() => IsAutoUpdate, value); } }
        /// <summary>
        /// 是否自动UI绑定，是否绑定脚本本地端的Script.json的UIContent的值
        /// </summary>
        public bool IsAutoUIBinding { get { return GetProperty(() => IsAutoUIBinding); } set { SetProperty(() => IsAutoUIBinding, value); } }

        /// <summary>
        /// _content holds the last read of script.json and _refreshTime the moment it was read;
        /// _uiContent is what UIContent returns.
        /// </summary>
        string _uiContent;
        DateTime? _refreshTime = null;
        string _content;

        /// <summary>
        /// Element Control用于API控制的UI
        /// </summary>
        public string UIContent
        {
            get
            {
                // With auto-binding on, every read goes through ReadScriptJson, which can switch
                // auto-binding off.
                if (IsAutoUIBinding)
                {
                    ReadScriptJson();
                }
                return _uiContent;
            }
            set => _uiContent = value;
        }

        /// <summary>
        /// 脚本文件夹下所有脚本的Md5之和
        /// </summary>
        public string FileMd5 { get; set; }

        public bool ReadScriptJson()
        {
            // A missing or empty script.json yields an empty string, which turns IsAutoUIBinding
            // off, so later reads return that empty string until UIContent is assigned or
            // ReadScriptJson runs again.
            _uiContent = ReadScriptJsonByCache();
            IsAutoUIBinding = _uiContent != string.Empty;
            return IsAutoUIBinding;
        }

        private string ReadScriptJsonByCache()
        {
            // The file is reread only when nothing is cached yet or at least 4 seconds have
            // passed, so reads at 0 s and 3 s share one load and a read at 5 s loads again. Folder
            // must be set, because Path.Combine rejects null.
            if (!_refreshTime.HasValue || (DateTime.Now - _refreshTime.Value).TotalSeconds >= 4)
            {
                string file = Path.Combine(Folder, "script.json");
                _content = File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : string.Empty;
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
