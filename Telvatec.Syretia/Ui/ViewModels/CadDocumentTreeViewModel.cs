/*
 * Shows a CAD document as a tree whose children load only when a node is expanded. The root node
 * goes to the renderer first. Any node whose data says it has children gets a single "Loading"
 * placeholder child, so it can be shown as expandable before its real children exist. Expanding a
 * node through ExpandNodeCommand clears its children and asks the renderer to render them. Each
 * new child that has children gets its own placeholder. Selecting a node through SelectNodeCommand
 * sets SelectedNode, and the details list is then rebuilt from the renderer.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CadDocumentTreeViewModel : ViewModel {
        /// <summary>
        /// Marks placeholder children; SelectedNodeDetails compares labels against it so it never
        /// asks the renderer for details of a placeholder.
        /// </summary>
        private const string DummyLabel = "Loading";
        private readonly ICadDocumentTreeRenderer _cadRenderer;
        private readonly ILogging _logger;
        public ObservableCollection<ITreeNode<CadTreeNodeData>> CadTree { get; } = new();
        public CadDocumentTreeViewModel(
                                        ILogging logger,
                                        ICadDocumentTreeRenderer cadDocumentTreeRenderer,
                                        ITreeNode<CadTreeNodeData> cadRootNode,
                                        DocumentVersion documentVersion
                                       )
        {
            _logger            = logger;
            _cadRenderer       = cadDocumentTreeRenderer;
            InitializeCadTree(cadRootNode);
        }
        
        private ITreeNode<CadTreeNodeData> _selectedNode;
        public ITreeNode<CadTreeNodeData> SelectedNode { 
            get => _selectedNode;
            set
            {
                // Selecting the same node again raises no notifications, so the details are not
                // rebuilt.
                if (_selectedNode == value) { return; }
                _selectedNode = value;
                OnPropertyChanged();
                // SelectedNodeDetails has no backing field, so bound views only re-read it when
                // this notification is raised.
                OnPropertyChanged(nameof(SelectedNodeDetails));
            }
        }

        public ObservableCollection<CadTreeNodeDetail> SelectedNodeDetails { 
            get
            {
                // A new collection is built on every read; it stays empty when nothing is selected
                // or the selection is a placeholder.
                ObservableCollection<CadTreeNodeDetail> returnValue = new();
                if (SelectedNode != null && !SelectedNode.Data.Label.Equals(DummyLabel))
                {
                    returnValue = new ObservableCollection<CadTreeNodeDetail>(_cadRenderer.GetTreeNodeDetails(SelectedNode));
                }
                return returnValue;
            }
        }
        
        private void InitializeCadTree(ITreeNode<CadTreeNodeData> rootNode)
        {
            _cadRenderer.Initialize(rootNode);
            // The placeholder makes the root expandable; a root without children is added with no
            // children.
            if (rootNode.Data.HasChildren)
            {
                rootNode.AddChild(new CadTreeNodeData
                { 
                    Label = DummyLabel
                });
            }
            CadTree.Add(rootNode);
            OnPropertyChanged(nameof(CadTree));
        }

        private void LoadTreeNodeData(ITreeNode<CadTreeNodeData> node)
        {
            _logger.Trace(nameof(LoadTreeNodeData));

            // A null node gives a null count, which compares as false, so the call does nothing.
            // Each expansion of a node with children rebuilds them, including nodes already
            // loaded.
            if (node?.Children.Count > 0 && node.Data.HasChildren)
            {
                // Invoke runs the rebuild synchronously on the application's UI dispatcher, so the
                // children change on the thread that owns the dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    node.Children.Clear();
                    // Placeholders are added to the node the renderer returns, not to the one
                    // passed in.
                    node = _cadRenderer.RenderTreeNode(node);
                    SetDummyChildNodes(node);
                    OnPropertyChanged(nameof(CadTree));
                });
            }
        }

        private void SetDummyChildNodes(ITreeNode<CadTreeNodeData> tree)
        {
            _logger.Trace(nameof(SetDummyChildNodes));

            // Only one level is prepared; grandchildren get their placeholders when their own
            // parent is expanded.
            foreach (var item in tree.Children)
            {
                if (item.Data.HasChildren)
                {
                    item.AddChild(new CadTreeNodeData()
                    {
                        Label = DummyLabel
                    });
                }
            }
        }
        #region Commands
        private RelayCommand _selectNodeCommand;
        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public ICommand SelectNodeCommand => _selectNodeCommand ?? (_selectNodeCommand = new RelayCommand(SelectNode, null));
        private void SelectNode(object obj)
        {
            if (obj is ITreeNode<CadTreeNodeData> treeNode)
            {
                SelectedNode = treeNode;
            }
        }

        private RelayCommand _expandNodeCommand;
        public ICommand ExpandNodeCommand => _expandNodeCommand ?? (_expandNodeCommand = new(ExpandTreeNode, null));

        private void ExpandTreeNode(object node)
        {
            // Anything other than a tree node becomes null here, and LoadTreeNodeData then does
            // nothing.
            LoadTreeNodeData(node as ITreeNode<CadTreeNodeData>);
        }
        #endregion
    }
}
