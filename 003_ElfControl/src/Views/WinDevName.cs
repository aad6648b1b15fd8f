using ElfControl.Entitys;
using ElfControl.Providers;

namespace ElfControl.Views;

/// <summary>
/// 修改设备名称：确定后保存到设备列表
/// </summary>
public class WinDevName : WinSetContent
{
    public WinDevName(ElfInfo elfInfo) : base("设备名称", elfInfo.DevName)
    {
        Closed += (s, e) =>
        {
            if (DialogResult != true || string.IsNullOrWhiteSpace(TextContent)) return;
            elfInfo.DevName = TextContent.Trim();
            ElfInfoProvider.Instance.Update(elfInfo);
        };
    }
}
