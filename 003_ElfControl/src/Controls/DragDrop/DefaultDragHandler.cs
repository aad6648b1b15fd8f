using ElfControl.Controls.DragDrop.Utilities;
using System;
using System.Linq;
using System.Windows;

namespace ElfControl.Controls.DragDrop;

/// <summary>
/// The default drag handler used by <see cref="DragDrop"/>.
/// </summary>
public class DefaultDragHandler : IDragSource
{
    #region IDragSource

    /// <summary>
    /// Called when a drag source needs to determine the <see cref="IDragInfo.Data"/>
    /// that can be dragged.
    /// </summary>
    /// <param name="dragInfo">Information about the drag.</param>
    public virtual void StartDrag(IDragInfo dragInfo)
    {
        // One item is dragged as itself and several as a typed list. With no items, Data is left
        // as it was.
        int itemCount = dragInfo.SourceItems.Cast<object>().Count();
        if (itemCount == 1)
            dragInfo.Data = dragInfo.SourceItems.Cast<object>().First();
        else if (itemCount > 1)
            dragInfo.Data = TypeUtilities.CreateDynamicallyTypedList(dragInfo.SourceItems);
        // Copy and Move are both offered whenever Data is set; with no Data, no effect is allowed.
        dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
    }

    /// <summary>
    ///  If returns <c>true</c> — drag operation will be started for the <see cref="IDragInfo.Data"/> object.
    ///  If <c>false</c> — no drag will be performed.
    /// </summary>
    /// <param name="dragInfo">Information about the drag.</param>
    public virtual bool CanStartDrag(IDragInfo dragInfo)
    {
        // Every drag may start. Override this to restrict which drags begin.
        return true;
    }

    /// <summary>
    ///  Called after drop is completed.
    /// </summary>
    /// <param name="dropInfo">An <see cref="IDropInfo"/> containing the drop data.</param>
    public virtual void Dropped(IDropInfo dropInfo)
    {
    }

    public virtual void DragCancelled()
    {
    }

    public virtual bool TryCatchOccurredException(Exception exception)
    {
        // Always returns true for any exception.
        return true;
    }

    #endregion
}
