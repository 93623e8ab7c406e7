/*
 * WPF ICommand that delegates Execute to one action and CanExecute to an optional predicate; a
 * null predicate means the command can always run.
 */
using System;
using System.Windows.Input;

namespace Concept.CP_CA.Checking.SetParameterElementView.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _exec;
        private readonly Func<object, bool> _can;
        
        public RelayCommand(Action<object> e, Func<object, bool> c = null) { _exec = e; _can = c; }
        public bool CanExecute(object p) => _can == null || _can(p);
        public void Execute(object p) => _exec(p);
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// Nothing else fires CanExecuteChanged, so callers invoke Raise after state changes to
        /// make WPF query CanExecute again.
        /// </summary>
        public void Raise() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
