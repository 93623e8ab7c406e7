// Stand-in for the outside library ExcelTest: writes a range of strings into a sheet of an .xlsx file, on EPPlus.
using System.IO;
using OfficeOpenXml;

namespace ExcelTest
{
    public class Excel
    {
        private readonly ExcelPackage _package;
        private readonly ExcelWorksheet _sheet;

        public Excel(string path, int sheet)
        {
            ExcelPackage.License.SetNonCommercialPersonal("Checklist User");
            _package = new ExcelPackage(new FileInfo(path));
            while (_package.Workbook.Worksheets.Count < sheet) _package.Workbook.Worksheets.Add("Лист" + (_package.Workbook.Worksheets.Count + 1));
            _sheet = _package.Workbook.Worksheets[sheet - 1];
        }

        /// <summary>Rows and columns count from 1; data[0, 0] goes to (startRow, startCol).</summary>
        public void WriteRange(int startRow, int startCol, int endRow, int endCol, string[,] data)
        {
            for (var r = startRow; r <= endRow; r++)
                for (var c = startCol; c <= endCol; c++)
                    _sheet.Cells[r, c].Value = data[r - startRow, c - startCol];
        }

        public void Save() => _package.Save();
        public void Close() => _package.Dispose();
    }
}
