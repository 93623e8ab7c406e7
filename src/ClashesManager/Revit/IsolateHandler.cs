using Autodesk.Revit.UI;

namespace Concept.ClashesManager.Revit
{
    /// <summary>
    /// Runs on Revit's API thread when the event is raised. The pair (Id1, Doc1, Id2, Doc2) must be
    /// set before raising.
    /// </summary>
    public class IsolateHandler : IExternalEventHandler
    {
        private readonly RevitIsolationService _service;
        public int Id1 { get; set; }
        public string Doc1 { get; set; }
        public int Id2 { get; set; }
        public string Doc2 { get; set; }

        public IsolateHandler(UIApplication app) => _service = new RevitIsolationService(app);

        public void Execute(UIApplication app) => _service.Isolate(Id1, Doc1, Id2, Doc2);

        public string GetName() => "Clashes Manager: isolate clash";
    }
}
