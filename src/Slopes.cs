//BMS_OCW_0011_Проверка наличия откосов и отливов в окнах
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Extensions;

namespace Concept
{
    /// <summary>
    /// Есть ли откосы и отливы 
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    internal class Slopes : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            TaskDialogResult dialogResult;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View activeView = doc.ActiveView;
            Description = "Откосы и отливы замоделированы внутри окон вложенными семействами или отдельным типом стен и перекрытий";

            TaskDialog upDialog;
            string logName = "Чек-лист BIM_Наличие откосов";
            try
            {
                // Reveals and sills can be floors, walls or windows. OR-ing the three categories
                // lets one collector query per window return them all.
                List<ElementFilter> elemFilterList = new List<ElementFilter>();
                elemFilterList.Add(new ElementCategoryFilter(BuiltInCategory.OST_Floors));
                elemFilterList.Add(new ElementCategoryFilter(BuiltInCategory.OST_Walls));
                elemFilterList.Add(new ElementCategoryFilter(BuiltInCategory.OST_Windows));

                LogicalOrFilter elemFilter = new LogicalOrFilter(elemFilterList);

                // Only windows whose family name contains "Окно" or "Балкон" are checked, and the
                // match is case-sensitive. Windows in the category whose family names contain
                // neither word are not checked.
                List<Element> listWindows = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Windows)
                    .WhereElementIsNotElementType()
                    .Where(it => (it as FamilyInstance).Symbol.FamilyName.Contains("Окно") ||
                                 (it as FamilyInstance).Symbol.FamilyName.Contains("Балкон"))
                    .ToList();

                List<ElementId> WindowsWrongOpenings = new List<ElementId>();
                List<ElementId> WindowsWrongDripping = new List<ElementId>();
                // With no qualifying windows the check returns Succeeded without setting Correct.
                if (listWindows.Count == 0)
                {
                    if (SilenceMode)
                    {
                        Log.Add("В проекте отстутсвуют окна");
                    }
                    else
                    {
                        upDialog = Features.CreateTaskDialog("Проверка откосов и отливов", "В проекте отстутсвуют окна", "",
                            TaskDialogIcon.TaskDialogIconNone);
                        upDialog.Show();
                    }
                    if (!SilenceMode)
                        Concept.Helpers.KLogger.SendLog(logName, doc);
                    return Result.Succeeded;
                }

                ProgressBarHelper progressBarHelper = new ProgressBarHelper();
                progressBarHelper.CreateProcess("Проверка отливов и откосов", listWindows.Count());
                foreach (Element window in listWindows)
                {
                    List<Element> openings = new List<Element>();
                    List<Element> dripping = new List<Element>();

                    // The box is the window's model extent, so windows not shown in the active
                    // view (another level, a sheet or a schedule) are checked too.
                    BoundingBoxXYZ boundingBoxXYZ = window.get_BoundingBox(null);
                    XYZ edge0 = boundingBoxXYZ.Min;
                    XYZ edge1 = boundingBoxXYZ.Max;

                    Outline outline = new Outline(edge0, edge1);
                    BoundingBoxIntersectsFilter boundingBoxIntersectsFilter = new BoundingBoxIntersectsFilter(outline);
                    // Every floor, wall or window instance whose box overlaps this window's box is
                    // a candidate. That includes the window itself, and parts belonging to
                    // neighbouring windows whose boxes overlap it.
                    List<Element> elemsCat = new FilteredElementCollector(doc)
                        .WherePasses(elemFilter)
                        .WherePasses(boundingBoxIntersectsFilter)
                        .WhereElementIsNotElementType()
                        .ToList();

                    foreach (Element elem in elemsCat)
                    {
                        // The category id value is turned into a BuiltInCategory so windows can be
                        // told apart from walls and floors by its name.
                        BuiltInCategory elemCategory = (BuiltInCategory)elem.Category.Id.GetElementIdValue();

                        if (elemCategory.ToString() == "OST_Windows")
                        {
                            // Window-category parts are judged by family name, so a reveal or sill
                            // modelled as a window family must carry the word in its family name.
                            // An element whose name has both words counts in both lists.
                            if ((elem as FamilyInstance).Symbol.FamilyName.Contains("Откос"))
                            {
                                openings.Add(elem);
                            }
                            if ((elem as FamilyInstance).Symbol.FamilyName.Contains("Отлив"))
                            {
                                dripping.Add(elem);
                            }
                        }
                        else
                        {
                            // Walls and floors are judged by Name instead, so the word has to
                            // appear there.
                            if (elem.Name.Contains("Откос"))
                            {
                                openings.Add(elem);
                            }
                            if (elem.Name.Contains("Отлив"))
                            {
                                dripping.Add(elem);
                            }
                        }
                    }
                    // A window passes when it has at least three reveals and exactly one sill.
                    // Example: two side reveals, a head reveal and one sill pass. The same window
                    // with two sills, or without the head reveal, is listed.
                    if (openings.Count < 3)
                    {
                        WindowsWrongOpenings.Add(window.Id);
                    }
                    if (dripping.Count != 1)
                    {
                        WindowsWrongDripping.Add(window.Id);
                    }
                    // A failure while advancing the progress bar ends the whole check with Failed.
                    try
                    {
                        progressBarHelper.Next();
                    }
                    catch (Exception)
                    {
                        if (!SilenceMode) Helpers.KLogger.SendLog(logName, doc, true);
                        return Result.Failed;
                    }
                }
                progressBarHelper.Close();

