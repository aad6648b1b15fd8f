using ElfControl.Entitys;
using ElfControl.Providers;

namespace ElfControl.Views;

/// <summary>
/// 修改设备别名：确定后保存，空白则清除别名
/// </summary>
public class WinDevAlias : WinSetContent
{
    public WinDevAlias(ElfInfo elfInfo) : base("设备别名", elfInfo.DevAlias)
    {
        Closed += (s, e) =>
        {
            if (DialogResult != true) return;
            elfInfo.DevAlias = string.IsNullOrWhiteSpace(TextContent) ? null : TextContent.Trim();
            ElfInfoProvider.Instance.Update(elfInfo);
        };
    }
}
