using System.Windows;
using System.Windows.Controls;

namespace AViewer.Views
{
  /// <summary>
  /// Interaction logic for ProgressDialog.xaml
  /// </summary>
  public partial class ProgressDialog : Window
  {
    /// <summary>
    /// Builds the progress dialog from ProgressDialog.xaml; both bars run from 0 to 100.
    /// </summary>
    public ProgressDialog()
    {
      InitializeComponent();
    }
  }
}
