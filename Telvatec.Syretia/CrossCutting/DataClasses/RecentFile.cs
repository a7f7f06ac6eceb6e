namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A recently opened project file.
    /// </summary>
    public class RecentFile
    {
        public string Path { get; set; }

        public bool IsPinned { get; set; }
    }
}
