namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// How a raster image export renders: with the graphics device or in software.
    /// </summary>
    public enum RasterExportMode
    {
        Interactive,
        SoftwareRendering
    }
}
