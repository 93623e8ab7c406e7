/*
 * Holds the shared state of a checklist command: a pass flag, its checklist position, a
 * description, a log, and a silence switch that keeps the log window from opening. A static
 * stopwatch and text buffer record how many minutes each step takes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using Concept.CP_CA.Checking.Monolith;
using Concept.Views;
using System;
using System.Text;
using System.Windows;


namespace Concept
{
    public class CmdBaseClass
    {
        public bool Correct { get; set; }
        public int NumberInCheckList { get; set; }
        public string Description { get; set; }
        public bool SilenceMode { get; set; } = false;
        public LOG.LogService Log { get; set; } = new LOG.LogService();

        /// <summary>
        /// Static, so every command instance shares one timer and one time log.
        /// </summary>
        public static System.Diagnostics.Stopwatch StopWatch = new System.Diagnostics.Stopwatch();
        public static StringBuilder TimeLogger = new StringBuilder();

        public void TakeTime(string descr)
        {
            // Converts elapsed milliseconds to minutes rounded to four places, so 90000 ms gives
            // 1.5. The restart makes the next call time only the step that follows.
            var duration = System.Math.Round(StopWatch.ElapsedMilliseconds / 1000.0 / 60, 4); 
            TimeLogger.AppendLine($"{descr} [{duration} минут]");
            StopWatch.Restart();
        }

        public void OpenLog()
        {
            if (!SilenceMode)
            {
                Log.Show();
            }
        }
    }
}
