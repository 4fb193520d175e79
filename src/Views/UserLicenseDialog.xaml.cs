/*
 * Code-behind for the UserLicenseDialog window; its constructor only builds the controls declared
 * in the XAML.
 */
using AViewer.Entitys;
using System.Media;
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Views
{
    /// <summary>
    /// UserLicenseDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UserLicenseDialog : Window
    {
        public UserLicenseDialog()
        {
            InitializeComponent();
        }
    }
}
