/*
 * View model behind the export window: SavePathDir mirrors its value into
 * ExportNwcCmd.FolderToExport, and CreateLocal starts the batch export. Neither event is raised
 * here.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.ComponentModel;
using Concept.TORROREX.Command;

namespace Concept.ExportNWC
{
    public class ExportNwcVm : INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private string savePathDir;

        public string SavePathDir
        {
            get => savePathDir;
            set
            {
                savePathDir = value;
                // The export reads the static field when it runs, so the last folder set before
                // the button is pressed is used.
                ExportNwcCmd.FolderToExport = value;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private RelayCommand createLocal;

        public RelayCommand CreateLocal
        {

            get
            {
                // createLocal is never assigned, so each read of the property builds a new
                // command.
                return createLocal ?? new RelayCommand(() =>
                {
                    ExportNwcCmd.CreateNwcLocal();
                }, null);
            }
        }
    }
}
