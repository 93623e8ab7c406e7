using Concept.ClashesManager.Model;
using Concept.TORROREX.Command;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Xml.Linq;

namespace Concept.ClashesManager.ViewModel
{
    /// <summary>
    /// View model behind MainWindow. Shows the groups of one report; choosing a clash isolates its
    /// pair, and every Status or Comment change is written back to the report file at once.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private readonly IIsolationService _isolation;

        public ObservableCollection<ClashGroup> Groups { get; } = new ObservableCollection<ClashGroup>();
        public ICommand OpenReportCommand { get; }

        private string _reportPath;
        public string ReportPath
        {
            get => _reportPath;
            private set { _reportPath = value; OnPropertyChanged(); }
        }

        private ClashGroup _selectedGroup;
        public ClashGroup SelectedGroup
        {
            get => _selectedGroup;
            set { _selectedGroup = value; OnPropertyChanged(); }
        }

        private ClashItem _selectedClash;
        /// <summary>
        /// Choosing a clash isolates its two elements; clearing the choice does nothing.
        /// </summary>
        public ClashItem SelectedClash
        {
            get => _selectedClash;
            set
            {
                _selectedClash = value;
                OnPropertyChanged();
                if (value != null)
                    _isolation.Isolate(value.ElementId1, value.Doc1, value.ElementId2, value.Doc2);
            }
        }

        public MainViewModel(IIsolationService isolation)
        {
            _isolation = isolation;
            OpenReportCommand = new RelayCommand(OpenReport);
        }

        /// <summary>
        /// Asks for a report file and loads it. The dialog is WPF, so this is the only member that
        /// needs it.
        /// </summary>
        private void OpenReport()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Отчёт о коллизиях (*.xml)|*.xml",
                Title = "Открыть отчёт"
            };
            if (dlg.ShowDialog() == true) Load(dlg.FileName);
        }

        /// <summary>
        /// Parses the report and shows its groups, the first one chosen. Each item saves itself to
        /// this file when its Status or Comment changes.
        /// </summary>
        public void Load(string path)
        {
            var groups = ReportParser.Parse(path);
            Groups.Clear();
            foreach (var g in groups)
            {
                foreach (var item in g.Items)
                    item.SaveRequested += (s, e) => SaveClash(path, item);
                Groups.Add(g);
            }
            ReportPath = path;
            SelectedGroup = Groups.FirstOrDefault();
        }

        /// <summary>
        /// Writes the item's Status and Comment as the status and comment attributes of its clash,
        /// found as ReportParser numbers them: across all tests, skipping clashes with fewer than two
        /// elements. Returns false and leaves the file untouched for the older format, whose status is
        /// not read back.
        /// </summary>
        public static bool SaveClash(string reportPath, ClashItem item)
        {
            var xdoc = XDocument.Load(reportPath, LoadOptions.PreserveWhitespace);
            if (xdoc.Descendants("clashtest").Any()) return false;

            var clash = xdoc.Descendants("test")
                            .SelectMany(t => t.Descendants("clash"))
                            .Where(c => c.Elements("element").Take(2).Count() == 2)
                            .ElementAtOrDefault(item.Index - 1);
            if (clash == null) return false;

            clash.SetAttributeValue("status", item.Status);
            clash.SetAttributeValue("comment", item.Comment);
            xdoc.Save(reportPath, SaveOptions.DisableFormatting);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string prop = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
    }
}
