/*
 * Collects every element in the piping-system and duct-system categories and, in one transaction,
 * writes a calculation parameter on each element that has it. Each write stores 1 and then 0, so 0
 * is the value kept. The final dialog reports how many elements were collected.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Helpers;
using Concept.Views;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class TurnOffSystem : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            Document doc = uiDocument.Document;
            View activeView = doc.ActiveView;
            Description = "Выключение расчетов";
            TaskDialog td;
            BasePoint projectBase = BasePoint.GetProjectBasePoint(doc);
            BasePoint sharedBase = BasePoint.GetSurveyPoint(doc);
            List<Element> pipingSystems = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_PipingSystem).ToList();
            List<Element> ductSystems = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_DuctSystem).ToList();
            // One transaction covers both loops, so the piping and duct changes are committed
            // together.
            Transaction transaction = new Transaction(doc);
            transaction.Start("Выключение расчетов");
            foreach (Element elem in pipingSystems)
            {
                var param = elem.get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_CALCULATION_PARAM);
                // Elements without this parameter are skipped silently, but they still count
                // toward the total reported below.
                if (!(param is null))
                {
                    // Both writes happen in the same transaction, so the 1 is overwritten and only
                    // 0 is committed.
                    param.Set(1);
                    param.Set(0);
                }
            }
            foreach (Element elem in ductSystems)
            {
                var param = elem.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_CALCULATION_PARAM);
                if (!(param is null))
                {
                    param.Set(1);
                    param.Set(0);
                }
            }
            transaction.Commit();
            // The figure is the number of elements collected, not the number changed. Three piping
            // and two duct elements report 5 even when one duct element lacks the parameter.
            td = Features.CreateTaskDialog("Выключение вычислений", $"Все вычисления успешно выключены: {pipingSystems.Count + ductSystems.Count}",
                "", TaskDialogIcon.TaskDialogIconNone);
            td.Show();
            return Result.Succeeded;
        }
        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }
}
