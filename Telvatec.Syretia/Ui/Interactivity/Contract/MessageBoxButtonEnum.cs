namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// The buttons of a notification or confirmation.
    /// </summary>
    public enum MessageBoxButtonEnum
    {
        Ok,
        OkCancel,
        Yes,
        YesCancel,
        /// <summary>
        /// Yes and no, the yes button in the accent colour.
        /// </summary>
        YesNoColored
    }
}
