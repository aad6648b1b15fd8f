using GalvaTro.Models.Base;

namespace ElfControl.Entitys
{
    /// <summary>
    /// User settings. Initializers give defaults only to new instances: RenderSleep 5000 ms,
    /// LocalPort 9979, HttpPort 9896, AIHttpPort 1056, PlatformIndex 1. ScreenShotDirection and
    /// ScreenShotFormat start at 0, which their comments name as clockwise landscape and original
    /// size. Most column and behavior flags start true; ColDisplayDevAlias, ColDisplayDeviceId and
    /// RunCancelChecked start false. ImageQuality, window position and size, DivisionHeight,
    /// PrimaryKeyIndex and ConfigModifyIndex start at 0. Every string setting, including Ips,
    /// LocalIp, ScreenShotDir, ApiKey, HidPort and HidProfile, starts null, so readers must handle
    /// null until a value is stored. No property raises change notification.
    /// </summary>
    public class UserConfig : DtoDomain
    {
        /// <summary>
        /// 截图质量
        /// </summary>
        public int ImageQuality { get; set; }

        /// <summary>
        /// 浏览界面横坐标
        /// </summary>
        public double WinLeft { get; set; }

        /// <summary>
        /// 浏览界面纵坐标
        /// </summary>
        public double WinTop { get; set; }

        /// <summary>
        /// 浏览界面宽度
        /// </summary>
        public double WinWidth { get; set; }

        /// <summary>
        /// 浏览界面高度
        /// </summary>
        public double WinHeight { get; set; }

        /// <summary>
        /// 分屏高度
        /// </summary>
        public double DivisionHeight { get; set; }

        /// <summary>
        /// 参与投送IP
        /// </summary>
        public string Ips { get; set; }

        /// <summary>
        /// 本机IP
        /// </summary>
        public string LocalIp { get; set; }

        /// <summary>
        /// 截图保存目录
        /// </summary>
        public string ScreenShotDir { get; set; }

        /// <summary>
        /// 账号API密钥
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// 上一次选中的输入设备主键
        /// </summary>
        public int PrimaryKeyIndex { get; set; }

        /// <summary>
        /// 是否使用网络传输
        /// </summary>
        public bool IsUseNetTransmit { get; set; }

        /// <summary>
        /// 渲染延时 毫秒
        /// </summary>
        public int RenderSleep { get; set; } = 5000;

        /// <summary>
        /// 本机通信端口
        /// </summary>
        public int LocalPort { get; set; } = 9979;

        /// <summary>
        /// 是否开启http触屏端口
        /// </summary>
        public bool IsAIHttpOpen { get; set; } = true;

        /// <summary>
        /// http控制端口
        /// </summary>
        public int HttpPort { get; set; } = 9896;

        /// <summary>
        /// http ai端口
        /// </summary>
        public int AIHttpPort { get; set; } = 1056;

        /// <summary>
        /// 截图保存方向 默认顺时针横屏 可竖屏
        /// </summary>
        public int ScreenShotDirection { get; set; } = 0;

        /// <summary>
        /// 截图保存格式(A4、A3...) 默认原图
        /// </summary>
        public int ScreenShotFormat { get; set; } = 0;

        /// <summary>
        /// 截图是否弹窗
        /// </summary>
        public bool IsScreenShotPopup { get; set; } = true;

        /// <summary>
        /// 在线设备显示设备名称列
        /// </summary>
        public bool ColDisplayDevName { get; set; } = true;

        /// <summary>
        /// 在线设备显示备注名称
        /// </summary>
        public bool ColDisplayDevAlias { get; set; } = false;

        /// <summary>
        /// 在线设备显示充电状态列
        /// </summary>
        public bool ColDisplayCharging { get; set; } = true;

        /// <summary>
        /// 在线设备显示系统版本号列
        /// </summary>
        public bool ColDisplaySysVer { get; set; } = true;

        /// <summary>
        /// 在线设备显示设备ID列
        /// </summary>
        public bool ColDisplayDeviceId { get; set; } = false;

        /// <summary>
        /// 在线设备显示本机IP列
        /// </summary>
        public bool ColDisplayIp { get; set; } = true;

        /// <summary>
        /// 在线设备显示备注列
        /// </summary>
        public bool ColDisplayRemark { get; set; } = true;

        /// <summary>
        /// 在线设备显示检测状态列
        /// </summary>
        public bool ColDisplayTest { get; set; } = true;

        /// <summary>
        /// 在线设备显示设备状态列
        /// </summary>
        public bool ColDisplayUserStatus { get; set; } = true;

        /// <summary>
        /// 在线设备显示应用程序版本号列
        /// </summary>
        public bool ColDisplaySoftType { get; set; } = true;

        /// <summary>
        /// 在线设备显示HID端口
        /// </summary>
        public bool ColDisplayHidPort { get; set; } = true;

        /// <summary>
        /// 切换账号时是否自动更改IP
        /// </summary>
        public bool AutoResetIp { get; set; } = true;

        /// <summary>
        /// 平台索引 0：本地设备 1：YunOS
        /// </summary>
        public int PlatformIndex { get; set; } = 1;

        /// <summary>
        /// 是否启用1:1弹窗区域自动缩放
        /// </summary>
        public bool WinMobileTopmostChecked { get; set; } = true;

        /// <summary>
        /// 是否启用手机区域双击输入
        /// </summary>
        public bool MobileDoubleChecked { get; set; } = true;

        /// <summary>
        /// 是否保存窗口记忆
        /// </summary>
        public bool MemoryWinLocation { get; set; } = true;

        /// <summary>
        /// 是否自动备份
        /// </summary>
        public bool IsAutoBackup { get; set; } = true;

        /// <summary>
        /// 配置修改暂存标识
        /// </summary>
        public int ConfigModifyIndex { get; set; }

        /// <summary>
        /// 运行脚本前取消正在执行的脚本
        /// </summary>
        public bool RunCancelChecked { get; set; }
        
        /// <summary>
        /// 新手机默认hid端口
        /// </summary>
        public string HidPort { get; set; }

        /// <summary>
        /// 新手机默认hid配置方案
        /// </summary>
        public string HidProfile { get; set; }
        
        /// <summary>
        /// 是否自动发现HID端口
        /// </summary>
        public bool HidAutoDiscover { get; set; } = true;
    }
}
