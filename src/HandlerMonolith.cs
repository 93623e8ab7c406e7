/*
 * Checks that structural elements of a Revit document lie in one user workset. The command
 * collects floors and walls whose names contain a fragment, plus every structural column, framing
 * member and foundation, into a static list. It then opens a workset window tied to an external
 * event. Run compares each element's workset with a reference workset: the one selected in the
 * window, or, in silent mode, one found by name keywords. It then logs the result or offers to
 * isolate the elements that don't match. Static fields carry the list, window and parameters
 * between Execute, the handler and Run, so Execute must run before Run.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.CP_CA.Checking.Monolith;
using Concept.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Concept
{
    /// <summary>
    /// When the window raises the external event, Revit calls Execute here, which passes the values
    /// last stored by SetParams on to Run.
    /// </summary>
    public class HandlerMonolith : IExternalEventHandler
    {
        /// <summary>
        /// Static because Revit creates the handler through the external event and it receives no
        /// constructor arguments; values set by SetParams are read later in Execute.
        /// </summary>
        private static bool StSilenceMode;
        private static LOG.LogService StLog;
        private static bool StCorrect;

        public void Execute(UIApplication app)
        {
            // StCorrect is passed by reference, so a result set by Run stays in the static field
            // and does not reach the command instance that supplied it.
            CmdMonolith.Run(app, StSilenceMode, StLog, ref StCorrect);
        }

        public string GetName()
        {
            return "Show monolith elem without workset";
        }

        /// <summary>
        /// Stores the silence flag, the log and the result flag for the next Execute, so a handler
        /// raised during a silent run writes into the caller's log.
        /// </summary>
        public static void SetParams(bool SilenceMode, LOG.LogService Log, bool Correct)
        {
            StSilenceMode = SilenceMode;
            StLog = Log;
            StCorrect = Correct;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class CmdMonolith : CmdBaseClass, IExternalCommand
    {
        /// <summary>
        /// Static so that Run, called later from the handler, sees the elements from the last
        /// Execute. It is cleared on each Execute so repeated runs don't accumulate elements.
        /// </summary>
        private static readonly List<Element> monolithElems = new List<Element>();
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            UIApplication uiapp = commandData.Application;
            Document doc = uidoc.Document;
            View activeView = doc.ActiveView;
            // Starts as failed, and only a silent run with no elements outside the workset sets it
            // to true.
            Correct = false;
            Description = $"Монолитные конструкции смоделированы в отдельном файле, либо выведены в отдельный рабочий набор";

            string logName = "Чек-лист BIM_Монолитные конструкции";

            monolithElems.Clear();

            try
            {
                // Floors and walls are matched on their lower-cased element name, and walls whose
                // names also contain "отделк" are left out. Columns, framing and foundations are
                // taken whole.
                var monolithElemsInView = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors).
                    WhereElementIsNotElementType().Where(it => it.Name.ToLower().Contains("монолит")).ToList();
                var monolithWallsInView = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).
                    WhereElementIsNotElementType().Where(it => it.Name.ToLower().Contains("монолит")).Where(it => !it.Name.ToLower().Contains("отделк")).ToList();
                var monolithColumnsInView = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralColumns).
                    WhereElementIsNotElementType().ToList();
                var monolithFramingInView = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralFraming).
                    WhereElementIsNotElementType().ToList();
                var monolithFoundationInView = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralFoundation).
                    WhereElementIsNotElementType().ToList();
                // Only user worksets are listed, so system worksets never appear in the window or
                // in the silent name matching.
                var allWorksets = new FilteredWorksetCollector(doc).Where(it => it.Kind == WorksetKind.UserWorkset).ToList();


                monolithElemsInView.ForEach(it => monolithElems.Add(it));
                monolithWallsInView.ForEach(it => monolithElems.Add(it));
                monolithColumnsInView.ForEach(it => monolithElems.Add(it));
                monolithFramingInView.ForEach(it => monolithElems.Add(it));
                monolithFoundationInView.ForEach(it => monolithElems.Add(it));


                // Создаем внешнее событие
                var exHandler = new HandlerMonolith();
                // Must come before the event is raised, because the handler reads only these
                // static values.
                HandlerMonolith.SetParams(SilenceMode, Log, Correct);
                ExternalEvent exEvent = ExternalEvent.Create(exHandler);

                // Открываем окно
                window = new MonolithWindow(allWorksets, exEvent, exHandler);

                // In silent mode the window is never shown: its check button handler is invoked
                // directly and Run is then called at once. A property cannot be passed by ref, so
                // Correct goes through a local copy and is written back afterwards.
                if (SilenceMode)
                {
                    window.checkButton_Click(window, new RoutedEventArgs());
                    bool correct = Correct;
                    CmdMonolith.Run(uiapp, SilenceMode, Log, ref correct);
                    Correct = correct;
                }
                else
                {
                    window.Show();
                }

               

                // Usage is reported only for interactive runs. Succeeded means the window opened
                // or the silent check finished, not that the check passed.
                if (!SilenceMode) Helpers.KLogger.SendLog(logName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {

                // Any exception during collection or window setup shows its message and is
                // reported as a failed run, unless silent mode is on.
                if (!SilenceMode)
                {
                    LogWnd LogWindow = new LogWnd(ex.Message);
                    Helpers.KLogger.SendLog(logName, doc, false);
                    LogWindow.Show();
                }
                    
                return Result.Failed;
            }
        }

        private static MonolithWindow window;
        private static Workset set;
        /// <summary>
        /// Picks the reference workset, gathers the ids of listed elements whose workset id differs
        /// from it, then reports the count.
        /// </summary>
        public static void Run(UIApplication uiapp, bool SilenceMode, LOG.LogService Log, ref bool Correct)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            View activeView = doc.ActiveView;
            // Workset names are matched in lower case against these fragments.
            List<string> wordsList = new List<string>() { "монолит", "конструктив", "kr", "кж", "бетон" };

            TaskDialog td = new TaskDialog("Монолитные элементы");
            var idlist = new List<ElementId>();
            if (!SilenceMode)
            {
                try
                {
                    // The selection is read from the window stored by Execute; "as" leaves set
                    // null when nothing is selected.
                    set = window.worksetsListBox.SelectedItem as Workset;
                }
                catch (NullReferenceException)
                {
                    MessageBox.Show("Не выбран ни один рабочий набор");
                }
            }
            else
            {
                var worksets = window.worksetsListBox.Items.Cast<Workset>().ToList();
                set = null;

                // Every workset is tested against every fragment. The break leaves only the
                // fragment loop, so if several worksets match, the last matching one in list order
                // is kept.
                foreach (var w in worksets)
                {
                    foreach (var word in wordsList)
                    {
                        if (w.Name.ToLower().Contains(word))
                        {
                            set = w;
                            break;
                        }

                    }
                }
            }
            try 
            {
                // A null set makes the first pass through this loop throw, and the catch below
                // turns that into a log entry or a message followed by an early return.
                foreach (var x in monolithElems)
                {
                    int setId = set.Id.IntegerValue;
                    int elemId = x.WorksetId.IntegerValue;
                    if (elemId != setId)
                    {
                        idlist.Add(x.Id);
                    }
                }
            }
            catch (NullReferenceException)
            {
                if (SilenceMode) 
                {
                    Log.Add($"Не найден ни один рабочий набор для KR");
                    return;
                }
 
                else
                {
                    MessageBox.Show("Не выбран ни один рабочий набор");
                    return;
                }

            }
         
            
           
            
            // The dialog is built before the branch but is shown only in interactive mode.
            td = Features.CreateTaskDialog("Монолитные элементы",
                    $"Количество монолитных элементов которые не принадлежат выбранному рабочему набору: {idlist.Count()}",
                    "", TaskDialogIcon.TaskDialogIconNone);
            if (idlist.Count() == 0)
            {
                if (SilenceMode) 
                {
                    Log.Add("Все ок");
                    // Correct is passed by reference, so the caller sees this value.
                    Correct = true;
                }


                else
                {
                    td.Show();
                }
            }
            else 
            {
                // In silent mode the misplaced ids go to the log and Correct keeps its incoming
                // value.
                if (SilenceMode)
                {
                    Log.Add($"Элементы которые не принадлежат рабочему набору", idlist);
                    return;
                }
                else
                {


                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Показать на 3д-виде");
                    if (td.Show() == TaskDialogResult.CommandLink1)
                    {
                        // The temporary isolation is made in a transaction on the view that was
                        // active when Run began.
                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Show on 3d-view");
                            activeView.IsolateElementsTemporary(idlist);
                            t.Commit();
                        }
                    }
                }
               

            }
        }
    }
}
