/*
 * Finds wall instances whose top constraint is unconnected and whose unconnected height is below
 * 2000 mm. In silent mode it writes their count and ids to the shared Log, or writes "Всё ок" and
 * sets Correct when there are none. Interactively it shows the count in a task dialog and then
 * temporarily isolates those walls in the active view. Exceptions show a LogWnd and send a failure
 * entry, but only outside silent mode.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Helpers;
using Concept.Views;
using System;
using System.Linq;


namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    internal class UnalignedWalls : CmdBaseClass, IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uidoc.Document;
            View activeView = doc.ActiveView;
            Description = "В проекте не должно быть стен меньше 2х метров высотой с неприсоединенной высотой (значение параметра Зависимость сверху - Неприсоединенная), такие стены должны быть всегда зависимы от нижнего уровня (Значение параметра Зависимость сверху - Этаж….) ";
            var command = "Чек-лист BIM_Неприсоединенные стены";
            try
            {
                // A wall matches only when its "Зависимость сверху" value, as display text, equals
                // "Неприсоединенная" and its unconnected height is under 2 m. Walls without
                // "Зависимость сверху" are skipped before the lookup is repeated.
                var walls = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Walls)
                    .WhereElementIsNotElementType()
                    .Where(it => it.LookupParameter("Зависимость сверху") != null)
                    .Where(it => it.LookupParameter("Зависимость сверху").AsValueString() == "Неприсоединенная")
                    .Where(it => it.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble() < Features.ConvertMillimetresToFeet(2000))
                    .Select(it => it.Id)
                    .ToList();
                // The dialog shows only the count, while the silent log also receives the ids.
                var count = walls.Count.ToString();
                var dialog = Features.CreateTaskDialog("Неприсоединенные стены", "Количество стен с неприсоединенной высотой:", count, TaskDialogIcon.TaskDialogIconInformation);

                if (SilenceMode)
                {
                    if (walls.Count > 0)
                    {
                        // Returns without setting Correct, so the calling check sees a failure.
                        Log.Add("Количество стен с неприсоединенной высотой: " + walls.Count.ToString(), walls);
                        return Autodesk.Revit.UI.Result.Succeeded;
                    }
                    Log.Add("Всё ок");
                    // Falls through to the shared return; the KLogger call below is skipped
                    // because the run is silent.
                    Correct = true;
                }
                else
                {
                    dialog.Show();

                    // Temporary isolation changes the view, so it runs inside its own transaction
                    // after the dialog is closed.
                    using(Transaction t = new Transaction(doc))
                    {
                        t.Start("UnalignedWalls");
                        activeView.IsolateElementsTemporary(walls);
                        t.Commit();
                    }
                }
                
                if (!SilenceMode) KLogger.SendLog(command, doc, true);
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                if (!SilenceMode)
                {
                    var newWindow = new LogWnd(ex.Message);
                    KLogger.SendLog(command, doc, false);
                    newWindow.Show();
                }
                return Autodesk.Revit.UI.Result.Failed;
            }

        }
    }
}
