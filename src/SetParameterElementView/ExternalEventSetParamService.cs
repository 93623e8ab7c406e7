using Autodesk.Revit.UI;
using System.Windows.Controls;

namespace Concept.SetParameterElementView
{
    public class ExternalEventSetParamService : ISetParamService
    {
        private readonly SetParamHandler _handler;
        private readonly ExternalEvent _ee;

        public ExternalEventSetParamService(SetParamHandler h)
        {
            _handler = h;
            _ee = ExternalEvent.Create(_handler);
        }

        /// <summary>
        /// Values are stored on the single shared handler. A second call before the event runs
        /// overwrites them, and Raise only queues the work.
        /// </summary>
        public void SetValueParam(string paramName, string value)
        {
            _handler.ParamName = paramName;
            _handler.Value = value;
            _ee.Raise();
        }
    }
}
