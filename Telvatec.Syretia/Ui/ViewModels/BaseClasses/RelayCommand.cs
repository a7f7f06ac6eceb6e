using System;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Ui.ViewModels.BaseClasses
{
    /// <summary>
    /// The command of the view models: a <see cref="DirectCommand"/> under the name they use.
    /// </summary>
    public class RelayCommand : DirectCommand
    {
        public RelayCommand(Action<object> execute)
            : base(execute)
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
            : base(execute, canExecute)
        {
        }
    }
}
