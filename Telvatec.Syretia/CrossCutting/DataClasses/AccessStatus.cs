namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// How a user interface element is offered to the user.
    /// </summary>
    public enum AccessStatus
    {
        AccessGranted,
        Hidden,
        Collapsed,
        Denied
    }
}
