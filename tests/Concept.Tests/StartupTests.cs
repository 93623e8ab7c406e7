/*
 * Tests the hidden pulldown that the add-in fills at startup. A private method is called by
 * reflection on a pulldown made in a new UIControlledApplication. Each item it adds must name a
 * class of the add-in assembly and point at that assembly's location.
 */
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using Concept.CP_CA.Checking.DoorHostCheck;
using Xunit;

namespace Concept.Tests
{
    public class StartupTests
    {
        /// <summary>OnStartup names WPF types, so under Mono the hidden list it builds is reached directly.</summary>
        [Fact]
        public void HiddenPulldown_NamesAClassOfTheAddInForEveryEntry()
        {
            var host = new UIControlledApplication();
            host.CreateRibbonTab("Ромашка");
            // The label is a zero-width space.
            var pulldown = (PulldownButton)host.CreateRibbonPanel("Ромашка", "Выберите Раздел").AddItem(new PulldownButtonData("hideButton", "\u200B"));

            // The method is non-public and per instance, so both BindingFlags are required for
            // GetMethod to find it.
            typeof(ConceptApp).GetMethod("GetHideButtonConcept", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ConceptApp(), new object[] { pulldown });

            var buttons = pulldown.GetItems();
            // 26 items are expected, and each ClassName must resolve to a type in the add-in
            // assembly.
            Assert.Equal(26, buttons.Count);
            Assert.All(buttons, b => Assert.NotNull(typeof(ConceptApp).Assembly.GetType(b.ClassName)));
            Assert.Equal(typeof(CmdDoorHostCheck).FullName, buttons.Single(b => b.Name == "CmdDoorHostCheck").ClassName);
            Assert.Equal(typeof(ConceptApp).Assembly.Location, buttons[0].AssemblyName);
        }
    }
}
