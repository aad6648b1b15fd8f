/*
 * Lets the user save one of two embedded Lua byte resources to disk. Each button opens a save
 * dialog that defaults to the same file name, then writes its own resource to the chosen path.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ElfControl.Properties;
using Microsoft.Win32;

namespace ElfControl.Views
{
    /// <summary>
    /// UCLuaInterface.xaml 的交互逻辑
    /// </summary>
    public partial class UCLuaInterface
    {
        public UCLuaInterface()
        {
            InitializeComponent();
        }

        private void DownLuaTs_OnClick(object sender, RoutedEventArgs e)
        {
            var filepath = ChooseSaveFile("保存至", "zk.lua", ".lua");
            if (filepath is not null)
            {
                // File.WriteAllBytes replaces any existing file at that path; a cancelled dialog
                // yields null, so nothing is written.
                File.WriteAllBytes(filepath, Properties.Resources.zk_ts);
            }
        }

        private void DownLuaTe_OnClick(object sender, RoutedEventArgs e)
        {
            var filepath = ChooseSaveFile("保存至", "zk.lua", ".lua");
            if (filepath is not null)
            {
                File.WriteAllBytes(filepath, Properties.Resources.zk_te);
            }
        }

        //这边是对话框选择
        private static string? ChooseSaveFile(string? title, string fileName, string? defaultExt)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = title, FileName = fileName, DefaultExt = defaultExt, Filter = "lua|*.lua"
            };

            // ShowDialog returns a nullable bool; only true counts as a choice, and both false and
            // null return null.
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            return null;
        }
    }
}
