/*
 * Code-behind for UCConfigPlan that attaches drop handlers as elements load. Each loaded group
 * item gets a ConfigItemDropHandler, and each loaded group a ConfigGroupDropHandler followed by a
 * refresh of the view model.
 */
using System.Windows.Controls;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Controls.DragDrop;

namespace ElfControl.Views
{
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Serilog;
    using ZdfFlatUI;
    using ElfControl.Data;
    using ElfControl.Entitys;
    using ElfControl.Extensions;
    using ElfControl.ViewModels;
    using Forms = System.Windows.Forms;
    using IWshRuntimeLibrary;

    /// <summary>
    /// UCConfigPlan.xaml 的交互逻辑
    /// </summary>
    public partial class UCConfigPlan : System.Windows.Controls.UserControl
    {

        public UCConfigPlan()
        {
            InitializeComponent();
        }


        #region 拖拽支持

        

        private void GroupItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            // This runs once for each item as it loads, so each item element gets its own handler
            // instance.
            ElfControl.Controls.DragDrop.DragDrop.SetDropHandler((UIElement)sender, new ConfigItemDropHandler());
        }

        private void Group_OnLoaded(object sender, RoutedEventArgs e)
        {
            // In the designer no handler is attached and DataContext is not cast.
            if (this.IsInDesignMode())
            {
                return;
            }

            // The refresh runs on every group load, so a view with three groups refreshes three
            // times.
            ElfControl.Controls.DragDrop.DragDrop.SetDropHandler((UIElement)sender, new ConfigGroupDropHandler());

            ((UCConfigPlanViewModel)this.DataContext).Refresh();
        }
        #endregion
    }
}
