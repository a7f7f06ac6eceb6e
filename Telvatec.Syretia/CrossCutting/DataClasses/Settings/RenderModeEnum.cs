namespace Telvatec.Syretia.CrossCutting.DataClasses.Settings
{
    /// <summary>
    /// Quality of the drawing view.
    /// </summary>
    public enum RenderModeEnum
    {
        Standard,
        Advanced
    }
}
