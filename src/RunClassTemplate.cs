/*
 * External event handler that, when Revit raises its event, passes the UIApplication straight to
 * ConstructStairs.Run; GetName returns the event's name.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using Autodesk.Revit.DB.Structure;

namespace Concept
{
    [Transaction(TransactionMode.Manual)]
    class RunClassTemplate : IExternalEventHandler
    {
        void IExternalEventHandler.Execute(UIApplication uiapp)
        {
            ConstructStairs.Run(uiapp);
        }

        string IExternalEventHandler.GetName()
        {
            return "!Впиши имя";
        }
    }
}
