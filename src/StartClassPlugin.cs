/*
 * Command that loads all rooms, sorted by number within each level, together with their levels,
 * and opens the room window on them.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Windows;

namespace Concept
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    class StartClassPlugin : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            Autodesk.Revit.DB.View activeView = doc.ActiveView;

            var library = WorkClass.GetAllRooms(doc);
            List<Element> instances = library.Item1;
            List<Level> allLevels = library.Item2;

            
            UserWindRoom userWindow = new UserWindRoom(instances, allLevels, doc);

            
            // ShowDialog blocks until the window closes and keeps the command's API context alive,
            // so the room windows can start transactions directly without an external event.
            userWindow.ShowDialog();

            return Result.Succeeded;
        }

       
    }
}
