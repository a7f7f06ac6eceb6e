using System.Windows;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// State of the document version view: the shown document, the zoom and pan of its content, the
  /// active tool and the mouse positions of a running drag.
  /// </summary>
  public class DocumentViewModel : ViewModelBase
  {
    private Document _document;
    private Transform _renderTransform = Transform.Identity;
    private ToolEnum _activeTool = ToolEnum.Select;
    private bool _isGrabbing;
    private Rect _selectionArea = new Rect(new Point(0, 0), new Size(0, 0));

    public Document Document
    {
      get => _document;
      set => SetProperty(ref _document, value);
    }

    public Transform RenderTransform
    {
      get => _renderTransform;
      set => SetProperty(ref _renderTransform, value);
    }

    public Point? FirstMousePosition { get; set; }

    public Point? LastMousePosition { get; set; }

    public ToolEnum ActiveTool
    {
      get => _activeTool;
      set => SetProperty(ref _activeTool, value);
    }

    public bool IsGrabbing
    {
      get => _isGrabbing;
      set => SetProperty(ref _isGrabbing, value);
    }

    /// <summary>
    /// The rectangle dragged with the ZoomArea tool, in view coordinates.
    /// </summary>
    public Rect SelectionArea
    {
      get => _selectionArea;
      set => SetProperty(ref _selectionArea, value);
    }
  }
}
