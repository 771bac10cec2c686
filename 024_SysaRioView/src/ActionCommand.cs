/*
 * Wraps an action and an optional enable check as an ICommand for buttons.
 */
using System;
using System.Windows.Input;

namespace SysaRioView
{
    /// <summary>Обикновена команда за бутоните.</summary>
    public sealed class ActionCommand : ICommand
    {
        private readonly System.Action _execute;
        private readonly Func<bool> _canExecute;

        public ActionCommand(System.Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A null check means the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // Checks again before running, so a stale button cannot run a disabled action.
            if (CanExecute(parameter)) _execute();
        }

        /// <summary>
        /// CanExecuteChanged is raised only here, so owners must call this whenever the enable
        /// condition changes.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            EventHandler changed = CanExecuteChanged;
            if (changed != null) changed(this, EventArgs.Empty);
        }
    }
}
