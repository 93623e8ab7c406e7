/*
 * Lets a form request a parameter write outside Revit's API context by passing the name and value
 * to a SetParamHandler and raising its external event.
 */
using Autodesk.Revit.UI;
using System;
using System.Windows.Controls;

namespace Concept.SetParameterElementView
{
    public class ExternalEventSetParamService : ISetParamService, IDisposable
    {
        private readonly SetParamHandler _handler;
        private readonly ExternalEvent _ee;

        public ExternalEventSetParamService(SetParamHandler h)
        {
            _handler = h;
            _ee = ExternalEvent.Create(_handler);
        }

        public void SetValueParam(string paramName, string value)
        {
            // Values are stored before Raise because the handler reads them only when Revit runs
            // it; a second call in between replaces them.
            _handler.ParamName = paramName;
            _handler.Value = value;
            _ee.Raise();
        }

        /// <summary>
        /// Releases the external event; the command calls it when the form closes.
        /// </summary>
        public void Dispose() => _ee.Dispose();
    }
}
