/*
 * Code-behind for UCAI that passes the toggle button's checked state to UCAIViewModel.OpenServer
 * on every click.
 */
namespace ElfControl.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using ElfControl.ViewModels;
    using ZdfFlatUI;

    /// <summary>
    /// UCAI.xaml 的交互逻辑
    /// </summary>
    public partial class UCAI : System.Windows.Controls.UserControl
    {
        public UCAI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null IsChecked is passed as false, and DataContext must be a UCAIViewModel or the cast
        /// throws.
        /// </summary>
        private void FlatToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ((UCAIViewModel)this.DataContext).OpenServer(((FlatToggleButton)sender).IsChecked.GetValueOrDefault());
        }
    }
}
