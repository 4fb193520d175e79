/*
 * A WPF window whose constructor only loads the controls declared in its XAML markup.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using AViewer.Component;

namespace AViewer.Views
{
  /// <summary>
  /// ContactManager.xaml 的互動邏輯
  /// </summary>
  public partial class ContactManager : Window
  {

    public ContactManager()
    {
      InitializeComponent();
    }
  }
}
