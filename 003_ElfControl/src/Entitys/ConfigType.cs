/*
 * Two config kinds, Config and Add, numbered 0 and 1.
 */
namespace ElfControl.Entitys
{
    public enum ConfigType
    {
        Config,
        Add
    }
}
