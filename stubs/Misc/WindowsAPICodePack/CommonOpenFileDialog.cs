// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack is not served on this
// machine). CommonOpenFileDialog is carried out with WPF's Microsoft.Win32.OpenFileDialog, or
// OpenFolderDialog when IsFolderPicker is set. Only the members the program uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter() { }

        /// <param name="extensionList">Extensions split by ';' or ',', as "*.txt;*.log", ".txt,.log" or "txt".</param>
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            DisplayName = rawDisplayName;
            foreach (var ext in (extensionList ?? "").Split(';', ','))
            {
                var e = ext.Trim().TrimStart('*').TrimStart('.');
                if (e.Length > 0) Extensions.Add(e);
            }
        }

        public string DisplayName { get; set; }

        /// <summary>Extensions without "*." (for example "txt").</summary>
        public Collection<string> Extensions { get; } = new Collection<string>();

        /// <summary>When true the display name is followed by the patterns, as "Text (*.txt)".</summary>
        public bool ShowExtensions { get; set; } = true;

        internal string ToWpfFilter()
        {
            var patterns = Extensions.Count == 0 ? "*.*" : string.Join(";", Extensions.Select(e => "*." + e));
            var name = ShowExtensions ? $"{DisplayName} ({patterns.Replace(";", ", ")})" : DisplayName;
            return name + "|" + patterns;
        }
    }

    public class CommonOpenFileDialog : IDisposable
    {
        private List<string> _fileNames = new List<string>();

        public CommonOpenFileDialog() { }

        public CommonOpenFileDialog(string name) => Title = name;

        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public bool Multiselect { get; set; }
        public bool IsFolderPicker { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>The chosen file or folder; empty before an Ok result.</summary>
        public string FileName => _fileNames.FirstOrDefault() ?? string.Empty;

        public IEnumerable<string> FileNames => _fileNames;

        public CommonFileDialogResult ShowDialog() => ShowDialog(null);

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            bool? ok;
            if (IsFolderPicker)
            {
                var d = new OpenFolderDialog { Title = Title, Multiselect = Multiselect };
                if (!string.IsNullOrEmpty(InitialDirectory)) d.InitialDirectory = InitialDirectory;
                ok = ownerWindow == null ? d.ShowDialog() : d.ShowDialog(ownerWindow);
                if (ok == true) _fileNames = d.FolderNames.ToList();
            }
            else
            {
                var d = new OpenFileDialog { Title = Title, Multiselect = Multiselect };
                if (!string.IsNullOrEmpty(InitialDirectory)) d.InitialDirectory = InitialDirectory;
                if (Filters.Count > 0) d.Filter = string.Join("|", Filters.Select(f => f.ToWpfFilter()));
                ok = ownerWindow == null ? d.ShowDialog() : d.ShowDialog(ownerWindow);
                if (ok == true) _fileNames = d.FileNames.ToList();
            }
            return ok == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose() { }
    }
}
