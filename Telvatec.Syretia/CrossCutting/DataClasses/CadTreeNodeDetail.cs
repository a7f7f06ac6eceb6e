namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// One property of the CAD object of a tree node, by name and value.
    /// </summary>
    public class CadTreeNodeDetail
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
