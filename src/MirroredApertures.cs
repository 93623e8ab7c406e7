/*
 * Marks mirrored doors, windows and two kinds of prefabricated structural framing with a text
 * parameter, reports them, and can show them on a dedicated 3D view. A first transaction collects
 * those elements and clears the parameter on all of them, cancelling if any element lacks it. A
 * second transaction writes the mark on mirrored elements, builds a per-family count for the log
 * and the dialog, and, if the user picks the command link, creates or updates a parameter filter
 * and a 3D view that hides unmarked elements. SilenceMode, Log, Correct and Description are
 * inherited from CmdBaseClass; SilenceMode decides whether dialogs are shown or results are only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Helpers;
using Concept.Views;

namespace Concept
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class MirroredApertures : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            
            var uiDoc = commandData.Application.ActiveUIDocument;
            var doc = uiDoc.Document;
            View newView3D = null;
            TaskDialog ts;
            List<Element> col = new List<Element>();
            List<Element> framingCol = new List<Element>();
            string paramName = "ELVORIA_ЗеркальныйПроем";
            Description = "В проекте не должно быть отзеркаленных объектов категории Окна и двери (за исключением межкомнатных дверей), а также сборных маршей и площадок";
            // Framing instances are kept only when their type name exactly equals one of these two
            // names; other structural framing is ignored.
            List<string> framingGM = new List<string> {"Сборная площадка", "Сборный марш"};
            string keyDoc = "Чек-лист BIM_Поиск зеркальных элементов";


            
            try

            {
                // The view is looked up by name before any change, and this result later decides
                // whether a new view is built or the existing one is activated as it is.
                var existingView = new FilteredElementCollector(doc).OfClass(typeof(View3D)).WhereElementIsNotElementType().Cast<View3D>()
                    .Where(it => it.Name == "ELVORIA_Зеркальные проемы").FirstOrDefault();

                var familyCat = new LogicalOrFilter(new List<ElementFilter>()
                {
                    new ElementCategoryFilter(BuiltInCategory.OST_Doors),
                    new ElementCategoryFilter(BuiltInCategory.OST_Windows)
                });
                using (Transaction tr = new Transaction(doc))
                {
                    tr.Start("Clear parameter in apertures");
                    col = new FilteredElementCollector(doc).WherePasses(familyCat).WhereElementIsNotElementType().ToList();
                    // The type is fetched for each instance to read its type name; a missing type
                    // or name yields null and excludes the element.
                    framingCol = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralFraming).WhereElementIsNotElementType().Where(e=>
                    {
                        var type = doc.GetElement(e.GetTypeId());
                        string typeName = type?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString();
                        if (typeName != null)
                            return framingGM.Contains(typeName);
                        return false;
                    }).ToList();
                    // With no doors, windows or matching framing there is nothing to check, so the
                    // command cancels and disposing the open transaction rolls it back.
                    if (col.Count == 0 & framingCol.Count == 0)

                    {
                        if (SilenceMode)
                        {
                            Log.Add("В проекте отсутствуют Двери, Окна и Несущий каркас");
                            return Result.Cancelled;
                        }
                        ts = Features.CreateTaskDialog("Ошибка", "В проекте отсутствуют Двери, Окна и Несущий каркас");
                        ts.Show();
                        if (!SilenceMode) KLogger.SendLog(keyDoc, doc);
                        return Result.Cancelled;
                    }

                    try
                    {
                        // Clearing every element first means an element marked in an earlier run
                        // but no longer mirrored loses its mark. If any element lacks the
                        // parameter, LookupParameter yields null and Set throws
                        // NullReferenceException, which is caught below; the cancel then discards
                        // the clearing done so far, because the transaction is disposed
                        // uncommitted.
                        col.ForEach(it => { it.LookupParameter(paramName).Set(""); });
                        framingCol.ForEach(it => { it.LookupParameter(paramName).Set(""); });
                    }

                    catch (NullReferenceException)
                    {
                        if (SilenceMode)
                        {
                            Log.Add("В проект не добавлен параметр " + paramName + " для дверей,окон или несущего каркаса");
                            Correct = false;
                        }
                        else
                        {
                            var dialog = Features.CreateTaskDialog("Предупреждение",
                                "В проект не добавлен параметр " + paramName + " для дверей,окон или несущего каркаса");
                            dialog.Show();
                        }
                        if (!SilenceMode) KLogger.SendLog(keyDoc, doc);
                        return Result.Cancelled;
                    }


                    tr.Commit();
                }
                using (Transaction tr = new Transaction(doc))
                {
                    tr.Start("Create new 3D view with mirrored apartures only");
                    var cats = new List<BuiltInCategory>()
                    {
                        BuiltInCategory.OST_Doors,
                        BuiltInCategory.OST_Windows,
                        BuiltInCategory.OST_StructuralFraming,
                    };
                    // The Parameter object is needed only for its Id, on which the filter rule
                    // below is built; it is taken from the first instance found in these
                    // categories.
                    var param = GetParameterInCategory(doc, cats, paramName);
                    if (param == null)
                    {
                        if (SilenceMode)
                        {
                            return Result.Succeeded;
                        }
                        ts = Features.CreateTaskDialog("Ошибка", "Параметр не найден");
                        ts.Show();
                        if (!SilenceMode) KLogger.SendLog(keyDoc, doc);
                        return Result.Succeeded;
                    }
                    // Framing is merged into the door and window list so the mirrored check, the
                    // marking and the count treat all three categories alike.
                    col.AddRange(framingCol);
                    // Mirrored instances are kept unless their family name contains Межкомнатная;
                    // the cast to FamilyInstance is needed because the list is typed as Element.
                    var doorMirroredCol = col.Where(a => (a as FamilyInstance).Mirrored).Where(a => !(a as FamilyInstance).Symbol.FamilyName.Contains("Межкомнатная")).ToList();
                    doorMirroredCol.ForEach(it => { it.LookupParameter(paramName).Set("Зеркальный"); });
                    var text = new List<string>();
                    foreach (var door in doorMirroredCol)
                    {
                        text.Add((door as FamilyInstance).Symbol.Family.Name.ToString());
                    }
                    // Grouping by family name counts mirrored instances per family: three
                    // instances of family A and one of family B produce the lines A 3 and B 1.
                    var count = from t in text
                                group t by t;
                    var typesAndCount = string.Join(Environment.NewLine, count.Select(t => t.Key + " " + t.Count()));
                    TaskDialog dialog = new TaskDialog("Зеркальные элементы")
                    { TitleAutoPrefix = false, MainIcon = TaskDialogIcon.TaskDialogIconInformation, MainContent = typesAndCount };
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Показать на 3D-виде");
                    var res = TaskDialogResult.Cancel;

                    // Correct and the log entry are set before the silent-mode exit, so a silent
                    // run still records the result; the error entry also carries the ids of the
                    // mirrored elements.
                    if (doorMirroredCol.Count == 0)
                    {
                        Log.Add("Отзеркаленных элементов нет");
                        Correct = true;
                    }
                    else
                    {
                        Log.Add("Отзеркаленные типы и их количество " + typesAndCount, LOG.LogStatus.Error, doorMirroredCol.Select(it => it.Id));
                        Correct = false;
                    }


                    if (SilenceMode)
                    {
                        return Result.Succeeded;
                    }
                    res = dialog.Show();

                    // Closing the dialog any other way commits the marks and stops; only the
                    // command link goes on to build the filter and the view.
                    if (res != TaskDialogResult.CommandLink1)
                    {
                        tr.Commit();
                        if (!SilenceMode) KLogger.SendLog(keyDoc, doc);
                        return Result.Succeeded;
                    }

                    var filterCat = new List<ElementId>()
                        {
                            new ElementId(BuiltInCategory.OST_Doors),
                            new ElementId(BuiltInCategory.OST_Windows),
                            new ElementId(BuiltInCategory.OST_StructuralFraming)
                        };
                    // The rule passes elements whose parameter does not contain Зеркальный,
                    // compared case-sensitively, which are the unmarked ones; making this filter
                    // invisible in the view leaves only marked elements of these categories
                    // visible.
                    var filterRule = ParameterFilterRuleFactory.CreateNotContainsRule(param.Id, "Зеркальный", true);
                    ElementFilter filter = new ElementParameterFilter(filterRule);
                    ParameterFilterElement paramFilter = null;
                    try

                    {
                        // One case in which Create throws ArgumentException is a name already in
                        // use; the handler then reuses the existing filter of that name and
                        // overwrites its categories and rule, so repeated runs keep one filter up
                        // to date.
                        paramFilter = ParameterFilterElement.Create(doc, "ELVORIA_ЗеркальныйПроем", filterCat, filter);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        var exists = new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Where(it => it.Name == "ELVORIA_ЗеркальныйПроем").FirstOrDefault();
                        paramFilter = exists as ParameterFilterElement;
                        try

                        {
                            // If the categories cannot be set on the reused filter, the command
                            // cancels with the same missing-parameter message used above.
                            paramFilter.SetCategories(filterCat);
                        }
                        catch
                        {
                            if (SilenceMode)
                            {
                                Log.Add("В проект не добавлен параметр " + paramName + " для дверей,окон или несущего каркаса");
                                Correct = false;
                            }
                            else
                            {
                                var warningDialog = Features.CreateTaskDialog("Предупреждение",
                                    "В проект не добавлен параметр " + paramName + " для дверей,окон или несущего каркаса");
                                warningDialog.Show();
                            }
                            if (!SilenceMode) KLogger.SendLog(keyDoc, doc);
                            return Result.Cancelled;
                        }
                        paramFilter.SetElementFilter(filter);
                    }
                    // A view is created and configured only when none of that name exists; an
                    // existing view is not changed here and is simply activated after the commit.
                    if (existingView == null)
                    {
                        // The first 3D view family type found is used, because CreateIsometric
                        // requires a view family type Id.
                        var vtypeAxo = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(it => it.ViewFamily == ViewFamily.ThreeDimensional);
                        newView3D = View3D.CreateIsometric(doc, vtypeAxo.Id);
                        newView3D.Name = "ELVORIA_Зеркальные проемы";
                        newView3D.AreAnnotationCategoriesHidden = true;
                        newView3D.AddFilter(paramFilter.Id);
                        newView3D.SetFilterVisibility(paramFilter.Id, false);
                        //список категорий, которые нужно отключить
                        var categoriesList = new List<ElementId>()
                        {
                            new ElementId(BuiltInCategory.OST_Entourage),
                            new ElementId(BuiltInCategory.OST_Walls),
                            new ElementId(BuiltInCategory.OST_Floors),
                            new ElementId(BuiltInCategory.OST_Ceilings),
                            new ElementId(BuiltInCategory.OST_Roofs),
                            new ElementId(BuiltInCategory.OST_Furniture),
                            new ElementId(BuiltInCategory.OST_Columns),
                            new ElementId(BuiltInCategory.OST_Stairs),
                            new ElementId(BuiltInCategory.OST_CurtainWallMullions),
                            new ElementId(BuiltInCategory.OST_CurtainWallPanels),
                            new ElementId(BuiltInCategory.OST_Parking),
                            new ElementId(BuiltInCategory.OST_PlumbingFixtures),
                            new ElementId(BuiltInCategory.OST_MechanicalEquipment),
                            new ElementId(BuiltInCategory.OST_Casework),
                            new ElementId(BuiltInCategory.OST_FurnitureSystems),
                            new ElementId(BuiltInCategory.OST_Lines),
                            new ElementId(BuiltInCategory.OST_StairsRailing),
                            new ElementId(BuiltInCategory.OST_ElectricalEquipment),
                            new ElementId(BuiltInCategory.OST_GenericModel),
                            new ElementId(BuiltInCategory.OST_Planting),
                            new ElementId(BuiltInCategory.OST_StructuralColumns),
                            new ElementId(BuiltInCategory.OST_SpecialityEquipment),
                            new ElementId(BuiltInCategory.OST_DuctTerminal),
                            new ElementId(BuiltInCategory.OST_PipeCurves),
                            new ElementId(BuiltInCategory.OST_PipeFitting),
                            new ElementId(BuiltInCategory.OST_PipeAccessory),
                            new ElementId(BuiltInCategory.OST_Topography),
                            new ElementId(BuiltInCategory.OST_LightingFixtures)
                        };
                        // CanCategoryBeHidden is checked first because SetCategoryHidden throws
                        // for categories this view cannot hide, which would abort the whole
                        // command through the outer catch.
                        foreach (var cat in categoriesList) if (newView3D.CanCategoryBeHidden(cat)) newView3D.SetCategoryHidden(cat, true);
                        // Linked model instances are hidden so that only elements of this document
                        // remain, with one HideElements call per link.
                        var links = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).WhereElementIsNotElementType().ToList();
                        foreach (var link in links)
                        {
                            newView3D.HideElements(new List<ElementId>() { link.Id });
                        }
                    }
                    tr.Commit();
                }
                // The active view is switched only after the second transaction has committed.
                if (existingView != null)
                {
                    uiDoc.ActiveView = existingView;
                }
                else
                {
                    uiDoc.ActiveView = newView3D;
                }

                OpenLog();

                if (!SilenceMode) KLogger.SendLog(keyDoc, doc);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                if (!SilenceMode)
                {
                    LogWnd log = new LogWnd(ex.Message);
                    KLogger.SendLog(keyDoc, doc, false);
                    log.Show();
                }
                return Result.Failed;
            }
        }
        /// <summary>
        /// Returns the named parameter from the first placed instance of the first category that
        /// yields one, trying categories in list order. A category with no instances gives a null
        /// FirstElement, which the null-conditional turns into a null parameter, so the loop moves
        /// on to the next category; only an exception stops the search early with null.
        /// </summary>
        public static Parameter GetParameterInCategory(Document doc, List<BuiltInCategory> cats, string paramName)
        {
            foreach (var cat in cats)
                try

                {
                    Parameter param = new FilteredElementCollector(doc).OfCategory(cat).WhereElementIsNotElementType().FirstElement()?.LookupParameter(paramName);
                    if (param != null) return param;
                }
                catch
                {
                    return null;
                }

            return null;
        }
    }
}
