/*
 * Lists three script tools, each with its display name in a Description attribute.
 */
namespace ElfControl.Entitys
{
    public enum SoftType
    {
        [System.ComponentModel.Description("触动精灵")]
        TouchSprite,
        [System.ComponentModel.Description("触摸精灵")]
        TouchElf,
        [System.ComponentModel.Description("EasyClick")]
        EasyClick,
    }
}
