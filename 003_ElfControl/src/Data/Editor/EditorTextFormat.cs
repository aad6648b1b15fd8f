/*
 * Cancels adding the HTML format when data is being set on a copy from an AvalonEdit TextEditor,
 * so only the other formats remain.
 */
using ICSharpCode.AvalonEdit;
using System.Windows;

namespace ElfControl.Data.Editor
{
    class EditorTextFormat
    {
        public static void onTextViewSettingDataHandler(object sender, DataObjectSettingDataEventArgs e)
        {
            TextEditor view = sender as TextEditor;
            if (view != null && e.Format == DataFormats.Html)
                e.CancelCommand();
        }
    }
}
