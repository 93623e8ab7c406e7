/*
 * External event handler that, when Revit runs it, passes its current ParamName and Value to the
 * executor's WriteParameter; GetName returns its description.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Concept.SetParameterElementView
{
    public class SetParamHandler : IExternalEventHandler
    {
        private readonly ParamSetExecutor _exec;
        public string ParamName { get; set; }
        public string Value { get; set; }
        public SetParamHandler(ParamSetExecutor exec) => _exec = exec;

        public void Execute(UIApplication app) => _exec.WriteParameter(ParamName, Value);

        public string GetName() => "Set parameter to elements on active view";
    }
}
