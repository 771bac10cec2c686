/*
 * Base of the program's commands. CanExecuteChanged is a plain event: the view models raise it
 * through RaiseCanExecuteChanged whenever the state their predicates read has changed.
 */
using System;
using System.Windows.Input;

namespace PECore
{
    public abstract class HomeCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        /// <summary>
        /// Кара свързаните контроли да попитат наново дали командата е достъпна.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
