using System;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// A command that calls the given delegates. Its state is queried again whenever WPF
    /// requeries its commands or <see cref="RaiseCanExecuteChanged"/> is called.
    /// </summary>
    public class DirectCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DirectCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <param name="execute">Runs the command.</param>
        /// <param name="canExecute">Tells whether the command can run; null means always.</param>
        public DirectCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Makes the bound controls ask <see cref="CanExecute"/> again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
