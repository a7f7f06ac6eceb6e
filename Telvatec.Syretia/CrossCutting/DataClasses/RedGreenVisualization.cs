namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Which characteristics the compare colours mark.
    /// </summary>
    public enum RedGreenVisualization
    {
        AllCharacteristics
    }
}
