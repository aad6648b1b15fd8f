/*
 * Code-behind for UCBottom whose constructor runs InitializeComponent inside a
 * WatchHelper.BeginWatch scope that is disposed when it returns.
 */
namespace ElfControl.Views
{
    using System.Management;
    using GalvaTro.Util;

    /// <summary>
    /// UCBottom.xaml 的交互逻辑
    /// </summary>
    public partial class UCBottom : System.Windows.Controls.UserControl
    {
        public UCBottom()
        {
            using (WatchHelper.BeginWatch(this, nameof(UCBottom)))
            {
                InitializeComponent();
            }
        }
    }
}
