/*
 * Three group kinds, System, Custom and Add, numbered 0 to 2.
 */
namespace ElfControl.Entitys
{
    public enum GroupType
    {
        System,
        Custom,
        Add
    }
}
