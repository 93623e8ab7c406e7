/*
 * Tests that CmdDoorHostCheck.FindWrongElements reports doors and windows not hosted in the
 * masonry wall, plus curtain walls that stand away from that wall. A masonry wall gets one door
 * and one window. An insulation wall beside it gets a door, one window has no host, and two
 * curtain walls are placed inside and outside the masonry wall's box.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Concept.CP_CA.Checking.DoorHostCheck;
using Xunit;
using static Concept.Tests.Session;

namespace Concept.Tests
{
    public class DoorHostCheckTests
    {
        private readonly Session _s = new Session();

        /// <summary>
        /// Each call adds its own WallType, so every wall carries the type name given here.
        /// </summary>
        private Wall Wall(string typeName, XYZ min, XYZ max)
        {
            var type = _s.Doc.Add(new WallType { Name = typeName });
            return (Wall)_s.Doc.Add(new Wall { TypeId = type.Id }).SetBox(min, max);
        }

        /// <summary>
        /// The symbol sets the opening's type name, and Host may be null for an unhosted opening.
        /// </summary>
        private FamilyInstance Opening(BuiltInCategory category, string name, Element host)
        {
            var symbol = _s.Doc.Add(new FamilySymbol(category) { Name = name });
            return _s.Doc.Add(new FamilyInstance(category) { TypeId = symbol.Id, Host = host });
        }

        [Fact]
        public void Rule_ReportsOpeningsOutsideMasonry_AndCurtainWallsApartFromIt()
        {
            var masonry = Wall("Стена_КЛАДКА_250", P(0, 0, 0), P(20, 1, 10));
            var insulation = Wall("Утеплитель_100", P(0, 1, 0), P(20, 1.3, 10));
            Opening(BuiltInCategory.OST_Doors, "Дверь_900", masonry);
            Opening(BuiltInCategory.OST_Windows, "Окно_1500", masonry);
            var doorInInsulation = Opening(BuiltInCategory.OST_Doors, "Дверь_700", insulation);
            var windowWithoutHost = Opening(BuiltInCategory.OST_Windows, "Окно_600", null);
            // This curtain wall's box (5,0.2,1)-(8,0.8,3) lies inside the masonry box
            // (0,0,0)-(20,1,10) and is not expected in the result. The one at X 30 to 35 is
            // outside and is expected.
            Wall("Витраж_В1", P(5, 0.2, 1), P(8, 0.8, 3));
            var curtainApart = Wall("Витраж_В2", P(30, 0, 0), P(35, 1, 3));

            var wrong = CmdDoorHostCheck.FindWrongElements(_s.Doc);

            // Both sides are sorted because only the set of ids is asserted, not their order.
            Assert.Equal(new[] { doorInInsulation.Id, windowWithoutHost.Id, curtainApart.Id }.OrderBy(i => i), wrong.OrderBy(i => i));
        }
    }
}
