namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// The reference frame of the exported project.
    /// </summary>
    public class JsonExportReferenceFrame
    {
    }
}
