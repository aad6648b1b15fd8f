/*
 * Maps the selected tab index to a hint string. Index 1 gives the script hint, 2 the log-clearing
 * hint, and null or any other index the device-grouping hint. A non-int value throws on the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElfControl.Converters;

public class TabControlTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var index = 0;
        if (value != null)
        {
            index = (int)value;
        }

        return index switch
        {
            1 => "提示：双击选择脚本或配置脚本，勾选设备拖拽进预案可拷贝配置",
            2 => "提示：右键可清空日志",
            _ => "提示：设备可拖拽进分组，分组支持拖拽排序"
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
