/*
 * Code-behind for a WPF user control whose constructor does nothing beyond building its
 * XAML-defined content through InitializeComponent.
 */
using AViewer.Entitys;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace AViewer.Component
{
    /// <summary>
    /// FileManger.xaml 的交互逻辑
    /// </summary>
    public partial class FileManger : UserControl
    {
        public FileManger()
        {
            InitializeComponent();
        }
    }
}
