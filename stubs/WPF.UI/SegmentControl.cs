// Stand-in for ZdfFlatUI's SegmentControl (ZdfFlatUI is not served): a row of exclusive segments.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace ZdfFlatUI
{
    /// <summary>
    /// Row of mutually exclusive segments (a single-selection list laid out horizontally).
    /// SelectedIndex and SelectionChanged are those of the list.
    /// </summary>
    public class SegmentControl : ListBox
    {
        public SegmentControl()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
            SelectionMode = SelectionMode.Single;
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
            ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;

        protected override DependencyObject GetContainerForItemOverride() => new SegmentItem();

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // SelectedIndex may be set (in code) before its segment is added; apply it once the
            // segment exists.
            if (SelectedIndex < 0 && ReadLocalValue(SelectedIndexProperty) is int index && index >= 0 && index < Items.Count)
            {
                SelectedIndex = index;
            }
        }
    }

    /// <summary>One segment of a <see cref="SegmentControl"/>.</summary>
    public class SegmentItem : ListBoxItem
    {
        public SegmentItem()
        {
            Padding = new Thickness(10, 4, 10, 4);
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
