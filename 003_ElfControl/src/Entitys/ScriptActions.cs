/*
 * Named list of ScriptAction steps stored as a BaseDb record; Actions stays null until assigned.
 */
using System.Collections.Generic;
using GalvaTro.Models.Base;

namespace ElfControl.Entitys
{
    public class ScriptActions : BaseDb
    {
        /// <summary>
        /// 分组名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 动作列表
        /// </summary>
        public List<ScriptAction> Actions { get; set; }
    }
}
