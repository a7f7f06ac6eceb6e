namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// The tools of the drawing view; each value is the name of its tool.
    /// </summary>
    public enum ToolEnum
    {
        None,
        Select,
        Selecting,
        Pan,
        Zoom,
        ZoomIn,
        ZoomOut,
        ZoomArea,
        ZoomWindow,
        CenterPoint,
        ClickOrder,
        ConversionTool,
        Merging,
        VersionDrag,
        AddTagTool,
        AnnotationTool
    }
}
