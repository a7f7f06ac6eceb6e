using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// A node of a tree holding data of type T.
    /// </summary>
    public interface ITreeNode<T>
    {
        T Data { get; set; }

        IList<ITreeNode<T>> Children { get; }

        /// <summary>
        /// Adds a child node holding the given data.
        /// </summary>
        void AddChild(T data);
    }
}
