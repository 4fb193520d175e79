/*
 * Code-behind for a WPF user control that only initializes its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Component
{
    /// <summary>
    /// Pagination.xaml 的交互逻辑
    /// </summary>
    public partial class Pagination : UserControl
    {
        public Pagination()
        {
            InitializeComponent();
        }
    }
}
