/*
 * Checks two helpers on a fake Revit session. GridsParameterByDefault.Run fills the "Оси"
 * parameter and reports, in one dialog, the categories whose elements lack it.
 * FindRootsQuadraticEquation lists the roots of a quadratic equation.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace Concept.Tests
{
    public class ArToolsTests
    {
        private readonly Session _s = new Session();

        [Fact]
        public void GridsParameter_WritesAxisOne_AndReportsCategoryWithoutParameter()
        {
            var written = new[]
            {
                _s.Doc.Add(new Wall()).AddParameter("Оси", ""),
                _s.Doc.Add(new Floor()).AddParameter("Оси", ""),
                _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_Windows)).AddParameter("Оси", "")
            };
            var door = _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_Doors)).AddParameter("Оси", "");
            // A window without the parameter is what makes the report name the windows category at
            // its end.
            _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_Windows));

            GridsParameterByDefault.Run(_s.App);

            Assert.All(written, p => Assert.Equal("Ось 1", p.AsString()));
            Assert.Equal("", door.AsString());
            Assert.False(_s.Doc.IsModifiable);
            var report = TaskDialog.Shown.Single();
            Assert.Contains("Добавьте параметр Оси следующим категориям:", report);
            Assert.EndsWith(new Category(BuiltInCategory.OST_Windows).Name, report);
        }

        [Fact]
        public void Slopes_QuadraticRoots_TwoOneOrNone()
        {
            // For x² − 3x + 2 the roots 2 and 1 come larger first. For x² − 2x + 1 the double root
            // is listed twice. For x² + 1 there is no real root and the result is null, not an
            // empty list.
            Assert.Equal(new List<double> { 2, 1 }, Features.FindRootsQuadraticEquation(1, -3, 2));
            Assert.Equal(new List<double> { 1, 1 }, Features.FindRootsQuadraticEquation(1, -2, 1));
            Assert.Null(Features.FindRootsQuadraticEquation(1, 0, 1));
        }
    }
}
