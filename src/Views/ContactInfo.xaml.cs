using AViewer.Views.Model;
using System.Windows;

namespace AViewer.Views
{
    /// <summary>
    /// ContactInfo.xaml 的交互逻辑
    /// </summary>
    public partial class ContactInfo : Window
    {
        /// <summary>
        /// Layout only; inputs are read from outside.
        /// </summary>
        public ContactInfo()
        {
            InitializeComponent();
        }
    }
}
