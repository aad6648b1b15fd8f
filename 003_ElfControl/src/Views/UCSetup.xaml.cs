namespace ElfControl.Views
{
    /// <summary>
    /// 设置
    /// </summary>
    public partial class UCSetup
    {
        public UCSetup()
        {
            InitializeComponent();
        }
    }
}
