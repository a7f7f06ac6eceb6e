using System;

namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// Raised when a result dialog closes: true for OK, false for cancel.
    /// </summary>
    public class ResultDialogClosedEventArgs : EventArgs
    {
        public ResultDialogClosedEventArgs(bool result)
        {
            Result = result;
        }

        public bool Result { get; }
    }
}
