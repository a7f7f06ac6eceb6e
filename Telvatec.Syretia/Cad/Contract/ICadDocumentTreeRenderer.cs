using System;
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// Shows the structure of a cad document as a tree.
    /// </summary>
    public interface ICadDocumentTreeRenderer : IDisposable
    {
        ICadDocument CadDocument { get; set; }

        /// <summary>
        /// Makes the given node the root of the tree: the drawing database.
        /// </summary>
        void Initialize(ITreeNode<CadTreeNodeData> root);

        /// <summary>
        /// Adds the children of the given node and returns the node.
        /// </summary>
        ITreeNode<CadTreeNodeData> RenderTreeNode(ITreeNode<CadTreeNodeData> node);

        IEnumerable<CadTreeNodeDetail> GetTreeNodeDetails(ITreeNode<CadTreeNodeData> node);

        void Uninitialize();
    }
}
