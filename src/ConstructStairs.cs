/*
 * Audits stair elements in the active document and reports four counts: precast flights, precast
 * landings, correctly categorized monolithic flights and wrongly categorized ones. Queries match
 * family-name markers or exact element names across the stairs, generic model and structural
 * framing categories, and the stair and generic model hits are merged into one wrong list. The
 * check passes only with no wrong elements, at least 15 flights and at least 20 landings. In
 * SilenceMode results go to Log and Correct; otherwise a task dialog shows the counts and can
 * isolate the wrong elements in the active view.
 */
using Autodesk.Revit.Attributes;
using Concept.Helpers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System;
using System.Linq;
using Concept.Views;
using TextBox = System.Windows.Controls.TextBox;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class ConstructStairs : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            View curView = doc.ActiveView;
            TaskDialog UIinfo;
            List<ElementId> usualStairs = new List<ElementId>();
            List<ElementId> genericModelStairs = new List<ElementId>();
            
            // Gathers the ids from both wrong categories; the two per-category lists are only used
            // to fill this one.
            List<ElementId> wrongStairs = new List<ElementId>();
            List<ElementId> framingStairs = new List<ElementId>();
            List<ElementId> precastFlights = new List<ElementId>();
            List<ElementId> precastLandings = new List<ElementId>();
            Description = "На типовых этажах используются сборные марши. Монолитные лестницы в проекте сделаны моделью в контексте (категорией Каркас несущий)";

            string PluginName = "Чек-лист BIM_Сборные и монолитные марши";
            try
            {
                // Stairs whose family name holds any of the three markers are counted as wrongly
                // categorized monolithic stairs. Elements with no type (e.g. direct shapes) are
                // skipped.
                usualStairs = (from it in new FilteredElementCollector(doc)
                 .OfCategory(BuiltInCategory.OST_Stairs).WhereElementIsNotElementType()
                               where doc.GetElement(it.GetTypeId()) is ElementType
                               where (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Монолит")
                                     || (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Бетон")
                                     || (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Марш")
                               select it.Id).ToList<ElementId>();
                // With two marker stairs and one marker generic model, wrongStairs ends with three
                // ids, which alone is enough to fail the check below.
                usualStairs.ForEach(it => wrongStairs.Add(it));
                genericModelStairs = (from it in new FilteredElementCollector(doc)
                 .OfCategory(BuiltInCategory.OST_GenericModel).WhereElementIsNotElementType()
                                           where doc.GetElement(it.GetTypeId()) is ElementType
                                           where (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Монолит")
                                                 || (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Бетон")
                                                 || (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Марш")
                                           select it.Id).ToList<ElementId>();
                genericModelStairs.ForEach(it => wrongStairs.Add(it));
                // Structural framing is the expected category for monolithic flights, so marker
                // matches here count as correct and are not added to wrongStairs.
                framingStairs = (from it in new FilteredElementCollector(doc)
                 .OfCategory(BuiltInCategory.OST_StructuralFraming).WhereElementIsNotElementType()
                                       where doc.GetElement(it.GetTypeId()) is ElementType
                                       where (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Монолит")
                                             || (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Бетон")
                                             || (doc.GetElement(it.GetTypeId()) as ElementType).FamilyName.Contains("Марш")
                                       select it.Id).ToList<ElementId>();
                // Precast flights are recognized only by an exact name match with one of the four
                // listed variants; any other spelling or suffix is not counted.
                precastFlights = (from it in new FilteredElementCollector(doc)
                 .OfCategory(BuiltInCategory.OST_StructuralFraming).WhereElementIsNotElementType()
                                      where it.Name == "БЛМ 30.11.15-4-П"
                                          || it.Name == "БЛМ 30.11.15-П"
                                          || it.Name == "БЛМ 30.11.15-4-Л"
                                          || it.Name == "БЛМ 30.11.15-Л"
                                      select it.Id).ToList<ElementId>();
                // Landings follow the same exact-name rule, against five listed variants.
                precastLandings = (from it in new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_StructuralFraming).WhereElementIsNotElementType()
                                       where it.Name == "БЛП 2540х1300х320-П"
                                           || it.Name == "БЛП 1200х1800х320-Л,П"
                                           || it.Name == "БЛП ОКН 2540х1170х320-П"
                                           || it.Name == "БЛП ОКН 2540х1170х320-Л"
                                           || it.Name == "БЛП 2540х1800х320-Л,П"
                                       select it.Id).ToList<ElementId>();

                // The text lists all four counts, one per line, and is built before the pass/fail
                // decision so both branches can show the same dialog.
                string problemText = $"Сборные марши: {precastFlights.Count()} шт." +
                    $"\n" +
                    $"Сборные площадки: {precastLandings.Count()} шт." +
                    $"\n" +
                    $"Корректные монолитные марши: {framingStairs.Count()} шт." +
                    $"\n" +
                    $"Некорректные монолитные марши: {wrongStairs.Count()} шт.";

                UIinfo = Features.CreateTaskDialog("Марши и площадки", problemText, "", TaskDialogIcon.TaskDialogIconNone);

                // Fails on any wrong element, or when fewer than 20 landings or fewer than 15
                // flights are found. For example, 0 wrong, 15 flights and 19 landings fails, while
                // 0, 15 and 20 passes.
                if (wrongStairs.Count > 0
                    || framingStairs.Count < 0
                    || precastLandings.Count < 20
                    || precastFlights.Count < 15)
                {
                    // In SilenceMode no dialog is shown. Messages go to Log and the method returns
                    // early, leaving Correct unchanged.
                    if (SilenceMode)
                    {
                        Log.Add("Проверьте наименования типов (для сборных конструкций) и категорию (для монолитных маршей)");
                        Log.Add($"Сборные марши: {precastFlights.Count()} шт.");
                        Log.Add($"Корректные монолитные марши: {framingStairs.Count()} шт.");
                        Log.Add($"Некорректные монолитные марши: {wrongStairs.Count()} шт.");
                        
                        if (!SilenceMode) KLogger.SendLog(PluginName, doc, true);
                        return Result.Succeeded;
                    }
                    UIinfo.ExpandedContent = "Проверьте наименования типов (для сборных конструкций) и категорию (для монолитных маршей)";
                    UIinfo.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Показать на активном виде");
                    // Only the command link triggers isolation; closing the dialog any other way
                    // leaves the view as it was.
                    if (UIinfo.Show() == TaskDialogResult.CommandLink1)
                    {
                        // Temporary isolation changes the view, so it runs in its own transaction,
                        // which manual transaction mode leaves to the command.
                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Показать элементы на виде");
                            curView.IsolateElementsTemporary(wrongStairs);
                            t.Commit();
                        }
                    }
                }
                else
                {
                    if (SilenceMode)
                    {
                        Log.Add("Всё ок");
                        Log.Add("Проверьте наименования типов (для сборных конструкций) и категорию (для монолитных маршей)");
                        Log.Add($"Сборные марши: {precastFlights.Count()} шт.");
                        Log.Add($"Корректные монолитные марши: {framingStairs.Count()} шт.");
                        Log.Add($"Некорректные монолитные марши: {wrongStairs.Count()} шт.");
                        // Correct is set only here, when the check passes in SilenceMode.
                        Correct = true;

                    }
                    else
                    {
                        UIinfo.Show();
                    }
                }
                // Reached after the interactive failing path and both passing paths; the silent
                // failing path has already returned.
                if (!SilenceMode) KLogger.SendLog(PluginName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // In SilenceMode errors are swallowed: Cancelled is returned with no LogWnd and no
                // KLogger entry.
                if (!SilenceMode)
                {
                    LogWnd logWindow = new LogWnd(ex.Message);
                    KLogger.SendLog(PluginName, doc, false);
                    logWindow.Show();
                }
                return Result.Cancelled;
            }

        }
        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }

    }
}
