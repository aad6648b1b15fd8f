using GalvaTro.Models.Base;

namespace ElfControl.Entitys
{
    /// <summary>
    /// 账户标签
    /// </summary>
    public class ElfUserTag
    {
        /// <summary>
        /// Starts at 20 unless a caller or deserialization sets another value.
        /// </summary>
        public int MaxDeviceCount { get; set; } = 20;
    }
}
