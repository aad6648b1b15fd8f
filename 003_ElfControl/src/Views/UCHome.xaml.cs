/*
 * Builds the home view inside a WatchHelper scope labelled "Home", then binds a new
 * UCHomeViewModel.
 */
using System.Windows.Controls;
using GalvaTro.Util;
using ElfControl.ViewModels;

namespace ElfControl.Views;

public partial class UCHome : UserControl
{
    public UCHome()
    {
        using (WatchHelper.BeginWatch(this, "Home"))
        {
            InitializeComponent();
            DataContext = new UCHomeViewModel();
        }
    }
}
