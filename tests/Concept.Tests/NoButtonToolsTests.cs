/*
 * Tests two commands that are called directly. VACCalculation fills a duct fitting's name
 * parameter from its family and reports fittings that lack a needed parameter.
 * PlatesSelectionFilter accepts only instances of listed families. Fitting builds a fitting whose
 * symbol holds the family name, and it adds the bend angle and count parameters only when asked.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.Prefab;
using Xunit;

namespace Concept.Tests
{
    /// <summary>Commands that have no ribbon button (README), reached through what names no WPF type.</summary>
    public class NoButtonToolsTests
    {
        private readonly Session _s = new Session();

        private FamilyInstance Fitting(string family, bool bendAngle, bool count)
        {
            var symbol = _s.Doc.Add(new FamilySymbol(BuiltInCategory.OST_DuctFitting) { FamilyName = family });
            symbol.AddParameter("ADSK_Обозначение", family);
            var fitting = _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_DuctFitting) { TypeId = symbol.Id });
            fitting.AddParameter("ADSK_Толщина стенки", 0.0);
            fitting.AddParameter("ADSK_Наименование", "");
            if (bendAngle) fitting.AddParameter(BuiltInParameter.RBS_DUCT_BEND_ANGLE, 1.5708);
            if (count) fitting.AddParameter("ADSK_Количество", 0.0);
            return fitting;
        }

        [Fact]
        public void VacCalculation_NamesTeeWithoutBendAngle_ReportsFittingWithoutCount()
        {
            // A tee has no bend angle but still has a count, so it is named.
            var tee = Fitting("Тройник", bendAngle: false, count: true);
            // A bend without a count parameter is the fitting the report must list, and the report
            // ends with its family name.
            Fitting("Отвод", bendAngle: true, count: false);

            Assert.Equal(Result.Succeeded, _s.Run(new VACCalculation()));

            Assert.Equal("Тройник", tee.LookupParameter("ADSK_Наименование").AsString());
            var report = TaskDialog.Shown.Single();
            Assert.Contains("Добавьте необходимые ADSK_Параметры", report);
            Assert.EndsWith("Отвод", report);
        }

        [Fact]
        public void PlatesFilter_RefusesWall_AllowsListedFamily()
        {
            var symbol = _s.Doc.Add(new FamilySymbol(BuiltInCategory.OST_StructuralFraming) { FamilyName = "Плита ненапряженная" });
            var plate = _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_StructuralFraming) { TypeId = symbol.Id });
            var filter = new PlatesSelectionFilter(new List<string> { "Плита ненапряженная" });

            // A wall is refused; it is not an instance of a listed family.
            Assert.False(filter.AllowElement(_s.Doc.Add(new Wall())));
            Assert.True(filter.AllowElement(plate));
        }
    }
}
