using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Lighting;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Concept.Extensions;

namespace Concept
{
    /// <summary>
    /// Базовая точка проекта
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class BasePointOfProject : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View activeView = doc.ActiveView;

            TaskDialog mainDialog;
            // Expected height of the base point above the first-floor level, in millimetres: 150
            // for levels set by slabs, 0 for levels set by finished floor. The starting value
            // matches the silent default.
            int selectedConfig = 150;
            // These stay null when a grid is not found. The check does not stop there; it later
            // treats that as no grid passing through the base point.
            Element gridA = null;
            Element gridOne = null;
            // Grids among 1 and А that share the base point's X (column) or Y (row) in
            // millimetres. Both lists must be non-empty for the position to pass.
            List<Element> gridColumn = new List<Element>();
            List<Element> gridRow = new List<Element>();
            Description = "Базовая точка находится на пересечении осей 1-А, на плоскости чистого пола первого этажа";
            string logName = "Чек-лист BIM_Расположение базовой точки";

            try
            {
                BasePoint basePoint = BasePoint.GetProjectBasePoint(doc);

                List<Element> grids = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Grids)
                    .WhereElementIsNotElementType()
                    .ToList();
                try
                {

                    // StartsWith together with Length == 1 means the name is exactly "А", so names
                    // like "А1" or "А'" are ignored. First throws when nothing matches, and that
                    // lands in the catch below.
                    gridA = grids.Where(it => it.Name.StartsWith("А"))
                        .Where(it => it.Name.Length == 1)
                        .First();
                    // The same rule applies to "1", so "10" or "1'" do not qualify. If А was found
                    // but 1 was not, gridA stays set and only that grid is examined later.
                    gridOne = grids.Where(it => it.Name.StartsWith("1"))
                        .Where(it => it.Name.Length == 1)
                        .First();
                }
                catch (Exception)
                {
                    // Execution continues after this message, so a run with missing grids still
                    // reaches the level check and then fails on the intersection test instead of
                    // returning here.
                    if (SilenceMode)
                    {
                        Log.Add("Не найдены оси А и 1");
                        Correct = false;
                    }
                    else
                    {
                        MessageBox.Show("Не найдены оси А и 1", "Положение базовой точки проекта",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                }

                // Takes the first level whose name begins with "Этаж 01". If several levels match,
                // which one is used depends on collector order.
                Element firstFloor = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .WhereElementIsNotElementType()
                    .FirstOrDefault(it => it.Name.StartsWith("Этаж 01"));

                mainDialog = Features.CreateTaskDialog("Положение базовой точки проекта", "", "Выберите конфигурацию",
                    TaskDialogIcon.TaskDialogIconNone);
                mainDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Уровни по плитам");
                mainDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2,
                    "Уровни по чистому полу (для старых проектов)");
                // Silent runs cannot ask, so they assume the slab-level convention.
                if (SilenceMode)
                {
                    selectedConfig = 150;
                }
                else
                {
                    TaskDialogResult mainResult = mainDialog.Show();

                    if (mainResult == TaskDialogResult.CommandLink1)
                    {
                        selectedConfig = 150;
                    }
                    else
                    {
                        // Any result other than the first link, including closing the dialog,
                        // selects the finished-floor convention with a zero offset.
                        selectedConfig = 0;
                    }
                }


                // A missing level ends the check as Cancelled before any coordinates are compared.
                if (firstFloor == null)
                {
                    if (SilenceMode)
                    {
                        Log.Add("Не найден уровень первого этажа в проекте");
                        Correct = false;
                    }
                    else
                    {
                        TaskDialog wrongLevelDialog = Features.CreateTaskDialog("Положение базовой точки проекта",
                            "Не найден уровень первого этажа в проекте", "", TaskDialogIcon.TaskDialogIconWarning);
                        wrongLevelDialog.Show();
                    }
                    if (!SilenceMode)
                        Concept.Helpers.KLogger.SendLog(logName, doc);
                    return Result.Cancelled;
                }

                //координаты base point
                double basePointX = Math.Round(basePoint.Position.X, 8);
                double basePointY = Math.Round(basePoint.Position.Y, 8);
                double basePointZ = Math.Round(basePoint.Position.Z, 8);
                // Heights are compared in whole millimetres. Example: base point Z at 150 mm and
                // level elevation at 0 mm give 150, which passes only under the slab convention.
                // With the level at 150 mm the difference is 0, which passes only under the
                // finished-floor convention.
                int basePointZnew = Features.ConvertFeetToMillimetres(basePointZ);
                //координаты уровня
                int levelPointZ = Features.ConvertFeetToMillimetres((firstFloor as Level).Elevation);
                //высота base point над уровнем
                int heightBasePlateLevel = basePointZnew - levelPointZ;

                XYZ basePointXYZ = new XYZ(basePointX, basePointY, basePointZ);

                // X and Y of the base point in millimetres. Grid origins go through the same
                // rounding and conversion, so both sides of the exact equality below are treated
                // alike.
                int DesiredCoordX = Features.ConvertFeetToMillimetres(basePointX);
                int DesiredCoordY = Features.ConvertFeetToMillimetres(basePointY);

                // Only grids "1" and "А" are looked at; a grid counts only if its line origin
                // shares the base point's X (column) or Y (row). A grid matching both goes to the
                // column list only, because of the else-if. An arc grid has no line origin and
                // does not count.
                foreach (Grid el in grids.Where(it => it == gridOne || it == gridA))
                {
                    if (!(el.Curve is Line)) continue;
                    //координаты осей
                    double gridCoordX = Math.Round((el.Curve as Line).Origin.X, 8);
                    double gridCoordY = Math.Round((el.Curve as Line).Origin.Y, 8);
                    int gridCoordXnew = Features.ConvertFeetToMillimetres(gridCoordX);
                    int gridCoordYnew = Features.ConvertFeetToMillimetres(gridCoordY);
                    if (gridCoordXnew == DesiredCoordX)
                    {
                        gridColumn.Add(el);
                    }

                    else if (gridCoordYnew == DesiredCoordY)
                    {
                        gridRow.Add(el);
                    }
                }

                // If either list is empty the position check fails. The height is examined only
                // once the base point lies on both a column grid and a row grid.
                if (gridColumn.Count() == 0 | gridRow.Count() == 0)
                {
                    Log.Add("Базовая точка не расположена на пересечении осей", Concept.LOG.LogStatus.Error);
                    if (SilenceMode)
                    {
                        Correct = false;
                    }
                    else
                    {
                        OpenLog();
                    }
                    if (!SilenceMode)
                        Concept.Helpers.KLogger.SendLog(logName, doc);
                    return Result.Cancelled;
                }

                else if (heightBasePlateLevel != selectedConfig)
                {
                    // The position passed, but the height difference must equal the selected
                    // offset exactly, with no tolerance.
                    Log.Add("Базовая точка неверно привязана по высоте", Concept.LOG.LogStatus.Error);
                    if (SilenceMode)
                    {
                        Correct = false;
                    }
                    else
                    {
                        OpenLog();
                    }
                    if (!SilenceMode)
                        Concept.Helpers.KLogger.SendLog(logName, doc);
                    return Result.Cancelled;
                }

                else
                {
                    // The reported names are the matching grids "1" and "А", row first and then
                    // column.
                    Log.Add("Базовая точка проекта расположена на пересечении осей " + gridRow.First().Name + " - " + gridColumn.First().Name);
                    // Correct is set true only in silent runs; interactive runs show the log
                    // instead.
                    if (SilenceMode)
                    {
                        Correct = true;
                    }
                    else
                    {
                        OpenLog();
                    }
                    if (!SilenceMode)
                        Concept.Helpers.KLogger.SendLog(logName, doc);
                    return Result.Succeeded;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from anywhere in the check end here. Interactive runs send the usage
                // log and show the message in a log window. Silent runs only return Failed and
                // leave Correct unchanged.
                if (!SilenceMode)
                {
                    Views.LogWnd logWnd = new Views.LogWnd(ex.Message);
                    Helpers.KLogger.SendLog(logName, doc, false);
                    logWnd.Show();
                }
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }

    }
}
