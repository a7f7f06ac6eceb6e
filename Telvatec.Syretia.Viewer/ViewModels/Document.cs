using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ninject;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Infrastructure.DiMappings;
using Telvatec.Syretia.Logic.CadCommands;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// A drawing of the open project with its characteristics and stamps. The conversion opens the
  /// drawing stored in the project file with the CAD layer of the program, takes the extents and
  /// the geometry of the stamps from it and renders the drawing to an image.
  /// </summary>
  public class Document : ViewModelBase, IDisposable
  {
    /// <summary>
    /// The program's own bindings of the CAD layer; created once, on the first conversion. Its
    /// settings manager reads and writes in the viewer's folder, so the host leaves the program's
    /// settings and folders as they are.
    /// </summary>
    private static readonly Lazy<IKernel> CadKernel = new Lazy<IKernel>(() =>
    {
      var kernel = new StandardKernel(new CrossCuttingMappings(), new CadMappings());
      kernel.Rebind<ISettingsManager>().To<SettingsManager>().InSingletonScope()
        .WithConstructorArgument("configDirOverride", Path.Combine(Path.GetTempPath(), "ICViewer"));
      return kernel;
    });

    private Rect _extents = Rect.Empty;
    private Rect _activeView = Rect.Empty;
    private bool _isActive;
    private ImageSource _image;
    private StampViewModel _selected;
    private StampViewModel _hovered;

    public Guid Id { get; set; }

    public string Name { get; set; }

    public ProjectModel Project { get; set; }

    public Guid InspectionPlanVersionId { get; set; }

    public List<CharacteristicViewModel> Characteristics { get; set; }

    public List<StampViewModel> Stamps => Characteristics?.Select(c => c.Stamp).ToList();

    /// <summary>
    /// The drawing extents in drawing coordinates; empty until they are known.
    /// </summary>
    public Rect Extents
    {
      get => _extents;
      set
      {
        if (!SetProperty(ref _extents, value)) return;
        OnPropertyChanged(nameof(DefaultViewExtents));
      }
    }

    /// <summary>
    /// The view that shows the whole drawing.
    /// </summary>
    public Rect DefaultViewExtents => Extents;

    /// <summary>
    /// The rendered drawing, null until the document has been converted.
    /// </summary>
    public ImageSource Image
    {
      get => _image;
      private set => SetProperty(ref _image, value);
    }

    public bool IsActive
    {
      get => _isActive;
      set => SetProperty(ref _isActive, value);
    }

    public event EventHandler<Rect> ActiveViewChanged;

    /// <summary>
    /// The shown part of the drawing in drawing coordinates.
    /// </summary>
    public Rect ActiveView
    {
      get => _activeView;
      set
      {
        if (!SetProperty(ref _activeView, value)) return;
        ActiveViewChanged?.Invoke(this, value);
      }
    }

    public event EventHandler<StampViewModel> SelectionChanged;

    public event EventHandler<StampViewModel> HoverChanged;

    /// <summary>
    /// Selects the stamp; null clears the selection.
    /// </summary>
    public void Select(StampViewModel stamp)
    {
      if (ReferenceEquals(_selected, stamp)) return;

      if (_selected != null)
        _selected.IsSelected = false;
      _selected = stamp;
      if (_selected != null)
        _selected.IsSelected = true;

      SelectionChanged?.Invoke(this, stamp);
    }

    /// <summary>
    /// Marks the stamp under the mouse; null when the mouse left it.
    /// </summary>
    public void Hover(StampViewModel stamp)
    {
      if (ReferenceEquals(_hovered, stamp)) return;

      _hovered = stamp;
      HoverChanged?.Invoke(this, stamp);
    }

    /// <summary>
    /// The first pass of a delayed open: takes the extents and the stamp geometry from the drawing,
    /// so stamps can be shown and zoomed to before the drawing is rendered. True when the drawing
    /// was read and its rendering is still to be done.
    /// </summary>
    public bool ConvertToSvg(DocumentDescription description, ILogging logger)
    {
      try
      {
        using var context = OpenDrawing(description);
        if (context == null) return false;

        ReadGeometry(context, description);
        return true;
      }
      catch (Exception e)
      {
        logger?.Error(e, "Reading the drawing of document {0} failed", Name);
        return false;
      }
    }

    /// <summary>
    /// Takes the extents and the stamp geometry from the drawing and renders it without stamps,
    /// which the view draws itself.
    /// </summary>
    public void ConvertDocument(DocumentDescription description, ILogging logger)
    {
      try
      {
        using var context = OpenDrawing(description);
        if (context == null) return;

        ReadGeometry(context, description);

        var export = new ExportParameterRasterImage
        {
          ExportFlags = RasterImageExportFlags.ExportDrawingWithoutStamps,
          FilePath = Folder,
          FileName = Id + ".png"
        };
        Execute(context, "EXPORTRASTERIMAGE " + export.ToCadString());

        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.UriSource = new Uri(Path.Combine(Folder, export.FileName));
        image.EndInit();
        // Frozen, so the view can show it although it was loaded on a worker thread.
        image.Freeze();
        Image = image;
      }
      catch (Exception e)
      {
        logger?.Error(e, "Converting document {0} failed", Name);
      }
    }

    /// <summary>
    /// Folder the files of the document are written to.
    /// </summary>
    private string Folder => Path.Combine(Path.GetTempPath(), "ICViewer", Id.ToString());

    /// <summary>
    /// Writes the files of the document to its folder and imports the loadable one into a new CAD
    /// command context; null when the document has no loadable file.
    /// </summary>
    private ICadCommandContext OpenDrawing(DocumentDescription description)
    {
      Directory.CreateDirectory(Folder);

      string drawing = null;
      foreach (var binary in description.Binaries)
      {
        var path = Path.Combine(Folder, binary.FileName);
        File.WriteAllBytes(path, binary.Binary);
        if (binary.IsLoadable)
          drawing = path;
      }

      if (drawing == null) return null;

      var context = CadKernel.Value.Get<ICadCommandContextFactory>().CreateCadCommandContext(Id);
      try
      {
        Execute(context, "IMPORTDWG " + drawing.ToCadString());
      }
      catch
      {
        context.Dispose();
        throw;
      }

      return context;
    }

    /// <summary>
    /// Sets the extents of the drawing and the position, target, view and destination of every
    /// stamp whose handle the project file maps to a stamp id in the project model, and the
    /// position and view, which the view draws and zooms to, in the stamp view models.
    /// </summary>
    private void ReadGeometry(ICadCommandContext context, DocumentDescription description)
    {
      var extents = Execute(context, "MODELEXTENTS").JsonResult.GetObjectFromJson<ParamsModelExtent>();
      var cadStamps = Execute(context, "STAMPTOJSON ALL").JsonResult.GetCollectionFromJson<CadStamp>();

      var model = Project?.InspectionPlanVersions?.SelectMany(i => i.Documents).FirstOrDefault(d => d.Id == Id);
      if (model != null)
        model.Extents = extents;
      Extents = IcpxReader.ToRect(extents);

      foreach (var cadStamp in cadStamps)
      {
        if (cadStamp.Handle == null || !description.Guid4Handles.TryGetValue(cadStamp.Handle, out var stampId)) continue;

        var characteristic = Characteristics.FirstOrDefault(c => c.Stamp.Id == stampId);
        if (characteristic == null) continue;

        var stampModel = characteristic.Characteristic.Stamp;
        stampModel.Position = cadStamp.Center;
        stampModel.Target = cadStamp.Destination;
        stampModel.EffectiveTarget = cadStamp.EffectiveTarget;
        stampModel.DestinationBounds = cadStamp.DestinationBounds;
        stampModel.ViewExtents = cadStamp.ViewExtentsMin == null || cadStamp.ViewExtentsMax == null
          ? null
          : IcpxReader.ToParamsModelExtents(cadStamp.ViewExtentsMin, cadStamp.ViewExtentsMax);

        // Same mapping as ProjectViewModel uses for the values of the project model.
        var stamp = characteristic.Stamp;
        stamp.Position = !Extents.IsEmpty ? IcpxReader.ToPoint(stampModel.Position) - (Vector)Extents.Location : new Point();
        stamp.ViewExtent = IcpxReader.ToRect(stampModel.ViewExtents);
      }
    }

    private static CommandResult Execute(ICadCommandContext context, string command)
    {
      var result = context.ExecuteCommand(command);
      if (result.Result == CommandResultEnum.Error)
        throw new InvalidOperationException(command.Split(' ').First() + ": " + result.ErrorMessage, result.Exception);

      return result;
    }

    /// <summary>
    /// Drops the image and deletes the files of the document.
    /// </summary>
    public void Dispose()
    {
      Image = null;
      if (Directory.Exists(Folder))
        Directory.Delete(Folder, true);
    }
  }
}
