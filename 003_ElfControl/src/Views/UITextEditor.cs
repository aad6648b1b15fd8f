using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ElfControl.Views
{
    /// <summary>
    /// Code editor that picks its highlighting by language name and reports edits as a
    /// TextBox-style TextChanged.
    /// </summary>
    public class UITextEditor : TextEditor
    {
        public new event TextChangedEventHandler TextChanged;

        public UITextEditor()
        {
            base.TextChanged += (s, e) => TextChanged?.Invoke(this, new TextChangedEventArgs(TextBoxBase.TextChangedEvent, UndoAction.None));
        }

        public string CodeLanguage
        {
            get => SyntaxHighlighting?.Name;
            set => SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(value);
        }
    }
}
