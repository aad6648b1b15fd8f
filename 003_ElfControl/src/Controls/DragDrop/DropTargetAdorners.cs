using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ElfControl.Controls.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(DropTargetHighlightAdorner);
        public static Type Insert => typeof(DropTargetInsertAdorner);
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected static readonly Pen Pen = new Pen(Brushes.Gray, 2);

        protected DropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo) : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }

        public IDropInfo DropInfo { get; set; }
    }

    /// <summary>Frames the whole target.</summary>
    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, IDropInfo dropInfo) : base(adornedElement, dropInfo) { }

        protected override void OnRender(DrawingContext dc) => dc.DrawRectangle(null, Pen, new Rect(AdornedElement.RenderSize));
    }

    /// <summary>Draws a line above the target, or below it when the drop goes after the target item.</summary>
    public class DropTargetInsertAdorner : DropTargetAdorner
    {
        public DropTargetInsertAdorner(UIElement adornedElement, IDropInfo dropInfo) : base(adornedElement, dropInfo) { }

        protected override void OnRender(DrawingContext dc)
        {
            var size = AdornedElement.RenderSize;
            double y = DropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) ? size.Height : 0;
            dc.DrawLine(Pen, new Point(0, y), new Point(size.Width, y));
        }
    }
}
