/*
 * Minimal ICommand that runs a stored action on Execute, ignores the command parameter and always
 * reports it can execute.
 */
using System;
using System.Windows.Input;

namespace ai_assistants.ViewModel
{
    public class RelayCommand : ICommand
    {
        private Action _mAction;
        public event EventHandler CanExecuteChanged = delegate { };

        public RelayCommand(Action action)
        {
            _mAction = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _mAction();
        }
    }
}
