using System;
using System.Windows;
using System.Windows.Documents;

namespace ElfControl.Controls.DragDrop
{
    /// <summary>
    /// Attaches an IDropTarget to an element: each DragOver/Drop is turned into a DropInfo for the
    /// handler, whose Effects and DropTargetAdorner are then applied.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null, OnDropHandlerChanged));

        private static DropTargetAdorner _adorner;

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
