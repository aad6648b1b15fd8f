/*
 * Window that shows a given code string in an editor control with a title and a language, Lua by
 * default.
 */
using ICSharpCode.AvalonEdit.Document;

namespace ElfControl.Views;

/// <summary>
/// WinCode.xaml 的交互逻辑
/// </summary>
public partial class WinCode
{
    public WinCode(string title, string code, string language = "Lua")
    {
        InitializeComponent();
        Title = title;
        TxtCode.Document = new TextDocument(code);
        TxtCode.CodeLanguage = language;
    }
}
