/*
 * A WPF window built entirely from its XAML markup by the constructor.
 */
using System.Net.NetworkInformation;

using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using AViewer.Component;


namespace AViewer.Views
{
  /// <summary>
  /// Interaction logic for DirectedSharingFile.xaml
  /// </summary>
  public partial class DirectedSharingFile : Window
  {
    public DirectedSharingFile()
    {
      // Named controls exist only after this call returns.
      InitializeComponent();
    }
  }
}
