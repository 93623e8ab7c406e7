/*
 * Fills ELVORIA_Объем on monolithic stair runs and landings with each element's material volume.
 * Runs and landings are picked by the family name of their type; when neither exists a dialog says
 * so and the command ends as a success. A probe warns if the parameter is missing, then one
 * transaction writes all landings first and then all runs. Any failure inside the loops stops the
 * remaining writes and shows a single material warning, and the transaction is still committed.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Linq;
using Concept.Views;
using Concept.Helpers;
using ApartmentParameters;

namespace Concept.CP_CA.Checking.VolumeCalculation
{
    [Transaction(TransactionMode.Manual)]
    public class CmdVolumeCalculation : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string nessage, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            string comName = "Инструменты Концепция_Объем лестниц";
            try
            {
                // Type family names are compared exactly, so a family named with a suffix or in
                // different letter case is not picked up.
                var runs = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Stairs)
                    .WhereElementIsNotElementType().Where(e => doc.GetElement(e.GetTypeId()).get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() == "Монолитный марш").ToList();
                var landings = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StairsLandings)
                    .WhereElementIsNotElementType().Where(e => doc.GetElement(e.GetTypeId()).get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() == "Монолитная площадка").ToList();
                // Returning here skips the transaction entirely; nothing is written or committed.
                if (runs.Count == 0 && landings.Count == 0)
                {
                    TaskDialog.Show("Расчет объема лестниц", "В модели отсутствуют элементы категории \"Лестницы\"");
                    KLogger.SendLog(comName, doc, true);
                    return Result.Succeeded;
                }

                // The probe reads the first run, else the first landing. If the parameter is
                // missing, it throws, the missing-parameter message is shown, but the command still
                // continues.
                try
                {
                    var param_vol = (runs.FirstOrDefault() ?? landings.First()).LookupParameter("ELVORIA_Объем").Definition;
                }
                catch
                {
                    string message = "Категория \"Лестницы\" не содержит параметр \"ELVORIA_Объем\"." + Environment.NewLine + "Чтобы добавить, запустите скрипт \"Справочники\"-> \"Добавить общие параметры\" и выберете \"Конструктив(КЖ)\".";
                    Common.TaskDialogErr("Ошибка", message);
                }

                using (Transaction tr = new Transaction(doc))
                {
                    tr.Start("Расчет объема лестниц");
                    try 
                    {
                        if (landings != null)
                        {
                            foreach (var el in landings)
                            {
                                // Uses the volume of the first non-paint material, in internal
                                // units. An element without a material makes First throw, and so
                                // does a missing ELVORIA_Объем parameter.
                                el.LookupParameter("ELVORIA_Объем").Set(el.GetMaterialVolume(el.GetMaterialIds(false).First()));
                            }
                        }

                        if (runs != null)
                        {
                            foreach (var el in runs)
                            {
                                el.LookupParameter("ELVORIA_Объем").Set(el.GetMaterialVolume(el.GetMaterialIds(false).First()));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // One catch covers both loops: if the third landing fails, the first two
                        // keep their new values and no run is written at all. The message mentions
                        // materials but also appears for a missing parameter.
                        TaskDialog.Show("Расчет объема лестниц", "Не у всех лестниц заполнен материал");
                    }
                    // Commit runs after the catch as well, so partial results are saved.
                    tr.Commit();
                }
                KLogger.SendLog(comName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Exceptions outside the transaction, such as one thrown while reading type family
                // names, end here and the command returns Failed.
                LogWnd logWind = new LogWnd(ex.Message);
                KLogger.SendLog(comName, doc, false);
                logWind.Show();
                return Result.Failed;
            }
        }

    }
}
