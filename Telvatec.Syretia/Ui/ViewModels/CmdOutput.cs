/*
 * One line of command prompt output. The setter raises a change notification even for an equal
 * value, so text appended to an existing line reaches the bindings.
 */
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CmdOutput : ViewModel
    {
        #region Fields
        
        private string _output;

        #endregion Fields

        #region Constructor

        public CmdOutput(string output)
        {
            Output = output;
        }

        #endregion Constructor

        #region Properties

        public string Output
        {
            get { return _output; }

            set
            {
                _output = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties
    }
}
