// Stand-in for ZdfFlatUI's UploadListBox (ZdfFlatUI is not served): a list box that takes
// dropped files.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZdfFlatUI
{
    /// <summary>Raises FileUpload with the dropped file paths (string[]) as NewValue.</summary>
    public class UploadListBox : ListBox
    {
        public static readonly RoutedEvent FileUploadEvent = EventManager.RegisterRoutedEvent(
            nameof(FileUpload), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UploadListBox));

        public event RoutedPropertyChangedEventHandler<object> FileUpload
        {
            add => AddHandler(FileUploadEvent, value);
            remove => RemoveHandler(FileUploadEvent, value);
        }

        public UploadListBox()
        {
            AllowDrop = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
                RaiseEvent(new RoutedPropertyChangedEventArgs<object>(null, files, FileUploadEvent));
        }
    }
}
