/*
 * Checks the model for groups in the model-group category whose name contains "исключенные" and
 * reports their ids. In silent mode it only writes to the shared Log, and it sets Correct only
 * when no such group exists. Otherwise it shows a task dialog and opens the log. If the user picks
 * the command link, it isolates every member of the found groups in a dedicated 3D view and makes
 * that view active. A success or failure entry is sent to KLogger only in interactive runs.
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
    internal class GroupsWithExceptedElements : CmdBaseClass, IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uidoc.Document;
            View viewGroups = doc.ActiveView;
            Description = "В группах не должны быть “исключенных из групп” элементов";
            var command = "Чек-лист BIM_Поиск групп с исключенными элементами";
            try
            {
                var groups = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_IOSModelGroups)
                    .Where(it => it.Name.Contains("исключенные"))
                    .ToList();
                // Ids are comma-joined for the dialog text, so groups with ids 101 and 205 give
                // "101,205", and no groups give an empty string.
                var strWithIdsGroups = string.Join(",", groups.Select(it => it.Id));
                var dialog = Features.CreateTaskDialog("Группы с исключенными элементами", "ID групп с исключенными элементами:", strWithIdsGroups, TaskDialogIcon.TaskDialogIconInformation);
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Показать на 3д виде");
                // Starts as Cancel so that any dialog outcome other than the command link falls
                // into the branch that only logs and returns.
                TaskDialogResult btn = TaskDialogResult.Cancel;

                if (SilenceMode)
                {
                    if (groups.Count > 0)
                    {
                        Log.Add("ID групп с исключенными элементами:", groups.Select(it => it.Id));
                        return Autodesk.Revit.UI.Result.Succeeded;
                    }
                    Log.Add("Всё ок");
                    Correct = true;
                    return Autodesk.Revit.UI.Result.Succeeded;
                }

                // The dialog is built above even in silent mode, but it is only shown here, after
                // the silent branch has returned.
                btn = dialog.Show();
                OpenLog();
                // The view is found by exact name, which lets a later run reuse the view created
                // and named below instead of adding another one.
                var view3D = new FilteredElementCollector(doc).OfClass(typeof(View)).WhereElementIsNotElementType().Cast<View>().FirstOrDefault(it => it.Name == "ELVORIA_Группы с исключенными элементами");
                // Takes the first view family type of the three-dimensional family; it is used
                // only when the named view has to be created.
                var type3D = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(it => it.ViewFamily == ViewFamily.ThreeDimensional);
                if(btn == TaskDialogResult.CommandLink1)
                {
                    // Creating a view, isolating elements and renaming all change the document, so
                    // they share one transaction.
                    using(Transaction t = new Transaction(doc))
                    {
                        t.Start("ShowIsolatedElements");
                        if (view3D == null) view3D = View3D.CreateIsometric(doc, type3D.Id);
                        // Member ids of all found groups are flattened into one list, so the view
                        // shows only the contents of those groups.
                        var ids = groups.Select(it => (it as Group).GetMemberIds()).SelectMany(memberIds => memberIds).ToList();
                        view3D.IsolateElementsTemporary(ids);
                        view3D.Name = "ELVORIA_Группы с исключенными элементами";
                        t.Commit();
                    }
                    // Switched after the commit, so the activated view already carries the
                    // isolation and the name.
                    uidoc.ActiveView = view3D;
                }else
                {
                    if (!SilenceMode) KLogger.SendLog(command, doc, true);
                    return Autodesk.Revit.UI.Result.Succeeded;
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
