/*
 * Holds MaxDeviceCount, which starts at 20 unless assigned.
 */
namespace ElfControl.Entitys
{
    public class ElfUserTag
    {
        public int MaxDeviceCount { get; set; } = 20;
    }
}
