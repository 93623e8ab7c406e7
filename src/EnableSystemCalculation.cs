/*
 * Finds piping and duct system types whose calculation setting is not off, and either records them
 * or offers to turn calculations off. Execute gathers the types. In silent runs it logs their
 * names and leaves Correct false, or sets Correct true when none are found. Interactive runs list
 * the names and ask for confirmation. If it is given, the change is handed to TurnOffSystem and a
 * message then says all calculations are off. Every normal path returns Succeeded; exceptions
 * return Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class EnableSystemCalculation : CmdBaseClass, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            View activeView = doc.ActiveView;
            List<Element> mepSystemTypes = new List<Element>();
            Description = "В модели выключены все вычисления у систем воздуховодов и трубопроводных систем";
            // Correct starts false, so every path except the silent no-findings branch reports the
            // check as not passed.
            Correct = false;
            string systemTypes;
            TaskDialog upDialog;
            string logName = "Чек-лист BIM_Расчет инженерных систем";

            try
            {
                // The dialog is built here but shown only in interactive runs, after the list of
                // offending types.
                TaskDialog dialog = new TaskDialog("Выключение расчетов");
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Выключить расчеты?");
                TaskDialogResult dialogResult = TaskDialogResult.Cancel;
                TurnOffSystem turnOffSystem = new TurnOffSystem();
                // System types are element types, so instances are excluded. A nonzero
                // calculation value means the calculation is on.
                List<Element> pipeList = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_PipingSystem)
                    .WhereElementIsElementType()
                    .ToList();

                List<Element> ductList = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_DuctSystem)
                    .WhereElementIsElementType()
                    .ToList();

                // Each type reads its own calculation parameter, and pipe and duct types use
                // different built-in parameters. Both lists feed one combined result.
                pipeList.Where(it => it.get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_CALCULATION_PARAM).AsInteger() != 0).ToList().ForEach(it => mepSystemTypes.Add(it));
                ductList.Where(it => it.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_CALCULATION_PARAM).AsInteger() != 0).ToList().ForEach(it => mepSystemTypes.Add(it));

                if (mepSystemTypes.Count != 0)
                {
                    // Names go one per line, so the dialog and the log show each offending type on
                    // its own row.
                    systemTypes = string.Join(Environment.NewLine, mepSystemTypes.Select(it => it.Name));
                    if (SilenceMode)
                    {
                        Log.Add("У следующих типов систем не выключены вычисления: " + systemTypes);
                    }
                    else
                    {
                        upDialog = Features.CreateTaskDialog("Вычисления инженерных систем", "У следующих типов систем не выключены вычисления", systemTypes, TaskDialogIcon.TaskDialogIconWarning);
                        upDialog.Show();
                        dialogResult = dialog.Show();

                        // Anything but the confirming link, including closing the dialog, returns
                        // Succeeded without changing the model.
                        if (dialogResult != TaskDialogResult.CommandLink1)
                        {
                            if (!SilenceMode)
                                Concept.Helpers.KLogger.SendLog(logName, doc);
                            return Result.Succeeded;
                        }
                        // TurnOffSystem makes the change itself, receiving the same command data,
                        // message and element set as this command.
                        turnOffSystem.Execute(commandData, ref message, elements);
                        upDialog = Features.CreateTaskDialog("Вычисления инженерных систем", "Все вычисления выключены :)", "", TaskDialogIcon.TaskDialogIconNone);
                        upDialog.Show();
                        if (!SilenceMode)
                            Concept.Helpers.KLogger.SendLog(logName, doc);
                        return Result.Succeeded;
                    }
                }
                else
                {
                    // With nothing left to turn off, this is the only branch where the check
                    // passes.
                    if (SilenceMode)
                    {
                        Correct = true;
                        Log.Add("Все вычисления выключены :)");
                    }
                    else
                    {
                        systemTypes = string.Join(Environment.NewLine, mepSystemTypes.Select(it => it.Name));
                        upDialog = Features.CreateTaskDialog("Вычисления инженерных систем", "Все вычисления выключены :)", "", TaskDialogIcon.TaskDialogIconNone);
                        upDialog.Show();
                    }
                }
                if (!SilenceMode)
                    Concept.Helpers.KLogger.SendLog(logName, doc);
                return Result.Succeeded;
            }

            catch (Exception ex)
            {
                // Silent runs return Failed with Correct still false from the start of Execute.
                if (!SilenceMode)
                {
                    Views.LogWnd logWnd = new Views.LogWnd(ex.Message);
                    Helpers.KLogger.SendLog(logName, doc, false);
                    logWnd.Show();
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
