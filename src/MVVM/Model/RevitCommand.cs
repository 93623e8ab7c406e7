/*
 * Runs as a Revit external command that stores the active document and the first pipe instance in
 * static fields, then opens a modal window. The static SetParameter and GetParameter methods write
 * and read that pipe's grouping parameter, so they rely on Execute having set Doc and Pipe first.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using F = System.Windows.Forms;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Concept.MVVM.View;
using R = Autodesk.Revit.DB.Structure;
using S = System.Data.DataSet;
using T = System.Type;
using X = System.Windows;

namespace Concept.MVVM.Model
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class RevitCommand : IExternalCommand
    {
        public static Document Doc;
        public static Element Pipe;
        public Result Execute(
            ExternalCommandData commandData
            , ref string message
            , ElementSet elements)
        {
            Doc = commandData.Application.ActiveUIDocument.Document;
            // FirstOrDefault leaves Pipe null when the model has no pipe instances, and both
            // parameter methods then throw on the null reference.
            Pipe = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_PipeCurves)
                .WhereElementIsNotElementType()
                .FirstOrDefault();
            RevitView revitView = new RevitView();
            // ShowDialog is modal, so the window's SetParameter runs while Execute still holds
            // the API context.
            revitView.ShowDialog();
            
            return Result.Succeeded;
        }
        public static void SetParameter()
        {
            // Because the class uses manual transaction mode, the parameter write needs its own
            // transaction, and Revit rejects the change without one.
            using (Transaction transaction = new Transaction(Doc))
            {
                transaction.Start("Записать параметр");
                Pipe.LookupParameter("ADSK_Группирование").Set("Успешное пробитие");
                transaction.Commit();
            }
        }
        public static string GetParameter()
        {
            return Pipe.LookupParameter("ADSK_Группирование").AsString();
        }

        //Обоснования команды внешних данных: 
        /*
         * ExternalCommandData для получения модуля Revit, установка результата - Ok
         */
    }
}
