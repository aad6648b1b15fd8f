using System;

namespace ElfControl.Entitys
{
    /// <summary>
    /// 记录器脚本动作
    /// </summary>
    public class RecordAction : ScriptAction
    {
        /// <summary>
        /// Timestamp kept with each recorded action.
        /// </summary>
        public DateTime Time { get; set; }
    }
}
