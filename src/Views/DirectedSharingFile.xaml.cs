using System.Net.NetworkInformation;

using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using AViewer.Model;
using Syncfusion.Pdf.Interactive;
using Microsoft.Win32;
using Syncfusion.Pdf;
using Newtonsoft.Json;
using Syncfusion.Windows.Shared;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Security;
using AViewer.Component;

using Syncfusion.Windows.PdfViewer;
using AViewer.Services;

namespace AViewer.Views
{
  /// <summary>
  /// Interaction logic for DirectedSharingFile.xaml
  /// </summary>
  public partial class DirectedSharingFile : Window
  {
    /// <summary>
    /// Builds the sharing wizard from DirectedSharingFile.xaml. Only page 0 starts visible; pages 1
    /// to 3 are collapsed, and nothing here switches between them.
    /// </summary>
    public DirectedSharingFile()
    {
      InitializeComponent();
    }
  }
}
