using System.Windows;

namespace AViewer.Views
{
    /// <summary>
    /// BulletinBoard.xaml 的交互逻辑
    /// </summary>
    public partial class BulletinBoard : Window
    {
        /// <summary>
        /// Borderless window; the close button and countdown are drawn in XAML.
        /// </summary>
        public BulletinBoard()
        {
            InitializeComponent();
        }
    }
}
