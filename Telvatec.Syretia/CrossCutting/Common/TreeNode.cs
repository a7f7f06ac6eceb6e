using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// A tree node whose children notify a bound view of changes.
    /// </summary>
    public class TreeNode<T> : ITreeNode<T>
    {
        public T Data { get; set; }

        public IList<ITreeNode<T>> Children { get; } = new ObservableCollection<ITreeNode<T>>();

        public void AddChild(T data)
        {
            Children.Add(new TreeNode<T> { Data = data });
        }
    }
}
