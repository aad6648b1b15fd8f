/*
 * Menu categories named in Chinese: central control, settings, tools, documents and other.
 */
namespace ElfControl.Entitys
{
    public enum MenuIType
    {
        中控,
        设置,
        工具,
        文档,
        其他
    }
}
