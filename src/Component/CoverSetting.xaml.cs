/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using AViewer.DAL;
using AViewer.Entitys;
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Component
{
    /// <summary>
    /// CoverSetting.xaml 的交互逻辑
    /// </summary>
    public partial class CoverSetting : UserControl
    {
        public CoverSetting()
        {
            InitializeComponent();
        }
    }
}
