/*
 * Skeleton of a Revit command: Execute reads the active document and view and returns Succeeded
 * without changing anything, and the static Run only fetches the active document, so neither
 * method has any effect on the model.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System.Transactions;
using Concept.Views;
using View = Autodesk.Revit.DB.View;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class ClassTemplate : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View docActiveView = doc.ActiveView;


            return Result.Succeeded;
        }
        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }


}
