namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A node of the CAD document's object tree.
    /// </summary>
    public class CadTreeNodeData
    {
        public string Label { get; set; }

        /// <summary>
        /// The object has child objects, to be loaded when the node is expanded.
        /// </summary>
        public bool HasChildren { get; set; }
    }
}
