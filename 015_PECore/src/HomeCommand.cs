/*
 * Commands that run a view model's action. Without a canExecute predicate a command is always
 * available. The generic form passes the command parameter, cast to T, to both the action and the
 * predicate.
 */
using System;

namespace PECore
{
    public class HomeCommand : HomeCommandBase
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public HomeCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return canExecute == null || canExecute();
        }

        public void Execute()
        {
            execute();
        }

        public override bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        public override void Execute(object parameter)
        {
            Execute();
        }
    }

    public class HomeCommand<T> : HomeCommandBase
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public HomeCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            execute(parameter);
        }

        /// <summary>
        /// A parameter of another type (or null for a value type) reaches the action as default(T).
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return CanExecute(parameter is T value ? value : default(T));
        }

        public override void Execute(object parameter)
        {
            Execute(parameter is T value ? value : default(T));
        }
    }
}
