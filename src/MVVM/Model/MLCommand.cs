using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using F = System.Windows.Forms;
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Concept.MVVM.View;
using OfficeOpenXml;
using R = Autodesk.Revit.DB.Structure;
using S = System.Data.DataSet;
using T = System.Type;
using X = System.Windows;
using Concept.MLTest;

namespace Concept.MVVM.Model
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute; any change to the model must
    /// start its own.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class MLCommand : IExternalCommand
    {
        public static Document Doc;
        public static Element Pipe;
        public static List<WallClassCSV> ExportWalls = new List<WallClassCSV>();
        public Result Execute(
            ExternalCommandData commandData
            , ref string message
            , ElementSet elements)
        {
            Doc = commandData.Application.ActiveUIDocument.Document;
            // ExportWalls is static and outlives a run, so it is emptied first to keep rows from
            // an earlier run out of this file.
            ExportWalls.Clear();
            //Загоняем все стены в коллекцию
            List<Element> WallsCollector = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_Walls)
                .OfClass(typeof(Wall))
                .WhereElementIsNotElementType()
                .ToList();
            
            //Добавляем стены в наш CSV класс
            foreach (Element wall in WallsCollector)
            {
                WallClassCSV exportWall = new WallClassCSV();
                // Only Wall elements are collected (in-place walls have no wall type). If the type
                // has no width parameter, the exception is caught and the thickness is written as 0.
                try
                {
                    // Revit keeps lengths in feet, so 0.5 ft becomes 152.4 mm.
                    exportWall.Thickness = Features.ConvertFeetToMillimetres((wall as Wall).WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble());
                }
                catch (Exception e) { exportWall.Thickness = 0; }
                // Height is not guarded like thickness, so a failure here ends the whole command.
                exportWall.Height = Features.ConvertFeetToMillimetres(wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble());
                //Извлекаем CompoundStructure а стене
                CompoundStructure cs = (wall as Wall).WallType?.GetCompoundStructure();
                // Types without a compound structure leave MaterialName unset.
                if (cs != null)
                {
                    IList<CompoundStructureLayer> layers = cs.GetLayers();
                    //Cоставляем список из материалов CompoundStructure
                    foreach (CompoundStructureLayer layer in layers)
                    {
                        // A layer with no material adds an empty name.
                        exportWall.MaterialName += Doc.GetElement(layer.MaterialId)?.Name;
                        // Every layer name is followed by a comma, so two layers give "A,B," with
                        // a trailing comma.
                        exportWall.MaterialName += ",";
                    }
                }
                exportWall.GroupName = (wall as Wall).WallType.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM).AsString();
                exportWall.TypeName = (wall as Wall).WallType.Name;
                // Rows with the non-validated marker or an empty group name are skipped; a null
                // name is not equal to "" and is kept.
                if (exportWall.GroupName != "Невалидируемое семейство АР" && exportWall.GroupName != "")
                {
                    ExportWalls.Add(exportWall);
                }
            }
            //Cохраняем файл excel
            Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
            saveDlg.Filter = "Файлы эксель(*.xlsx)|*.xlsx";
            // Cancelling returns Cancelled and writes no file, though ExportWalls keeps this run's
            // walls.
            if (saveDlg.ShowDialog() != true) return Result.Cancelled;
            string address = System.IO.Path.GetFullPath(saveDlg.FileName);
            FileInfo excelFile = new FileInfo(address);
            using (ExcelPackage xlPackage = new ExcelPackage(excelFile))
            {
                // The sheet is named after the document title; a sheet with that name left in the
                // chosen file by an earlier export is replaced, since Add throws on a taken name.
                var oldSheet = xlPackage.Workbook.Worksheets[Doc.Title];
                if (oldSheet != null) xlPackage.Workbook.Worksheets.Delete(oldSheet);
                var worksheet = xlPackage.Workbook.Worksheets.Add(Doc.Title);
                //добавляем хедер таблице
                worksheet.Cells[1, 1].Value = "Толщина";
                worksheet.Cells[1, 2].Value = "Высота";
                worksheet.Cells[1, 3].Value = "Внутренние слои";
                worksheet.Cells[1, 4].Value = "Тип";
                worksheet.Cells[1, 5].Value = "Группа модели";
                //записываем данные
                int i = 2;
                foreach (WallClassCSV exportWall in ExportWalls)
                {
                    worksheet.Cells[i, 1].Value = exportWall.Thickness;
                    worksheet.Cells[i, 2].Value = exportWall.Height;
                    worksheet.Cells[i, 3].Value = exportWall.MaterialName;
                    worksheet.Cells[i, 4].Value = exportWall.TypeName;
                    worksheet.Cells[i, 5].Value = exportWall.GroupName;
                    i++;
                }
                xlPackage.SaveAs(excelFile);
            }
            
            return Result.Succeeded;
        }
        public static void SetParameter()
        {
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
