/*
 * Holds one clash row and the named group that collects such rows for display. Identity fields are
 * plain auto-properties, while Status and Comment raise PropertyChanged and then SaveRequested
 * whenever their value really changes, so a listener can save edits as the user makes them. Each
 * group owns one ObservableCollection of items, created in its constructor and never replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Concept.ClashesManager.Model
{
    /// <summary>Одна строка конфликта.</summary>
    public class ClashItem : INotifyPropertyChanged
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string File1 { get; set; }
        public string File2 { get; set; }
        public string Date { get; set; }
        public int ElementId1 { get; set; }
        public string Doc1 { get; set; }
        public int ElementId2 { get; set; }
        public string Doc2 { get; set; }
        /// <summary>
        /// New rows start as "Активно"; assigning an equal string raises no events.
        /// </summary>
        private string _status = "Активно";
        public string Status
        {
            get => _status;
            set { if (_status != value) { _status = value; OnChanged(); } }
        }

        private string _comment = string.Empty;
        public string Comment
        {
            get => _comment;
            set { if (_comment != value) { _comment = value; OnChanged(); } }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged([CallerMemberName] string prop = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
            // Runs after PropertyChanged on each real change; values set in an object initializer
            // raise it while no handler can be attached yet.
            SaveRequested?.Invoke(this, System.EventArgs.Empty);   // <- запрос на сохранение
        }
        public event System.EventHandler SaveRequested;
    }

    /// <summary>Группа коллизий: документ / набор.</summary>
    public class ClashGroup
    {
        public string ReportDate { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// Get-only, so callers add or remove rows but cannot swap the collection a view is bound
        /// to.
        /// </summary>
        public ObservableCollection<ClashItem> Items { get; }

        public ClashGroup(string name)
        {
            Name = name; Items = new ObservableCollection<ClashItem>();
        }
        public override string ToString() => Name;
    }
}
