using AViewer.Tools;
using AViewer.Views.Model;
using System.Windows;

namespace AViewer.Views
{
    /// <summary>
    /// RegisteUser.xaml 的交互逻辑
    /// </summary>
    public partial class RegisteUser : Window
    {
        /// <summary>
        /// Layout only; registration logic lives outside this window.
        /// </summary>
        public RegisteUser()
        {
            InitializeComponent();
        }
    }
}
