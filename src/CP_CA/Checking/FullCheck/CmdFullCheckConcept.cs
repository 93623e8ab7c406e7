/*
 * Runs the full model checklist and writes it to an Excel report. Automated check commands and
 * text-only manual items share one list of CmdBaseClass. Each entry is numbered in list order and
 * switched to SilenceMode, so checks record only Correct and their Log without dialogs. Every
 * entry that implements IExternalCommand is then executed with the caller's command data while a
 * progress bar advances. After the user picks an .xlsx path, ConceptLogToXLC writes one row per
 * entry. A summary shows the elapsed seconds and how many entries ended with Correct set to true.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.CP_CA.Checking.DoorHostCheck;
using Concept.CP_CA.Checking.ExternalCommands;
using Concept.Helpers;
using Concept.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Concept.CP_CA.Checking.FullCheck
{
    [Transaction(TransactionMode.Manual)]
    class CmdFullCheckConcept : CmdBaseClass, IExternalCommand
    {
        /// <summary>
        /// Check instances live as long as this command object. After each run, its Description,
        /// Correct and Log are read back for the report.
        /// </summary>
        private LevelsManagerCmd levelManager = new LevelsManagerCmd();
        private BasePointOfProject basePointCmd = new BasePointOfProject();
        private EnableSystemCalculation enSysCalc = new EnableSystemCalculation();
        private MirroredApertures mirroredApertures = new MirroredApertures();
        private DoorsAndWindows doorsAndWindows = new DoorsAndWindows();
        private Slopes slopes = new Slopes();

        private HeigthOfVertElements heightOfVE = new HeigthOfVertElements();
        private CmdDuplicationGrids duplGrids = new CmdDuplicationGrids();

        private ProjectAndLinkLocation projectAndLinkLocation = new ProjectAndLinkLocation();
        private CmdMonolith monolith = new CmdMonolith();
        private ConstructStairs construct = new ConstructStairs();
        private GroupsWithExceptedElements groups = new GroupsWithExceptedElements();




        private CmdWetZoneCheckCp checkWetZone = new CmdWetZoneCheckCp();
        private UnalignedWalls unWalls = new UnalignedWalls();
        private CmdFacadeCheck facadeCheck = new CmdFacadeCheck();
        private CmdDoorHostCheck hostCheck = new CmdDoorHostCheck();

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            string funcName = "Чек-лист BIM_Вывести полный отчет по модели";
            try
            {
                TaskDialog td1 = Features.CreateTaskDialog("Полная проверка", "Проверить файл по чеклисту?", "");

                td1.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Да,выбрать путь");

                // Closing the dialog or choosing anything but the link cancels before any check
                // runs.
                if (td1.Show() != TaskDialogResult.CommandLink1)
                {
                    Concept.Helpers.KLogger.SendLog(funcName, doc, false);
                    return Result.Cancelled;
                }
                System.Diagnostics.Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                List<CmdBaseClass> cmdsAndLogs = new List<CmdBaseClass>();
                // One log instance is shared by all manual items, so each of their report rows
                // carries the same log content.
                var handChecklog = new Concept.LOG.LogService();
                handChecklog.Add("РУЧНАЯ ПРОВЕРКА");

                cmdsAndLogs.Add(levelManager);
                cmdsAndLogs.Add(basePointCmd);
                cmdsAndLogs.Add(enSysCalc);
                // Manual items are plain CmdBaseClass objects that are never executed. They count
                // toward the total in the summary but not toward the passed count.
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Ж/б перекрытия смоделированы одним элементом, если между ними нет деформационного шва. Архитектурные перекрытия и крыши смоделированы посекционно" });
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Все элементы модели привязаны к уровню, на котором они расположены" });
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Линейные размеры между элементами конструкций АР,КЖ должны быть кратны 5мм" });
                cmdsAndLogs.Add(mirroredApertures);
                cmdsAndLogs.Add(doorsAndWindows);
                cmdsAndLogs.Add(slopes);
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Между моделями исключены коллизии между категориями Стены-Перекрытия-Несущая колонна-Двери-Каркас несущий." });
                cmdsAndLogs.Add(heightOfVE);
                cmdsAndLogs.Add(duplGrids);
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Модель очищена от вспомогательных не оформленных на листы видов, спецификаций, импортированных подложек dwg,групп, связей, не входящих в комплект передаваемых моделей" });
                cmdsAndLogs.Add(projectAndLinkLocation);
                // The same instance added twice runs twice, and the numbering loop leaves it with
                // the later position's number.
                cmdsAndLogs.Add(projectAndLinkLocation);
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "В модели отсутствуют посторонние непроектные 3D объекты" });
                cmdsAndLogs.Add(monolith);
                cmdsAndLogs.Add(construct);
                cmdsAndLogs.Add(groups);
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Угловые размеры между элементами конструкций АР,КЖ должны быть кратны 5 град., либо равняться 0, если иного не предусмотрено проектом" });
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "В модели отсутствуют непроектные разделители помещений" });
                cmdsAndLogs.Add(checkWetZone);
                cmdsAndLogs.Add(unWalls);
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Воздух в навесном фасаде из кладки и префаба смоделирован отдельно, т.е. НФ однослойная конструкция" });
                cmdsAndLogs.Add(facadeCheck);
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Утепление цоколя выделено в отдельный тип" });
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Корректное деление жилья и паркинга по заполнению параметра ADSK_Номер секции. Значения параметра соотвествуют BIM-стандарту" });
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Модель передается с сохранением рабочих наборов" });
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Моделирование стен выполнено отдельными конструкциями. Исключение: ГКЛ, утепления навесного фасада в 2 слоя, навесной фасад из плиток или панелей с подсистемой" });
                cmdsAndLogs.Add(hostCheck);
                cmdsAndLogs.Add(new CmdBaseClass() { Log = handChecklog, Description = "Точка вставки в окне расположена по центру и по низу проема, в двери - по центру проема" });

                // Numbers start at 1 and follow list order, giving the № column of the report.
                int i = 1;
                foreach (CmdBaseClass cmdBaseClass in cmdsAndLogs)
                {
                    // Silent mode must be set before execution, or each check would open its own
                    // dialogs and log window.
                    cmdBaseClass.SilenceMode = true;
                    cmdBaseClass.NumberInCheckList = i;
                    i++;
                }

                ProgressBarHelper progressBarHelper = new ProgressBarHelper();
                // The step count includes manual items, since the bar advances once per list entry
                // whether or not it runs.
                progressBarHelper.CreateProcess("Проверка чек-лист", cmdsAndLogs.Count());

                // Each item runs as an external command with the caller's command data. Hand-check
                // items are plain CmdBaseClass instances and are skipped; an error a check throws
                // goes to its log.
                foreach (CmdBaseClass cmd in cmdsAndLogs)
                {
                    try
                    {
                        (cmd as IExternalCommand)?.Execute(commandData, ref message, elements);
                    }
                    catch (Exception ex)
                    {
                        // A failing check does not stop the run. Its message is appended to that
                        // check's own log and the loop moves on.
                        cmd.Log.Add(ex.Message, Concept.LOG.LogStatus.Error);
                    }
                    try
                    {
                        progressBarHelper.Next();

                    }
                    catch (Exception)
                    {
                        // If the progress bar throws, the whole command ends as failed and no
                        // report is written.
                        Concept.Helpers.KLogger.SendLog(funcName, doc, false);
                        return Result.Failed;
                    }

                }
                progressBarHelper.Close();

                // Timing stops before the save dialog, so user wait time and Excel writing are not
                // counted.
                stopWatch.Stop();
                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.Filter = "Файлы эксель(*.xlsx)|*.xlsx";

                // ShowDialog returns a nullable bool, so both false and null mean the user
                // cancelled.
                if (saveFileDialog.ShowDialog() != true)
                {
                    Concept.Helpers.KLogger.SendLog(funcName, doc, false);
                    return Result.Cancelled;
                }
                var path = System.IO.Path.GetFullPath(saveFileDialog.FileName);

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);

                ConceptLogToXLC.CreateConceptLogToXLC(fileInfo, cmdsAndLogs, doc);

                // Only entries whose Correct is exactly true count as done.
                var done = cmdsAndLogs.Where(it => it.Correct == true).Count();


                // Integer division drops the fraction, so 12,900 ms shows as 12 s.
                TaskDialog td2 = Features.CreateTaskDialog("Проверка концепции", "",
                    $"Все готово, время работы {stopWatch.ElapsedMilliseconds / 1000} с" + "\n" +
                    $"Выполнено пунктов чеклиста {done} из {cmdsAndLogs.Count}");

                td2.Show();

                Concept.Helpers.KLogger.SendLog(funcName, doc, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                LogWnd exLog = new LogWnd(ex.Message);
                Concept.Helpers.KLogger.SendLog(funcName, doc, false);
                exLog.Show();
                return Result.Failed;
            }
        }
    }
}
