/*
 * Bridges Revit's external event mechanism to DuctByChains.Run, which receives the application
 * when the event is raised.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace Concept
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class HandlerCreateDucts : IExternalEventHandler
    {
        void IExternalEventHandler.Execute(UIApplication uiapp)
        {
            DuctByChains.Run(uiapp);
        }

        string IExternalEventHandler.GetName()
        {
            return "!Впиши имя";
        }
    }
}
