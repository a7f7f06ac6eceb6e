namespace Telvatec.Syretia.Cad;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
/// <summary>
/// This class allows the user to view the structure of CAD documents as a tree.
/// </summary>
public class CadDocumentTreeRenderer : ICadDocumentTreeRenderer
{
    private ILogging _logger;
    /// <summary>
    /// Creates a tree renderer object for the given document.
    /// </summary>
    /// <param name="logger">The logger to use.</param>
    /// <param name="cadDocument">The document to show.</param>
    public CadDocumentTreeRenderer(ILogging logger, ICadDocument cadDocument)
    {
        // The logger is required, but cadDocument is stored without a check and may be null.
        if (logger is null)
        {
            throw new ArgumentNullException(nameof(logger));
        }
        _logger = logger;
        ILogging logger2 = _logger;
        if (logger2 is not null)
        {
            logger2.Trace("CadDocumentTreeRenderer()");
        }
        // A new tree renderer starts uninitialized, with no root node and the default detail
        // format.
        m_bIsInitialized = false;
        m_bDisplayDetailsInDwgFormat = false;
        _rootNode = null;
        _cadDocument = cadDocument;
    }
    /// <summary>
    /// Gets the cad document that is handled by this renderer.
    /// </summary>
    /// <returns>
    /// A <see cref="ICadDocument" /> object representing the document that is
    /// currently handled by this renderer.
    /// </returns>
    public virtual ICadDocument CadDocument
    {
        get
        {
            return _cadDocument;
        }
        set
        {
            // The interface != operator compares references. Assigning the same document does
            // nothing; assigning a different one first drops the current tree.
            if (value != _cadDocument)
            {
                if (m_bIsInitialized)
                {
                    Uninitialize();
                }
                // The tree is not rebuilt here; it must be initialized again for the new document.
                _cadDocument = value;
            }
        }
    }
    /// <summary>
    /// Gets or sets the flag that decides, how the entity details shall
    /// be shown.
    /// After changing the value the tree has to be initialized again!
    /// </summary>
    /// <returns>
    /// true - show the details in the "dwg-format"
    /// false - use the default format for the properties
    /// </returns>
    public virtual bool DisplayDetailsInDwgFormat
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_bDisplayDetailsInDwgFormat;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            // Setting this leaves m_bIsInitialized and _rootNode unchanged, so an already built
            // tree keeps its old format.
            m_bDisplayDetailsInDwgFormat = value;
        }
    }
    private bool m_bIsInitialized;
    private bool m_bDisplayDetailsInDwgFormat;
    /// <summary>
    /// Uninitializes the renderer.
    /// </summary>
    public virtual void Uninitialize()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("Uninitialize()");
        }
        // Do it only if we are initialized
        if (m_bIsInitialized)
        {
            m_bIsInitialized = false;
            // Releasing the root node drops the whole cached tree.
            _rootNode = null;
        }
    }
    /// <summary>
    /// Makes the given node the root of the tree: the drawing database of the document.
    /// </summary>
    /// <param name="root">The node to fill with the database.</param>
    public virtual void Initialize(ITreeNode<CadTreeNodeData> root)
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("Initialize()");
        }
        if (m_bIsInitialized)
        {
            Uninitialize();
        }
        // The empty handle stands for the database itself.
        _treeNodeHandles = new Dictionary<ITreeNode<CadTreeNodeData>, string> { { root, string.Empty } };
        root.Data = CreateNodeData(string.Empty);
        _rootNode = root;
        m_bIsInitialized = true;
    }
    /// <summary>
    /// Adds the children of the given node, as the drawing holds them.
    /// </summary>
    /// <param name="node">A node of the initialized tree.</param>
    /// <returns>The same node, with its children.</returns>
    public virtual ITreeNode<CadTreeNodeData> RenderTreeNode(ITreeNode<CadTreeNodeData> node)
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("RenderTreeNode()");
        }
        foreach (string childHandle in NativeMethods.GetTreeNodeChildren(_cadDocument.NativeDatabasePtr, _treeNodeHandles[node]))
        {
            node.AddChild(CreateNodeData(childHandle));
            _treeNodeHandles[node.Children.Last()] = childHandle;
        }
        return node;
    }
    /// <summary>
    /// Gets the properties of the object a node stands for, in the format chosen by
    /// <see cref="DisplayDetailsInDwgFormat" />.
    /// </summary>
    public virtual IEnumerable<CadTreeNodeDetail> GetTreeNodeDetails(ITreeNode<CadTreeNodeData> node)
    {
        string[] details = NativeMethods.GetTreeNodeDetails(_cadDocument.NativeDatabasePtr, _treeNodeHandles[node], m_bDisplayDetailsInDwgFormat);
        // Names and values come one after the other.
        for (int i = 0; i + 1 < details.Length; i += 2)
        {
            yield return new CadTreeNodeDetail { Name = details[i], Value = details[i + 1] };
        }
    }
    private CadTreeNodeData CreateNodeData(string handle)
    {
        IntPtr database = _cadDocument.NativeDatabasePtr;
        return new CadTreeNodeData
        {
            Label = NativeMethods.GetTreeNodeLabel(database, handle),
            HasChildren = NativeMethods.GetTreeNodeChildren(database, handle).Length > 0
        };
    }
    /// <summary>
    /// Runs the destructor logic when the renderer is disposed manually.
    /// </summary>
    private void RunDestructor()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("~CadDocumentTreeRenderer()");
        }
        RunFinalizer();
    }
    /// <summary>
    /// Determines the destructors behaviour.
    /// </summary>
    /// <param name="disposing">
    /// true when dispose is called manually from the dispose method.
    /// false when dispose is called by the destructor.
    /// </param>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // An explicit Dispose writes both the "~" and the "!" trace, while the finalizer path
        // writes only the "!" trace.
        if (disposing)
            RunDestructor();
        else
        {
            RunFinalizer();
        }
    }
    /// <summary>
    /// Destroys the CAD document tree renderer.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    private void RunFinalizer()
    {
        // This class holds no native pointer, so finalization here consists only of the trace.
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("!CadDocumentTreeRenderer()");
        }
    }
    private ICadDocument _cadDocument;
    private ITreeNode<CadTreeNodeData> _rootNode;
    private Dictionary<ITreeNode<CadTreeNodeData>, string> _treeNodeHandles;
}
