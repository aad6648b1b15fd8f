using System.Collections;
using System.Windows;

namespace ElfControl.Controls.DragDrop
{
    public interface IDragInfo
    {
        object Data { get; set; }
        DragDropEffects Effects { get; set; }
        IEnumerable SourceItems { get; }
        object SourceItem { get; }
        IEnumerable SourceCollection { get; }
        UIElement VisualSourceItem { get; }
        DragDropKeyStates DragDropCopyKeyState { get; }
    }
}
