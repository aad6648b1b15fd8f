/*
 * Declares drag-source callbacks: checking and starting a drag, learning of a drop or a cancel,
 * and a bool-returning hook for exceptions.
 */
using System;

namespace ElfControl.Controls.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);
        bool CanStartDrag(IDragInfo dragInfo);
        void Dropped(IDropInfo dropInfo);
        void DragCancelled();
        bool TryCatchOccurredException(Exception exception);
    }
}
