using System.Windows;

namespace AViewer.Views
{
  /// <summary>
  /// Interaction logic for Notice.xaml
  /// </summary>
  public partial class Notice : Window
  {
    /// <summary>
    /// Builds the notice dialog from Notice.xaml; the title, message and icon stay empty until set.
    /// </summary>
    public Notice()
    {
      InitializeComponent();
    }
  }
}
