/*
 * Tests general tools. The view model for setting a parameter on the active view collects project
 * parameter names and queues the write through an external event. A static RevitCommand sets a
 * pipe parameter, and Features lists the elements shown on the active view.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Concept.LOG;
using Concept.MVVM.Model;
using Concept.SetParameterElementView;
using Xunit;

namespace Concept.Tests
{
    public class GeneralToolsTests
    {
        private readonly Session _s = new Session();

        private SetParameterToActiveViewModel ViewModel()
        {
            // Joined as CmdSetParameterToActiveView joins them.
            var exec = new ParamSetExecutor(_s.App);
            // Parameter names are read once, when the view model is built, so bindings must be
            // inserted before ViewModel is called.
            var allParams = exec.GetAllProjectParameters();
            return new SetParameterToActiveViewModel(new ExternalEventSetParamService(new SetParamHandler(exec)), allParams);
        }

        [Fact]
        public void SetParameter_WritesStringAndDoubleInDisplayUnitsOnActiveView_OthersAreFailures()
        {
            _s.Doc.ParameterBindings.Insert(new Definition("Марка"), new InstanceBinding());
            _s.Doc.ParameterBindings.Insert(new Definition("Комментарий"), new InstanceBinding());
            // "Марка" is bound both as instance and as type. It appears once in the sorted
            // suggestions below.
            _s.Doc.ParameterBindings.Insert(new Definition("Марка"), new TypeBinding());
            var text = _s.Doc.Add(new Wall()).AddParameter("Марка", "старое");
            var number = _s.Doc.Add(new Floor()).AddParameter("Марка", 0.0);
            var integer = _s.Doc.Add(new Wall()).AddParameter("Марка", 1);
            _s.Doc.Add(new Floor());
            var hiddenWall = _s.Doc.Add(new Wall());
            var hidden = hiddenWall.AddParameter("Марка", "старое");
            // Hidden on the active view, so this wall is skipped and keeps its old value.
            _s.Doc.ActiveView.HiddenElementIds.Add(hiddenWall.Id);
            var vm = ViewModel();

            vm.ParameterName = "Марка";
            vm.Value = "5";
            vm.SetParameter.Execute(null);
            // Nothing is written until the queued external event runs.
            ExternalEvent.RunPending(_s.App);

            Assert.Equal(new[] { "Комментарий", "Марка" }, vm.ParameterSuggestions);
            Assert.Equal("5", text.AsString());
            // 5 mm, kept in feet.
            Assert.Equal(5 / 304.8, number.AsDouble(), 12);
            // The integer parameter keeps 1, so "5" is not applied to it.
            Assert.Equal(1, integer.AsInteger());
            Assert.Equal("старое", hidden.AsString());
            // Worked: the two failures are the integer wall and the floor that has no parameter.
            // The hidden wall is not counted.
            Assert.Contains("Не удалось обработать: 2", TaskDialog.Shown.Single());
            Assert.False(_s.Doc.IsModifiable);
        }

        [Fact]
        public void SetParameter_BlankName_WritesNothing()
        {
            var vm = ViewModel();

            // A name that is only whitespace queues no request at all.
            vm.ParameterName = " ";
            vm.Value = "5";
            vm.SetParameter.Execute(null);

            Assert.Empty(ExternalEvent.Pending);
        }

        [Fact]
        public void MvvmSetParameter_WritesPipeParameterInATransaction()
        {
            var pipe = _s.Doc.Add(new Element(BuiltInCategory.OST_PipeCurves));
            var grouping = pipe.AddParameter("ADSK_Группирование", "");
            // RevitCommand works on static Doc and Pipe fields. These must be set before
            // SetParameter, and they are shared with any other test that uses it.
            RevitCommand.Doc = _s.Doc;
            RevitCommand.Pipe = pipe;

            RevitCommand.SetParameter();

            Assert.Equal("Успешное пробитие", grouping.AsString());
            Assert.False(_s.Doc.IsModifiable);
        }

        [Fact]
        public void CopyId_GetsElementsShownOnActiveView()
        {
            var wall = _s.Doc.Add(new Wall());
            var floor = _s.Doc.Add(new Floor());
            _s.Doc.ActiveView.HiddenElementIds.Add(_s.Doc.Add(new Wall()).Id);
            _s.Doc.Add(new WallType());

            // Element types and elements hidden on the view are left out, and the order is the
            // order the elements were added.
            Assert.Equal(new Element[] { wall, floor }, Features.GetElementsInActiveView(_s.Doc));
        }
    }
}
