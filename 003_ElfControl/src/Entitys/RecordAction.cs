/*
 * A ScriptAction that also records the time at which it happened.
 */
using System;

namespace ElfControl.Entitys
{
    public class RecordAction : ScriptAction
    {
        /// <summary>
        /// 动作时间
        /// </summary>
        public DateTime Time { get; set; }
    }
}
