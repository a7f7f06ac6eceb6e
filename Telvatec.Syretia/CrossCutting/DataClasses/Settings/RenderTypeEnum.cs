namespace Telvatec.Syretia.CrossCutting.DataClasses.Settings
{
    /// <summary>
    /// The way the drawing view is drawn.
    /// </summary>
    public enum RenderTypeEnum
    {
        Dx11,
        ModuleD3D,
        ModuleOD,
        ForceSoftwareRendering
    }
}
