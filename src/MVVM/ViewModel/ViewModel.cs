/*
 * Exposes a pipe length to WPF binding, plus a command for applying it. Reading Length asks
 * RevitCommand.GetParameter each time. Setting it stores the value and raises PropertyChanged so
 * that bound controls read it again. SetParameterPipe hands out a RelayCommand whose action calls
 * RevitCommand.SetParameter.
 */
using Autodesk.Revit.DB;
using Concept.MVVM.Model;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB.Mechanical;
using System.ComponentModel;

namespace Concept.MVVM.ViewModel
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string length;

        public string Length
        {
            get { return RevitCommand.GetParameter(); }
            set
            {
                length = value;
                OnPropertyChanged("Length");
            }
        }
        private RelayCommand setParameterPipe;
        public RelayCommand SetParameterPipe
        {
            get
            {
                return setParameterPipe ??
                  new RelayCommand(obj =>
                  {
                      RevitCommand.SetParameter();
                  });
            }
        }

    }
}
