namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// How a raster image export scales the drawing to the image size.
    /// </summary>
    public enum RasterImageRescaleEnum
    {
        VgRiscNotToBig,
        VgRiscToGreyIfColored,
        Lanczos,
        LanczosSmoothing,
        InParallel
    }
}
