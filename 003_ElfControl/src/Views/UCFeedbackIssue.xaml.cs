/*
 * Code-behind for UCFeedbackIssue that passes each file-upload event of the upload list to the
 * view model's FileUploadCommand.
 */
namespace ElfControl.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms;
    using ElfControl.ViewModels;

    /// <summary>
    /// UCFeedbackIssue.xaml 的交互逻辑
    /// </summary>
    public partial class UCFeedbackIssue : System.Windows.Controls.UserControl
    {
        public UCFeedbackIssue()
        {
            InitializeComponent();
        }

        /// <summary>
        /// NewValue goes to Execute unchanged, without calling CanExecute first.
        /// </summary>
        private void UploadListBox_OnFileUpload(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((UCFeedbackIssueViewModel)this.DataContext).FileUploadCommand.Execute(e.NewValue);
        }
    }
}
