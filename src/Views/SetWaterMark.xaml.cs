/*
 * Code-behind for the SetWaterMark window; the constructor only loads its XAML layout.
 */
using AViewer.Component;
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Views
{
    public partial class SetWaterMark : Window
    {
        public SetWaterMark()
        {
            InitializeComponent();
        }
    }
}
