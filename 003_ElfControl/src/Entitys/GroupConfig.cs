/*
 * Snapshot of one device's config dictionary and its hash, kept in GroupInfo.OwnConfigs under the
 * device id.
 */
using System.Collections.Generic;

namespace ElfControl.Entitys
{
    public class GroupConfig
    {
        /// <summary>
        /// 配置文件内容
        /// </summary>
        public Dictionary<string, object> Config { get; set; }

        /// <summary>
        /// 配置文件hash值
        /// </summary>
        public int ConfigHashCode { get; set; }
    }
}
