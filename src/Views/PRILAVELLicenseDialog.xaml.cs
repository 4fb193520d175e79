using System.Windows;

namespace AViewer.Views
{
    /// <summary>
    /// PRILAVELLicenseDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PRILAVELLicenseDialog : Window
    {
        /// <summary>
        /// Layout only; texts and images are filled from outside.
        /// </summary>
        public PRILAVELLicenseDialog()
        {
            InitializeComponent();
        }
    }
}
