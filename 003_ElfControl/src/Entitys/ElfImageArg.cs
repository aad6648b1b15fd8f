/*
 * Pairs a device with an image mode; Ip, Port and Control are read live from ElfInfo, which must
 * be set first.
 */
using ElfControl.Servers.Interfaces;

namespace ElfControl.Entitys
{
    public class ElfImageArg
    {
        public ElfInfo ElfInfo { get; set; }
        public string Ip => ElfInfo.Ip;
        public int Port => ElfInfo.Port;
        public IAPIElfControl Control => ElfInfo.Control;
        public ImageMode Mode { get; set; } = ImageMode.View;
    }
}
