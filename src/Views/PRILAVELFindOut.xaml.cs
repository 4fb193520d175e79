using System.Windows;

namespace AViewer.Views
{
    /// <summary>
    /// PRILAVELFindOut.xaml 的交互逻辑
    /// </summary>
    public partial class PRILAVELFindOut : Window
    {
        /// <summary>
        /// Layout only; all fields are filled from outside.
        /// </summary>
        public PRILAVELFindOut()
        {
            InitializeComponent();
        }
    }
}
