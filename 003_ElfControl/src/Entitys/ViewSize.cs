/*
 * Three view sizes, Smil, Middle and Big, numbered 0 to 2.
 */
namespace ElfControl.Entitys
{
    public enum ViewSize
    {
        Smil,
        Middle,
        Big
    }
}
