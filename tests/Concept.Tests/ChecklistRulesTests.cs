/*
 * Runs Concept's checklist rules against a fresh fake document built by Session in each test. The
 * rules checked are level names, per-level filters and 3D views, the mirror parameter lookup, door
 * and window sizes against their type names, and slab and face detection. Copying of insulation
 * host values and the facade clash probes are checked too. Private methods of HeigthOfVertElements
 * and CmdFacadeCheck are reached through reflection, so renaming them or changing their parameter
 * lists breaks these tests at run time, not at compile time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Xunit;
using static Concept.Tests.Session;

namespace Concept.Tests
{
    public class ChecklistRulesTests
    {
        private readonly Session _s = new Session();

        /// <summary>
        /// Makes a typed family instance with width and height given in millimetres. It divides
        /// them by 304.8, the millimetres in a foot, because the parameters hold feet. For example,
        /// 900 mm is stored as about 2.953.
        /// </summary>
        private FamilyInstance Aperture(BuiltInCategory category, string typeName,
            BuiltInParameter width, BuiltInParameter height, double widthMm, double heightMm)
        {
            var symbol = _s.Doc.Add(new FamilySymbol(category) { Name = typeName });
            var instance = _s.Doc.Add(new FamilyInstance(category) { TypeId = symbol.Id });
            instance.AddParameter(width, widthMm / 304.8);
            instance.AddParameter(height, heightMm / 304.8);
            return instance;
        }

        [Fact]
        public void P1_LevelNames_NeedSignAndThreeDecimals()
        {
            var levels = new[]
            {
                "Этаж 02 (отм. +3,300)", "Этаж 10 (отм. +30,000) Кровля С1,2",
                "Этаж 03 (отм. 6,600)", "Этаж 04 (отм. +9,90)"
            }.Select(n => (Element)_s.Doc.Add(new Level { Name = n })).ToList();

            var wrong = Features.CheckFloorsNames(levels);

            // The ids are sorted before comparing, so the order in which CheckFloorsNames returns
            // them does not matter.
            Assert.Equal(new[] { levels[2].Id, levels[3].Id }, wrong.OrderBy(id => id.IntegerValue));
        }

        [Fact]
        public void P5_OneFilterAndOne3DViewPerLevel_ReusedOnSecondRun()
        {
            var uidoc = _s.App.ActiveUIDocument;
            // A 3D view family type must exist, because the views are made from it.
            _s.Doc.Add(new ViewFamilyType { ViewFamily = ViewFamily.ThreeDimensional });
            var levels = new List<Element> { _s.Doc.Add(new Level { Name = "Этаж 01" }), _s.Doc.Add(new Level { Name = "Этаж 02" }) };
            var onFirst = _s.Doc.Add(new Wall());
            var parameter = onFirst.AddParameter("ADSK_Этаж", "Этаж 01");
            var onSecond = _s.Doc.Add(new Wall());
            onSecond.AddParameter("ADSK_Этаж", "Этаж 02");
            var categories = new List<ElementId> { new ElementId(BuiltInCategory.OST_Walls) };

            var filters = Features.CreateNotContainsFiltersByParameter(uidoc, categories, parameter, levels);
            var views = Features.CreateViews3DWithFilters(uidoc, filters, new List<ElementId>());

            // Each view is named from a prefix, the parameter name and the level name. The view
            // for level 01 shows the wall on level 01 and hides the wall on level 02.
            Assert.Equal(new[] { "ELVORIA_Проверка_ADSK_Этаж 01", "ELVORIA_Проверка_ADSK_Этаж 02" }, views.Select(v => v.Name));
            Assert.True(views[0].Shows(onFirst.Id));
            Assert.False(views[0].Shows(onSecond.Id));

            // A second run must find and reuse the same filters by id. It must create no new
            // views, so the totals of views and filters stay as they were after the first run.
            var again = Features.CreateNotContainsFiltersByParameter(uidoc, categories, parameter, levels);
            Assert.Equal(filters.Select(f => f.Id), again.Select(f => f.Id));
            Assert.Empty(Features.CreateViews3DWithFilters(uidoc, again, new List<ElementId>()));
            Assert.Equal(3, _s.Doc.OfType<View3D>().Count());
            Assert.Equal(2, _s.Doc.OfType<ParameterFilterElement>().Count());
        }

        [Fact]
        public void P7_MirrorParameter_IsTakenFromFirstCategoryThatHasIt()
        {
            const string name = "ELVORIA_ЗеркальныйПроем";
            _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_Doors));
            var parameter = _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_Windows)).AddParameter(name, "");
            var categories = new List<BuiltInCategory>
                { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows, BuiltInCategory.OST_StructuralFraming };

            Assert.Same(parameter, MirroredApertures.GetParameterInCategory(_s.Doc, categories, name));
            Assert.Null(MirroredApertures.GetParameterInCategory(_s.Doc, categories, "ELVORIA_Нет"));
        }

        [Fact]
        public void P8_DoorsAreWidthByHeight_WindowsNeedTheSizeSegment()
        {
            const BuiltInParameter dw = BuiltInParameter.GENERIC_WIDTH, dh = BuiltInParameter.GENERIC_HEIGHT;
            const BuiltInParameter ww = BuiltInParameter.WINDOW_WIDTH, wh = BuiltInParameter.WINDOW_HEIGHT;
            var exactDoor = Aperture(BuiltInCategory.OST_Doors, "900х2100", dw, dh, 900, 2100);
            var narrowDoor = Aperture(BuiltInCategory.OST_Doors, "900х2100", dw, dh, 800, 2100);
            var unsizedDoor = Aperture(BuiltInCategory.OST_Doors, "Дверь глухая", dw, dh, 700, 2000);
            var exactWindow = Aperture(BuiltInCategory.OST_Windows, "ОК_150.180-ПВХ", ww, wh, 1500, 1800);
            var lowWindow = Aperture(BuiltInCategory.OST_Windows, "ОК_150.180-ПВХ", ww, wh, 1500, 1700);
            var unsizedWindow = Aperture(BuiltInCategory.OST_Windows, "Окно ПВХ", ww, wh, 1500, 1800);

            var wrongDoors = Features.GetWrongDoors(new List<Element> { exactDoor, narrowDoor, unsizedDoor });
            var wrongWindows = Features.GetWrongWindows(new List<Element> { exactWindow, lowWindow, unsizedWindow });

            Assert.Equal(new Element[] { narrowDoor }, wrongDoors);
            Assert.Equal(new Element[] { lowWindow, unsizedWindow }, wrongWindows);
        }

        [Fact]
        public void P11_FoundationWithoutArea_IsNoSlab_ElementWithoutSolid_HasNoFaces()
        {
            var check = new HeigthOfVertElements();
            // Calls a private instance method by name. A wrong name makes GetMethod give null and
            // the test fail with an exception.
            object Call(string method, params object[] args) => typeof(HeigthOfVertElements)
                .GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(check, args);
            var slab = _s.Doc.Add(new Floor { Name = "Монолитная плита" });
            slab.AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, 20.0);
            _s.Doc.Add(new FamilyInstance(BuiltInCategory.OST_StructuralFoundation) { Name = "Монолитный фундамент" });

            // The floor with a computed area of 20 is returned. The foundation has no area
            // parameter and is not taken as a slab. A wall with no solid geometry gives no planar
            // faces.
            Assert.Equal(new Element[] { slab }, (List<Element>)Call("GetPlates", new List<Document>(), _s.Doc, 10.764));
            Assert.Empty((List<PlanarFace>)Call("GetFaces", _s.Doc.Add(new Wall()), new Options()));
        }

        [Fact]
        public void Insulation_TakesHostValue_ItemThatIsNoLining_IsReportedByType()
        {
            const string name = "ADSK_Группирование";
            var duct = _s.Doc.Add(new Element(BuiltInCategory.OST_DuctCurves) { TypeId = new ElementId(77) });
            duct.AddParameter(name, "В1");
            var lining = _s.Doc.Add(new InsulationLiningBase { HostElementId = duct.Id });
            var value = lining.AddParameter(name, "");

            HashSet<int> notSet;
            // Both calls run inside one committed transaction, since they write parameters. The
            // second call, through the built-in parameter overload, has no assertion and must only
            // not throw.
            using (var transaction = new Transaction(_s.Doc))
            {
                transaction.Start("Изоляция");
                notSet = Features.SetStrParamInsulationAsHost(_s.Doc, new List<Element> { duct, lining }, name);
                Features.SetStrParamInsulationAsHost(_s.Doc, new List<Element> { duct }, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                transaction.Commit();
            }

            Assert.Equal(new[] { 77 }, notSet);
            Assert.Equal("В1", value.AsString());
        }

        [Fact]
        public void P25_FacadeWithNoInsulationWalls_TouchesNothing()
        {
            var facade = _s.Doc.Add(new Wall { Location = new LocationCurve(Line.CreateBound(P(0, 0, 0), P(10, 0, 0))) });
            facade.SetBox(P(0, -0.5, 0), P(10, 0.5, 9));

            foreach (var probe in new[] { "GetWallsClashLineBase", "GetWallsClasModel" })
            {
                // The result is unpacked from a value tuple, so the probes' return type must stay
                // a tuple of a wall list and an id list.
                var (walls, notChecked) = ((List<Wall>, List<ElementId>))typeof(CmdFacadeCheck)
                    .GetMethod(probe, BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { _s.Doc, facade, new List<Element>(), new List<ElementId>() });
                Assert.Empty(walls);
                Assert.Empty(notChecked);
            }
        }
    }
}
