using System.Windows;

namespace Concept.TORROREX
{
  /// <summary>
  /// Interaction logic for TorrorexWindow.xaml
  /// </summary>
  public partial class TorrorexWindow : Window
  {
    /// <summary>
    /// The view model is set here, so both callers (the command and the start-up) get a working
    /// window without assigning DataContext themselves.
    /// </summary>
    public TorrorexWindow()
    {
      InitializeComponent();
      DataContext = new TorrorexManagerViewModel();
    }
  }
}
