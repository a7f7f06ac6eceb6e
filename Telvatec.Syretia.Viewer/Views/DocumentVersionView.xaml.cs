/*
 * Shows a document's model content in a pannable, zoomable area and keeps two states in step: the
 * user transform stored on the view model, and ActiveView, the visible rectangle in model
 * coordinates. Model points reach the screen through ModelToContent (fit the document extents to
 * the presentation area, flip Y), then the user Transform, then ContentToScreen (centre the
 * content area). Mouse handlers and zoom commands assign a new Transform, whose setter clamps the
 * zoom, stores it and recomputes ActiveView from the inverted chain. Setting ActiveView from
 * outside, from the document's ActiveViewChanged event or from a zoom-area drag, runs the other
 * way: ZoomTo builds the matching transform.
 */
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Viewer.ViewModels;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Document = Telvatec.Syretia.Viewer.ViewModels.Document;

namespace Telvatec.Syretia.Viewer.Views
{
  /// <summary>
  /// The document version view
  /// </summary>
  /// <seealso cref="System.Windows.Controls.UserControl" />
  [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Parts moved to related view model")]
  internal partial class DocumentVersionView : UserControl
  {
    #region Fields

    /// <summary>
    /// True only while the Transform setter recomputes ActiveView; OnActiveViewChanged still copies
    /// the rect to the document but skips ZoomTo, so a transform change cannot start another
    /// transform change.
    /// </summary>
    private bool _deactiveViewChangeRecursion;

    // ReSharper disable once InconsistentNaming
    private const double ZoomFactor = 0.2;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentVersionView" /> class.
    /// </summary>
    public DocumentVersionView()
    {
      this.InitializeComponent();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Called when a document changed.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="args">The arguments.</param>
    private static void OnDocumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      // A null new value fails the pattern below, so setting Document to null keeps the previous
      // document and its subscription.
      if ((obj as DocumentVersionView)?.Model == null) return;
      if (args.NewValue is Document document)
      {
        // The handler is detached from the old document before the swap so only the current
        // document drives this view.
        if (((DocumentVersionView)obj).Model.Document != null)
          ((DocumentVersionView)obj).Model.Document.ActiveViewChanged -= ((DocumentVersionView)obj).DocumentOnActiveViewChanged;
        ((DocumentVersionView)obj).Model.Document = document;
        if (((DocumentVersionView)obj).Model.Document != null)
          ((DocumentVersionView)obj).Model.Document.ActiveViewChanged += ((DocumentVersionView)obj).DocumentOnActiveViewChanged;
      }
    }

    /// <summary>
    /// Documents the on active view changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="Rect" /> instance containing the event data.</param>
    private void DocumentOnActiveViewChanged(object sender, Rect e)
    {
      // The document may raise the event off the UI thread; dependency properties must be set on
      // the dispatcher's thread, so the call is marshalled synchronously when needed.
      if (this.PresentationArea.Dispatcher.CheckAccess())
        this.ActiveView = e;
      else
        this.PresentationArea.Dispatcher.Invoke(() => this.ActiveView = e);
    }

    /// <summary>
    /// Fits the model rectangle into the presentation area and centres it. Example: extents
    /// 1000x500 on a 500x250 area give a base scale of 0.5; a 200x100 view becomes 100x50 on
    /// screen, and UniformScale(500x250, 100x50) returns 5.
    /// </summary>
    private void ZoomTo(Rect view)
    {
      var factor = this.ContentToScreen().Value;
      Size renderSize = this.PresentationArea.RenderSize;

      // A zero render size before layout or a singular matrix leaves the transform unchanged.
      if (renderSize.Width == 0 || renderSize.Height == 0 || !factor.HasInverse)
        return;

      factor.Invert();
      Point viewCenter = view.Center();
      var screenCenter = renderSize.Center();

      Matrix modelToScreen = this.ModelToScreen().Value;
      // Rect.Transform yields a bounding box, so the Y flip still gives a positive size; only the
      // size is used, the centre was taken first.
      view.Transform(modelToScreen);

      var scale = UniformScale(renderSize, view.Size);

      Point modelCenter = this.ModelToContent().Transform(viewCenter);
      Point parentCenter = factor.Transform(screenCenter);

      // Applies scale and translates so modelCenter lands on parentCenter, centring the
      // requested view on screen.
      MatrixTransform newFactor = new MatrixTransform(
        scale, 0,
        0, scale,
        parentCenter.X - scale * modelCenter.X, parentCenter.Y - scale * modelCenter.Y);

      // Assigned through the setter, which may reject the zoom level and recomputes ActiveView.
      this.Transform = newFactor;
    }

    /// <summary>
    /// Called when active view changed.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="args">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void OnActiveViewChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      if ((obj as DocumentVersionView)?.Model.Document == null) return;
      var rect = (Rect)args.NewValue;
      // Rect.Empty, the default, or a zero-size rect resets to identity, which shows the whole
      // document at the fit scale; such a rect is not passed to the document.
      if (rect.IsEmpty || rect.Width == 0 || rect.Height == 0)
      {
        ((DocumentVersionView)obj).Transform = Transform.Identity;
        return;
      }

      ((DocumentVersionView)obj).Model.Document.ActiveView = ((DocumentVersionView)obj).ActiveView;

      // When the change came from the Transform setter the transform already matches; zooming
      // again would loop.
      if (((DocumentVersionView)obj)._deactiveViewChangeRecursion)
        return;

      DocumentVersionView dvv = (DocumentVersionView)obj;
      dvv.ZoomTo(dvv.ActiveView);
    }

    /// <summary>
    /// Largest uniform scale that fits inner inside outer; cross-multiplying compares aspect ratios
    /// without dividing. Example: outer 800x600, inner 400x400: 320000 &lt; 240000 is false, so
    /// height limits and the result is 600/400 = 1.5.
    /// </summary>
    private static double UniformScale(Size outer, Size inner)
    {
      return outer.Width * inner.Height < inner.Width * outer.Height
        ? outer.Width / inner.Width
        : outer.Height / inner.Height;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The document property
    /// </summary>
    public static readonly DependencyProperty DocumentProperty =
      DependencyProperty.Register(nameof(Document), typeof(Document), typeof(DocumentVersionView), new PropertyMetadata(new 
        PropertyChangedCallback(OnDocumentChanged)));

    /// <summary>
    /// The active view property
    /// </summary>
    public static readonly DependencyProperty ActiveViewProperty = 
      DependencyProperty.Register(nameof(ActiveView), typeof(Rect), typeof(DocumentVersionView), new PropertyMetadata(Rect.Empty, 
        OnActiveViewChanged));

    /// <summary>
    /// Gets or sets the document.
    /// </summary>
    /// <value>
    /// The document.
    /// </value>
    public Document Document
    {
      get => (Document)this.GetValue(DocumentProperty);
      set => this.SetValue(DocumentProperty, value);
    }

    /// <summary>
    /// Gets or sets the active view.
    /// </summary>
    /// <value>
    /// The active view.
    /// </value>
    public Rect ActiveView
    {
      get => (Rect)this.GetValue(ActiveViewProperty);
      set => this.SetValue(ActiveViewProperty, value);
    }

    /// <summary>
    /// Gets the active view with offset.
    /// </summary>
    /// <value>
    /// The active view with offset.
    /// </value>
    public Rect ActiveViewWithOffset
    {
      get
      {
        var activeView = this.ActiveView;
        // Moves the rect so the extents' top-left becomes the origin; extents at (100,50) and a
        // view at (150,80) give (50,30).
        Vector offset = new Point(0, 0) - this.Model.Document.Extents.Location;
        activeView.Offset(offset);
        return activeView;
      }
    }

    /// <summary>
    /// Gets the document view model.
    /// </summary>
    /// <value>
    /// The document view model.
    /// </value>
    public DocumentViewModel Model => this.Resources[nameof(Document)] as DocumentViewModel;

    /// <summary>
    /// Gets or sets the transform to be applied to the content.
    /// </summary>
    /// <value>
    /// The transform.
    /// </value>
    private Transform Transform
    {
      get => this.Model.RenderTransform;

      set
      {
        // An identical matrix does nothing, avoiding a redundant ActiveView update.
        if (Equals(this.Transform.Value, value.Value)) return;
        // M11 is the horizontal scale relative to the fit scale; only values strictly between
        // ZoomFactor and 1e10 are stored, yet ActiveView is still recalculated from whatever
        // transform remains.
        double zoomLevel = value.Value.M11;
        if (zoomLevel > ZoomFactor && zoomLevel < 1e10)
          this.Model.RenderTransform = value;
        // The finally block clears the guard even when RecalcActiveView throws; such exceptions
        // only go to debug output.
        this._deactiveViewChangeRecursion = true;
        try
        {
          this.RecalcActiveView();
        }
        catch (Exception ex)
        {
          Debug.WriteLine(ex.Message);
        }
        finally
        {
          this._deactiveViewChangeRecursion = false;
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Recalcs the active view.
    /// </summary>
    private void RecalcActiveView()
    {
      // WPF matrices apply left to right: model to content, user transform, content to screen. The
      // inverse maps the visible screen rectangle back to model coordinates.
      Matrix factor = this.ModelToContent().Value * this.Transform.Value * this.ContentToScreen().Value;
      Size renderSize = this.PresentationArea.RenderSize;

      if (renderSize.Width == 0 || renderSize.Height == 0 || !factor.HasInverse)
        return;

      var rect = new Rect(new Point(0, 0), renderSize);

      factor.Invert();
      rect.Transform(factor);

      this.ActiveView = rect;
    }

    /// <summary>
    /// Models to screen.
    /// </summary>
    /// <returns>a transformation matrix</returns>
    private Transform ModelToScreen()
    {
      // Same fit as ModelToContent but centred on the presentation area; ZoomTo uses it only to
      // measure a view's size in screen units.
      Rect extents = this.Model.Document.Extents;
      Size renderSize = this.PresentationArea.RenderSize;

      double scale = UniformScale(renderSize, extents.Size);

      Point extCenter = extents.Center();
      Point screenCenter = renderSize.Center();

      return new TransformGroup()
      {
        Children = new TransformCollection()
        {
          new TranslateTransform(-extCenter.X, -extCenter.Y),
          new ScaleTransform(scale, -scale),
          new TranslateTransform(screenCenter.X, screenCenter.Y),
        },
      };
    }

    private Transform ContentToScreen()
    {
      // The content area may differ in size from the presentation area and is centred in it;
      // content 1200x900 in a 1000x800 area gives a translation of (-100,-50).
      Vector diff = new Vector(
        this.ContentArea.RenderSize.Width - this.PresentationArea.RenderSize.Width,
        this.ContentArea.RenderSize.Height - this.PresentationArea.RenderSize.Height);

      return new TranslateTransform(-diff.X / 2, -diff.Y / 2);
    }

    /// <summary>
    /// Models to canvas.
    /// </summary>
    /// <returns> a transformation matrix</returns>
    private Transform ModelToContent()
    {
      Point extCenter = this.Model.Document.Extents.Center();
      Size renderSize = this.ContentArea.RenderSize;

      // Scale comes from the presentation area, not the content area, so it agrees with
      // ModelToScreen.
      double scale = UniformScale(this.PresentationArea.RenderSize, this.Model.Document.Extents.Size);

      Point areaCenter = renderSize.Center();

      return new TransformGroup()
      {
        Children = new TransformCollection()
        {
          new TranslateTransform(-extCenter.X, -extCenter.Y),
          new ScaleTransform(scale, -scale),
          new TranslateTransform(areaCenter.X, areaCenter.Y),
        },
      };
    }

    private void PresentationArea_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // Only the wheel direction counts. Zooming out uses 0.8, not 1/1.2 as the buttons do, so one
      // notch in and one out give 0.96.
      var factor = e.Delta < 0 ? 1 - ZoomFactor : 1 + ZoomFactor;

      this.ChangeZoom(factor, e.GetPosition(this.ContentArea));
    }

    private void PresentationArea_OnMouseDown(object sender, MouseButtonEventArgs args)
    {
      this.Model.LastMousePosition = this.Model.FirstMousePosition = args.GetPosition(this);

      switch (this.Model.ActiveTool)
      {
        case ToolEnum.ZoomIn:
          this.IncreaseZoom(this, args.GetPosition(this.ContentArea));
          break;
        case ToolEnum.ZoomOut:
          this.DecreaseZoom(this, args.GetPosition(this.ContentArea));
          break;
        case ToolEnum.Pan:
        // With the ZoomIn or ZoomOut tool the earlier cases match first, so the middle button
        // starts a grab only under the other tools.
        case var _ when args.ButtonState == MouseButtonState.Pressed && args.ChangedButton == MouseButton.Middle:
          this.Model.IsGrabbing = true;
          break;
      }
    }

    private void PresentationArea_OnMouseUp(object sender, MouseButtonEventArgs args)
    {
      // On left release a non-empty selection is mapped through the inverted chain into model
      // coordinates; assigning ActiveView then zooms to it.
      if (this.Model.ActiveTool == ToolEnum.ZoomArea && args.ChangedButton == MouseButton.Left &&
          this.Model.SelectionArea.Width != 0 && this.Model.SelectionArea.Height != 0)
      {
        Matrix factor = this.ModelToContent().Value * this.Transform.Value * this.ContentToScreen().Value;
        if (factor.HasInverse)
        {
          factor.Invert();
          var rect = this.Model.SelectionArea;
          rect.Transform(factor);
          this.ActiveView = rect;
        }
      }

      // Drag state is cleared on every release so later moves are ignored until the next press.
      this.Model.LastMousePosition = this.Model.FirstMousePosition = null;
      this.Model.SelectionArea = new Rect(new Point(0, 0), new Size(0, 0));
      this.Model.IsGrabbing = false;
    }

    private void PresentationArea_OnMouseMove(object sender, MouseEventArgs args)
    {
      // No press recorded, so no drag is in progress.
      if (this.Model.LastMousePosition == null) return;

      var position = args.GetPosition(this);
      var diff = position - this.Model.LastMousePosition.Value;

      if ((this.Model.ActiveTool is ToolEnum.Select or ToolEnum.Pan && args.LeftButton == MouseButtonState.Pressed) ||
          args.MiddleButton == MouseButtonState.Pressed)
      {
        // The translation is applied after the current transform, so content moves by the mouse
        // delta in pixels.
        this.Transform = new MatrixTransform(this.Transform.Value * new Matrix(1, 0, 0, 1, diff.X, diff.Y));
        this.Model.LastMousePosition = this.Model.FirstMousePosition = position;
      }
      else if (this.Model.ActiveTool == ToolEnum.Zoom && args.LeftButton == MouseButtonState.Pressed)
      {
        // Moving up zooms in: 20 px up gives 1.1, 20 px down gives 0.9, scaled about the content
        // centre.
        var factor = 1 - diff.Y / 200;
        var scale = new ScaleTransform(factor, factor, this.ContentArea.RenderSize.Center().X, this.ContentArea.RenderSize.Center().Y);
        this.Transform = new MatrixTransform(this.Transform.Value * scale.Value);
        this.Model.LastMousePosition = this.Model.FirstMousePosition = position;
      }
      else if (this.Model.ActiveTool == ToolEnum.ZoomArea)
      {
        this.Model.LastMousePosition = position;
        // FirstMousePosition stays the anchor from the press, so the selection stretches from
        // there to the pointer.
        if (this.Model.FirstMousePosition != null)
          this.Model.SelectionArea = new Rect(this.Model.FirstMousePosition.Value, this.Model.LastMousePosition.Value);
      }
    }

    private void StampCanvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (this.Model.ActiveTool != ToolEnum.Select) return;

      if (!(sender is Canvas canvas)) return;

      if (!(canvas.DataContext is StampViewModel viewModel)) return;

      // Handled stops bubbling so an enclosing canvas handler cannot undo the stamp selection.
      e.Handled = true;
      this.Model.Document.Select(viewModel);
    }

    private void MainCanvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (this.Model.ActiveTool != ToolEnum.Select) return;

      if (!(sender is Canvas canvas)) return;

      if (canvas.DataContext is not DocumentViewModel) return;

      // A click on the document's own canvas clears the selection.
      this.Model.Document.Select(null);
    }

    private void IncreaseZoom(object sender, object e)
    {
      // With a point, ChangeZoom keeps that point fixed; otherwise the scale follows the current
      // transform about the content centre.
      if (e is Point point)
        this.ChangeZoom(1 + ZoomFactor, point);
      else
      {
        var factor = new ScaleTransform(1 + ZoomFactor, 1 + ZoomFactor, this.ContentArea.RenderSize.Center().X, this.ContentArea.RenderSize.Center().Y);
        this.Transform = new MatrixTransform(this.Transform.Value * factor.Value);
      }
    }

    private void DecreaseZoom(object sender, object e)
    {
      if (e is Point point)
        this.ChangeZoom(1 / (1 + ZoomFactor), point);
      else
      {
        var factor = new ScaleTransform(1 / (1 + ZoomFactor), 1 / (1 + ZoomFactor), this.ContentArea.RenderSize.Center().X, this.ContentArea.RenderSize.Center().Y);
        this.Transform = new MatrixTransform(this.Transform.Value * factor.Value);
      }
    }

    private void ChangeZoom(double scale, Point center)
    {
      var zoomIn = new ScaleTransform(scale, scale, center.X, center.Y);
      // The scale is multiplied before the current transform, so center is taken in the content's
      // coordinates before the user transform.
      this.Transform = new MatrixTransform(zoomIn.Value * this.Transform.Value);
    }

    private void SetZoom(double scale)
    {
      Point contentCenter = this.ContentArea.RenderSize.Center();
      // Replaces the whole transform, dropping any pan; 1 is the fit scale.
      this.Transform = new ScaleTransform(scale, scale, contentCenter.X, contentCenter.Y);
    }

    private void ResetTool(object sender, ExecutedRoutedEventArgs e)
    {
      this.SelectionTool.IsChecked = true;
    }

    /// <summary>
    /// A checked tool button makes its tool, held in its Tag, the active tool.
    /// </summary>
    private void Tool_OnChecked(object sender, RoutedEventArgs e)
    {
      // Buttons without a ToolEnum Tag, or a missing Model resource, are ignored.
      if (sender is RadioButton { Tag: ToolEnum tool } && this.Model != null)
        this.Model.ActiveTool = tool;
    }

    private void ZoomTo(object sender, ExecutedRoutedEventArgs e)
    {
      // Only a double parameter is used; other values do nothing.
      if (e.Parameter is double zoomLevel)
        this.SetZoom(zoomLevel);
    }

    private void PresentationArea_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // A resize changes what is visible, so ActiveView follows while the transform stays.
      this.RecalcActiveView();
    }


    private void ContentArea_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // On first layout the zoom starts at 0.98, leaving a small margin around the fitted
      // document; later resizes keep the user's zoom.
      if (e.PreviousSize.Width == 0 || e.PreviousSize.Height == 0)
        this.SetZoom(.98);
    }

    private void StampCanvas_OnMouseEnter(object sender, MouseEventArgs e)
    {
      if (!(sender is Canvas canvas)) return;

      if (!(canvas.DataContext is StampViewModel viewModel)) return;

      e.Handled = true;
      // Handled keeps an enclosing handler from changing the hover.
      this.Model.Document.Hover(viewModel);
    }

    private void StampCanvas_OnMouseLeave(object sender, MouseEventArgs e)
    {
      if (!(sender is Canvas canvas)) return;

      if (!(canvas.DataContext is StampViewModel)) return;

      e.Handled = true;
      // Leaving a stamp clears the hover.
      this.Model.Document.Hover(null);
    }

    #endregion
  }
}
