/*
 * Adapts delegates to WPF's ICommand in two forms: a typed form that casts the command parameter
 * to T, and a parameterless form that ignores the parameter. A command without a can-execute
 * delegate is always enabled. CanExecuteChanged fires only when the owner calls
 * RaiseCanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace Concept.TORROREX.Command
{
  public class RelayCommand<T> : ICommand
  {
    private readonly Action<T> _execute;
    private readonly Func<T, bool> _canExecute;

    public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
    {
      // A command must have an action. A null action fails at construction instead of at the first
      // execute.
      _execute = execute ?? throw new ArgumentNullException(nameof(execute));
      _canExecute = canExecute;
    }

    /// <summary>
    /// The cast throws when the parameter is not a T. For a value-type T, a null parameter throws
    /// as well.
    /// </summary>
    public bool CanExecute(object parameter) => _canExecute?.Invoke((T)parameter) ?? true;
    public void Execute(object parameter) => _execute((T)parameter);

    public event EventHandler CanExecuteChanged;

    public void RaiseCanExecuteChanged()
    {
      CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Универсальный класс команд
  /// </summary>
  public class RelayCommand : ICommand
  {
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public RelayCommand(Action execute, Func<bool> canExecute = null)
    {
      _execute = execute ?? throw new ArgumentNullException(nameof(execute));
      _canExecute = canExecute;
    }
    /// <summary>
    /// Missing can-execute means enabled, because the null-conditional call yields null and falls
    /// through to true.
    /// </summary>
    public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;
    public void Execute(object parameter) => _execute();

    public event EventHandler CanExecuteChanged;

    public void RaiseCanExecuteChanged()
    {
      CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
