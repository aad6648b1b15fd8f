/*
 * Fixes the generic RadioCheckedConvert to ViewSize so that XAML can use it by a plain type name.
 */
using GalvaTro.Wpf.Util.Converters;
using ElfControl.Entitys;

namespace ElfControl.Converters;

public class ViewSizeCheckedConvert : RadioCheckedConvert<ViewSize>
{
}
