/*
 * Wraps a parameterless action as an ICommand that can always execute and ignores the command
 * parameter.
 */
using System;
using System.Windows.Input;

namespace torderel.ViewModel.Command
{
    public class VoidCommand : ICommand
    {
        private Action executeMethod;

        public VoidCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // A null action makes Execute do nothing.
            if (executeMethod != null)
            {
                executeMethod();
            }
        }
    }
}
