using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Helpers;
using Concept.LOG;
using Concept.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Concept.CP_CA.Checking.DoorHostCheck
{
    /// <summary>
    /// Manual mode lets the command open its own transaction only when it isolates the found
    /// elements, so the check itself never modifies the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdDoorHostCheck : CmdBaseClass, IExternalCommand
    {
        /// <summary>
        /// Description and Correct are reset on every run, so a result from an earlier run does not
        /// carry over. Correct becomes true only in silent mode with nothing found.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Description = "Двери, окна и витражи замоделированы в кладочном слое стены";
            Correct = false;

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View view = doc.ActiveView;
            string funcName = "Чек-лист BIM_Проверка основы";
            try
            {
                List<ElementId> wrongIds = FindWrongElements(doc);

                if (wrongIds.Count == 0)
                {
                    Log.Add("Всё ок");
                    if (SilenceMode)
                    {
                        Correct = true;
                        return Result.Succeeded;
                    }
                    OpenLog();
                    KLogger.SendLog(funcName, doc, true);
                    return Result.Succeeded;
                }

                Log.Add($"Двери, окна и витражи вне кладочного слоя стены: {wrongIds.Count}", LogStatus.Error, wrongIds);

                // Silent mode only logs, never shows a dialog or touches views, and Correct stays false.
                if (SilenceMode)
                {
                    return Result.Succeeded;
                }

                TaskDialog td = Features.CreateTaskDialog("Проверка основы",
                    "Количество дверей, окон и витражей вне кладочного слоя стены:", wrongIds.Count.ToString(),
                    TaskDialogIcon.TaskDialogIconInformation);
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Изолировать на активном виде");
                if (td.Show() != TaskDialogResult.CommandLink1)
                {
                    OpenLog();
                    KLogger.SendLog(funcName, doc, true);
                    return Result.Cancelled;
                }

                // Temporary isolation is a document change, so it needs an open transaction. It
                // is applied to the view that was active when the command started.
                using (Transaction t = new Transaction(doc))
                {
                    t.Start("DoorHostCheck");
                    view.IsolateElementsTemporary(wrongIds);
                    t.Commit();
                }

                KLogger.SendLog(funcName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                if (!SilenceMode)
                {
                    LogWnd exLog = new LogWnd(ex.Message);
                    KLogger.SendLog(funcName, doc, false);
                    exLog.Show();
                }
                return Result.Failed;
            }
        }

        /// <summary>
        /// Returns the ids of the doors and windows whose host is not a masonry wall, and of the
        /// curtain walls whose bounding box meets no masonry wall's box. A masonry wall is one
        /// whose type name contains "кладк" in any case; a curtain wall is one whose name contains
        /// "Витраж", as HeigthOfVertElements tells them apart.
        /// </summary>
        internal static List<ElementId> FindWrongElements(Document doc)
        {
            List<ElementId> wrongIds = new List<ElementId>();

            List<Element> walls = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Walls)
                .WhereElementIsNotElementType()
                .ToList();
            List<Element> masonryWalls = walls.Where(it => IsMasonry(it)).ToList();

            // Doors and windows are judged by their host only; where they stand is not checked.
            List<BuiltInCategory> openingCategories = new List<BuiltInCategory> { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows };
            foreach (BuiltInCategory category in openingCategories)
            {
                List<ElementId> openings = new FilteredElementCollector(doc)
                    .OfCategory(category)
                    .WhereElementIsNotElementType()
                    .OfType<FamilyInstance>()
                    .Where(it => !(it.Host is Wall && IsMasonry(it.Host)))
                    .Select(it => it.Id)
                    .ToList();
                wrongIds.AddRange(openings);
            }

            // A curtain wall has no host, so it passes when its bounding box meets the box of
            // some masonry wall other than itself. A curtain wall without a box meets nothing.
            foreach (Element curtainWall in walls.Where(it => it.Name.Contains("Витраж")))
            {
                BoundingBoxXYZ box = curtainWall.get_BoundingBox(null);
                if (box == null)
                {
                    wrongIds.Add(curtainWall.Id);
                    continue;
                }
                BoundingBoxIntersectsFilter boxFilter = new BoundingBoxIntersectsFilter(new Outline(box.Min, box.Max));
                if (!masonryWalls.Any(it => it.Id != curtainWall.Id && boxFilter.PassesFilter(it)))
                {
                    wrongIds.Add(curtainWall.Id);
                }
            }

            return wrongIds;
        }

        private static bool IsMasonry(Element wall)
        {
            return wall.Name.ToLower().Contains("кладк");
        }
    }
}
