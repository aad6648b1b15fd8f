using System;
using System.Collections;
using System.Windows;

namespace ElfControl.Controls.DragDrop
{
    public interface IDropInfo
    {
        IDragInfo DragInfo { get; }
        object Data { get; }
        DragDropKeyStates KeyStates { get; }
        DragDropEffects Effects { get; set; }
        Type DropTargetAdorner { get; set; }
        UIElement VisualTarget { get; }
        UIElement VisualTargetItem { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        RelativeInsertPosition InsertPosition { get; }
        bool IsSameDragDropContextAsSource { get; }
    }
}
