/*
 * Revit external event handler whose Execute opens and commits an empty transaction on the active
 * document, making no model change. The static fields give one place to keep the ExternalEvent and
 * the handler instance, and GetName supplies the event's name to Revit.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace Concept
{
    public class MyEventHandler : IExternalEventHandler
    {
        public static ExternalEvent HandlerEvent;
        public static MyEventHandler Handler;
        public void Execute(UIApplication app)
        {
            var doc = app.ActiveUIDocument.Document;

            try
            {
                try
                {
                    using (Transaction transaction = new Transaction(doc, "name"))
                    {
                        transaction.Start();
                        transaction.Commit();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            catch (InvalidOperationException)
            {
                throw;
            }
        }

        public string GetName()
        {
            return "My Event Handler";
        }
    }
}
