/*
 * Code-behind for UCAbout that fills TextContact from RuntimeData.SoftInfo.Contact.
 */
namespace ElfControl.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms;
    using ElfControl.Entitys;
    using ElfControl.Extensions;

    /// <summary>
    /// UCAbout.xaml 的交互逻辑
    /// </summary>
    public partial class UCAbout : System.Windows.Controls.UserControl
    {
        public UCAbout()
        {
            InitializeComponent();

            // The contact is read once, at construction, so later changes to it are not shown.
            this.TextContact.Text = RuntimeData.SoftInfo.Contact;
        }
    }
}
