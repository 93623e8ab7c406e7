/*
 * Opens a modeless window for writing a value into a project parameter chosen by name, and returns
 * as soon as the window is shown. The command gathers the project's parameter names from
 * ParamSetExecutor and wraps that executor in a handler and an external-event service. The names
 * and the service go into a view model bound as the window's DataContext. Writes happen later,
 * when the view model's command calls the service, and the service is disposed when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.CP_CA.Checking.SetParameterElementView.Command;
using Concept.Helpers;
using Concept.SetParameterElementView;
using Concept.SetParameterElementView.View;
using Concept.Views;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    public class CmdSetParameterToActiveView : IExternalCommand
    {
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            var uiapp = commandData.Application;
            var logName = "Инструменты Концепция_Записать параметр";
            Document doc = uiapp.ActiveUIDocument.Document;
            try
            {
                var exec = new ParamSetExecutor(uiapp);
                var allParams = exec.GetAllProjectParameters();
                var handler = new SetParamHandler(exec);
                var svc = new ExternalEventSetParamService(handler);
                var viewModel = new SetParameterToActiveViewModel(svc, allParams);
                var mainWin = new SetParameterActiveViewForm
                {
                    DataContext = viewModel
                };
                // Making Revit's main window the owner keeps the form above Revit and lets it
                // minimize along with Revit.
                new WindowInteropHelper(mainWin).Owner = Process.GetCurrentProcess().MainWindowHandle;
                // The form's external event is released when the form closes.
                mainWin.Closed += (s, e) => svc.Dispose();
                mainWin.Show();
                // Success is logged when the window opens, not when a value is written. A run
                // whose form is closed without writing still counts as succeeded.
                KLogger.SendLog(logName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception err)
            {
                var wnd = new LogWnd(err.Message);
                KLogger.SendLog(logName, doc, false);
                wnd.Show();
                return Result.Failed;
            }
        }
    }
    
    /// <summary>
    /// Holds the parameter name and value typed into the form, with the project's parameter names
    /// offered as suggestions.
    /// </summary>
    public class SetParameterToActiveViewModel : INotifyPropertyChanged
    {
        private readonly ISetParamService _svc;
        public RelayCommand SetParameter { get; }
        public ObservableCollection<string> ParameterSuggestions { get; }

        private string _parameterName;
        public string ParameterName
        {
            get => _parameterName;
            set
            {
                _parameterName = value;
                OnChanged();
                // Every edit of either field calls Raise on the command, so the command is told
                // about the change.
                SetParameter.Raise();
            }
        }

        private string _value;
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                OnChanged();
                SetParameter.Raise();
            }
        }

        public SetParameterToActiveViewModel(ISetParamService svc, IList<string> paramNames)
        {
            _svc = svc;
            ParameterSuggestions = new ObservableCollection<string>(paramNames);
            // A null, empty or whitespace name returns without calling the service. Value is
            // passed on as it is, even when it is null or empty.
            SetParameter = new RelayCommand(_ =>
            {
                if (string.IsNullOrWhiteSpace(ParameterName)) return;
                _svc.SetValueParam(ParameterName, Value);            
            }, null);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name. An edit of Value therefore raises
        /// PropertyChanged for "Value".
        /// </summary>
        private void OnChanged([CallerMemberName] string p = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));

    }
    
}
