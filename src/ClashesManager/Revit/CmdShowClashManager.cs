/*
 * Opens the clash viewer as a modeless WPF window from a Revit command. The UI application feeds
 * an IsolateHandler, which is wrapped in an ExternalEventIsolationService and handed to the
 * MainViewModel bound to the window. The service lives as long as the window and is disposed when
 * it closes. Success or failure is reported through KLogger under one plugin name, and any
 * exception is shown in a LogWnd while the command returns Cancelled.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Concept.ClashesManager.Revit;
using Concept.ClashesManager.ViewModel;
using Concept.ClashesManager.View;
using System.Windows.Interop;
using System.Diagnostics;
using Concept.Helpers;
using Concept.Views;

namespace ClashesManager.Revit
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class CmdShowClashManager : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements)
        {
            string plugin_name = "ClashManager_ClashViewer";

            var doc = data.Application.ActiveUIDocument.Document;

            try
            {
                var isolateHandler = new IsolateHandler(data.Application);
                var isolationService = new ExternalEventIsolationService(isolateHandler);

                var vm = new MainViewModel(isolationService);
                var window = new MainWindow
                {
                    DataContext = vm
                };

                // Устанавливаем владельца окна как главное окно Revit
                var helper = new WindowInteropHelper(window);
                helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
                // The window's external event is released when the window closes.
                window.Closed += (s, e) => isolationService.Dispose();

                // Show returns at once, so the command reports success while the window stays open
                // and usable next to Revit.
                window.Show();

                KLogger.SendLog(plugin_name, doc, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                var logWindow = new LogWnd(ex.Message);
                KLogger.SendLog(plugin_name, doc, false);
                logWindow.Show();
                return Result.Cancelled;
            }
        }
    }
}
