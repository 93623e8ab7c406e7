/*
 * A test command that reads the "ADSK_Обозначение" parameter from the first wall instance in the
 * document and shows its text in a message box.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;
using System.Windows;

namespace Concept
{
     [Transaction(TransactionMode.Manual)]
    class Test : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View activeView = doc.ActiveView;

            // The collector returns instances only, so wall types are excluded, and FirstOrDefault
            // gives null when the document has no walls.
            var elems = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType();
            var elem = elems.FirstOrDefault();

            // Falls back to "Дефолт" when there is no wall, the parameter is missing or has no
            // string value.
            var paramValue = elem?.LookupParameter("ADSK_Обозначение")?.AsString() ?? "Дефолт";
            
            MessageBox.Show(paramValue);

            return Result.Succeeded;
        }

        public static void Run (UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;

        }
    }
}
