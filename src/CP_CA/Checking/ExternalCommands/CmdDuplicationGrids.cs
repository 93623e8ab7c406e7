/*
 * Finds grids in the active model that duplicate another grid and reports them through the shared
 * checklist log, optionally isolating them in the active view. Execute collects every grid
 * instance, FindDuplicateGrids reduces each straight, axis-aligned grid to an orientation and a
 * single coordinate, and pairs that match are returned as duplicates. When SilenceMode is set by
 * the full checklist run, the result goes only into Correct and Log and no dialog appears.
 * Otherwise the user sees a warning and can choose to isolate the duplicates.
 */
using Autodesk.Revit.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Views;
using Concept.Helpers;
using Concept.LOG;

namespace Concept.CP_CA.Checking.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CmdDuplicationGrids : CmdBaseClass, IExternalCommand
    {


        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Description and Correct are set before any work, so a check that fails part-way is
            // reported as not passed under this description.
            Description = "Отсутствуют дублирование осей";
            Correct = false;

            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            string funcName = "Чек-лист BIM_Проверка осей на дублирование";
            try
            {
                View view = doc.ActiveView;


                List<Element> grids = new FilteredElementCollector(doc)
                   .OfCategory(BuiltInCategory.OST_Grids)
                   .WhereElementIsNotElementType()
                   .ToList();


                List<ElementId> duplicateGrids = FindDuplicateGrids(grids);

                if (duplicateGrids.Count() == 0 )
                {
                    // In silent mode only the pass flag and log entry matter, so the log window
                    // and usage report are skipped.
                    if (SilenceMode)
                    {
                        Correct = true;
                        Log.Add("Дублирующие оси отсутствуют");
                        return Result.Succeeded;
                    }

                    Log.Add("Дублирующие оси отсутствуют");
                    OpenLog();
                    if (!SilenceMode) Concept.Helpers.KLogger.SendLog(funcName, doc, true);
                    return Result.Succeeded;
                }

                // The duplicate ids go into the log entry with error status, so the report can
                // point at the offending grids.
                Log.Add(
                    $"Количество дублирующих осей: {duplicateGrids.Count()} ", LogStatus.Error, duplicateGrids);

                if (SilenceMode)
                {
                    return Result.Succeeded;
                }

                TaskDialog td1 = Features.CreateTaskDialog("Дубли осей", "Количество осей с дублированием: " + duplicateGrids.Count().ToString(), "", TaskDialogIcon.TaskDialogIconWarning);


                td1.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Изолировать на 3д виде");

                TaskDialogResult tResult = td1.Show();
                if (tResult != TaskDialogResult.CommandLink1)
                {
                    OpenLog();
                    if (!SilenceMode) Concept.Helpers.KLogger.SendLog(funcName, doc, true);
                    return Result.Cancelled;
                }

                // Temporary isolation changes the view, so it needs an open transaction.
                using (Transaction tr = new Transaction(doc))
                {
                    tr.Start("CheckSlopes");

                    view.IsolateElementsTemporary(duplicateGrids);

                    tr.Commit();
                }
                if (!SilenceMode) Concept.Helpers.KLogger.SendLog(funcName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                if (!SilenceMode)
                {
                    LogWnd exLog = new LogWnd(ex.Message);
                    Concept.Helpers.KLogger.SendLog(funcName, doc, false);
                    exLog.Show();
                }
                return Result.Failed;
            }

        }

        /// <summary>
        /// Keeps only grids whose line runs along X or along Y, and stores the perpendicular
        /// coordinate of the midpoint for each. A grid running along X is flagged IsVertical and
        /// keyed by Y. A grid running along Y is keyed by X. Every pair with the same flag whose
        /// keys differ by less than 0.001 internal length units is marked. For example, grids from
        /// (0,10) to (50,10) and from (5,10.0005) to (20,10.0005) both get key about 10. The keys
        /// differ by 0.0005, so both ids are returned, even though the segments cover different
        /// ranges along the line.
        /// </summary>
        private List<ElementId> FindDuplicateGrids(List<Element> grids)
        {
            List<(ElementId Id, double Position, bool IsVertical)> axes = new List<(ElementId Id, double Position, bool IsVertical)>();

            foreach (Element el in grids)
            {
                Curve curved = (el as Grid).Curve;
                if ((curved == null))
                {
                    continue;
                }

                var start = curved.GetEndPoint(0);
                var end = curved.GetEndPoint(1);

                XYZ dir = (end - start).Normalize();

                // The 0.0001 tolerance lets nearly aligned grids through. Diagonal grids match
                // neither test and are left out of the comparison.
                bool isVertical = Math.Abs(dir.Y) < 0.0001 && Math.Abs(dir.X) > 0.9999;
                bool isHorizontal = Math.Abs(dir.X) < 0.0001 && Math.Abs(dir.Y) > 0.9999;

                if (!isVertical && !isHorizontal) continue;


                var mid = (start + end) * 0.5;
                var pos = isVertical ? mid.Y : mid.X;


                axes.Add((el.Id, pos, isVertical));
            }


            // A grid can match several others, so a set keeps each id once in the result.
            var duplicateIds = new HashSet<ElementId>();

            for (int i = 0; i < axes.Count; i++)
            {
                for (int j = i + 1; j < axes.Count; j++)
                {
                    if (axes[i].IsVertical != axes[j].IsVertical) continue;


                    if (Math.Abs(axes[i].Position - axes[j].Position) < 0.001)
                    {
                        duplicateIds.Add(axes[i].Id);
                        duplicateIds.Add(axes[j].Id);
                    }
                }
            }

            return duplicateIds.ToList();
        }
    }
}
