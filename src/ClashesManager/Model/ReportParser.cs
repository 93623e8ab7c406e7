/*
 * Reads a clash report XML file into groups of clash rows, one group per test element. Parse picks
 * one of two layouts by looking for any clashtest element, then hands the whole document to
 * ParseNew or ParseOld. Both walk tests, take the first two element nodes of each clash, turn each
 * into an id and a bare document name through their element helper and CleanName, and number rows
 * with one counter that runs across all groups. The older layout needs extra helpers to find the
 * document path and the date inside each clash object.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Concept.ClashesManager.Model
{
    /// <summary>
    /// Совместимость со старыми выгрузками 2018/2019:
    ///   &lt;clashes&gt;, &lt;clashresult&gt;, &lt;clashtest …&gt;
    ///   ID в атрибуте objectattribute[name="ID объекта"]
    ///   Путь к документу: objectattribute[name="DocumentPath"] или &lt;node&gt; из &lt;pathlink&gt;
    /// </summary>
    public static class ReportParser
    {
        /// <summary>
        /// Универсальный парсер XML-отчёта:
        /// определяет, нормальная ли это выгрузка (NW 2020/2021+),
        /// или Concept Clashes-выгрузка (2018/2019), и парсит соответствующим образом.
        /// </summary>
        public static List<ClashGroup> Parse(string xmlPath)
        {
            // Loads the whole file at once; a missing file or malformed XML throws out of Parse.
            var xdoc = XDocument.Load(xmlPath, LoadOptions.None);

            // A single clashtest element anywhere in the document sends the whole file to the
            // older parser.
            return xdoc.Descendants("clashtest").Any()
                   ? ParseOld(xdoc)     // 2018-2019 нестандартный формат
                   : ParseNew(xdoc);    // Navisworks Manage 2020+ правильный формат
        }

        /// <summary>
        /// Парсер для нормальных выгрузок (NW Manage 2020/2021+).
        /// Каждый &lt;test&gt; содержит &lt;clash&gt; с &lt;element&gt; внутри.
        /// </summary>
        private static List<ClashGroup> ParseNew(XDocument xdoc)
        {
            // The root date attribute is copied onto every group and row; with no attribute both
            // get an empty string.
            string reportDate = (string)xdoc.Root?.Attribute("date") ?? string.Empty;
            var groups = new List<ClashGroup>();
            int globalIndex = 1;

            foreach (var test in xdoc.Descendants("test"))
            {
                // Tests without a name attribute share the fallback name "Без группы".
                string groupName = (string)test.Attribute("name") ?? "Без группы";
                var group = new ClashGroup(groupName);
                
                group.ReportDate = reportDate;
                // The group is added before its clashes are read, so a test with no usable clash
                // still appears as an empty group.
                groups.Add(group);

                foreach (var clash in test.Descendants("clash"))
                {
                    var elements = clash.Elements("element").Take(2).ToList();
                    // A clash with fewer than two element children is skipped without consuming a
                    // number, so numbering stays gapless.
                    if (elements.Count < 2) continue;

                    var (id1, doc1) = ParseElementNew(elements[0]);
                    var (id2, doc2) = ParseElementNew(elements[1]);

                    // Index and Name come from the same counter: the first row gets Index 1 and
                    // Name "Конфликт 1", leaving the counter at 2 for the next test's rows as
                    // well.
                    var item = new ClashItem
                    {
                        Index = globalIndex++,
                        Name = $"Конфликт {globalIndex - 1}",
                        ElementId1 = id1,
                        ElementId2 = id2,
                        File1 = doc1,
                        File2 = doc2,
                        Doc1 = doc1,
                        Doc2 = doc2,
                        Date = reportDate,
                        Status = (string)clash.Attribute("status") ?? "Активно",
                        Comment = (string)clash.Attribute("comment") ?? string.Empty,
                    };
                    group.Items.Add(item);
                }
            }
            return groups;
        }

        private static (int id, string doc) ParseElementNew(XElement elem)
        {
            // id в атрибуте
            int id = 0;
            // If id is absent or not an integer, TryParse leaves id at 0, which matches no real
            // element later.
            int.TryParse((string)elem.Attribute("id"),
                         NumberStyles.Integer, CultureInfo.InvariantCulture, out id);

            // имя документа берём из атрибута model, без пути и расширения
            string doc = CleanName((string)elem.Attribute("model"));

            return (id, doc);
        }
        /// <summary>
        /// Парсит старый формат Concept Clashes (Navisworks 2018/2019):
        /// </summary>
        private static List<ClashGroup> ParseOld(XDocument xdoc)
        {
            var groups = new List<ClashGroup>();
            int globalIndex = 1;

            // ReportDate is not set on these groups, so it stays null for the older layout.
            foreach (var testEl in xdoc.Descendants("clashtest"))
            {
                string groupName = (string)testEl.Attribute("name") ?? "Без группы";
                var group = new ClashGroup(groupName);
                groups.Add(group);

                foreach (var result in testEl.Descendants("clashresult"))
                {
                    // два объекта столкновения
                    var objs = result.Descendants("clashobject").Take(2).ToList();
                    // Results with fewer than two clashobject descendants are skipped, again
                    // without using up an index.
                    if (objs.Count < 2) continue;

                    var (id1, doc1) = ParseElementOld(objs[0]);
                    var (id2, doc2) = ParseElementOld(objs[1]);

                    // The report's own result name wins; only a missing name falls back to the
                    // numbered "Конфликт" label.
                    var item = new ClashItem
                    {
                        Index = globalIndex++,
                        Name = (string)result.Attribute("name")
                                ?? $"Конфликт {globalIndex - 1}",
                        ElementId1 = id1,
                        ElementId2 = id2,
                        File1 = doc1,
                        File2 = doc2,
                        Doc1 = doc1,
                        Doc2 = doc2,
                        Date = GetDate(result),
                        Status = "Активно",
                        Comment = string.Empty,
                    };
                    group.Items.Add(item);
                }
            }
            return groups;
        }

        // ---------- helper старого формата ----------
        private static (int id, string doc) ParseElementOld(XElement cObj)
        {
            // Unlike the newer layout this throws when the "ID объекта" attribute is missing or
            // its value is not an integer, aborting the whole parse.
            int id = int.Parse(
                cObj.Descendants("objectattribute")
                    .First(a => (string)a.Element("name") == "ID объекта")
                    .Element("value").Value);

            // путь к документу
            string docPath = GetDocumentPath(cObj);
            return (id, CleanName(docPath));
        }

        
        /// <summary>
        /// Ищем путь к Revit-документу:
        /// - если есть objectattribute[name="DocumentPath"] — берём его;
        /// - иначе — берём &lt;node&gt; после двух подряд идущих «Файл»,
        ///   а если их нет — &lt;node&gt; после первого «Файл».
        /// </summary>
        private static string GetDocumentPath(XElement clashObject)
        {
            // 1) атрибут DocumentPath
            var attrPath = clashObject
                .Descendants("objectattribute")
                .FirstOrDefault(a => (string)a.Element("name") == "DocumentPath")
                ?.Element("value")
                ?.Value;
            // An empty DocumentPath value counts as absent and falls through to the pathlink
            // search.
            if (!string.IsNullOrEmpty(attrPath))
                return attrPath;

            // 2) два подряд идущих <Файл> + следующий node
            var nodes = clashObject
                        .Descendants("pathlink")
                        .Elements("node")
                        .ToList();

            // формат:
            //   <node Файл>
            //       <node Файл>
            //           <node path.rvt>

            for (int i = 0; i + 2 < nodes.Count; i++)
            {
                // Casting an element to string yields its text, so with node texts Файл, Файл,
                // Model.rvt the loop returns Model.rvt; the bound i + 2 < Count keeps the third
                // index in range.
                if ((string)nodes[i] == "Файл" &&
                    (string)nodes[i + 1] == "Файл")
                {
                    return nodes[i + 2].Value;       // путь после двойного «Файла»
                }
            }

            // Fallback: the node right after the first "Файл"; if that is the last node or none
            // exists, the result is empty.
            int fileIdx = nodes.FindIndex(n => (string)n == "Файл");
            return fileIdx >= 0 && fileIdx + 1 < nodes.Count
                   ? nodes[fileIdx + 1].Value
                   : string.Empty;
        }



        private static string GetDate(XElement clashResult)
        {
            // Only the first date under any createddate descendant is used.
            var dateEl = clashResult.Descendants("createddate")
                                    .Elements("date")
                                    .FirstOrDefault();
            // Parts are joined with dots in day.month.year order; a missing attribute leaves its
            // part empty but keeps the dots.
            return dateEl == null
                ? string.Empty
                : dateEl.Attribute("day")?.Value + "." +
                  dateEl.Attribute("month")?.Value + "." +
                  dateEl.Attribute("year")?.Value;
        }

        /// <summary>
        /// Turns null into an empty string first, then drops directory and extension, so
        /// "dir\Model.nwc" becomes "Model".
        /// </summary>
        private static string CleanName(string pathOrName)
            => System.IO.Path.GetFileNameWithoutExtension(
                    pathOrName ?? string.Empty);
    }
}
