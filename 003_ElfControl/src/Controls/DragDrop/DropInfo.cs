using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace ElfControl.Controls.DragDrop
{
    /// <summary>
    /// Built from a DragEventArgs: the target is the element holding the drop handler; when it is
    /// an ItemsControl, the item container under the mouse gives the target item and insert place.
    /// </summary>
    public class DropInfo : IDropInfo
    {
        public DropInfo(object sender, DragEventArgs e, IDragInfo dragInfo)
        {
            DragInfo = dragInfo;
            Data = dragInfo?.Data ?? e.Data;
            KeyStates = e.KeyStates;
            VisualTarget = sender as UIElement;
            if (sender is ItemsControl itemsControl)
            {
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                InsertIndex = itemsControl.Items.Count;
                if (e.OriginalSource is DependencyObject source && itemsControl.ContainerFromElement(source) is UIElement container)
                {
                    VisualTargetItem = container;
                    TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    double y = e.GetPosition(container).Y, height = container.RenderSize.Height;
                    if (y < height / 2) InsertPosition = RelativeInsertPosition.BeforeTargetItem;
                    else { InsertPosition = RelativeInsertPosition.AfterTargetItem; InsertIndex++; }
                    if (y > height / 4 && y < height * 3 / 4) InsertPosition |= RelativeInsertPosition.TargetItemCenter;
                }
            }
        }

        public IDragInfo DragInfo { get; }
        public object Data { get; }
        public DragDropKeyStates KeyStates { get; }
        public DragDropEffects Effects { get; set; }
        public Type DropTargetAdorner { get; set; }
        public UIElement VisualTarget { get; }
        public UIElement VisualTargetItem { get; }
        public object TargetItem { get; }
        public IEnumerable TargetCollection { get; }
        public int InsertIndex { get; }
        public RelativeInsertPosition InsertPosition { get; }
        // No drag-drop context is ever set, so every drag that carries a DragInfo shares the default one.
        public bool IsSameDragDropContextAsSource => DragInfo != null;
    }
}
