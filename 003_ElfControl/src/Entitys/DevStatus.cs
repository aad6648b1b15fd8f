/*
 * Device states, each with a Chinese display Description: all, connected, not connected, idle,
 * running, service error, timeout, insufficient permission and empty state.
 */
using System.ComponentModel;

namespace ElfControl.Entitys
{
    public enum DevStatus
    {
        [Description("全部")]
        All,
        [Description("已连接")]
        Connect,
        [Description("未连接")]
        UnConnect,
        [Description("空闲")]
        Free,
        [Description("运行")]
        Run,
        [Description("服务异常")]
        Error,
        [Description("超时")]
        Timeout,
        [Description("权限不足")]
        Denied,
        [Description("空状态")]
        EmptyState
    }
}
