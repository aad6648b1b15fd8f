/*
 * User tag whose only setting is MaxDeviceCount, which defaults to 20.
 */
namespace GalvaTro.Models.Eifs
{
    public class ElfUserTag
    {
        public ElfUserTag()
        {
        }

        /// <summary>
        /// 最大设备数量
        /// </summary>
        public int MaxDeviceCount { get; set; } = 20;
    }
}
