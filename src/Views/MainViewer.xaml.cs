using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using Syncfusion.Pdf.Parsing;
using System.Diagnostics.Contracts;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf;
using System.IO;

using Syncfusion.Windows.Controls.Input;
using AViewer.Component;
using AViewer.Model;
using Syncfusion.Pdf.Security;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices.ComTypes;
using Syncfusion.Pdf.Barcode;
using System.Runtime.CompilerServices;
using System.Windows.Shapes;
using System.Security.RightsManagement;
using System.Windows.Media.Effects;
using AViewer.Services;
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
    /// <summary>
    /// Builds the main window from MainViewer.xaml. The layout stacks several grids in the top row,
    /// so their order in the markup decides which one draws on top; no handlers are attached here.
    /// </summary>
    public MainViewer()
    {
      InitializeComponent();
    }
  }
}
