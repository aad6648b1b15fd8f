/*
 * Editor for a named text that marks the title with an asterisk on any change. On closing with
 * text that differs from the original, it asks whether to save to the device and sets DialogResult
 * true on Yes.
 */
using System.ComponentModel;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// WinTextEditor.xaml 的交互逻辑
/// </summary>
public partial class WinTextEditor
{
    private readonly string _name;
    private readonly string _content;

    public WinTextEditor(string name, string content)
    {
        InitializeComponent();
        _name = name;
        _content = content;
        Title = name;
        Txt.Text = content;
        Txt.TextChanged += Txt_TextChanged;
        Closing += WinTextEditor_Closing;
    }

    private void WinTextEditor_Closing(object sender, CancelEventArgs e)
    {
        // Text edited back to the original skips the prompt, even though the title still shows the
        // asterisk.
        if (_content!=Txt.Text)
        {
            if (ZMessageBox.Show("是否保存文档至设备？", "提示",
                    System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                DialogResult = true;
            }
        }
    }

    private void Txt_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        Title =_name + @" *";
    }
}
