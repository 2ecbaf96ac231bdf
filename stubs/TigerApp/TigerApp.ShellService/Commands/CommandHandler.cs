// Stand-in for the maker's TigerApp.ShellService library (not available): a command over an action.
using System;
using System.Windows.Input;

namespace TigerApp.ShellService.Commands
{
    public class CommandHandler<T1, T2> : ICommand
    {
        private readonly Action<T1> _execute;

        public CommandHandler(Action<T1> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T1)parameter);
        }
    }
}
