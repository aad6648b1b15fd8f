/*
 * Script-run states with Chinese display Descriptions: idle, running, recording, service error,
 * timeout, insufficient permission and disconnected.
 */
using System.ComponentModel;

namespace ElfControl.Entitys
{
    public enum LuaStatus
    {
        [Description("空闲")]
        Free,
        [Description("运行中")]
        Run,
        [Description("录制中")]
        Record,
        [Description("服务异常")]
        Error,
        [Description("超时")]
        Timeout,
        [Description("权限不足")]
        Denied,
        [Description("断开连接")]
        Disconnect
    }
}
