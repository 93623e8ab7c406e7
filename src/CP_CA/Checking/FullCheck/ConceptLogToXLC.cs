/*
 * Writes the checklist results into a worksheet of an .xlsx file, which is created or opened at
 * the given path. The sheet is named after the document title, cut to 31 characters, and is reused
 * if it already exists. It gets a header row and one row per checklist entry, with number,
 * description, log id, pass mark and log text. A fixed block of 100 rows by 100 columns is then
 * styled and the package is saved back to the same file.
 */
using Concept.Helpers;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using System.Linq;
using Autodesk.Revit.UI;


namespace Concept.CP_CA.Checking.FullCheck
{
    internal static class ConceptLogToXLC
    {
        public static void CreateConceptLogToXLC(FileInfo fileInfo, List<CmdBaseClass> cmdList, Autodesk.Revit.DB.Document doc)
        {
            // EPPlus refuses to open a package until a license is set, so this has to come before
            // the ExcelPackage is created.
            ExcelPackage.License.SetNonCommercialPersonal("Checklist User");

            using (ExcelPackage excelPackage = new ExcelPackage(fileInfo))
            {
                string docName;
                
                // Excel limits sheet names to 31 characters. A 40-character title keeps its first
                // 31, and a 31-character title is kept whole.
                if (doc.Title.Length >= 31)
                {
                    docName = doc.Title.Substring(0, 31);
                }
                else
                {
                    docName = doc.Title;
                }
                

                // Reusing a matching sheet means a second run on the same document overwrites its
                // rows. Any rows past the new list's end keep their old values.
                var worksheet = excelPackage.Workbook.Worksheets.Where(it => it.Name == docName).FirstOrDefault();

                if(worksheet == null)
                {
                    worksheet = excelPackage.Workbook.Worksheets.Add(docName);
                }

                
                                
                worksheet.Cells[1, 1].Value = "№";
                worksheet.Cells[1, 2].Value = "Описание";
                worksheet.Cells[1, 3].Value = "Id";
                worksheet.Cells[1, 4].Value = "Выполнен";
                worksheet.Cells[1, 5].Value = "Комментарий";
                worksheet.Cells[1, 6].Value = "END";
                // Data starts at row 2 because row 1 holds the headers.
                int i = 2;
                foreach (CmdBaseClass item in cmdList)
                {
                    worksheet.Cells[i, 1].Value = item.NumberInCheckList;
                    worksheet.Cells[i, 2].Value = item.Description.ToString();
                    worksheet.Cells[i, 3].Value = item.Log.Id;
                    worksheet.Cells[i, 4].Value = BoolToStr(item.Correct);
                    worksheet.Cells[i, 5].Value = item.Log.Text;
                    worksheet.Cells[i, 6].Value = "END";
                    i++;

                }

                worksheet.Column(1).Width = 5;
                worksheet.Column(2).Width = 51;
                worksheet.Column(3).Width = 10;
                worksheet.Column(4).Width = 13;
                worksheet.Column(5).Width = 52;
                worksheet.Column(6).Width = 5;
                // Styling covers a fixed 100×100 area regardless of how many entries were written.
                // Longer lists keep default styling past row 100.
                worksheet.Cells[1, 1, 100, 100].Style.Font.Name = "Arial";
                worksheet.Cells[1, 1, 100, 100].Style.Fill.PatternType = ExcelFillStyle.Solid;
                // The arguments are alpha then red, green and blue, giving a light grey fill.
                worksheet.Cells[1, 1, 100, 100].Style.Fill.BackgroundColor.SetColor(1, 242, 242, 242);

                worksheet.Cells[1, 1, 100, 100].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                worksheet.Cells[1, 1, 100, 100].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                worksheet.Cells[1, 1, 100, 100].Style.WrapText = true;
                // k runs from 1 to 99, so rows 2 to 100 get borders and a height of 190. The
                // header row keeps its default height and no border.
                for (int k = 1; k < 100; k++)
                {
                    worksheet.Cells[1 + k, 1, 1 + k, 6].Style.Border.Top.Style = ExcelBorderStyle.Thick;
                    worksheet.Cells[1 + k, 1, 1 + k, 6].Style.Border.Left.Style = ExcelBorderStyle.Thick;
                    worksheet.Cells[1 + k, 1, 1 + k, 6].Style.Border.Right.Style = ExcelBorderStyle.Thick;
                    worksheet.Row(1 + k).Height = 190;
                }

                excelPackage.SaveAs(fileInfo);
            }
        }
        /// <summary>
        /// A passed entry gets the text mark, and a failed one leaves the cell empty.
        /// </summary>
        public static object BoolToStr(bool item)
        {
            if(item)
            {
                return "Выполнено";
            }
            else
            {
                return "";
            }
        }

    }
}
