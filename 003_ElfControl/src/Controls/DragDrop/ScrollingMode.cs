/*
 * Scroll axes, where Both is HorizontalOnly | VerticalOnly, so value 3.
 */
namespace ElfControl.Controls.DragDrop
{
    public enum ScrollingMode
    {
        None = 0,
        HorizontalOnly = 1,
        VerticalOnly = 2,
        Both = HorizontalOnly | VerticalOnly,
    }
}
