/*
 * Batch-exports chosen Revit files to Navisworks NWC, keeping all state in static fields shared
 * with the window and its view model. Execute resets the report, counters and file lists, prepares
 * open and export options, and shows the window modally; it must run first because CreateNwcLocal
 * relies on app, window and the options it sets. The view model stores the target folder in
 * FolderToExport and its button calls CreateNwcLocal, which lets the user pick files, then opens,
 * exports and closes each one in turn and finally shows the report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Concept.TORROREX.Command;

namespace Concept.ExportNWC
{
    [TransactionAttribute(TransactionMode.Manual)]

    class ExportNwcCmd : IExternalCommand
    {

        public static StringBuilder Log = new StringBuilder();
        /// <summary>
        /// Substring searched for in 3D view names to pick the export view.
        /// </summary>
        public static string ViewName = "ELVORIA_Валидация";
        public static string FolderToExport = "";
        /// <summary>
        /// Points at the active document after Execute, then at each file opened during the batch.
        /// </summary>
        public static Document Doc;
        public static UIApplication Uiapp;
        public static Autodesk.Revit.ApplicationServices.Application app;
        public static OpenOptions Opt = new OpenOptions();
        public static NavisworksExportOptions NwExOpt = new NavisworksExportOptions();
        public static int Good = 0;
        public static int Bad = 0;
        public static List<string> FileNames = new List<string>();
        public static List<string> SafeFileNames = new List<string>();

        public static ExportNwcWnd window;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Uiapp = commandData.Application;
            app = Uiapp.Application;
            Doc = uidoc.Document;
            Log = new StringBuilder();
            window = new ExportNwcWnd();
            Good = 0;
            Bad = 0;
            FileNames.Clear();
            SafeFileNames.Clear();
            SetDefaultOpenOptions();
            SetNwcExportOptions();
            // Blocks until the window closes; the batch closes it itself after the last file.
            window.ShowDialog();
            return Result.Succeeded;
        }

        public static void CreateNwcLocal()
        {
            SelectAndCreateNwcLocal();
            Log.AppendLine(string.Format("Количество выгруженных моделей:{0}", Good));
            Log.AppendLine(string.Format("Количество НЕвыгруженных моделей:{0}", Bad));
            System.Windows.Forms.MessageBox.Show(Log.ToString(), "Отчет");
        }

        private static void SelectAndCreateNwcLocal()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "rvt files (*.rvt)|*.rvt|All files (*.*)|*.*";
            // The dialog result is ignored; on cancel FileNames is empty, the loop is skipped and
            // the report shows zero for both counts.
            dlg.ShowDialog();
            FileNames = dlg.FileNames.ToList();
            SafeFileNames = dlg.SafeFileNames.ToList();
            for (var i = 0; i < FileNames.Count; i++)
            {
                string result = "Не выгружен";
                string viewName = "НЕТ 3Д ВИДА";
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                var serverpath = ModelPathUtils.ConvertUserVisiblePathToModelPath(dlg.FileNames[i]);
                Doc = app.OpenDocumentFile(serverpath, Opt);
                List<View3D> views = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Views)
                    .WhereElementIsNotElementType().Where(it => it is View3D).Cast<View3D>().Where(it => !it.IsTemplate).ToList();
                // Example: with views "{3D}" and "ELVORIA_Валидация_план" the second is chosen;
                // with no name match the first view in collector order is used.
                View3D view = views.Where(it => it.Name.Contains(ViewName)).FirstOrDefault();
                if (views.Count != 0)
                {
                    if (view != null)
                    {
                        // NwExOpt is static and shared by all files, so its view id is overwritten
                        // for each file before export.
                        NwExOpt.ExportScope = NavisworksExportScope.View;
                        NwExOpt.ViewId = view.Id;
                    }
                    else
                    {
                        view = views.FirstOrDefault();
                        NwExOpt.ExportScope = NavisworksExportScope.View;
                        NwExOpt.ViewId = view.Id;
                    }
                }
                // When the file has no 3D views, view stays null and view.Name throws. The file
                // then counts as Bad and keeps the default view text; it is closed either way.
                try
                {
                    viewName = view.Name;
                    // The NWC file is named after the document title and written to
                    // FolderToExport.
                    Doc.Export(FolderToExport, Doc.Title, NwExOpt);
                    Good = Good + 1;
                    result = "Выгружен";
                }
                catch (Exception)
                {
                    Bad = Bad + 1;
                }
                finally
                {
                    // Closing without saving leaves the source file untouched, whether or not the
                    // export succeeded.
                    Doc.Close(false);
                }
                stopWatch.Stop();

                Log.AppendLine(SafeFileNames[i]);
                Log.AppendLine("Результат: " + result);
                Log.AppendLine("Вид: " + viewName);
                // Integer division truncates: 2500 ms is logged as 2 seconds.
                Log.AppendLine(string.Format("Время:{0} c.", stopWatch.ElapsedMilliseconds / 1000));
                Log.AppendLine("");
            }
            window.Close();
        }

        private void SetNwcExportOptions()
        {
            NwExOpt = new NavisworksExportOptions();
            NwExOpt.ExportRoomGeometry = false;
            NwExOpt.Coordinates = NavisworksCoordinates.Shared;
            NwExOpt.ExportLinks = false;
            NwExOpt.ExportParts = true;
        }

        private void SetDefaultOpenOptions()
        {
            // Opened files are detached from their central model while keeping worksets, and the
            // local-by-other-user check is skipped.
            Opt.DetachFromCentralOption = DetachFromCentralOption.DetachAndPreserveWorksets;
            Opt.AllowOpeningLocalByWrongUser = true;
        }
    }
}
