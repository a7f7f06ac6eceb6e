namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Title and description of a project to be created.
    /// </summary>
    public class ProjectDescriptor
    {
        public string Title { get; set; }

        public string Description { get; set; }
    }
}
