/*
 * Checks doors and windows whose family names match one exact value each, and reports those the
 * Features helpers flag as wrong. Execute collects door and window instances, filters them by the
 * family name read from each instance's type, hands each list to Features.GetWrongDoors or
 * GetWrongWindows, and writes the outcome into the inherited Log before calling OpenLog. Correct
 * is set to true only when both lists come back empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.LOG;
using View = Autodesk.Revit.DB.View;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class DoorsAndWindows : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uidoc = commandData.Application.ActiveUIDocument;
            var doc = uidoc.Document;

            View docActiveView = doc.ActiveView;
            var wrongDoors = new List<Element>();
            var wrongWindows = new List<Element>();
            Description =
                "Габариты проемов в дверях и окнах заданы через параметры Высота и Ширина. Имена типоразмеров семейств отражают габариты проема";


            string loggerCheckList = "Чек-лист BIM_Проверка ширины и высоты проемов";
            try
            {
                // The family name comes from the element's type, not the instance; the comparison
                // is exact and case-sensitive, so a family named differently, even by one letter,
                // is skipped rather than reported.
                List<Element> doors = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Doors)
                    .WhereElementIsNotElementType()
                    .Where(e => doc.GetElement(e.GetTypeId()).get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM)
                                    .AsString() == "Дверь")
                    .ToList();

                List<Element> windows = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Windows)
                    .WhereElementIsNotElementType()
                    .Where(e => doc.GetElement(e.GetTypeId()).get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM)
                                    .AsString() == "Оконный блок")
                    .ToList();

                wrongDoors = Features.GetWrongDoors(doors);
                wrongWindows = Features.GetWrongWindows(windows);



                // With no findings a single info entry is logged; otherwise each non-empty list
                // gets its own Error entry carrying the element IDs, so a model with only bad
                // windows yields one entry.
                if (wrongDoors.Count == 0 && wrongWindows.Count == 0)
                {
                    Log.Add("Ошибок не обнаружено");
                    Correct = true;
                }
                else
                {

                    if (wrongDoors.Count > 0)
                    {
                        Log.Add(
                            "Параметры Высота и Ширина двери не отражают габариты проема в имени типа:",
                            LogStatus.Error, wrongDoors.Select(d => d.Id));
                    }

                    if (wrongWindows.Count > 0)
                    {
                        Log.Add(
                            "Параметры Примерная высота и Примерная ширина окон не отражают габариты проема в имени типа:",
                            LogStatus.Error, wrongWindows.Select(d => d.Id));
                    }

                }

                // OpenLog runs on both branches and regardless of SilenceMode; only the KLogger
                // report below is skipped in silent mode.
                OpenLog();

                if(!SilenceMode)Concept.Helpers.KLogger.SendLog(loggerCheckList, doc, true);

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                if (!SilenceMode)
                {
                    var logWnd = new Views.LogWnd(e.Message);
                    Concept.Helpers.KLogger.SendLog(loggerCheckList, doc, false);
                    logWnd.Show();
                }
                return Result.Failed;
            }
        }
    }
}
