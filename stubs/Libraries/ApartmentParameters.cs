// Stand-in for the outside library ApartmentParameters: the page's active document, its TaskDialog helpers and its
// progress window (a small WPF window with a label and a progress bar).
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ApartmentParameters
{
    public class ApartMainPage
    {
        public static Document _doc;
    }

    public static class Common
    {
        public static void TaskDialogErr(string title, string text) =>
            new TaskDialog(title) { MainInstruction = text, MainIcon = TaskDialogIcon.TaskDialogIconWarning }.Show();

        public static void TaskDialogOk(string title, string text) =>
            new TaskDialog(title) { MainInstruction = text, MainIcon = TaskDialogIcon.TaskDialogIconInformation }.Show();
    }
}

namespace ApartmentParameters.Windows
{
    public class ProgressWindow : Window
    {
        private readonly Label _label = new Label();
        private readonly ProgressBar _bar = new ProgressBar { Height = 20 };

        public ProgressWindow(string label, int max)
        {
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new StackPanel { Margin = new Thickness(10), Children = { _label, _bar } };
            SetLabel(label);
            SetMaxProgress(max);
        }

        public void SetLabel(string text) { _label.Content = text; Title = text; }
        public void SetMaxProgress(int max) => _bar.Maximum = max;
        public void ResetProgress() => _bar.Value = 0;
        public void UpdateProgress() => _bar.Value++;
        public void CloseForm() => Close();
    }
}
