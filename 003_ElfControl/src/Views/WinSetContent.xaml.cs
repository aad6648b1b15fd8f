using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 设置窗口内容
/// </summary>
public partial class WinSetContent : ZWindow
{
    public WinSetContent(string title, string content = "")
    {
        InitializeComponent();
        Title = title;
        Txt.Text = content;
    }

    public string TextContent { get; private set; }

    private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // TextContent is set only on OK and stays null if the window is closed any other way.
        this.TextContent = Txt.Text;
        DialogResult = true;
    }
}
