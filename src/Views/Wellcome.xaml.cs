/*
 * Code-behind for the Wellcome window; the constructor only builds the controls declared in the
 * XAML and adds no state.
 */
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service;
using AViewer.Service.Data;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using AViewer.Views.Model;

namespace AViewer.Views
{
    /// <summary>
    /// Wellcome.xaml 的交互逻辑
    /// </summary>
    public partial class Wellcome : Window
    {
        public Wellcome()
        {
            // Named XAML controls are null until this call returns, so any code that uses them has
            // to run after it.
            InitializeComponent();
        }
    }
}
