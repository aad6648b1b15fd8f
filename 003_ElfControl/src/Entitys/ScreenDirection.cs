/*
 * Three screen orientations, HomeDown, HomeRight and HomeLeft, numbered 0 to 2.
 */
namespace ElfControl.Entitys
{
    public enum ScreenDirection
    {
        HomeDown,
        HomeRight,
        HomeLeft
    }
}
