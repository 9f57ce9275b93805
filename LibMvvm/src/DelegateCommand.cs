using System;
using System.Windows.Input;

namespace LibMvvm
{
    /// <summary>
    /// A command that runs its action synchronously and can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// A command that does nothing.
        /// </summary>
        public static readonly DelegateCommand Empty = new DelegateCommand(() => { });

        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
