/*
 * Opens the TORROREX window and records a success entry with KLogger. If anything throws, it shows
 * the exception message in a LogWnd and records a failure entry instead.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Helpers;
using Concept.Views;
using System;

namespace Concept.TORROREX
{
    [Transaction(TransactionMode.Manual)]
    public class TorrorexStart : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute (ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var command = "Инструменты Концепция_TORROREX";
            try
            {
                var torrorexWindow = new TorrorexWindow();
                // Show is modeless and returns at once, so success is logged as soon as the window
                // opens, not when it closes.
                torrorexWindow.Show();

                KLogger.SendLog(command, true);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                var newWindow = new LogWnd(ex.Message);
                KLogger.SendLog(command, false);
                newWindow.Show();

                return Result.Failed;
            }
        }
        /// <summary>
        /// Always returns true, so the command stays enabled whatever the application state or
        /// selected categories are.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
