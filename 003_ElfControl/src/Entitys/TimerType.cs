/*
 * Timer kinds with Chinese Descriptions: once, daily cycle and interval cycle.
 */
using System.ComponentModel;

namespace ElfControl.Entitys
{
    public enum TimerType
    {
        [Description("单次")]
        Once,
        [Description("每日循环")]
        Cycle,
        [Description("间隔循环")]
        Interval
    }
}
