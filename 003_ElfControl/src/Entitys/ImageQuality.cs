/*
 * Declared as Normal, High, Low, so High is 1 and Low is 2.
 */
namespace ElfControl.Entitys
{
    public enum ImageQuality
    {
        Normal,
        High,
        Low
    }
}
