/*
 * Three Revit entry points that fill parameters in bulk on model elements. ParametersForSlopes
 * checks every wall and floor whose name contains a given substring for four parameters and then
 * writes computed sizes into them inside one transaction. GridsParameterByDefault writes a fixed
 * text value into a named parameter on all walls, floors and windows, and lists the categories
 * whose elements lack that parameter. Its static Run holds the work so that both the command's
 * Execute and RunSetGridsParameterByDefault, an external event handler, can call it.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Concept.Extensions;
using Concept.Helpers;
using Concept.Views;
using System;
using System.Collections.Generic; 
using System.Linq;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    internal class ParametersForSlopes : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View view = doc.ActiveView;

            string PluginName = "Инструменты Концепция_Назначить параметры для откосов (стены и перекрытия)";
            try
            {
                List<ElementFilter> filters = new List<ElementFilter>();
                filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_Walls));
                filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_Floors));
                LogicalOrFilter multiCatFilter = new LogicalOrFilter(filters);
                // Only instances are kept; the substring test is case-sensitive, so a name with
                // different letter case is skipped.
                List<Element> allSlopes = new FilteredElementCollector(doc)
                                          .WherePasses(multiCatFilter)
                                          .WhereElementIsNotElementType()
                                          .Where(it => it.Name.Contains("Откос"))     //выбираем по имени типоразмера 
                                          .ToList();

                // These are reassigned for each element in the check loop below and hold only the
                // last element's parameters afterwards.
                Parameter oldLengthStringParam = null;
                Parameter newLengthParam = null;
                Parameter oldProfileParam = null;
                Parameter newSectionValueParam = null;
                TaskDialog dialog = new TaskDialog("Сообщение");
                var LengthParamGuid = new Guid("be8df320-1877-4247-927d-8af6e6de985a");
                var NewLengthParamGuid = new Guid("a90d4774-7451-4edd-a796-46cfaadf0195");

                // This check pass runs before any transaction starts, so the model is left
                // untouched if any element fails. The loop stops at the first bad element and
                // returns Failed.
                foreach (Element slope in allSlopes)
                {
                    try
                    {
                        // If any of the four lookups returns null, reading its Definition throws
                        // NullReferenceException, which the inner catch reports as a missing
                        // parameter.
                        oldLengthStringParam = slope.LookupParameter("ADSK_Размер_Длина");
                        ParameterType oldParamDataType = oldLengthStringParam.Definition.ParameterType;
                        newLengthParam = slope.get_Parameter(LengthParamGuid);
                        ParameterType newParamDataType = newLengthParam.Definition.ParameterType;
                        oldProfileParam = slope.LookupParameter("ПрофильКапельник");
                        ParameterType oldProfileDataType = oldProfileParam.Definition.ParameterType;
                        newSectionValueParam = slope.get_Parameter(NewLengthParamGuid);
                        ParameterType newSectionDataType = newSectionValueParam.Definition.ParameterType;

                        // Only the two name-looked-up parameters have their data type compared
                        // against the enum name as a string. The two GUID parameters only need to
                        // exist.
                        if (oldParamDataType.ToString() != "BarDiameter" | oldProfileDataType.ToString() != "BarDiameter")
                        {
                            dialog = Features.CreateTaskDialog("Предупреждение", "Один из параметров откоса имеет неверный тип данных", "", TaskDialogIcon.TaskDialogIconWarning);
                            dialog.Show();
                            KLogger.SendLog(PluginName, doc);
                            return Result.Failed;
                        }
                    }
                    catch (NullReferenceException)
                    {
                        dialog = Features.CreateTaskDialog("Предупреждение", "В проект не добавлен один из параметров откоса", "", TaskDialogIcon.TaskDialogIconWarning);
                        dialog.Show();
                        KLogger.SendLog(PluginName, doc);
                        return Result.Failed;
                    }
                }

                using (Transaction t = new Transaction(doc))
                {
                    t.Start("SetParameters");
                    foreach (Element slope in allSlopes)
                    {
                        // The collector only passes walls and floors, so every element that is not
                        // a wall takes the floor branch.
                        BuiltInCategory category = (BuiltInCategory)slope.Category.Id.GetElementIdValue();
                        if (category == BuiltInCategory.OST_Walls)
                        {
                            double mulWidth = slope.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble();
                            // Values are in Revit internal units (feet), so this is curve length
                            // times thickness. For example, a 4 ft long, 0.5 ft thick wall stores
                            // 2.0 in the GUID parameter.
                            double mulSlopeHeight = slope.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() * mulWidth;
                            slope.LookupParameter("ADSK_Размер_Длина").Set(mulWidth);
                            slope.get_Parameter(LengthParamGuid).Set(mulSlopeHeight);
                            // The wall branch zeroes this parameter and leaves the second GUID
                            // parameter unchanged.
                            slope.LookupParameter("ПрофильКапельник").Set(0.0);
                        }
                        else
                        {
                            double floorWidth = slope.get_Parameter(BuiltInParameter.HOST_PERIMETER_COMPUTED).AsDouble();                            
                            double floorArea = slope.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                            // Solves x² − (perimeter/2)·x + area = 0 and keeps the larger root.
                            // Roots.Max() throws on an empty list, which the outer catch then
                            // reports in the log window.
                            List<double> roots = Features.FindRootsQuadraticEquation(1, -0.5*floorWidth , floorArea);
                            double maxroot = roots.Max();
                            slope.LookupParameter("ADSK_Размер_Длина").Set(maxroot);
                            slope.get_Parameter(LengthParamGuid).Set(floorArea);
                            slope.LookupParameter("ПрофильКапельник").Set(maxroot);
                            slope.get_Parameter(NewLengthParamGuid).Set(floorArea);
                        }
            
                    }
                    // If any Set or root step throws before this line, the transaction is disposed
                    // without a commit and its changes are rolled back.
                    t.Commit();
                }
                // The count is of all matched elements and includes walls and floors alike.
                dialog = Features.CreateTaskDialog("Отчет", "Всего обработано элементов:", $"{allSlopes.Count}", TaskDialogIcon.TaskDialogIconInformation);
                dialog.Show();
                KLogger.SendLog(PluginName, doc);
                return Result.Succeeded;
            }
                catch (Exception ex)
            {
                // Any exception that escapes, including one from the transaction pass, ends up
                // here; its message is shown in a separate window and logged with a false flag
                // instead of the success call.
                LogWnd logWnd = new LogWnd(ex.Message);
                KLogger.SendLog(PluginName, doc, false);
                logWnd.Show();
                return Result.Failed;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    internal class GridsParameterByDefault : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            UIApplication uiApp = uiDoc.Application;
            Document doc = uiDoc.Document;
            
            string PluginName = "Инструменты Концепция_Заполнить Ось по умолчанию";
            try
            {
                // The work lives in Run so that the external event handler can reuse it. Any
                // exception from it is reported the same way as in the slope command.
                Run(uiApp);
                KLogger.SendLog(PluginName, doc);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                LogWnd logWnd = new LogWnd(ex.Message);
                KLogger.SendLog(PluginName, doc, false);
                logWnd.Show();
                return Result.Failed;                
            }


        }
        public static void Run(UIApplication uiapp)
        {
            Document activeDoc = uiapp.ActiveUIDocument.Document;
            List<ElementFilter> filters = new List<ElementFilter>();
            filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_Walls));
            filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_Floors));
            filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_Windows));
            LogicalOrFilter iFilter = new LogicalOrFilter(filters);

            FilteredElementCollector allEls = new FilteredElementCollector(activeDoc);
            // No name filter is applied here, so every instance of these three categories is
            // visited.
            List<Element> newEls = allEls.WherePasses(iFilter).WhereElementIsNotElementType().ToList();
            List<string> errorElCategories = new List<string>();
            string paramValue = "Ось 1";
            using (Transaction trans = new Transaction(activeDoc))
            {
                trans.Start("Change ELVORIA_Param");
                for (int i = 0; i < newEls.Count; i++)
                {
                    // Elements without the parameter are not changed. Only their category name is
                    // collected, so one category can appear many times before Distinct.
                    if (newEls[i].LookupParameter("Оси") != null)
                    {                            
                        newEls[i].LookupParameter("Оси").Set(paramValue);
                    }
                    else
                    {
                        errorElCategories.Add(newEls[i].Category.Name);
                    }
                }
                // The dialog is shown while the transaction is still open. The commit below runs
                // in both branches, so elements that do have the parameter keep the new value even
                // when a warning lists missing categories.
                if (errorElCategories.Count != 0)
                {
                    var distinctCat = errorElCategories.Distinct();
                    string elCategoryMessage = string.Join(Environment.NewLine, distinctCat);
                    TaskDialog taskDialog = Features.CreateTaskDialog("Нет параметра Оси", "Добавьте параметр Оси следующим категориям:", elCategoryMessage, TaskDialogIcon.TaskDialogIconWarning);
                    taskDialog.Show();
                }
                else
                {
                    // This count covers every collected element and is reported only when none of
                    // them lacked the parameter.
                    string elCount = newEls.Count.ToString();
                    TaskDialog taskDialog = Features.CreateTaskDialog("Параметр назначен", "Количество обработанных элементов:", elCount, TaskDialogIcon.TaskDialogIconNone);
                    taskDialog.Show();
                }
                trans.Commit();
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    internal class RunSetGridsParameterByDefault : IExternalEventHandler
    {
        /// <summary>
        /// This runs when the external event tied to this handler is raised and Revit calls back,
        /// and it performs the same work as the command.
        /// </summary>
        void IExternalEventHandler.Execute(UIApplication uiapp)
        {
            GridsParameterByDefault.Run(uiapp);
        }
        /// <summary>
        /// The returned string is the name Revit uses for this handler.
        /// </summary>
        string IExternalEventHandler.GetName()
        {
            return "Set Grid Param";
        }
    }
}
