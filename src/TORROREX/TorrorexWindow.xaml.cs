using System.Windows;

namespace Concept.TORROREX
{
  /// <summary>
  /// Interaction logic for TorrorexWindow.xaml
  /// </summary>
  public partial class TorrorexWindow : Window
  {
    /// <summary>
    /// Neither this constructor nor the XAML sets DataContext, so the caller must assign the view
    /// model.
    /// </summary>
    public TorrorexWindow()
    {
      InitializeComponent();
    }
  }
}
