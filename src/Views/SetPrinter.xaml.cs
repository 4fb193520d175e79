/*
 * Code-behind for the SetPrinter window; its constructor only builds the controls declared in the
 * XAML and adds no handlers or state.
 */
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service;
using AViewer.Service.Data;
using AViewer.Views.Model;
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Views
{
    /// <summary>
    /// SetPrinter.xaml 的交互逻辑
    /// </summary>
    public partial class SetPrinter : Window
    {
        public SetPrinter()
        {
            InitializeComponent();
        }
    }
}
