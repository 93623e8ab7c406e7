using Autodesk.Revit.UI;
using System;

namespace Concept.ClashesManager.Revit
{
    public class ExternalEventIsolationService : IIsolationService, IDisposable
    {
        private readonly IsolateHandler _handler;
        private readonly ExternalEvent _ee;

        public ExternalEventIsolationService(IsolateHandler h)
        {
            _handler = h;
            _ee = ExternalEvent.Create(_handler);
        }

        /// <summary>
        /// The pair is stored on the single shared handler. A second call before the event runs
        /// overwrites it, so only the last chosen clash is shown; Raise only queues the work.
        /// </summary>
        public void Isolate(int id1, string doc1, int id2, string doc2)
        {
            _handler.Id1 = id1;
            _handler.Doc1 = doc1;
            _handler.Id2 = id2;
            _handler.Doc2 = doc2;
            _ee.Raise();
        }

        /// <summary>
        /// Releases the external event; the command calls it when the window closes.
        /// </summary>
        public void Dispose() => _ee.Dispose();
    }
}
