/*
 * Code-behind that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElfControl.Views;

public partial class UCToolUsbDeb : UserControl
{
    public UCToolUsbDeb()
    {
        InitializeComponent();
    }
}
