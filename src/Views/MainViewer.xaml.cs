/*
 * A WPF window whose constructor does nothing but build the controls declared in its XAML markup,
 * so its layout is defined by that markup.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Diagnostics.Contracts;
using System.IO;

using AViewer.Component;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Windows.Shapes;
using System.Security.RightsManagement;
using System.Windows.Media.Effects;
using System.Printing;
using Path = System.Windows.Shapes.Path;
using System.Management;

namespace AViewer.Views
{
  /// <summary>
  /// Interaction logic for MainViewer.xaml
  /// </summary>
  public partial class MainViewer : Window
  {
    public MainViewer()
    {
      // Any code that touches named controls must come after this call.
      InitializeComponent();
    }
  }
}
