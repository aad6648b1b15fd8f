/*
 * Task commands with Chinese display Descriptions: run, stop, stop then run, stop plus Home, stop
 * and clear background, run directly, stop then run directly, and rerun after moving group.
 */
namespace ElfControl.Entitys
{
    public enum TaskType
    {
        [System.ComponentModel.Description("运行")]
        Run,
        [System.ComponentModel.Description("停止")]
        Stop,
        [System.ComponentModel.Description("停止&运行")]
        Rerun,
        [System.ComponentModel.Description("停止+Home")]
        Stop2,
        [System.ComponentModel.Description("停止并清空后台")]
        Stop3,
        [System.ComponentModel.Description("直接运行")]
        LastRun,
        [System.ComponentModel.Description("停止&直接运行")]
        LastRerun,
        [System.ComponentModel.Description("移动分组重新运行")]
        MoveGroupRun,
    }
}
