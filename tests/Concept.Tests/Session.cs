/*
 * Builds a Revit session for the tests: one open document with the active 3D view "{3D}", held by
 * a UIApplication. The assembly attribute runs tests one at a time, because TaskDialog lists,
 * pending external events and RevitCommand fields are static, and each new Session clears the
 * first two.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Concept.Tests
{
    /// <summary>A stand-in Revit session with one open document and an active 3D view.</summary>
    internal class Session
    {
        public Document Doc { get; } = new Document("Тестовый проект");
        public UIApplication App { get; }

        public Session()
        {
            App = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(Doc) };
            // Points the UI document back at the application so code that starts from the active
            // document can reach it.
            App.ActiveUIDocument.Application = App;
            Doc.ActiveView = Doc.Add(new View3D { Name = "{3D}" });
            TaskDialog.Answers.Clear();
            TaskDialog.Shown.Clear();
            ExternalEvent.Pending.Clear();
        }

        public Result Run(IExternalCommand command)
        {
            var message = "";
            // Commands run with an empty message and element set, as when started from a button.
            return command.Execute(new ExternalCommandData(App), ref message, new ElementSet());
        }

        public static XYZ P(double x, double y, double z) => new XYZ(x, y, z);
    }
}
