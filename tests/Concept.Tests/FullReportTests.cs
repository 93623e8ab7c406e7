/*
 * Tests ConceptLogToXLC, which writes one row per check item into a workbook sheet named from the
 * document title. The tests read the results back with EPPlus. Each test works in its own temp
 * folder, which Dispose removes recursively. Rows returns the first four rows and six columns of
 * the last sheet as displayed text, along with every sheet name in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Concept.CP_CA.Checking.FullCheck;
using Concept.LOG;
using OfficeOpenXml;
using Xunit;

namespace Concept.Tests
{
    public class FullReportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "concept-report-" + Guid.NewGuid().ToString("N"));

        public FullReportTests()
        {
            Directory.CreateDirectory(_dir);
            // Sets the EPPlus license before any package is created in these tests.
            ExcelPackage.License.SetNonCommercialPersonal("Concept.Tests");
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        private static CmdBaseClass Item(int number, string description, bool correct, string text, params int[] ids)
        {
            var item = new CmdBaseClass { NumberInCheckList = number, Description = description, Correct = correct };
            // With ids, the log entry is an Error tied to those elements. Without ids, it is plain
            // text.
            if (ids.Length > 0) item.Log.Add(text, LogStatus.Error, ids.Select(i => new ElementId(i)));
            else item.Log.Add(text);
            return item;
        }

        private static string[][] Rows(FileInfo file, out string[] sheetNames)
        {
            using (var package = new ExcelPackage(file))
            {
                sheetNames = package.Workbook.Worksheets.Select(w => w.Name).ToArray();
                var sheet = package.Workbook.Worksheets.Last();
                // Four rows: the header, up to two items, and one row that must stay empty.
                return Enumerable.Range(1, 4)
                    .Select(r => Enumerable.Range(1, 6).Select(c => sheet.Cells[r, c].Text).ToArray())
                    .ToArray();
            }
        }

        [Fact]
        public void Report_WritesOneRowPerItem_InSheetNamedAfterTitle_AndReusesIt()
        {
            var doc = new Document("ELV_Корпус_1_АР_Концепция_Отсоединено_Иванов");
            var file = new FileInfo(Path.Combine(_dir, "Чек-лист.xlsx"));
            var items = new List<CmdBaseClass>
            {
                Item(1, "Уровни по плитам", true, "Всё ок"),
                Item(2, "Двери в кладке", false, "Вне кладки: 2", 1001, 1002),
            };

            // Written twice, the second time after item 2 has become correct. The result must be
            // one sheet holding the second run's values.
            ConceptLogToXLC.CreateConceptLogToXLC(file, items, doc);
            items[1].Correct = true;
            ConceptLogToXLC.CreateConceptLogToXLC(file, items, doc);
            var rows = Rows(file, out var sheetNames);

            // The title is cut to 31 characters, the longest sheet name Excel accepts.
            Assert.Equal(new[] { "ELV_Корпус_1_АР_Концепция_Отсое" }, sheetNames);
            Assert.Equal(new[] { "№", "Описание", "Id", "Выполнен", "Комментарий", "END" }, rows[0]);
            Assert.Equal(new[] { "1", "Уровни по плитам", "", "Выполнено", "Всё ок", "END" }, rows[1]);
            // Several ids go into one cell, separated by ", ".
            Assert.Equal(new[] { "2", "Двери в кладке", "1001, 1002", "Выполнено", "Вне кладки: 2", "END" }, rows[2]);
            // An empty fourth row shows exactly one row per item and nothing left over from the
            // first run.
            Assert.All(rows[3], cell => Assert.Equal("", cell));
        }

        [Fact]
        public void Report_FailedItem_HasEmptyDoneCell_AndOtherSheetsStay()
        {
            var doc = new Document("Короткое имя");
            var file = new FileInfo(Path.Combine(_dir, "Сводка.xlsx"));
            // A sheet for another model is saved first to check that writing a report leaves it in
            // place.
            using (var package = new ExcelPackage(file))
            {
                package.Workbook.Worksheets.Add("Другая модель").Cells[1, 1].Value = "старое";
                package.Save();
            }

            ConceptLogToXLC.CreateConceptLogToXLC(file, new List<CmdBaseClass> { Item(7, "Зеркальные проёмы", false, "Найдено: 1", 55) }, doc);
            var rows = Rows(file, out var sheetNames);

            Assert.Equal(new[] { "Другая модель", "Короткое имя" }, sheetNames);
            // A failed item leaves the done cell empty instead of writing a negative word.
            Assert.Equal(new[] { "7", "Зеркальные проёмы", "55", "", "Найдено: 1", "END" }, rows[1]);
        }
    }
}