                // Correct is set true only when both lists are empty in a silent run.
                if (WindowsWrongDripping.Count == 0 && WindowsWrongOpenings.Count == 0)
                {
                    if (SilenceMode)
                    {
                        Log.Add("Откосы и отливы размещены на всех окнах");
                        Correct = true;
                    }
                    else
                    {
                        upDialog = Features.CreateTaskDialog("Проверка откосов и отливов", "Откосы и отливы размещены на всех окнах", "",
                        TaskDialogIcon.TaskDialogIconNone);
                        upDialog.Show();
                    }
                }
                else
                {

                    // One dialog gives both counts, and a window with both problems is counted in
                    // each.
                    upDialog = Features.CreateTaskDialog("Проверка откосов и отливов", "Количество окон с неправильным количеством откосов: " + WindowsWrongOpenings.Count().ToString() + "\nКоличество окон с неправильным количеством отливов: " + WindowsWrongDripping.Count().ToString(), "", TaskDialogIcon.TaskDialogIconWarning);
                    upDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Изолировать на 3д виде");
                    if (SilenceMode)
                    {
                        // In silent runs the ids of the offending windows go into the log with
                        // each count.
                        Log.Add($"Количество окон с неправильным количеством откосов: {WindowsWrongOpenings.Count()} ", WindowsWrongOpenings);
                        Log.Add($"Количество окон с неправильным количеством отливов: {WindowsWrongDripping.Count()} ", WindowsWrongDripping);
                        Correct = false;

                        if (!SilenceMode)
                            Concept.Helpers.KLogger.SendLog(logName, doc);
                        return Result.Succeeded;
                    }
                    else
                    {
                        dialogResult = upDialog.Show();

                        // Declining the isolation, or closing the dialog, opens the log and ends
                        // with Cancelled rather than Succeeded.
                        if (dialogResult != TaskDialogResult.CommandLink1)
                        {
                            OpenLog();
                            if (!SilenceMode)
                                Concept.Helpers.KLogger.SendLog(logName, doc);
                            return Result.Cancelled;
                        }
                        else
                        {
                            using (Transaction tr = new Transaction(doc))
                            {
                                tr.Start("CheckSlopes");
                                // Distinct isolates each window with either problem once, in
                                // whichever view is active. The isolation is temporary and changes
                                // view state, so it runs inside a transaction.
                                activeView.IsolateElementsTemporary(WindowsWrongOpenings.Concat(WindowsWrongDripping).Distinct().ToList());
                                tr.Commit();
                            }
                        }
                    }
                }
                if (!SilenceMode)
                    Concept.Helpers.KLogger.SendLog(logName, doc);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Silent runs return Failed with Correct left at whatever value it already had.
                if (!SilenceMode)
                {
                    Views.LogWnd logWnd = new Views.LogWnd(ex.Message);
                    Helpers.KLogger.SendLog(logName, doc, false);
                    logWnd.Show();
                }
                return Result.Failed;
            }
        }

        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }

}
