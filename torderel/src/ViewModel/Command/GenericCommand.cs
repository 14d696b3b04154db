/*
 * Wraps a typed action and an optional predicate as an ICommand, casting the command parameter to
 * T before calling either.
 */
using System;
using System.Windows.Input;

namespace torderel.ViewModel.Command
{
    public class GenericCommand<T> : ICommand
    {
        private Action<T> executeMethod;
        private Predicate<T> canExecute;

        public GenericCommand(Action<T> executeMethod, Predicate<T> canExecute = null)
        {
            this.executeMethod = executeMethod;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// With no predicate, the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (canExecute == null)
            {
                return true;
            }
            // The cast throws if the parameter is not a T, or if it is null and T is a value type.
            return canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (executeMethod != null)
            {
                executeMethod((T)parameter);
            }
        }
    }
}
