/*
 * Code-behind for a WPF user control whose constructor only builds the XAML-defined visual tree
 * through InitializeComponent, nothing else.
 */
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows.Interop;
using UserControl = System.Windows.Controls.UserControl;

namespace AViewer.Component
{
    /// <summary>
    /// RecentFileThum.xaml 的交互逻辑
    /// </summary>
    public partial class RecentFileThum : UserControl
    {
        public RecentFileThum()
        {
            InitializeComponent();
        }
    }
}
