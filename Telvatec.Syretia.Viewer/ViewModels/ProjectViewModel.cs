/*
 * Loads an .icpx project, which is a SQLite database, into a tree of inspection plan, document and
 * characteristic view models, and tracks the active document, its visible rectangle and the active
 * characteristic. Open and OpenAsync first clear any previous state, then validate the file and
 * read the project. They build the view-model tree and group document binaries by document
 * version. Those groups are either all converted in parallel, or only pre-converted with
 * ConvertToSvg, with full conversion deferred until a document becomes active. Setting
 * ActiveDocument moves event subscriptions from the old document to the new one, starts any
 * deferred conversion on a background task and raises change events. Selection and hover on a
 * document are mapped back to characteristic view models by characteristic Id.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.NLogging;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Viewer.Properties;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;


namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// Owns the Document objects it builds: Close, Dispose and every new Open dispose them through
  /// Uninitialize.
  /// </summary>
  public class ProjectViewModel : ViewModelBase, IDisposable
  {
    private ProjectModel _project;
    private ICollection<InspectionPlanViewModel> _inspectionPlans;
    private string _filename;
    /// <summary>
    /// Background conversion tasks keyed by document Id, filled when a document with deferred
    /// conversion becomes active and exposed read-only through DocumentLoadingTasks so callers can
    /// await them.
    /// </summary>
    private readonly Dictionary<Guid, Task> _loadingTasks = new Dictionary<Guid, Task>();
    /// <summary>
    /// Descriptions whose ConvertToSvg returned true and that still await full conversion; each
    /// entry is removed when picked up, so activating the same document twice does not start a
    /// second conversion.
    /// </summary>
    private readonly List<DocumentDescription> _delayedConversionTasks = new List<DocumentDescription>();
    private Document _activeDocument;
    private CharacteristicViewModel _activeCharacteristic;
    /// <summary>
    /// Passed to every document conversion call.
    /// </summary>
    public ILogging Logger { get; set; } = new NLogging("ICViewerControl");

    private bool _disposed;
    private Rect _currentView;

    #region dispose pattern

    ///
    /// Implements IDisposable.
    /// Do not make this method virtual.
    /// A derived class should not be able to override this method.
    ///
    public void Dispose()
    {
      // Passing true lets Uninitialize release the documents and event subscriptions.
      Dispose(true);
      // Take yourself off the Finalization queue
      // to prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize(this);
    }

    ///
    /// Dispose(bool disposing) executes in two distinct scenarios.
    /// If disposing equals true, the method has been called directly
    /// or indirectly by a user's code. Managed and unmanaged resources
    /// can be disposed.
    /// If disposing equals false, the method has been called by the
    /// runtime from inside the finalizer and you should not reference
    /// other objects. Only unmanaged resources can be disposed.
    ///
    /// Indicates whether dispose is called from Dispose method or from finalizer
    private void Dispose(bool disposing)
    {
      // Check to see if Dispose has already been called.
      if (_disposed) return;

      // Uninitialize touches managed objects such as documents and event handlers, so it runs only
      // on an explicit Dispose and not from the finalizer.
      if (disposing)
        Uninitialize();

      // Note disposing has been done.
      _disposed = true;
    }

    //Destructor
    ~ProjectViewModel()
    {
      // Passing false skips Uninitialize; only the disposed flag is set.
      Dispose(false);
    }

    #endregion

    #region icpx

    /// <summary>
    /// The extension check ignores case, so ".ICPX" passes; a missing file is reported with its
    /// path as the message.
    /// </summary>
    private void Validate(string filename)
    {
      if (filename == null)
        throw new ArgumentNullException(nameof(filename));

      if (!string.Equals(Path.GetExtension(filename), ".icpx", StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("File must be of type .icpx");
      if (!File.Exists(filename))
        throw new FileNotFoundException(filename);
    }

    public void Open(string filename, bool delayedConversion, CultureInfo culture)
    {
      // Clearing happens before validation, so a rejected or unreadable file still leaves the view
      // model empty rather than showing the old project.
      Uninitialize();

      Validate(filename);

      // Validate runs outside this block, so its argument and file-not-found exceptions reach the
      // caller unchanged, while any failure while reading or converting is wrapped in a
      // FileFormatException.
      try
      {
        using var connection = new SQLiteConnection(@"Data Source=" + filename);
        InitializeIcpX(connection, delayedConversion, culture);
        // Filename is set only after the whole project was read, so it stays null after a failed
        // open.
        Filename = filename;
      }
      catch (Exception e)
      {
        throw new FileFormatException(@"Error while reading icpx file. See inner exception for details", e);
      }
    }

    public async Task OpenAsync(string filename, bool delayedConversion, CultureInfo culture)
    {
      // Same order as Open: clear, validate, then read inside the wrapping try.
      Uninitialize();

      Validate(filename);

      try
      {
        using var connection = new SQLiteConnection(@"Data Source=" + filename);
        await InitializeIcpXAsync(connection, delayedConversion, culture);
        Filename = filename;
      }
      catch (Exception e)
      {
        throw new FileFormatException(@"Error while reading icpx file. See inner exception for details", e);
      }
    }

    public void Close()
    {
      Uninitialize();
    }
    #endregion

    #region mapped properties
    public ProjectModel Project
    {
      get => _project;
      private set => SetProperty(ref _project, value);
    }

    public ICollection<InspectionPlanViewModel> InspectionPlanVersions
    {
      get => _inspectionPlans;
      private set
      {
        // Documents is computed from the plan versions, so its change notification must follow
        // whenever they change.
        if (!SetProperty(ref _inspectionPlans, value)) return;
        OnPropertyChanged(nameof(Documents));
      }
    }

    public string Filename
    {
      get => _filename;
      set => SetProperty(ref _filename, value);
    }

    /// <summary>
    /// Builds a new flattened list on every access and is null while no plan versions are loaded,
    /// so lookups through it are linear scans over all documents.
    /// </summary>
    public List<Document> Documents => InspectionPlanVersions?.SelectMany(i => i.Documents).ToList();
    #endregion

    #region documents
    public event EventHandler<Document> ActiveDocumentChanged;
    public Document ActiveDocument
    {
      get => _activeDocument;
      set
      {
        var oldActive = _activeDocument;
        // SetProperty returns false for an unchanged value, which skips rewiring handlers and
        // raising events.
        if (!SetProperty(ref _activeDocument, value)) return;

        // Detaching from the previous document stops its view, selection and hover changes from
        // reaching this view model.
        if (oldActive != null)
        {
          oldActive.ActiveViewChanged -= ActiveDocumentActiveViewChanged;
          oldActive.SelectionChanged -= ActiveDocumentSelectionChanged;
          oldActive.HoverChanged -= ActiveDocumentHoverChanged;
        }

        if (ActiveDocument == null)
        {
          CurrentView = Rect.Empty;
        }
        else
        {
          ActiveDocument.ActiveViewChanged += ActiveDocumentActiveViewChanged;
          ActiveDocument.SelectionChanged += ActiveDocumentSelectionChanged;
          ActiveDocument.HoverChanged += ActiveDocumentHoverChanged;
          // The view rectangle follows the newly active document's current view right away; later
          // changes arrive through ActiveDocumentActiveViewChanged.
          CurrentView = ActiveDocument.ActiveView;
          
          // The list is locked because it is shared state that activation from different threads
          // could modify concurrently.
          lock (_delayedConversionTasks)
          {
            var task = _delayedConversionTasks.FirstOrDefault(t => t.Binaries.Key == ActiveDocument.Id);
            if (task != null)
            {
              _delayedConversionTasks.Remove(task);
              var doc = Documents.FirstOrDefault(d=>d.Id == task.Binaries.Key);
              if (doc == null)
                return;

              // Full conversion runs on the thread pool; storing the task under the document Id
              // replaces any earlier entry for that document.
              _loadingTasks[doc.Id] = Task.Run(() =>
              {
                doc.ConvertDocument(task, Logger);
              });
            }
          }
        }

        // Exactly one document, or none when ActiveDocument is null, ends up with IsActive set.
        Documents?.ForEach(d=>d.IsActive = d.Equals(ActiveDocument));
        ActiveDocumentChanged?.Invoke(this, ActiveDocument);
      }
    }

    /// <summary>
    /// Resolves the selected stamp to the first characteristic view model, across all documents,
    /// whose characteristic Id matches; setting ActiveCharacteristic then calls Select on the
    /// active document again, and the SetProperty equality check stops that loop.
    /// </summary>
    private void ActiveDocumentSelectionChanged(object sender, StampViewModel e)
    {
      var vm = this.Documents?.SelectMany(d => d.Characteristics.Where(c => c.Characteristic.Id == e?.Characteristic?.Id).Select(c=> new {Document = d, Characteristic=c})).FirstOrDefault();
      ActiveCharacteristic = vm?.Characteristic;
    }
    
    /// <summary>
    /// Uses the same Id lookup as selection but only raises HoveredCharacteristicChanged and leaves
    /// ActiveCharacteristic unchanged.
    /// </summary>
    private void ActiveDocumentHoverChanged(object sender, StampViewModel e)
    {
      var vm = Documents.SelectMany(d => d.Characteristics.Where(c => c.Characteristic.Id == e?.Characteristic?.Id).Select(c => new { Document = d, Characteristic = c })).FirstOrDefault();
      HoveredCharacteristicChanged?.Invoke(this, vm?.Characteristic);
    }

    private void ActiveDocumentActiveViewChanged(object sender, Rect e)
    {
      CurrentView = e;
    }

    public event EventHandler<Rect> CurrentViewChanged;
    /// <summary>
    /// CurrentViewChanged is raised only when the rectangle actually changes.
    /// </summary>
    public Rect CurrentView
    {
      get => _currentView;
      set
      {
        if (!SetProperty(ref _currentView, value)) return;
        CurrentViewChanged?.Invoke(this, CurrentView);
      }
    }
    #endregion

    public event EventHandler<CharacteristicViewModel> ActiveCharacteristicChanged;
    public event EventHandler<CharacteristicViewModel> HoveredCharacteristicChanged;
    /// <summary>
    /// Setting this selects the characteristic's stamp in the active document, or passes null when
    /// cleared, before notifying listeners.
    /// </summary>
    public CharacteristicViewModel ActiveCharacteristic
    {
      get => _activeCharacteristic;
      set
      {
        if (!SetProperty(ref _activeCharacteristic, value)) return;
        ActiveDocument?.Select(ActiveCharacteristic?.Stamp);
        ActiveCharacteristicChanged?.Invoke(this, ActiveCharacteristic);
      }
    }

    public IReadOnlyDictionary<Guid, Task> DocumentLoadingTasks => _loadingTasks;

    #region icpx routines
    /// <summary>
    /// Order matters: documents are disposed while InspectionPlanVersions still exists, because
    /// Documents is derived from it and becomes null afterwards. ActiveCharacteristic is cleared
    /// while the old document is still active, so Select reaches it, and clearing ActiveDocument
    /// last detaches its event handlers.
    /// </summary>
    private void Uninitialize()
    {
      Project = null;
      Filename = null;
      Documents?.ForEach(d => d.Dispose());
      _loadingTasks.Clear();
      _delayedConversionTasks.Clear();
      InspectionPlanVersions = null;
      ActiveCharacteristic = null;
      ActiveDocument = null;
    }

    /// <summary>
    /// Builds the view-model tree from the project model, resolving class, category, tags and stamp
    /// template by Id against the project's lookup lists. Stamp points are shifted to be relative
    /// to the document extents: with extents at (100, 50), a stamp at (130, 80) ends up at (30,
    /// 30). When the extents are empty, every point becomes (0, 0).
    /// </summary>
    private void InitializeJsonV2(ProjectModel project)
    {
      Project = project;

      InspectionPlanVersions = Project.InspectionPlanVersions?.Select(i => new InspectionPlanViewModel
                                                                    {
                                                                      Name = i.Name, Version = i.Version, Id = i.Id,
                                                                      Documents = i.Documents.Select(d =>
                                                                      {
                                                                        var extents = IcpxReader.ToRect(d.Extents);
                                                                        return new Document
                                                                               {
                                                                                 Project = Project, Id = d.Id, Name = d.Name, InspectionPlanVersionId = i.Id, Extents = extents,
                                                                                 Characteristics = d.Characteristics.Select(c =>
                                                                                 {
                                                                                   var bounds = c.Stamp.DestinationBounds?.ConvertAll(p => IcpxReader.ToPoint(p));
                                                                                   // A class or category that is not found still yields
                                                                                   // a TranslatedItem, just with null names.
                                                                                   var cls = Project.Classes.FirstOrDefault(cl => cl.Id == c.ClassId);
                                                                                   var cat = Project.Categories.FirstOrDefault(cat => cat.Id == c.SpecialCategoryId);
                                                                                   var tags = Project.CharacteristicTags.Where(t=>c.CharacteristicTagIds.Contains(t.Id)).ToList();
                                                                                   // The template comes from the characteristic's
                                                                                   // category; without a category, or a template with
                                                                                   // that Id, it stays null.
                                                                                   var template = Project.StampTemplates.FirstOrDefault(template =>template.Id.Equals(Project.Categories.FirstOrDefault(cat => cat.Id == c.SpecialCategoryId)?.StampTemplateId));

                                                                                   // EffectiveTarget falls back to Target when the
                                                                                   // stamp has no effective target.
                                                                                   return new CharacteristicViewModel
                                                                                          {
                                                                                            Characteristic = c,
                                                                                            Class = new TranslatedItem { Name = cls?.FriendlyName, Localized = cls?.Name },
                                                                                            Category = new TranslatedItem { Name = cat?.FriendlyName, Localized = cat?.Name },
                                                                                            Tags = tags,
                                                                                            Stamp = new StampViewModel
                                                                                                    {
                                                                                                      Id = c.Stamp.Id,
                                                                                                      Text = c.Stamp.Text,
                                                                                                      Position = !extents.IsEmpty ? IcpxReader.ToPoint(c.Stamp.Position) - (Vector)extents.Location : new Point(),
                                                                                                      Target = !extents.IsEmpty ? IcpxReader.ToPoint(c.Stamp.Target) - (Vector)extents.Location : new Point(),
                                                                                                      ViewExtent = IcpxReader.ToRect(c.Stamp.ViewExtents),
                                                                                                      StampTemplate = template,
                                                                                                      Characteristic = c,
                                                                                                      Tags = tags,
                                                                                                      DestinationBounds = bounds,
                                                                                                      EffectiveTarget = !extents.IsEmpty ? IcpxReader.ToPoint(c.Stamp.EffectiveTarget ?? c.Stamp.Target) - (Vector)extents.Location : new Point()
                                                                                                    }
                                                                                          };
                                                                                 }).ToList()
                                                                               };
                                                                      }).ToList()
                                                                    }).ToList();
    }

    /// <summary>
    /// The project tree must exist before binaries are grouped, because each group, keyed by
    /// DocumentVersionId, is matched against Documents by Id; a group without a matching document
    /// gets a null Model and is skipped by the conversion calls.
    /// </summary>
    private void InitializeIcpX(SQLiteConnection connection, bool delayedConversion, CultureInfo culture)
    {
      connection.Open();

      var project = IcpxReader.ReadProject(connection, culture.TwoLetterISOLanguageName);

      InitializeJsonV2(project);

      var binaries = IcpxReader.ReadDocumentBinaries(connection);
      var documentVersions = binaries.GroupBy(b => b.DocumentVersionId).Select(dv=>
      {
        var doc = Documents.FirstOrDefault(d => d.Id == dv.Key);
        // Each document version issues its own query for the stamp Guid per handle mapping.
        var guid4Handles = IcpxReader.ReadStampGuids4Handles(connection, dv.Key);
        return new DocumentDescription {Guid4Handles = guid4Handles, Binaries = dv, Model = doc };
      }).ToList();

      // With delayed conversion only the ConvertToSvg step runs, in parallel through PLINQ, and
      // the descriptions that return true are kept for conversion on activation. This path returns
      // without choosing an active document.
      if (delayedConversion)
      {
        var conversionTasks = documentVersions.AsParallel().Where(c => c.Model?.ConvertToSvg(c, Logger) ?? false).ToList();
        _delayedConversionTasks.AddRange(conversionTasks);
        return;
      }

      // Otherwise every document is fully converted in parallel, and the first document of the
      // last plan version becomes active afterwards.
      Parallel.ForEach(documentVersions, c =>
      {
        c.Model?.ConvertDocument(c, Logger);
      });
      ActiveDocument = InspectionPlanVersions?.LastOrDefault()?.Documents?.FirstOrDefault();
    }
    #endregion

    /// <summary>
    /// Mirrors InitializeIcpX but awaits opening and the project and binary reads; the per-version
    /// handle query remains synchronous. Delayed pre-conversion runs one Task.Run per description,
    /// and a null result from a missing model counts as false.
    /// </summary>
    private async Task InitializeIcpXAsync(SQLiteConnection connection, bool delayedConversion, CultureInfo culture)
    {
      await connection.OpenAsync();

      var project = await IcpxReader.ReadProjectAsync(connection, culture.TwoLetterISOLanguageName);

      InitializeJsonV2(project);

      var binaries = await IcpxReader.ReadDocumentBinariesAsync(connection);
      var documentVersions = binaries.GroupBy(b => b.DocumentVersionId).Select(dv => {
        var doc = Documents.FirstOrDefault(d => d.Id == dv.Key);
        var guid4Handles = IcpxReader.ReadStampGuids4Handles(connection, dv.Key);
        return new DocumentDescription { Guid4Handles = guid4Handles, Binaries = dv, Model = doc };
      }).ToList();

      if (delayedConversion)
      {
        var results = await Task.WhenAll(documentVersions.Select(c => Task.Run(() => (Description: c, Result: c.Model?.ConvertToSvg(c, Logger)))).ToList());
        _delayedConversionTasks.AddRange(results.Where(r => r.Result ?? false).Select(r => r.Description));
        return;
      }

      Parallel.ForEach(documentVersions, c =>
      {
        c.Model?.ConvertDocument(c, Logger);
      });
      ActiveDocument = InspectionPlanVersions?.LastOrDefault()?.Documents?.FirstOrDefault();
    }

    /// <summary>
    /// Any value that is not a CharacteristicViewModel, null included, clears the active
    /// characteristic. Matching is by characteristic Id, so an equal characteristic from another
    /// instance resolves to this project's view model, and its containing document is asked to
    /// select the stamp as well.
    /// </summary>
    public void Activate(object value)
    {
      var characteristic = value as CharacteristicViewModel;
      if (characteristic != null)
      {
        var c = Documents.SelectMany(d => d.Characteristics.Where(c => c.Characteristic.Id == characteristic.Characteristic?.Id).Select(c => new { Document = d, Characteristic = c })).FirstOrDefault();
        ActiveCharacteristic = c?.Characteristic;
        c?.Document?.Select(c?.Characteristic?.Stamp);
      }
      else
      {
        ActiveCharacteristic = null;
      }
    }

    /// <summary>
    /// Makes the document active and resets its view to the document's default extents.
    /// </summary>
    public void ZoomTo(Document doc)
    {
      ActiveDocument = doc;
      ActiveDocument.ActiveView = doc.DefaultViewExtents;
    }

    /// <summary>
    /// Matches by stamp Id; when nothing matches, null is passed on and the characteristic overload
    /// finds no document and returns.
    /// </summary>
    public void ZoomTo(StampViewModel vm)
    {
      var cha = this.Documents.SelectMany(d => d.Characteristics)
             .FirstOrDefault(c => c.Stamp.Id == vm.Id);
      ZoomTo(cha);
    }

    public void ZoomTo(CharacteristicViewModel vm)
    {
      // Matches by reference, so only view models from this project's own tree can be zoomed to.
      var doc = Documents.FirstOrDefault(d => d.Characteristics.Any(c => ReferenceEquals(c, vm)));
      if (doc == null)
        return;

      // The document is activated first so that the selection and view change below apply to it.
      ActiveDocument = doc;
      ActiveCharacteristic = vm;
      ActiveDocument.Select(ActiveCharacteristic.Stamp);
      ActiveDocument.ActiveView = ActiveCharacteristic.Stamp.ViewExtent;
    }

    public void ZoomTo(IEnumerable<StampViewModel> vms)
    {
      // The document is chosen from the first stamp alone; an empty sequence finds no document,
      // leaving none active.
      ActiveDocument = Documents.FirstOrDefault(d => d.Characteristics.Select(c => c.Stamp).Contains(vms.FirstOrDefault()));
      if (ActiveDocument == null)
        return;

      // The view is the union of all stamp view extents, starting from Rect.Empty, which adds
      // nothing: (0,0,10,10) and (20,5,10,10) give (0,0,30,15).
      ActiveDocument.ActiveView = vms.Aggregate(Rect.Empty, (rect, stamp) => Rect.Union(rect, stamp.ViewExtent));
    }

  }
}
