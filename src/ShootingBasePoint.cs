/*
 * Moves the survey point onto the project base point whenever their east-west, north-south or
 * elevation parameter values differ. All six values are read first. A differing pair triggers the
 * move, which writes the three survey-point parameters from the project base point inside a single
 * transaction. A survey point whose Clipped flag is set stops the command before any change. A
 * point that already matches only gets the confirming dialog. Each outcome except an exception
 * while reading sends a usage log entry.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Helpers;
using Concept.Views;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class ShootingBasePoint : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            Document doc = uiDocument.Document;
            View activeView = doc.ActiveView;
            Description = "Положение базовой точки и точки съемки совпадают";
            TaskDialog td;
            string logName = @"Инструменты Концепция_Перенести точку съемки";
            // These reads run before the try block, so the catch below does not cover them.
            BasePoint projectBase = BasePoint.GetProjectBasePoint(doc);
            BasePoint sharedBase = BasePoint.GetSurveyPoint(doc);
            double xPBasePoint = projectBase.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
            double yPBasePoint = projectBase.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
            double xPSharedPoint = sharedBase.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
            double yPSharedPoint = sharedBase.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
            double zPBasePoint = projectBase.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();
            double zPSharedPoint = sharedBase.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();

            try
            {
                // Equality is exact on each axis. East-west 10.0 against 10.0 with north-south 5.0
                // against 4.999 still triggers the move.
                if (xPBasePoint != xPSharedPoint || yPBasePoint != yPSharedPoint || zPBasePoint != zPSharedPoint)
                {
                    // When Clipped is true the command returns Cancelled before starting a
                    // transaction, so nothing is changed.
                    if (sharedBase.Clipped)
                    {
                        MessageBox.Show("Требуется открепить точку съемки", "Положение точки съемки", MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        KLogger.SendLog(logName, doc, true);
                        return Result.Cancelled;
                    }

                    // Each Set reads the project base value again instead of reusing the cached
                    // doubles. All three writes commit together.
                    Transaction transaction = new Transaction(doc);
                    transaction.Start("Перенос точки съемки");
                    sharedBase.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM)
                        .Set(projectBase.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble());
                    sharedBase.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM)
                        .Set(projectBase.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble());
                    sharedBase.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM)
                        .Set(projectBase.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble());
                    transaction.Commit();
                    td = Features.CreateTaskDialog("Положение точки съемки", "Положение базовой точки и точки съемки совпадают",
                        "", TaskDialogIcon.TaskDialogIconNone);
                    td.Show();
                    KLogger.SendLog(logName, doc, true);
                    return Result.Succeeded;
                }
                else
                {
                    td = Features.CreateTaskDialog("Положение точки съемки", "Положение базовой точки и точки съемки совпадают",
                        "", TaskDialogIcon.TaskDialogIconNone);
                    td.Show();
                    KLogger.SendLog(logName, doc, true);
                    // A point that already matches returns Cancelled, so Revit records no change.
                    // The user still sees the same message as after a move.
                    return Result.Cancelled;
                }
            }
            catch (Exception)
            {
                // The exception's details are dropped. The user sees only a generic error, and the
                // log entry is marked failed.
                MessageBox.Show("Ошибка выполнения", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                KLogger.SendLog(logName, doc, false);
                return Result.Failed;
            }
        }
        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }
}
