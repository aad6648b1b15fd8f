// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack is not served on this
// machine). CommonOpenFileDialog is carried out with WPF's Microsoft.Win32.OpenFolderDialog (the
// program only picks folders). Only the members the program uses.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool Multiselect { get; set; }
        public bool IsFolderPicker { get; set; }

        /// <summary>The chosen folder; empty before an Ok result.</summary>
        public string FileName { get; private set; } = string.Empty;

        public CommonFileDialogResult ShowDialog()
        {
            var d = new OpenFolderDialog { Title = Title, Multiselect = Multiselect };
            var ok = d.ShowDialog();
            if (ok == true) FileName = d.FolderName;
            return ok == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
