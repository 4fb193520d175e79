using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Printing;

namespace AViewer.Views
{
  /// <summary>
  /// Interaction logic for Settings.xaml
  /// </summary>
  public partial class Settings : Window
  {
    /// <summary>
    /// Only builds the controls from Settings.xaml; no handlers are wired here, so the buttons and
    /// fields do nothing until code is attached.
    /// </summary>
    public Settings()
    {
      InitializeComponent();
    }
  }
}
