/*
 * Static helpers for a Revit add-in that check model data, build filtered 3D views, copy
 * parameters and export names. CreateNotContainsFiltersByParameter makes or updates parameter
 * filters, and its result is meant to be passed to CreateViews3DWithFilters, which names each view
 * after its filter. The door, window and level checks turn Revit's internal feet into whole
 * millimetres through ConvertFeetToMillimetres before comparing. The filter and view methods open
 * their own transactions. The parameter-copying and colour-override methods start none, so the
 * caller must already have one open. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Concept.Extensions;
using Microsoft.Win32;
using OfficeOpenXml;
using static System.Convert;
using static System.Math;
using static System.String;

namespace Concept;

public static class Features
{
    /// <summary>
    ///     Создает задачу с указанным заголовком, сообщением и иконкой.
    /// </summary>
    /// <param name="mainInstruction">Заголовок задачи.</param>
    /// <param name="mainContent">Минимальный заголовок задачи.</param>
    /// <param name="footer">Сообщение задачи.</param>
    /// <param name="commonButtons">Иконка задачи по умолчанию.</param>
    /// <returns>Созданное <see cref="TaskDialog" />.</returns>
    public static TaskDialog CreateTaskDialog(string mainInstruction, string mainContent, string footer = "",
        TaskDialogIcon commonButtons = TaskDialogIcon.TaskDialogIconNone)
    {
        // The first argument becomes the window title. The shown main instruction joins
        // mainContent and footer with a line break, so with the default empty footer the text ends
        // in a bare line break. The icon comes from the last parameter.
        var td = new TaskDialog(mainInstruction)
        {
            MainInstruction = mainContent + Environment.NewLine + footer,
            TitleAutoPrefix = false,
            MainIcon = commonButtons
        };
        return td;
    }

    /// <summary>
    /// Builds one parameter filter per element. It uses a rule that passes elements whose parameter
    /// does not contain that element's name, over the given categories. Filters that already exist
    /// under the same name are reused and overwritten, so repeated runs do not create duplicates.
    /// </summary>
    public static List<ParameterFilterElement> CreateNotContainsFiltersByParameter(UIDocument uidoc,
        List<ElementId> categoriesId, Parameter parameter, List<Element> elements)
    {
        var _doc = uidoc.Document;
        var filters = new List<ParameterFilterElement>();

        foreach (var element in elements)
        {
            var filterName = "ELVORIA_Проверка_ADSK_" + element.Name;
            // Может перебить фильтр если до этого у него были большие площади, т.к. имя фильтра остается прежним, а сами группы защемлнений не удаляются!!!
            var filterRule = ParameterFilterRuleFactory.CreateNotContainsRule(parameter.Id, element.Name, true);
            var elementFilter = new ElementParameterFilter(filterRule);
            ParameterFilterElement filterElement = null;
            // Each element gets its own transaction, so filters from earlier iterations are
            // already committed when a later one fails.
            using (var transaction = new Transaction(_doc))
            {
                transaction.Start("CreateFilters");
                // Looks the filter up by its generated name to decide between creating a new one
                // and rewriting the existing one.
                var filterElementDb = new FilteredElementCollector(_doc)
                    .OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>()
                    .FirstOrDefault(it => it.Name == filterName);
                if (filterElementDb is null)
                {
                    try
                    {
                        filterElement =
                            ParameterFilterElement.Create(_doc, filterName, categoriesId, elementFilter);
                        filters.Add(filterElement);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        var TD = new TaskDialog("Сообщение");
                        TD.TitleAutoPrefix = false;
                        TD.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                        TD.MainInstruction =
                            "Необходимо добавить параметр ADSK_Этаж всем категориям в проекте";
                        TD.Show();
                        return null;
                    }
                }
                else
                {
                    // An existing filter gets its categories and rule replaced, so it matches the
                    // current element name and category list.
                    filterElement = filterElementDb;
                    filterElement.SetCategories(categoriesId);
                    filterElement.SetElementFilter(elementFilter);
                    filters.Add(filterElement);
                }

                transaction.Commit();
            }
        }

        return filters;
    }

    /// <summary>
    /// Makes one isometric 3D view per filter, named after the filter, all inside a single
    /// transaction. Only newly created views are returned. Views that already exist are updated but
    /// left out of the result.
    /// </summary>
    public static List<View3D> CreateViews3DWithFilters(UIDocument uidoc, List<ParameterFilterElement> filters,
        List<ElementId> hiddenCategories)
    {
        var doc = uidoc.Document;
        var views3D = new List<View3D>();
        // The first three-dimensional view family type found is used for every new view.
        var viewFamilyTypes3d = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
            .FirstOrDefault(it => it.ViewFamily == ViewFamily.ThreeDimensional);
        using var transaction = new Transaction(doc);
        transaction.Start("CreateViews");
        foreach (var filter in filters)
        {
            var viewName = filter.Name;
            var view3d = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>()
                .FirstOrDefault(it => it.Name == viewName);
            if (view3d is null)
            {
                var view = View3D.CreateIsometric(doc, viewFamilyTypes3d.Id);
                view.Name = viewName;
                view.AreAnnotationCategoriesHidden = true;
                view.AreModelCategoriesHidden = false;
                // The filter passes elements whose parameter does not contain the name. Turning
                // its visibility off therefore leaves visible only the elements whose parameter
                // does contain it.
                view.AddFilter(filter.Id);
                view.SetFilterVisibility(filter.Id, false);
                // Categories that the view reports as not hideable are skipped instead of raising
                // an error.
                foreach (var id in hiddenCategories)
                    if (view.CanCategoryBeHidden(id))
                        view.SetCategoryHidden(id, true);
                views3D.Add(view);
            }
            else
            {
                // This adds the Lines category to the caller's own list. It therefore stays in
                // that list after the call, and it is added again for each further existing view.
                hiddenCategories.Add(new ElementId(BuiltInCategory.OST_Lines));
                foreach (var id in hiddenCategories)
                {
                    // Existing views only get categories hidden and model categories shown. Their
                    // filters and names are not touched.
                    if (view3d.CanCategoryBeHidden(id)) view3d.SetCategoryHidden(id, true);
                    view3d.AreModelCategoriesHidden = false;
                }
            }
        }

        transaction.Commit();
        return views3D;
    }

    /// <summary>
    ///     Конвертирует футы в миллиметры.
    /// </summary>
    /// <param name="feet">Измерение в фут.</param>
    /// <returns>Измерение в миллиметрах</returns>
    public static int ConvertFeetToMillimetres(double feet)
    {
        // Multiplies by 304.8 mm per foot and rounds halves away from zero to a whole millimetre.
        // For example, 1.5 ft gives 457.2 and becomes 457.
        var result = (int)Round(304.8 * feet, MidpointRounding.AwayFromZero);
        return result;
    }

    /// <summary>
    ///     Конвертирует площадь из фут2 в метры2.
    /// </summary>
    /// <param name="feet">Измерение в фут2.</param>
    /// <returns>Измерение в метры2</returns>
    public static double ConvertFeetToMetersArea(double feet)
    {
        // 0.09290304 m² per ft² (0.3048 m squared), rounded to 8 decimals. For example, 100 ft²
        // becomes 9.290304 m².
        var result = Round(0.09290304 * feet, 8);
        return result;
    }

    /// <summary>
    ///     Конвертирует миллиметры в футы.
    /// </summary>
    /// <param name="mm">Измерение в миллиметрах.</param>
    /// <returns>Измерение в футах.</returns>
    public static double ConvertMillimetresToFeet(int mm)
    {
        // No rounding is applied. For example, 304 mm gives about 0.99738 ft, and 304.8 would give
        // exactly 1.
        var result = mm / 304.8;
        return result;
    }

    /// <summary>
    ///     Определяет двери, размеры которых меньше указанных в имени типа.
    /// </summary>
    /// <param name="apertures">Выборка дверей.</param>
    /// <returns>Выборка не подходящих дверей.</returns>
    public static List<Element> GetWrongDoors(List<Element> apertures)
    {
        var result = new List<Element>();
        var lst = apertures
            .Where(it => it.get_Parameter(BuiltInParameter.GENERIC_WIDTH) is not null)
            .Where(it => it.get_Parameter(BuiltInParameter.GENERIC_HEIGHT) is not null).ToList();
        foreach (var element in lst)
            try
            {
                var height = 0;
                var width = 0;
                // An instance value of zero is taken to mean the size lives on the type, so the
                // type's parameter is read instead.
                var actualWidth =
                    ConvertFeetToMillimetres(element.get_Parameter(BuiltInParameter.GENERIC_WIDTH).AsDouble());
                if (actualWidth == 0)
                    actualWidth =
                        ConvertFeetToMillimetres(((element as FamilyInstance)!.Symbol
                                .get_Parameter(BuiltInParameter.GENERIC_WIDTH))
                            .AsDouble());
                var actualHeight = ConvertFeetToMillimetres(element.get_Parameter(BuiltInParameter.GENERIC_HEIGHT)
                    .AsDouble());
                if (actualHeight == 0)
                    actualHeight =
                        ConvertFeetToMillimetres(((element as FamilyInstance)!.Symbol
                                .get_Parameter(BuiltInParameter.GENERIC_HEIGHT))
                            .AsDouble());

                var name = (element as FamilyInstance).Name;
                // Finds the first "digits x digits" pair in the type name, accepting both Latin x
                // and Cyrillic х in any case. For example, "Дверь 900х2100" yields 900 and 2100,
                // and an actual width of 870 mm is flagged. With no match, both parsed values stay
                // 0 and the size test never flags the door.
                var regex = new Regex(@"(\d+)[xх](\d+)", RegexOptions.IgnoreCase);
                var match = regex.Match(name);
                int.TryParse(match.Groups[1].Value, out width);
                int.TryParse(match.Groups[2].Value, out height);

                // The name holds "Ширина х Высота", so the first number is the width and the second
                // the height; a door smaller than either is wrong.
                if (actualWidth < width || actualHeight < height)
                {
                    result.Add(element);
                    continue;
                }
            }
            catch
            {
                result.Add(element);
            }

        return result;
    }

    /// <summary>
    ///     Определяет окна, размеры которых меньше указанных в имени типа.
    /// </summary>
    /// <param name="apertures">Выборка окон.</param>
    /// <returns>Выборка не подходящих окон.</returns>
    public static List<Element> GetWrongWindows(List<Element> apertures)
    {
        var result = new List<Element>();
        var lst = apertures
            .Where(it => it.get_Parameter(BuiltInParameter.WINDOW_WIDTH) is not null)
            .Where(it => it.get_Parameter(BuiltInParameter.WINDOW_HEIGHT) is not null).ToList();

        foreach (var element in lst)
            try
            {
                var height = 0;
                var width = 0;
                var actualWidth =
                    ConvertFeetToMillimetres(element.get_Parameter(BuiltInParameter.WINDOW_WIDTH).AsDouble());
                if (actualWidth == 0)
                    actualWidth =
                        ConvertFeetToMillimetres(((element as FamilyInstance)!.Symbol
                                .get_Parameter(BuiltInParameter.WINDOW_WIDTH))
                            .AsDouble());
                var actualHeight = ConvertFeetToMillimetres(element.get_Parameter(BuiltInParameter.WINDOW_HEIGHT)
                    .AsDouble());
                if (actualHeight == 0)
                    actualHeight =
                        ConvertFeetToMillimetres(((element as FamilyInstance)!.Symbol
                                .get_Parameter(BuiltInParameter.WINDOW_HEIGHT))
                            .AsDouble());


                var name = (element as FamilyInstance).Name;
                // Takes the text after the first underscore, cuts it at the first hyphen and
                // splits it on dots. For example, "A_150.120-B" yields width 150 and height 120,
                // which are compared with 1500 mm and 1200 mm. A name without an underscore or a
                // dot throws here, and the window is then flagged.
                var content = name.Split('_');
                var substr = content[1];
                var resultContent = substr.Split('-')[0];
                var sizes = resultContent.Split('.');
                int.TryParse(sizes[0], out width);
                int.TryParse(sizes[1], out height);

                if (actualWidth < width * 10 || actualHeight < height * 10)
                {
                    result.Add(element);
                    continue;
                }
            }
            catch
            {
                result.Add(element);
            }

        return result;
    }

    /// <summary>
    ///     Находит действительные корни квадратного уравнения.
    /// </summary>
    /// <param name="a">Первый член уравнения.</param>
    /// <param name="b">Второй член уравнения.</param>
    /// <param name="c">Третий член уравнения.</param>
    /// <returns>Корни уравнения, если они существуют.</returns>
    public static List<double> FindRootsQuadraticEquation(double a, double b, double c)
    {
        {
            var result = new List<double>();
            var D = Pow(b, 2) - 4 * a * c;
            if (D < 0)
                return null;
            if (D == 0)
            {
                var x = -b / (2 * a);
                result.Add(x);
                result.Add(x);
                return result;
            }

            {
                var x = (-b + Sqrt(D)) / (2 * a);
                var x1 = (-b - Sqrt(D)) / (2 * a);
                result.Add(x);
                result.Add(x1);
                return result;
            }
        }
    }

    /// <summary>
    /// Sorts levels by elevation and flags each level that lies less than 3000 mm above the one
    /// right before it. For example, 0, 2500 and 6000 mm flag only the 2500 level, because 2500 +
    /// 3000 is below 6000. The result is null, not empty, when nothing is flagged.
    /// </summary>
    public static List<Element> CheckDublicatedLevels(List<Element> levels)
    {
        List<Element> Wrong = null;
        var orderedLevels = levels.OrderBy(it => it.get_Parameter(BuiltInParameter.RBS_EDITOR_CONTENT_BASE_ELEVATION)
            .AsDouble()).ToList();
        for (var i = 0; i < orderedLevels.Count - 1; i++)
        {
            var firstLevelElevation =
                ConvertFeetToMillimetres(orderedLevels[i].get_Parameter(BuiltInParameter.RBS_EDITOR_CONTENT_BASE_ELEVATION)
                    .AsDouble());

            var secondLevelElevation = ConvertFeetToMillimetres(orderedLevels[i + 1]
                .get_Parameter(BuiltInParameter.RBS_EDITOR_CONTENT_BASE_ELEVATION).AsDouble());

            if (firstLevelElevation + 3000 > secondLevelElevation)
                (Wrong ??= new List<Element>()).Add(orderedLevels[i + 1]);
        }

        return Wrong;
    }

    /// <summary>
    /// Returns the ids of levels whose names do not match the naming pattern.
    /// </summary>
    public static HashSet<ElementId> CheckFloorsNames(List<Element> levels)
    {
        var additional = new List<string> { "Техэтаж", "Тех.этаж", "Кровля", "Паркинг" };

        var wrongLvlsIds = new HashSet<ElementId>();

        foreach (var level in levels)
        {
            var levelName = level.Name;
            var additionalPatternLine = Join("|", additional);
            // A valid name reads like "Этаж 05 (отм. +12,000)", optionally followed by one of the
            // extra words and a section list such as " С1,2". The minus, comma or plus sign before
            // the elevation is required. The pattern is rebuilt for every level, but it is the
            // same each time.
            var validPattern =
                @"^Этаж -*\d{2} [(]отм. [-,+]\d+[,]\d{3}[)]( (" + additionalPatternLine + "))?( С\\d(,\\d)*)?$";
            var validRegex = new Regex(validPattern);
            if (!validRegex.Match(levelName).Success)
                wrongLvlsIds.Add(level.Id);
        }

        return wrongLvlsIds;
    }

    /// <summary>
    /// Copies a string parameter from each insulation's host element onto the insulation itself.
    /// Items that fail with a null reference are reported by their type id value. Because the
    /// result is a set, several failing items of one type appear once. Other exception types are
    /// not caught.
    /// </summary>
    public static HashSet<int> SetStrParamInsulationAsHost(Document doc, List<Element> insulations, string paramName)
    {
        var NotSetedTypes = new HashSet<int>();
        foreach (var item in insulations)
        {
            try
            {
                // A non-insulation item casts to null, and a missing parameter on the host or the
                // item also yields null. Both end up in the catch below.
                var hostElemId = (item as InsulationLiningBase).HostElementId;
                var hostElem = doc.GetElement(hostElemId);
                var hostParameter = hostElem.LookupParameter(paramName).AsString();
                item.LookupParameter(paramName).Set(hostParameter);
            }
            catch (NullReferenceException)
            {
                NotSetedTypes.Add(item.GetTypeId().GetElementIdValue());
            }
        }

        return NotSetedTypes;
    }

    /// <summary>
    /// Same copying as the overload above, but it looks the parameter up by built-in id instead of
    /// by name.
    /// </summary>
    public static void SetStrParamInsulationAsHost(Document doc, List<Element> insulations,
        BuiltInParameter paramSysName)
    {
        foreach (var item in insulations)
        {
            try
            {
                // Failures, a non-insulation item among them, are swallowed here, so the caller
                // gets no report of which items were skipped.
                var hostElemId = (item as InsulationLiningBase).HostElementId;
                var hostElem = doc.GetElement(hostElemId);
                var hostParameter = hostElem.get_Parameter(paramSysName).AsString();
                item.get_Parameter(paramSysName).Set(hostParameter);
            }
            catch (NullReferenceException)
            {
            }
        }
    }

    /// <summary>
    /// Paints the listed elements in the active view with a solid foreground surface pattern in the
    /// given colour. The pattern is found by a name containing "Сплошная заливка".
    /// </summary>
    public static void ChangeElementsColorOnView(Document doc, List<ElementId> elementsId, Color color)
    {
        {
            var v = doc.ActiveView;
            var FillPatternId = new FilteredElementCollector(doc)
                .OfClass(typeof(FillPatternElement)).WhereElementIsNotElementType()
                .Where(it => it.Name.Contains("Сплошная заливка")).Select(it => it.Id).FirstOrDefault();
            var ogs = new OverrideGraphicSettings();
            ogs.SetSurfaceForegroundPatternColor(color);
            ogs.SetSurfaceForegroundPatternId(FillPatternId);
            // Elements that cannot take overrides in this view are skipped silently, so one bad id
            // does not stop the rest.
            foreach (var id in elementsId)
                try
                {
                    v.SetElementOverrides(id, ogs);
                }
                catch (Exception)
                {
                }
        }
    }

    /// <summary>
    /// Returns the documents of links that are loaded and have a path. A link with no loaded
    /// document yields null and is dropped. There is one entry per link instance, with no
    /// de-duplication.
    /// </summary>
    public static List<Document> GetLinkedDocuments(Document doc)
    {
        var link = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_RvtLinks)
            .OfClass(typeof(RevitLinkInstance)).Select(p => (p as RevitLinkInstance).GetLinkDocument())
            .Where(f => f != null).Where(n => n.PathName != null)
            .ToList();

        return link;
    }

    /// <summary>
    ///     Собирает тела из геометрии элементов: у стен и перекрытий тела лежат в геометрии
    ///     элемента, у семейств - в геометрии их экземпляра.
    /// </summary>
    public static List<Solid> GetSolidsFromElements(List<Element> elements)
    {
        // Fine detail level is requested so the solids match the most detailed geometry.
        var options = new Options { DetailLevel = ViewDetailLevel.Fine };
        var solids = new List<Solid>();
        // Only one level of instance geometry is unpacked, and solids with zero volume, such as
        // empty geometry placeholders, are dropped.
        foreach (var geometry in elements.SelectMany(it => it.get_Geometry(options)))
            if (geometry is GeometryInstance instance)
                solids.AddRange(instance.GetInstanceGeometry().OfType<Solid>().Where(it => it.Volume > 0));
            else if (geometry is Solid solid && solid.Volume > 0)
                solids.Add(solid);
        return solids;
    }

    public static List<Element> GetElementsInActiveView(Document doc)
    {
        // The collector is bound to the active view, so only elements visible in that view are
        // returned.
        return new FilteredElementCollector(doc, doc.ActiveView.Id).ToList();
    }

    /// <summary>
    /// Collects element types, not placed instances, for each listed category. Running a separate
    /// collector per category means that a category listed twice contributes its types twice.
    /// </summary>
    public static List<Element> GetListElementsByCategories(Document doc, List<BuiltInCategory> Cats)
    {
        var list = new List<Element>();
        foreach (var c in Cats)
        {
            var arch = new FilteredElementCollector(doc)
                .WhereElementIsElementType().OfCategory(c).ToList();

            list.AddRange(arch);
        }

        return list;
    }

    /// <summary>
    /// Asks the user for an .xlsx path and writes one name per row under a header. Cancelling the
    /// dialog or choosing no file name ends the method without writing anything.
    /// </summary>
    public static void ExportElementsToExcel(List<string> elements)
    {
        var saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filter = "Файлы эксель(*.xlsx)|*.xlsx";
        if (saveFileDialog.ShowDialog() != true || IsNullOrEmpty(saveFileDialog.FileName))
            return;
        var path = Path.GetFullPath(saveFileDialog.FileName);

        using (var package = new ExcelPackage())
        {
            // Создайте новый лист Excel и получите ссылку на него
            var worksheet = package.Workbook.Worksheets.Add("Elements");

            // Запишите названия элементов в ячейки листа Excel
            worksheet.Cells[1, 1].Value = "Element Names"; // Запись заголовка в первую строку первого столбца
            var row = 2; // Начинаем запись со второй строки
            foreach (var elementName in elements)
            {
                // Null names are written as a placeholder, so the rows stay aligned with the input
                // order.
                if (elementName != null)
                    worksheet.Cells[row, 1].Value = elementName;
                else
                    worksheet.Cells[row, 1].Value = "Unknown Element";
                row++;
            }

            // Сохраните файл Excel
            var newFile = new FileInfo(path);
            package.SaveAs(newFile);
        }
    }
}
