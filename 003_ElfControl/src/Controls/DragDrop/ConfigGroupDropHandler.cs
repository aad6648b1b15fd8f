using System;
using System.Collections.ObjectModel;
using System.Windows;
using ElfControl.Entitys;

namespace ElfControl.Controls.DragDrop
{
    /// <summary>
    /// Drop target for the plan list itself: a plan dragged within the list is moved to the drop place.
    /// </summary>
    public class ConfigGroupDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo?.Data is ConfigPlan && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Effects == DragDropEffects.None || dropInfo.DragInfo.Data is not ConfigPlan plan ||
                dropInfo.TargetCollection is not ObservableCollection<ConfigPlan> plans) return;
            int from = plans.IndexOf(plan);
            if (from < 0) return;
            // Removing the plan first shifts the later places up by one.
            int to = dropInfo.InsertIndex > from ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
            plans.Move(from, Math.Max(0, Math.Min(to, plans.Count - 1)));
        }
    }
}
