using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ElfControl.Controls.DragDrop
{
    /// <summary>
    /// Attaches an IDropTarget to an element: each DragOver/Drop is turned into a DropInfo for the
    /// handler, whose Effects and DropTargetAdorner are then applied. An IDragSource attached to an
    /// ItemsControl starts a drag of the item pressed once the mouse has moved the system drag distance.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null, OnDropHandlerChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop), new PropertyMetadata(null, OnDragHandlerChanged));

        private static DropTargetAdorner _adorner;

        // The item pressed and where, until the mouse moves far enough to start the drag.
        private static DragInfo _dragInfo;
        private static Point _dragStart;

        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnDropHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            // Unhook first, so an element loaded again is not hooked twice.
            element.DragEnter -= OnDragOver;
            element.DragOver -= OnDragOver;
            element.DragLeave -= OnDragLeave;
            element.Drop -= OnDrop;
            if (e.NewValue == null) return;
            element.AllowDrop = true;
            element.DragEnter += OnDragOver;
            element.DragOver += OnDragOver;
            element.DragLeave += OnDragLeave;
            element.Drop += OnDrop;
        }

        private static void OnDragHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            element.PreviewMouseLeftButtonDown -= OnDragSourceDown;
            element.PreviewMouseMove -= OnDragSourceMove;
            if (e.NewValue == null) return;
            element.PreviewMouseLeftButtonDown += OnDragSourceDown;
            element.PreviewMouseMove += OnDragSourceMove;
        }

        private static void OnDragSourceDown(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
            // Only a press on an item's container can start a drag (not on a header or scroll bar).
            if (sender is not ItemsControl itemsControl || e.OriginalSource is not DependencyObject source ||
                itemsControl.ContainerFromElement(source) is not UIElement container) return;
            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            _dragStart = e.GetPosition(itemsControl);
            _dragInfo = new DragInfo
            {
                SourceCollection = itemsControl.ItemsSource ?? itemsControl.Items,
                SourceItem = item,
                SourceItems = new[] { item },
                // DragDropCopyKeyState stays 0: no key turns the drop into a copy.
                VisualSourceItem = container
            };
        }

        private static void OnDragSourceMove(object sender, MouseEventArgs e)
        {
            // A press released without a drag is forgotten.
            if (e.LeftButton != MouseButtonState.Pressed) _dragInfo = null;
            if (_dragInfo == null) return;
            var element = (UIElement)sender;
            var position = e.GetPosition(element);
            if (Math.Abs(position.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var dragInfo = _dragInfo;
            _dragInfo = null;
            var handler = GetDragHandler(element);
            if (!handler.CanStartDrag(dragInfo)) return;
            handler.StartDrag(dragInfo);
            if (dragInfo.Effects == DragDropEffects.None) return;
            // CreateDropInfo reads the DragInfo back by its type.
            System.Windows.DragDrop.DoDragDrop(element, new DataObject(typeof(DragInfo), dragInfo), dragInfo.Effects);
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e)
            => new DropInfo(sender, e, e.Data.GetDataPresent(typeof(DragInfo)) ? e.Data.GetData(typeof(DragInfo)) as IDragInfo : null);

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = CreateDropInfo(sender, e);
            GetDropHandler((UIElement)sender).DragOver(dropInfo);
            UpdateAdorner(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var dropInfo = CreateDropInfo(sender, e);
            var handler = GetDropHandler((UIElement)sender);
            handler.DragOver(dropInfo);
            handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void UpdateAdorner(IDropInfo dropInfo)
        {
            var element = dropInfo.VisualTargetItem ?? dropInfo.VisualTarget;
            if (dropInfo.DropTargetAdorner == null || element == null)
            {
                RemoveAdorner();
                return;
            }
            if (_adorner != null && _adorner.GetType() == dropInfo.DropTargetAdorner && _adorner.AdornedElement == element)
            {
                _adorner.DropInfo = dropInfo;
                _adorner.InvalidateVisual();
                return;
            }
            RemoveAdorner();
            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null) return;
            _adorner = (DropTargetAdorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, element, dropInfo);
            layer.Add(_adorner);
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }
    }
}
