using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service.Data;
using System.Windows;

namespace AViewer.Views
{
    /// <summary>
    /// AboutApp.xaml 的交互逻辑
    /// </summary>
    public partial class AboutApp : Window
    {
        /// <summary>
        /// Layout only; title, texts and links are set elsewhere.
        /// </summary>
        public AboutApp()
        {
            InitializeComponent();
        }
    }
}
