/*
 * Keeps the debug log view scrolled to its newest text: each time the title text box's content
 * changes, the handler moves its caret view to the end.
 */
using System.Windows;
using System.Windows.Controls;
using ZdfFlatUI;

namespace ElfControl.Views
{
    /// <summary>
    /// UCDebugLog.xaml 的交互逻辑
    /// </summary>
    public partial class UCDebugLog
    {
        public UCDebugLog()
        {
            InitializeComponent();
        }

        //这个方法是部分用来在文本框TextBox发生改变的时候处理事件
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TitleTextBox)sender;
            tb.ScrollToEnd();
        }
    }
}
