/*
 * Checks that the document's shared coordinates are set up and that no linked model is flagged as
 * placed another way, then reports the result in a dialog or, in silent mode, through the
 * inherited Log and Correct state. A project location whose X basis is exactly (1,0,0) counts as
 * not set up, and the command stops there. Otherwise every link instance whose name contains a
 * fixed substring is collected, and its name and id are reported. Outside silent mode each run
 * ends by sending a usage log entry.
 */
using System;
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
    class ProjectAndLinkLocation : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            Document doc = uiDocument.Document;
            View activeView = doc.ActiveView;
            string listElements = "";
            List<Element> elems = new List<Element>();
            Description = "Для моделей настроена система общих координат. Связанные файлы подгружены по общим координатам";
            TaskDialog td;
            string logName = @"Чек-лист BIM_Общие координаты проекта и связей";
            try
            {
                XYZ baseVectorX = new XYZ(1, 0, 0);
                XYZ baseVector1 = doc.ActiveProjectLocation.GetTransform().BasisX;
                // The comparison is exact, component by component. A location rotated by 30° has
                // BasisX ≈ (0.866, 0.5, 0), fails the test and goes on to the link check. Any
                // deviation, however small, does the same.
                bool unrotatedCoord = baseVector1.X == baseVectorX.X && baseVector1.Y == baseVectorX.Y && baseVector1.Z == baseVectorX.Z;
                // The dialog is built before the branch but shown only inside it. Later branches
                // replace td with their own dialog.
                td = Features.CreateTaskDialog("Общие координаты", "В файле не настроены общие координаты", "", TaskDialogIcon.TaskDialogIconWarning);
                if (unrotatedCoord)
                {
                    if (SilenceMode)
                    {
                        Log.Add("В файле не настроены общие координаты");
                        Correct = false;
                    }
                    else
                    {
                        td.Show();
                    }

                    // The log is sent before the early return, so this path gets its entry even
                    // though the link check is skipped.
                    if(!SilenceMode) KLogger.SendLog(logName, doc, true);
                    return Result.Succeeded;
                }
                List<Element> links = new FilteredElementCollector(doc)
                    .OfClass(typeof(RevitLinkInstance))
                    .WhereElementIsNotElementType()
                    .ToList();
                if (links.Count != 0)
                {
                    foreach (var ob in links)
                    {
                        // The match is a case-sensitive substring test on the instance name. Links
                        // whose names lack the substring are treated as correctly placed.
                        var notByShared = ob.Name.Contains("общедоступ");
                        if (notByShared)
                        {
                            elems.Add(ob);
                            // The joined text is rebuilt from the whole list at each match, so
                            // after the loop it holds every flagged name. For matches A and B it
                            // reads "A" newline "B".
                            listElements =
                                string.Join(Environment.NewLine, elems.Select(it => it.Name));
                        }
                    }
                }
                if (elems.Count != 0)
                {
                    td = Features.CreateTaskDialog("Общие координаты", "Следующие связи в проекте подгружены не по общим координатам:", listElements ,TaskDialogIcon.TaskDialogIconWarning);
                    if (SilenceMode)
                    {
                        // In silent mode the message carries the flagged ids along with their
                        // names.
                        Log.Add($"Следующие связи в проекте подгружены не по общим координатам: {listElements}", elems.Select(it => it.Id));
                    }
                    else
                    {
                        td.Show();
                    }
                }
                else
                {
                    td = Features.CreateTaskDialog("Общие координаты", "Координаты настроены, файлы стоят по общим координатам", "", TaskDialogIcon.TaskDialogIconNone);
                    if (SilenceMode)
                    {
                        Log.Add("Координаты настроены, файлы стоят по общим координатам");
                        Correct = true;
                    }
                    else
                    {
                        td.Show();
                    }
                }
                if (!SilenceMode) KLogger.SendLog(logName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception err)
            {
                // In silent mode an exception is neither shown nor logged. The command only
                // returns Failed.
                if (!SilenceMode)
                {
                    LogWnd wnd = new LogWnd(err.Message);
                    KLogger.SendLog(logName, doc, false);
                    wnd.Show();
                }
                return Result.Failed;
            }
        }
        public static void Run(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
        }
    }
}
