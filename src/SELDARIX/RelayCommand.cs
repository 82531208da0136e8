/*
 * Adapts delegates to ICommand for buttons: Execute and CanExecute forward to actions supplied at
 * construction, in an untyped and a typed form. CanExecuteChanged fires only when the owner calls
 * RaiseCanExecuteChanged, so the owner must call it whenever the state read by the predicate
 * changes.
 */
using System;
using System.Windows.Input;

namespace SELDARIX
{
    /// <summary>Реализация ICommand для MVVM-кнопок без параметра.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            // A null action is rejected at construction, so Execute never needs a null check.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        /// <summary>
        /// With no predicate, the command is always enabled.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute();

        public void Execute(object? parameter) => _execute();

        public void RaiseCanExecuteChanged() =>
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Реализация ICommand для MVVM-кнопок с параметром.</summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T?> _execute;
        private readonly Func<T?, bool>? _canExecute;

        public RelayCommand(Action<T?> execute, Func<T?, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        /// <summary>
        /// With a predicate, a parameter that is not a T, null included, disables the command
        /// without calling the predicate.
        /// </summary>
        public bool CanExecute(object? parameter) =>
            _canExecute == null || (parameter is T t && _canExecute(t));

        public void Execute(object? parameter)
        {
            // A non-T or null parameter makes Execute do nothing silently, even when T is a
            // nullable type.
            if (parameter is T t)
                _execute(t);
        }

        public void RaiseCanExecuteChanged() =>
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
