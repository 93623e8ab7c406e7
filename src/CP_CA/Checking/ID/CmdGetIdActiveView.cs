/*
 * Revit command that collects the elements of the active view, adds their Ids to Log under a
 * heading, opens the log and reports a successful run through KLogger. Any exception shows its
 * message in a LogWnd, reports a failed run and returns Failed.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Concept.Views;
using System.Linq;
using Concept.Helpers;

namespace Concept.CP_CA.Checking.ID
{
    [Transaction(TransactionMode.Manual)]
    public class CmdGetIdActiveView : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            string comName = "Инструменты Концепция_Получить ID";

            try
            {
               var elementsInView = Features.GetElementsInActiveView(doc);


                Log.Add("Элементы на активном виде:", elementsInView.Select(el => el.Id));


                OpenLog();
                KLogger.SendLog(comName, doc, true);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                LogWnd logWind = new LogWnd(ex.Message);
                // KLogger gets false here and true on the normal path, so the report tells the two
                // outcomes apart.
                KLogger.SendLog(comName, doc, false);
                logWind.Show();
                return Result.Failed;
            }
        }
    }
}
