/*
 * Exports the active document's placed windows to a spreadsheet: it collects them, builds a string
 * table with a header row and one name and ID row per window, then writes and saves it through the
 * Excel wrapper. Errors appear in a message box, and a created workbook is closed either way.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ExcelTest;
using System;
using System.Linq;
using System.Windows;

namespace Concept;

[Transaction(TransactionMode.ReadOnly)]
internal class WindowsInExcel : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument uidoc = commandData.Application.ActiveUIDocument;
        Document doc = uidoc.Document;
        View view = doc.ActiveView;
        Excel excel = null;
        // Leaving out element types keeps only placed windows.
        var windows = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Windows).WhereElementIsNotElementType().ToList();
        string path = "D:\\\\!Пользователь\\\\Скрипты\\\\Text\\TestFile.xlsx";
        try
        {
            excel = new Excel(path, 1);
            // There is one extra row for the header, so three windows give a 4 by 2 array.
            var ArrayData = new string[windows.Count + 1, 2];

            // Row 0 holds the header, so window i - 1 goes to row i.
            ArrayData[0, 0] = "Имя типа";
            ArrayData[0, 1] = "ID элемента";

            int i = 1;
            while (i <= windows.Count())
            {
                ArrayData[i, 0] = windows[i - 1].Name.ToString();
                ArrayData[i, 1] = windows[i - 1].Id.IntegerValue.ToString();
                i++;
            }
            excel.WriteRange(1, 1, windows.Count + 1, 2, ArrayData);
            excel.Save();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message.ToString());
        }
        finally
        {
            // excel stays null if its constructor threw, so Close is skipped.
            excel?.Close();
        }
        // Succeeded is returned even after a failure, because the catch only reports it.
        return Result.Succeeded;
    }
    public static void Run(UIApplication uiapp)
    {
        Document doc = uiapp.ActiveUIDocument.Document;
    }
}
