/*
 * Shows a list of log items in a window owned by the Revit main window. The user can copy one
 * item's element ids to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.LOG
{
  /// <summary>
  /// Логика взаимодействия для LogView.xaml
  /// </summary>
  public partial class LogView : Window
  {
    public LogView(object itemsSource)
    {
      InitializeComponent();
      this.DataContext = itemsSource;

      // Setting the owner through the interop helper ties this WPF window to Revit's native main
      // window, so it stays above that window.
      var parent = Autodesk.Windows.ComponentManager.ApplicationWindow;
      var helper = new System.Windows.Interop.WindowInteropHelper(this);
      helper.Owner = parent;
    }

    private void CopyButton_Click(object sender, RoutedEventArgs e)
    {
      // Only rows that carry ids copy anything.
      if (sender is Button btn && btn.DataContext is LogItem item && item.ElementIds.Count > 0)
      {
        Clipboard.SetText(item.IdsString);
      }
    }
  }
}
