/*
 * External event handler that, when raised, calls CreateAssemblyFromPlate.Run with the application
 * and gives Revit its display name.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Concept.Prefab
{
    public class HandlerCreateAssemblyPlates : IExternalEventHandler
    {

        public void Execute(UIApplication app)
        {
            CreateAssemblyFromPlate.Run(app);
        }

        public string GetName()
        {
            return "Создать сборки по плитам";
        }
    }
}
