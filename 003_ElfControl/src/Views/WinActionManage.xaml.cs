namespace ElfControl.Views;

/// <summary>
/// 录制管理：已录制的动作列表
/// </summary>
public partial class WinActionManage
{
    public WinActionManage()
    {
        InitializeComponent();
    }
}
