/*
 * Enum of two values, QY and ZY, numbered 0 and 1.
 */
namespace ElfControl.Entitys
{
    public enum VerType
    {
        QY,
        ZY,
    }
}
