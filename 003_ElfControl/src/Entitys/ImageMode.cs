/*
 * Two image modes, Control and View, numbered 0 and 1.
 */
namespace ElfControl.Entitys
{
    public enum ImageMode
    {
        Control,
        View
    }
}
