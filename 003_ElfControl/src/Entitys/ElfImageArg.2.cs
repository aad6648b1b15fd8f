using ElfControl.Servers.Interfaces;

namespace ElfControl.Entitys
{
    /// <summary>
    /// 设备截图参数
    /// </summary>
    public class ElfImageArg
    {
        public ElfInfo ElfInfo { get; set; }
        
        /// <summary>
        /// These read through ElfInfo, so it must be set before use.
        /// </summary>
        public string Ip => ElfInfo.Ip;
        public int Port => ElfInfo.Port;
        public IAPIElfControl Control => ElfInfo.Control;
        
        public ImageMode Mode { get; set; } = ImageMode.View;
    }
}
