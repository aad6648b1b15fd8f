/*
 * Loads a release-notes text file from a relative path at runtime, skipping this in the designer.
 * Its text is reformatted so that entries separated by semicolons each start on their own indented
 * line.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using GalvaTro.Wpf.Util.Extensions;

namespace ElfControl.Views
{
    /// <summary>
    /// UCUpdateLog.xaml 的交互逻辑
    /// </summary>
    public partial class UCUpdateLog
    {
        public UCUpdateLog()
        {
            InitializeComponent();
            if (this.IsInDesignMode()) return;
            if (File.Exists("更新说明.txt"))
            {
                // Both full-width and ASCII semicolons become a full-width one plus a newline and
                // indent; a newline followed by a bullet dot in the source is then removed.
                Txt.Text = File.ReadAllText("更新说明.txt", Encoding.UTF8).Replace("；", "；" + Environment.NewLine + "          ")
                    .Replace(";", "；" + Environment.NewLine + "          ").Replace(Environment.NewLine + "·", "");
            }
        }
    }
}
