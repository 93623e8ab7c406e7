/*
 * For each volume of interest, takes the endpoints of its geometry curves and finds the least and
 * greatest X, Y and Z. From these it builds an outline and counts the walls whose bounding boxes
 * lie inside it. The corner points and the wall count are shown in message boxes, one pair per
 * volume. The command finishes with Succeeded; nothing is changed in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Concept.Helpers;
using Concept.Views;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class UnprojectedElements : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            Document doc = uiDocument.Document;
            View activeView = doc.ActiveView;
            List<Element> volumeView = new List<Element>();
            List<Curve> curves = new List<Curve>();
            List<XYZ> allPoints = new List<XYZ>();
            List<Element> mass = new List<Element>();
            volumeView = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_VolumeOfInterest).WhereElementIsNotElementType().ToList();
            // There is no return here. With zero volumes the loop below runs no times, so only
            // this dialog appears.
            if (volumeView.Count() == 0)
            {
                TaskDialog td = Features.CreateTaskDialog("Непроектные 3д-объекты", "В проекте не найдены области видимости", "",
                    TaskDialogIcon.TaskDialogIconShield);
                td.Show();
            }
            mass = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType().ToList();
            Options op = new Options {ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine};
            foreach (Element vol in volumeView)
            {
                // allPoints is shared across iterations. Clearing it makes each volume's extent
                // come from its own curves only.
                allPoints.Clear();
                // Cast throws InvalidCastException if the geometry contains any object that is not
                // a Curve. Nothing in this method catches it.
                curves = vol.get_Geometry(op).Cast<Curve>().ToList();
                foreach (Curve cur in curves)
                {
                    XYZ startPoint = cur.GetEndPoint(0);
                    XYZ endPoint = cur.GetEndPoint(1);
                    allPoints.Add(endPoint);
                    allPoints.Add(startPoint);
                }
                
                // Min and Max throw InvalidOperationException on an empty list, which happens when
                // a volume yields no curves. For curves (0,0,0)–(10,0,0) and (10,5,3)–(0,5,3), min
                // is (0,0,0) and max is (10,5,3).
                double minX = allPoints.Select(it => it.X).Min();
                double minY = allPoints.Select(it => it.Y).Min();
                double minZ = allPoints.Select(it => it.Z).Min();
                double maxX = allPoints.Select(it => it.X).Max();
                double maxY = allPoints.Select(it => it.Y).Max();
                double maxZ = allPoints.Select(it => it.Z).Max();
                // The outline's corners are built from the minima and the maxima. For an
                // axis-aligned box they are two of its corners; a rotated box gets the outline
                // around it.
                XYZ min = new XYZ(minX, minY, minZ);
                XYZ max = new XYZ(maxX, maxY, maxZ);
                MessageBox.Show($"Минимальная точка: X:{min.X} Y:{min.Y} Z:{min.Z}"+"\n"+ $"Максимальная точка: X:{max.X} Y:{max.Y} Z:{max.Z}");
                Outline sf = new Outline(min, max);
                // BoundingBoxIsInsideFilter keeps only walls whose bounding box lies wholly inside
                // the outline. Walls crossing its boundary are left out.
                List<Element> filteredMass =  new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Walls)
                    .WhereElementIsNotElementType()
                    .WherePasses(new BoundingBoxIsInsideFilter(sf))
                    .ToList();
                // Only the count is shown. The filtered walls are not used any further.
                MessageBox.Show(filteredMass.Count().ToString());
            }
            
            return Result.Succeeded;
        }
        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }
}
