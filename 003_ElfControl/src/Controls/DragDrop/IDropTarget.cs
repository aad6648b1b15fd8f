/*
 * Declares drop-target callbacks: DragOver while hovering and Drop on release, both receiving an
 * IDropInfo.
 */
using System.Windows;

namespace ElfControl.Controls.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }
}
