/*
 * Command that places a spot elevation with a leader on each pipe visible in the active view, at
 * the origin point of the pipe's location line, all within one transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace Concept
{
    [TransactionAttribute(TransactionMode.Manual)]
    internal class CreateSpotDimentions : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View view = doc.ActiveView;
            List<Reference> pipesRef = new List<Reference>();

            XYZ zeroPoint = new XYZ(0, 0, 0);
            // Passing the view id limits the collector to pipes visible in the active view, not
            // the whole model.
            List<Element> pipes = new FilteredElementCollector(doc, view.Id)
                .OfCategory(BuiltInCategory.OST_PipeCurves)
                .WhereElementIsNotElementType()
                .ToList();

            // With no pipes the command stops as Cancelled before any transaction is started.
            if (pipes.Count() == 0)
            {
                System.Windows.MessageBox.Show("На активном виде нет труб");
                return Result.Cancelled;
            }

            foreach (Element pipe in pipes)
            {
                Reference pipeRef = new Reference(pipe);
                pipesRef.Add(pipeRef);
            }

            using (Transaction tran = new Transaction(doc))
            {
                tran.Start("Create spotDimentions for pipes");
                foreach (Reference r in pipesRef)
                {
                    Element pipe = doc.GetElement(r.ElementId);
                    XYZ pipeCoords = ((pipe.Location as LocationCurve).Curve as Line).Origin;
                    // The same point is used as origin, bend, end and reference point, so the
                    // elevation is anchored on the pipe itself; the final true requests a leader.
                    doc.Create.NewSpotElevation(view, r, pipeCoords, pipeCoords, pipeCoords, pipeCoords, true);
                }

                tran.Commit();
            }

            return Result.Succeeded;
        }

        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }
}
