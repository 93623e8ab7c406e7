/*
 * Runs the level check either through a window or silently. Execute collects every level instance
 * sorted by elevation and builds a WindowCheckLevels with the document, the silent flag, the
 * inherited Log and the current Correct value. In silent mode the window's three check handlers
 * are called directly and the window is never shown; otherwise the window is opened and the user
 * triggers the checks.
 */
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class LevelsManagerCmd : CmdBaseClass, IExternalCommand
    {
        private ExternalCommandData _commandData;
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _commandData = commandData;
            var uidoc = _commandData.Application.ActiveUIDocument;
            var doc = uidoc.Document;
            View docActiveView = doc.ActiveView;
            Description = "Уровни в проекте выставлены по плитам перекрытий и названы по BIM-стандарту. Отсутствие дублирования уровней";
            string loggerCheckList = "Чек-лист BIM_Проверка уровней";
                    try 
                    {
               
                        // Levels sorted by elevation so the window lists them in that order.
                        var levels = new FilteredElementCollector(doc)
                       .OfCategory(BuiltInCategory.OST_Levels)
                       .WhereElementIsNotElementType()
                       .OrderBy(it => ((Level)it).Elevation).ToList();

                        WindowCheckLevels windowChecklevels = new WindowCheckLevels(levels, doc,SilenceMode, Log, Correct);
                        if (SilenceMode)
                        {
                            // The handlers run in this order: names, duplicated levels, then
                            // levels against floors; the window itself is passed as sender and a
                            // fresh RoutedEventArgs stands in for a click.
                            windowChecklevels.ShowWrongNames_Click(windowChecklevels, new RoutedEventArgs());
                            windowChecklevels.CheckDoubledLevels_Click(windowChecklevels, new RoutedEventArgs());
                            windowChecklevels.CheckLevelAndFloors(windowChecklevels,new RoutedEventArgs());
                            // The window keeps its own flag, so the result is read back from it.
                            Correct = windowChecklevels.Correct;
                        }
                       
                        else
                        {
                            // Show returns at once without waiting for the window to close, so the
                            // success log below is sent and Succeeded returned before the user
                            // runs any check in the window.
                            windowChecklevels.Show();
                        }
                if(!SilenceMode)Helpers.KLogger.SendLog(loggerCheckList, doc, true);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                if (!SilenceMode)
                {
                    var logWnd = new Views.LogWnd(e.Message);
                    Helpers.KLogger.SendLog(loggerCheckList, doc, false);
                    logWnd.Show();
                }
  
                return Result.Failed;
            }
        }
    }
}
