/*
 * A WPF command that runs a given delegate, with an optional predicate that decides whether it can
 * run. Re-evaluation of the predicate is driven by CommandManager.RequerySuggested rather than by
 * the command itself.
 */
using System;
using System.Windows.Input;

namespace EdWpfPack {
  /// <summary>
  /// Команда, выполняющая делегат; доступность - по предикату.
  /// </summary>
  public class EdRelayCommand : ICommand {
    readonly Action<object> _execute;
    readonly Predicate<object> _canExecute;

    public EdRelayCommand(Action<object> execute, Predicate<object> canExecute = null) {
      _execute = execute;
      _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged {
      // Handlers are passed straight to CommandManager, so WPF asks CanExecute again whenever it
      // suggests a requery, for example after input events.
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public bool CanExecute(object parameter) {
      // Without a predicate the command is always available.
      return _canExecute == null || _canExecute(parameter);
    }

    public void Execute(object parameter) {
      _execute(parameter);
    }
  }
}
