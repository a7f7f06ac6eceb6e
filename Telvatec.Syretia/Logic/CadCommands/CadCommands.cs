/*
 * Drives a CAD command engine for one document version: each typed method builds a text command
 * from a keyword plus space-separated ToCadString arguments or a JSON payload, runs it through the
 * command context, turns an Error result into CommandFailedException and parses the reply. Open
 * copies the version's stored binaries into a temp folder and imports the loadable drawing,
 * LoadFile imports an outside file by extension, and Save writes DWG bytes back to the database.
 * Event handlers, active only between a finished load and Dispose, resync stamp templates, stamp
 * styles and annotations from the database. A per-instance semaphore serializes transactions;
 * static semaphores serialize font loading and template sync across instances.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Telvatec.Syretia.Logic.CadCommands
{
    /// <summary>
    /// Represents a subscriber that receives events of type <see cref="CharacteristicsUpdatedTagsEvent"/>.
    /// </summary>
    public class CadCommands :
        ICadCommands,
        ISubscriber<CharacteristicsUpdatedTagsEvent>,
        ISubscriber<CharacteristicTagsUpdatedEvent>,
        ISubscriber<CharacteristicUpdatedSpecialCategoryEvent>,
        ISubscriber<MergeFinishedEvent>,
        ISubscriber<CharacteristicNumberUpdatedEvent>,
        ISubscriber<StampTemplatesUpdateEvent>,
        ISubscriber<StampTemplateUpdatedEvent>,
        ISubscriber<TransferFinishedEvent>,
        ISubscriber<StampUpdatedEvent>,
        ISubscriber<AnnotationsAddedEvent>,
        ISubscriber<AnnotationsModifiedEvent>,
        ISubscriber<AnnotationsDeletedEvent>
    {
        /// <summary>
        /// Static, so it is one gate for every instance in the process. It guards the check-and-set
        /// of _isFontReplacementLoaded in LoadFontReplacements, so two documents loading at the
        /// same moment cannot both find the flag false and both send the replacement table.
        /// </summary>
        private static readonly SemaphoreSlim GlobalSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Also static: while one instance runs SyncStampTemplatesDbToDwg, any other instance
        /// calling it waits, so two documents never reconcile templates and save reference rows at
        /// the same time.
        /// </summary>
        private static readonly SemaphoreSlim LockSync = new SemaphoreSlim(1);
        /// <summary>
        /// Set only after the replacement table was sent without an exception. It then stays true
        /// for the life of the process, so every later document skips the load; after a failure it
        /// stays false and the next load tries again.
        /// </summary>
        private static bool _isFontReplacementLoaded;

        private readonly IDialogService _dialogService;
        private readonly DocumentVersion _documentVersion;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly ILicenseChecker _licenseChecker;

        private readonly ILogging _logger;
        /// <summary>
        /// Per instance, with a maximum count of one: it is taken in StartTransaction and held
        /// until EndTransaction or AbortTransaction, so a second StartTransaction on the same
        /// document blocks until the first transaction is closed.
        /// </summary>
        private readonly SemaphoreSlim _transactionSemphore = new SemaphoreSlim(1, 1);
        private readonly IStampLogic _stampLogic;
        private readonly ISettingsManager _settingsManager;
        private readonly ILocalization _localization;
        /// <summary>
        /// Created for this document version in the constructor and used by every command; Dispose
        /// cancels any running command, disposes the context and sets this field to null.
        /// </summary>
        private ICadCommandContext _commandContext;
        /// <summary>
        /// Active project read at construction. Dispose clears it and every event handler tests it
        /// first, so null means this instance has been shut down and must ignore events.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Every stamp template written to the drawing gets this text style name from
        /// ModifyProperties; SyncStampTemplatesDbToDwg creates the style with Font before any
        /// template is created or modified.
        /// </summary>
        private const string TextStyleName = "SYRETIA_STAMP_TEXTSTYLE_ARIAL";
        private const string Font = "Arial.ttf";

        /// <summary>
        /// Stores the services, creates the command context from the version's Id and subscribes to
        /// the event aggregator. The project is read only after subscribing, so a handler called in
        /// between finds _project null and returns without doing anything.
        /// </summary>
        public CadCommands(ILogging logger,
            DocumentVersion documentVersion,
            ISettingsManager settingsManager,
            IEventAggregator eventAggregator,
            IProjectLogic projectLogic,
            IStampLogic stampLogic,
            IDialogService dialogService,
            ILocalization localization,
            DatabaseContextProxy databaseContextProxy,
            ICadCommandContextFactory cadCommandContextFactory,
            ILicenseChecker licenseChecker)
        {
            _logger = logger;
            _stampLogic = stampLogic;
            _dialogService = dialogService;
            _localization = localization;
            _databaseContextProxy = databaseContextProxy;
            _licenseChecker = licenseChecker;
            _documentVersion = documentVersion;
            _commandContext = cadCommandContextFactory.CreateCadCommandContext(documentVersion.Id);
            // Subscribing registers this instance for all the event interfaces it implements; the
            // handlers stay inert until a load completes, because each one also checks
            // LoadingFinished.
            eventAggregator.SubscribeEvent(this);
            _settingsManager = settingsManager;
            _project = projectLogic.GetActive();
        }

        /// <summary>
        /// Gets the command context of the CAD command object.
        /// </summary>
        /// <value>
        /// A <see cref="ICadCommandContext"/> instance representing the command context.
        /// </value>
        public ICadCommandContext Context => _commandContext;

        /// <summary>
        /// Determines whether loading is in progress.
        /// </summary>
        public bool LoadingInProgress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the loading operation is finished.
        /// </summary>
        public bool LoadingFinished { get; set; }


        /// <summary>
        /// Shuts the instance down once: a second call finds _project null and returns at once. The
        /// running command is cancelled before the context is disposed, and both loading flags are
        /// reset.
        /// </summary>
        public void Dispose()
        {
            if (_project == null)
            {
                return;
            }

            // Cleared first, so event handlers that arrive while the rest of the teardown runs
            // already return early instead of using a context that is about to be disposed.
            _project = null;
            _commandContext.CancelCommand();
            LoadingInProgress = false;
            LoadingFinished = false;
            _commandContext.Dispose();
            _commandContext = null;
        }

        /// <summary>
        /// Routes typed text: when the context's command mode has the Input flag, the text is
        /// handed to the command that is waiting for input; otherwise it is run as a new command
        /// and an Error result throws CommandFailedException.
        /// </summary>
        public void ExecuteCommandFromInput(string command)
        {
            _logger.Debug("ExecuteCommandFromInput");
            if (_commandContext.CommandMode.HasFlag(CommandModeFlags.Input))
            {
                _commandContext.InputString(command);
            }
            else
            {
                var res = ExecuteCommand(command);
                CheckResult(res);
            }
        }

        /// <summary>
        /// Opens the cad document.
        /// </summary>
        public void Open()
        {
            // These guards make Open run at most once per load: a call during loading or after a
            // completed load does nothing. A load that threw leaves LoadingFinished false, so Open
            // may be called again.
            if (LoadingInProgress)
            {
                return;
            }

            if (LoadingFinished)
            {
                return;
            }

            try
            {
                // LoadingFinished stays false for the whole sequence, so every event handler
                // returns early while the drawing is still being built.
                LoadingFinished = false;
                LoadingInProgress = true;

                // first load
                LoadFontReplacements();
                // Order of the load: the font replacement table is sent, the version's binaries
                // are written out and the loadable one imported, the after-open macros run on the
                // imported drawing, then templates are synced before stamp styles, because
                // SyncStampStyleToMatchDb needs a reference row for this version on each template
                // and the template sync adds it.
                LoadFromDatabase(_documentVersion);
                // false is passed as wasPdf, so any REPLACERGBWITHPALETTECOLOR macro gets the
                // argument "no" during Open.
                ExecuteMacros(_settingsManager.Settings.AfterOpenMacros, false);
                SyncStampTemplatesDbToDwg();
                SyncStampStyleToMatchDb();

                // Reached only when every step returned; if any step throws, the finally below
                // still clears LoadingInProgress, but the instance stays unfinished and event
                // handlers keep ignoring events.
                LoadingFinished = true;
            }
            finally
            {
                LoadingInProgress = false;
            }
        }

        /// <summary>
        /// Saves the CAD file and writes the DWG file to the specified folder.
        /// </summary>
        public void Save()
        {
            _logger.Info("Save document {0}", _documentVersion.Title);
            // The temp folder is keyed by the version Id and created on demand, since Save can run
            // on an instance whose folder was never made.
            if (!Directory.Exists(_settingsManager.GetTempDocumentVersionDirectory(_documentVersion.Id)))
            {
                Directory.CreateDirectory(_settingsManager.GetTempDocumentVersionDirectory(_documentVersion.Id));
            }

            // The export name is the original file name with its extension replaced. Example:
            // OriginalFileName "part.pdf" gives "part.dwg" inside the version's temp folder, and
            // that same "part.dwg" is the FileName looked up in the database below.
            var dwgPath = Path.Combine(_settingsManager.GetTempDocumentVersionDirectory(_documentVersion.Id),
                Path.GetFileNameWithoutExtension(_documentVersion.OriginalFileName) + ".dwg");

            // An earlier export is removed first, so the bytes read back below come only from this
            // export.
            if (File.Exists(dwgPath))
            {
                File.Delete(dwgPath);
            }

            _logger.Debug("Write drawing to tmp folder: {0}", dwgPath);
            // onlyStamps is false, so the whole drawing is exported rather than the stamps alone.
            FileExportDwg(dwgPath, false);

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                var filename = Path.GetFileName(dwgPath);
                // The row is matched by version Id and exact file name. No row is created here, so
                // a version without a binary of that name throws and nothing is stored.
                var binary = context.DocumentBinaries.FirstOrDefault(b =>
                    b.DocumentVersionId == _documentVersion.Id && b.FileName.Equals(filename));
                if (binary == null)
                {
                    throw new ArgumentNullException("Binary in database not found for document version " +
                                                    _documentVersion.Title);
                }

                // The whole exported file is read into memory and replaces the stored bytes of the
                // tracked row; SaveChanges then commits that single change.
                binary.Binary = File.ReadAllBytes(dwgPath);
                context.SaveChanges();
            });
        }

        /// <summary>
        /// Builds one CadStamp per handle that carries only the handle and the two visibility
        /// values, and sends all of them in one ModifyCadStamps batch. Example: two handles with
        /// visible false give one command that hides both stamps. An empty handle list sends no
        /// command at all.
        /// </summary>
        public void SetStampsVisibility(ICollection<string> stampHandles, bool visible = false, bool hideReferencedCADElements = false)
        {
            var stampsToModify = stampHandles.Select(handle => new CadStamp{ Handle = handle, Visible = visible, HideReferencedElements = hideReferencedCADElements}).ToList();
            if (stampsToModify.Any())
            {
                ModifyCadStamps(stampsToModify);
            }
        }

        /// <summary>
        /// Returns whether the annotation layer was on before this call, then switches it to the
        /// requested state. Example: the layer has Off true and show is true, so the method returns
        /// false and sends the layer with Off false. If no layer name ends with the annotation
        /// layer name (compared ignoring case), nothing is sent and false is returned.
        /// </summary>
        public bool ShowAnnotations(bool show)
        {
            var annotationLayer = FileGetLayers()
                .FirstOrDefault(l => l.Name.EndsWith("SYRETIA_Annotations_Layer", StringComparison.InvariantCultureIgnoreCase));
            if (annotationLayer == null)
            {
                return false;
            }

            // Read before Off is changed, so the return value reports the prior state rather than
            // the new one.
            var visible = annotationLayer.Off is false;
            annotationLayer.Off = !show;

            // The layer object just read from the engine is sent back with only Off altered, so
            // its other properties are written back unchanged.
            ModifyLayer(annotationLayer);

            return visible;
        }

        /// <summary>
        /// Fetches the layers from the engine on every call. A missing layer yields null, and null
        /// is false evaluates to false, so a missing layer counts as not visible.
        /// </summary>
        public bool AnnotationsVisible()
        {
            var annotationLayer = FileGetLayers()
                .FirstOrDefault(l => l.Name.EndsWith("SYRETIA_Annotations_Layer", StringComparison.InvariantCultureIgnoreCase));
            return annotationLayer?.Off is false;
        }

        /// <summary>
        /// Loads a file and executes after-load macros.
        /// </summary>
        /// <param name="filePath">The path of the file to be loaded.</param>
        /// <param name="runAfterLoadMacro">Specifies whether to execute after-load macros.</param>
        /// <param name="wasPdf">Specifies whether the file was a PDF.</param>
        public void LoadFile(string filePath, bool runAfterLoadMacro = true, bool wasPdf = false)
        {
            _logger.Trace("LoadFile");

            // A null path is ignored silently, whereas a missing file or a path without extension
            // throws before either loading flag changes.
            if (filePath == null)
            {
                return;
            }

            if (!File.Exists(filePath))
            {
                throw new ArgumentException("File does not exist: " + filePath, nameof(filePath));
            }


            // Path.GetExtension returns the extension with its dot, which is what the comparisons
            // below expect.
            string extension = Path.GetExtension(filePath);
            if (string.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentException("Invalid file extension: " + extension, nameof(filePath));
            }

            try
            {
                // From here the instance counts as not loaded until every step succeeds; while the
                // import runs, event handlers return early because LoadingFinished is false.
                LoadingFinished = false;
                LoadingInProgress = true;
                // Every extension test ignores case, so "PART.DWG" and ".Jpeg" are accepted; each
                // recognised extension maps to exactly one import command.
                if (extension.Equals(".dwg", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportDwg(filePath);
                }
                else if (extension.Equals(".dxf", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportDxf(filePath);
                }
                else if (extension.Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
                         extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportTiff(filePath);
                }
                else if (extension.Equals(".igs", StringComparison.OrdinalIgnoreCase) ||
                         extension.Equals(".iges", StringComparison.OrdinalIgnoreCase) ||
                         extension.Equals(".ig2", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportIges(filePath);
                }
                else if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportPng(filePath);
                }
                else if (extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportBmp(filePath);
                }
                else if (extension.Equals(".gif", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportGif(filePath);
                }
                else if (extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                         extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
                {
                    FileImportJpeg(filePath);
                }
                else if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    // PDFs go through the converting import command, not through FileImportPdf.
                    FileImportPdfConvert(filePath);
                }
                else
                {
                    // Thrown inside the try, so the finally still clears LoadingInProgress and
                    // LoadingFinished stays false.
                    throw new ArgumentException("Unknown file extension " + extension);
                }

                // Unlike Open, the replacement table is sent after the import here; it is sent
                // only once per process in any case.
                LoadFontReplacements();
                if (runAfterLoadMacro)
                {
                    // Automatic explode needs both the license's pro option and the setting, and
                    // it runs before the after-load macros, so those macros act on the exploded
                    // geometry.
                    if (_licenseChecker.HasProOption && _settingsManager.Settings.AutoExplodeNestedGeometry)
                    {
                        EditorExplode("Auto", "");
                    }

                    // After-load macros run only when runAfterLoadMacro is true; wasPdf decides
                    // the argument of any REPLACERGBWITHPALETTECOLOR macro.
                    ExecuteMacros(_settingsManager.Settings.AfterLoadMacros, wasPdf);


                }

                // The after-open macros run on every load, whatever runAfterLoadMacro says.
                ExecuteMacros(_settingsManager.Settings.AfterOpenMacros, wasPdf);
                // Layer setup comes after all macros, so the final stamp and annotation layer
                // state is set last; the import fixes then run with the same wasPdf flag.
                PrepareLayers();
                OptimizationImportFixes(wasPdf);

                LoadingFinished = true;
            }
            finally
            {
                LoadingInProgress = false;
            }
        }

        /// <summary>
        /// Makes sure the stamp and annotation layers exist with Hidden set, makes the stamp layer
        /// current and switches the annotation layer on. Hidden and Off are separate Layer
        /// properties; ShowAnnotations changes only Off.
        /// </summary>
        public void PrepareLayers()
        {
            // The leading asterisk is part of the name that is created, matched by suffix and made
            // current.
            var stampLayerHidden = new Layer { Name = "*SYRETIA_Stamp_Layer", Hidden = true };
            var annotationLayerHidden = new Layer { Name = "*SYRETIA_Annotations_Layer", Hidden = true };

            CreateOrModifyLayers(stampLayerHidden, annotationLayerHidden);

            FileSetCurrentLayer(stampLayerHidden.Name);
            ShowAnnotations(true);
        }

        /// <summary>
        /// Reads the drawing's layers once, then for each requested layer: creates it when no
        /// existing name ends with the requested name, sends a modify when the match is not Equal
        /// to the request, and does nothing when it is Equal. EndsWith without a comparison
        /// argument is case-sensitive under the current culture, unlike the lookup in
        /// ShowAnnotations.
        /// </summary>
        private void CreateOrModifyLayers(params Layer[] layers)
        {
            var existingLayers = FileGetLayers();
            foreach (var layer in layers)
            {
                var existingLayer = existingLayers.FirstOrDefault(l => l.Name.EndsWith(layer.Name));
                if (existingLayer == null)
                {
                    CreateLayer(layer);
                }
                else if (!Equals(layer, existingLayer))
                {
                    // The requested layer is sent, not the one found, so the properties given in
                    // the call replace those in the drawing.
                    ModifyLayer(layer);
                }
            }
        }

        /// <summary>
        /// Gets the list of missing fonts that have been replaced.
        /// </summary>
        /// <remarks>
        /// It returns a list of tuples, where each tuple contains information about the missing fonts.
        /// </remarks>
        public List<Tuple<string, int, string>> MissingFonts
            => _commandContext.GetReplacedFonts().Where(miss => !string.IsNullOrEmpty(miss.Item3)).ToList();

        /// <summary>
        /// Informs the user about missing fonts in the CAD document.
        /// </summary>
        /// <remarks>
        /// This method checks if any fonts are missing in the CAD document and displays a message box containing information
        /// about the missing fonts and their properties.
        /// </remarks>
        public void InformAboutMissingFonts()
        {
            // Only replaced fonts with a non-empty third item are in MissingFonts, so nothing is
            // shown when no font was replaced.
            var replacedFonts = MissingFonts;
            if (replacedFonts.Count == 0)
            {
                return;
            }

            var dialogTitle = _localization.GetLocalizedStringFromResource("UIResources", "MissingFontsDialogTitle");
            var message = _localization.GetLocalizedStringFromResource("UIResources", "MissingFontsDialogMessage");
            var message2 = _localization.GetLocalizedStringFromResource("UIResources", "MissingFontsDialogMessage2");
            // The second tuple item indexes this table; a value at or past its length falls back
            // to "Unknown". Example: 2 gives "TrueType font", 9 gives "Unknown".
            var typeStrings = new[] { "Unknown", "SHX font", "TrueType font", "Shape file", "BigFont file", "MicroStation Resource file" };
            var resultMessage = new StringBuilder();
            // Tuple compares by value, so the same name, type and replacement reported twice is
            // listed once.
            foreach (var missingFont in replacedFonts.Distinct())
            {
                var missingType = missingFont.Item2 < typeStrings.Length
                    ? typeStrings[missingFont.Item2]
                    : typeStrings[0];
                // Each line reads first item, type in brackets, then the replacement, separated by
                // tabs and an arrow. Example: ("romans", 1, "arial.ttf") gives "romans (SHX
                // font)", a tab, "=>", a tab, "arial.ttf".
                resultMessage.AppendLine($"{missingFont.Item1} ({missingType})\t => \t{missingFont.Item3}");
            }

            // The message is the intro text, a blank line, the font list, then the closing text;
            // the setting that lets the user suppress the dialog is passed along with it.
            _dialogService.ShowInfoDialog(new MessageBoxSettings
            {
                Icon = MessageBoxImage.Information,
                DialogTitle = dialogTitle,
                Message = message + Environment.NewLine + Environment.NewLine + resultMessage + Environment.NewLine + message2,
                DontShowAgainSetting = _settingsManager.Settings.SuppressFontReplacementNotification
            });
        }

        /// <summary>
        /// Starts a transaction in the CAD document.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        public void StartTransaction(CancellationToken token)
        {
            // Blocks until no other transaction of this instance is open. Cancelling the token
            // while waiting throws OperationCanceledException without taking the semaphore. Once
            // taken, it is held until EndTransaction or AbortTransaction.
            _logger.Trace("StartTransaction");
            _transactionSemphore.Wait(token);
            // If this throws, the semaphore is released again before the exception propagates.
            try
            {
                TransactionStart();
            }
            catch
            {
                _transactionSemphore.Release();
                throw;
            }
        }

        /// <summary>
        /// Ends the transaction and releases the associated resources.
        /// </summary>
        /// <remarks>
        /// This method should be called when the transaction is completed.
        /// It triggers the end of the transaction and releases the semphore.
        /// </remarks>
        public void EndTransaction()
        {
            // Must follow a successful StartTransaction: the semaphore has a maximum count of one,
            // so releasing it when it is not held throws SemaphoreFullException. It is released
            // only after the engine's end command returns, which lets the next waiting
            // StartTransaction in.
            _logger.Trace("EndTransaction");
            TransactionEnd();
            _transactionSemphore.Release();
        }

        /// <summary>
        /// Discarding counterpart to EndTransaction with the same precondition: it needs a
        /// preceding successful StartTransaction, since an unmatched release of this semaphore
        /// throws.
        /// </summary>
        public void AbortTransaction()
        {
            _logger.Trace("AbortTransaction");
            // The semaphore is released even if the engine command throws.
            try
            {
                TransactionAbort();
            }
            finally
            {
                _transactionSemphore.Release();
            }
        }

        /// <summary>
        /// Only Error counts as failure; every other result value passes silently. The thrown
        /// exception carries the engine's message and its inner exception.
        /// </summary>
        private static void CheckResult(CommandResult result)
        {
            if (result.Result != CommandResultEnum.Error)
            {
                return;
            }

            throw new CommandFailedException(result.ErrorMessage, result.Exception);
        }

        /// <summary>
        /// Every wrapper funnels through here. The first space-separated token is the keyword used
        /// in the finish trace, while the debug log gets the full command with its arguments.
        /// Example: for "STAMPZOOM a b" the logs read "Started STAMPZOOM a b" and "Finished
        /// STAMPZOOM".
        /// </summary>
        private CommandResult ExecuteCommand(string command)
        {
            _logger.Trace("ExecuteCommand");
            string[] argument = command.Split(' ').ToArray();
            string commandName = argument.First();

            try
            {
                _logger.Debug("Started " + command);
                return _commandContext.ExecuteCommand(command);
            }
            finally
            {
                _logger.Trace("Finished " + commandName);
            }
        }

        /// <summary>
        /// Writes every stored binary of the version into the temp folder under its own file name,
        /// then imports the file of the last binary flagged IsLoadable and prepares the layers.
        /// Without a loadable binary nothing is imported and the layers are left as they are.
        /// </summary>
        private void LoadFromDatabase(DocumentVersion documentVersion)
        {
            _logger.Trace("LoadFromDatabase");

            // CreateDirectory does nothing when the folder already exists, so no existence check
            // is needed before it.
            Directory.CreateDirectory(_settingsManager.GetTempDocumentVersionDirectory(_documentVersion.Id));

            // The rows are only read for their bytes, so AsNoTracking keeps them out of the
            // context. The null-conditional yields null when no context is passed, which skips the
            // whole load below.
            var documentBinaries = _databaseContextProxy.ExecuteDbFunc(context => context?
                .DocumentBinaries.AsNoTracking()
                .Where(b => b.DocumentVersion == documentVersion).ToList());

            if (documentBinaries != null)
            {
                string dwgfile = null;
                foreach (var documentBinary in documentBinaries)
                {
                    var path = Path.Combine(_settingsManager.GetTempDocumentVersionDirectory(_documentVersion.Id), documentBinary.FileName);
                    // WriteAllBytes replaces any file of the same name left from an earlier load,
                    // so the folder always holds the database state.
                    File.WriteAllBytes(path, documentBinary.Binary);

                    // Later loadable entries overwrite earlier ones, so with several loadable
                    // binaries the last one in query order is imported.
                    if (documentBinary.IsLoadable)
                    {
                        dwgfile = path;
                    }
                }

                if (dwgfile != null)
                {
                    FileImportDwg(dwgfile);
                    PrepareLayers();
                }
            }
        }

        /// <summary>
        /// Sends the font replacement table once per process. A failure in reading the file,
        /// parsing it or running the engine command shows an exception dialog instead of throwing,
        /// so the load continues without replacements and the next load tries again.
        /// </summary>
        private void LoadFontReplacements()
        {
            _logger.Trace("LoadFontReplacements");

            GlobalSemaphore.Wait();
            try
            {
                // The flag is tested inside the semaphore, so only one caller can find it false
                // and load; returning here still runs the finally and releases the semaphore.
                if (_isFontReplacementLoaded)
                {
                    return;
                }

                // The table is read from JsonData/FontsReplacements.json under the config
                // directory and sent unchanged through ModifyTextReplacementss.
                var replacements = JsonConvert.DeserializeObject<ICollection<TextReplacements>>(File.ReadAllText(Path.Combine(_settingsManager.GetConfigDir(), "JsonData", "FontsReplacements.json")));
                ModifyTextReplacementss(replacements);

                _isFontReplacementLoaded = true;
            }
            catch (Exception ex)
            {
                _dialogService.ShowExceptionDialog(ex);
            }
            finally
            {
                GlobalSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs each configured macro as a command, one after another. A failure is logged and the
        /// loop moves on, so one bad macro neither stops the rest nor the load. Example:
        /// ["REPLACERGBWITHPALETTECOLOR", "touch_texts", "AUDIT"] with wasPdf true runs
        /// "REPLACERGBWITHPALETTECOLOR yes" and then "AUDIT". A null array does nothing.
        /// </summary>
        public void ExecuteMacros(string[] commands, bool wasPdf)
        {
            _logger.Trace("ExecuteMacros");
            if (commands == null)
            {
                return;
            }

            // TOUCH_TEXTS entries are dropped in any letter case; a null entry passes this filter
            // and its failure is caught and logged below.
            foreach (var macro in commands.Where(c =>
                         !"TOUCH_TEXTS".Equals(c, StringComparison.OrdinalIgnoreCase)))
            {
                var command = macro;
                // This match is case-sensitive, unlike the filter above, and appends yes or no
                // from wasPdf; OptimizationReplaceRgbWithPaletteColor builds the same keyword but
                // formats the flag with ToCadString.
                if (command == "REPLACERGBWITHPALETTECOLOR")
                {
                    if (wasPdf)
                    {
                        command += " yes";
                    }
                    else
                    {
                        command += " no";
                    }
                }

                try
                {
                    _logger.Debug("Executing macro " + command);
                    CheckResult(ExecuteCommand(command));
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Macro {0} failed", command);
                }
            }
        }

        // interface

        public string CharacteristicCreate()
        {
            // Shape of the typed wrappers that follow: a keyword, then each argument formatted by
            // ToCadString after one space, run through ExecuteCommand, with an Error result thrown
            // by CheckResult. This one returns the engine's reply text without parsing it.
            _logger.Trace("CharacteristicCreate()");
            var command = "CHARACTERISTICCREATE";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// The handle-or-keyword and value pair is forwarded as given, in that order; the undelete,
        /// stamp, table, label and explode wrappers below take the same pair.
        /// </summary>
        public void CharacteristicDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicDelete()");
            var command = "CHARACTERISTICDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The four strings are sent in the order keywordId, valueId, keywordProperty,
        /// valueProperty; STAMPMODIFY and TEMPLATEMODIFY use the same four-part shape.
        /// </summary>
        public void CharacteristicModify(string keywordId, string valueId, string keywordProperty, string valueProperty)
        {
            _logger.Trace("CharacteristicModify()");
            var command = "CHARACTERISTICMODIFY";
            command += " " + keywordId.ToCadString();
            command += " " + valueId.ToCadString();
            command += " " + keywordProperty.ToCadString();
            command += " " + valueProperty.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// A selection call: enum, flags, name and point are formatted in that order, and the reply
        /// is parsed into selected items only after CheckResult has passed.
        /// </summary>
        public ICollection<CadSelectedItem> CharacteristicSelect(SelectFunctionEnum function, SelectOptionFlags options, string name, Point3D position)
        {
            _logger.Trace("CharacteristicSelect()");
            var command = "CHARACTERISTICSELECT";
            command += " " + function.ToCadString();
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();
            command += " " + position.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// Mirror of CharacteristicDelete, taking the same pair of values under its own keyword.
        /// </summary>
        public void CharacteristicUnDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicUnDelete()");
            var command = "CHARACTERISTICUNDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The guid is formatted as one argument and the reply text is returned as is, without JSON
        /// parsing.
        /// </summary>
        public string CharacteristicGetHandleForGuid(string guid)
        {
            _logger.Trace("CharacteristicGetHandleForGuid()");
            var command = "GETHANDLEFORGUID";
            command += " " + guid.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// Destination and position are both formatted points and go out destination first; the
        /// reply text is returned unparsed.
        /// </summary>
        public string CharacteristicStampCreate(string caption, Point3D destination, Point3D position)
        {
            _logger.Trace("CharacteristicStampCreate()");
            var command = "STAMPCREATE";
            command += " " + caption.ToCadString();
            command += " " + destination.ToCadString();
            command += " " + position.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// Extends the STAMPCREATE shape with a template name in front and a radius at the end,
        /// formatted from a double.
        /// </summary>
        public string CharacteristicStampCreateFromIcp(string template, string text, Point3D destination, Point3D position, double radius)
        {
            _logger.Trace("CharacteristicStampCreateFromIcp()");
            var command = "STAMPCREATEFROMICP";
            command += " " + template.ToCadString();
            command += " " + text.ToCadString();
            command += " " + destination.ToCadString();
            command += " " + position.ToCadString();
            command += " " + radius.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// Stamp commands take the same handle-or-keyword and value pair as the characteristic
        /// commands, only under stamp keywords.
        /// </summary>
        public void CharacteristicStampDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampDelete()");
            var command = "STAMPDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void CharacteristicStampDolly(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampDolly()");
            var command = "STAMPDOLLY";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Synced-document variants put the IntPtr database first, formatted by ToCadString like
        /// any other value, followed by the usual arguments.
        /// </summary>
        public void CharacteristicStampDollySyncedDocument(IntPtr database, string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampDollySyncedDocument()");
            var command = "STAMPDOLLYSYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Same four-part shape as CharacteristicModify, with the mouse-down point sent as the
        /// fifth argument.
        /// </summary>
        public void CharacteristicStampModify(string keywordId, string valueId, string keywordProperty, string valueProperty,
            Point3D mouseDownPoint)
        {
            _logger.Trace("CharacteristicStampModify()");
            var command = "STAMPMODIFY";
            command += " " + keywordId.ToCadString();
            command += " " + valueId.ToCadString();
            command += " " + keywordProperty.ToCadString();
            command += " " + valueProperty.ToCadString();
            command += " " + mouseDownPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void CharacteristicStampResetPosition(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampResetPosition()");
            var command = "STAMPRESETPOSITION";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void CharacteristicStampResetView(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampResetView()");
            var command = "STAMPRESETVIEW";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// First of three STAMPSELECT overloads; they differ only in the last argument, here a
        /// point, formatted by the matching ToCadString overload.
        /// </summary>
        public ICollection<CadSelectedItem> CharacteristicStampSelect(SelectFunctionEnum function, SelectOptionFlags options,
            string selectionSet, Point3D position)
        {
            _logger.Trace("CharacteristicStampSelect()");
            var command = "STAMPSELECT";
            command += " " + function.ToCadString();
            command += " " + options.ToCadString();
            command += " " + selectionSet.ToCadString();
            command += " " + position.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// Second STAMPSELECT overload: the last argument is a single string instead of a point.
        /// </summary>
        public ICollection<CadSelectedItem> CharacteristicStampSelect(SelectFunctionEnum function, SelectOptionFlags options,
            string selectionSet, string param)
        {
            _logger.Trace("CharacteristicStampSelect()");
            var command = "STAMPSELECT";
            command += " " + function.ToCadString();
            command += " " + options.ToCadString();
            command += " " + selectionSet.ToCadString();
            command += " " + param.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// Third STAMPSELECT overload: the last argument is a string collection, formatted by its
        /// own ToCadString overload.
        /// </summary>
        public ICollection<CadSelectedItem> CharacteristicStampSelect(SelectFunctionEnum function, SelectOptionFlags options,
            string selectionSet, ICollection<string> param)
        {
            _logger.Trace("CharacteristicStampSelect()");
            var command = "STAMPSELECT";
            command += " " + function.ToCadString();
            command += " " + options.ToCadString();
            command += " " + selectionSet.ToCadString();
            command += " " + param.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        public void CharacteristicStampSetView(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampSetView()");
            var command = "STAMPSETVIEW";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Selection set, keyword and centre point are sent in that order; the reply is parsed as a
        /// string collection in the order the engine wrote it.
        /// </summary>
        public ICollection<string> CharacteristicStampSortByPosition(string selectionSet, string keyword, Point3D centerPoint)
        {
            _logger.Trace("CharacteristicStampSortByPosition()");
            var command = "STAMPSORTBYPOSITION";
            command += " " + selectionSet.ToCadString();
            command += " " + keyword.ToCadString();
            command += " " + centerPoint.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<string>>();
        }

        /// <summary>
        /// Takes no arguments; the reply is parsed as a string collection.
        /// </summary>
        public ICollection<string> CharacteristicStampGetVisibleIds()
        {
            _logger.Trace("CharacteristicStampGetVisibleIds()");
            var command = "STAMPGETVISIBLE";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<string>>();
        }

        public void CharacteristicStampUnDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampUnDelete()");
            var command = "STAMPUNDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void CharacteristicStampZoom(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampZoom()");
            var command = "STAMPZOOM";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Synced-document form of the stamp zoom, with the database pointer ahead of the pair.
        /// </summary>
        public void CharacteristicStampZoomSyncedDocument(IntPtr database, string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampZoomSyncedDocument()");
            var command = "STAMPZOOMSYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Thirteen values are sent in parameter order; the engine reads them by position, so this
        /// order must stay as it is. The reply text is returned without parsing.
        /// </summary>
        public string CharacteristicStampTemplateCreate(string name, string description, double radius, StampFormEnum form,
            StampDefaultPositionEnum defaultPosition, double distance, double minLineDistance, Color color, int transparancy,
            bool isFilled, string prefix, string suffix, string textStyle)
        {
            _logger.Trace("CharacteristicStampTemplateCreate()");
            var command = "TEMPLATECREATE";
            command += " " + name.ToCadString();
            command += " " + description.ToCadString();
            command += " " + radius.ToCadString();
            command += " " + form.ToCadString();
            command += " " + defaultPosition.ToCadString();
            command += " " + distance.ToCadString();
            command += " " + minLineDistance.ToCadString();
            command += " " + color.ToCadString();
            command += " " + transparancy.ToCadString();
            command += " " + isFilled.ToCadString();
            command += " " + prefix.ToCadString();
            command += " " + suffix.ToCadString();
            command += " " + textStyle.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        public void CharacteristicStampTemplateDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampTemplateDelete()");
            var command = "TEMPLATEDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Four-part modify shape again, applied to stamp templates.
        /// </summary>
        public void CharacteristicStampTemplateModify(string keywordId, string valueId, string keywordProperty, string valueProperty)
        {
            _logger.Trace("CharacteristicStampTemplateModify()");
            var command = "TEMPLATEMODIFY";
            command += " " + keywordId.ToCadString();
            command += " " + valueId.ToCadString();
            command += " " + keywordProperty.ToCadString();
            command += " " + valueProperty.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void CharacteristicStampTemplateSetActive(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampTemplateSetActive()");
            var command = "TEMPLATESETACTIVE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void CharacteristicStampTemplateUnDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("CharacteristicStampTemplateUnDelete()");
            var command = "TEMPLATEUNDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// A single name argument under the register keyword; the reply is ignored once CheckResult
        /// passes.
        /// </summary>
        public void ExtendedDataRegisterCustomApplication(string name)
        {
            _logger.Trace("ExtendedDataRegisterCustomApplication()");
            var command = "REGISTERCUSTOMAPPLICATION";
            command += " " + name.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The reply is parsed into selected items, while SelectionSetGetTexts below parses its
        /// reply as one JSON string.
        /// </summary>
        public ICollection<CadSelectedItem> SelectionSetGet(string name)
        {
            _logger.Trace("SelectionSetGet()");
            var command = "SELECTIONSETGET";
            command += " " + name.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// GetObjectFromJson&lt;string&gt; expects the reply to be JSON text, not bare text as in
        /// the raw-reply wrappers.
        /// </summary>
        public string SelectionSetGetTexts(string name)
        {
            _logger.Trace("SelectionSetGetTexts()");
            var command = "SELECTIONSETGETTEXT";
            command += " " + name.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<string>();
        }

        public void SelectionSetClear(string name)
        {
            _logger.Trace("SelectionSetClear()");
            var command = "SELECTIONSETCLEAR";
            command += " " + name.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The highlight flag goes through the bool ToCadString overload, as every bool argument in
        /// this class does.
        /// </summary>
        public void SelectionSetHighlight(string name, bool highlight)
        {
            _logger.Trace("SelectionSetHighlight()");
            var command = "SELECTIONSETHIGHLIGHT";
            command += " " + name.ToCadString();
            command += " " + highlight.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Selection set, title and guid are sent in that order and the reply is parsed into
        /// TableData.
        /// </summary>
        public TableData TableCreateFromSelection(string selectionSet, string title, string guid)
        {
            _logger.Trace("TableCreateFromSelection()");
            var command = "TABLECREATEFROMSELECTION";
            command += " " + selectionSet.ToCadString();
            command += " " + title.ToCadString();
            command += " " + guid.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<TableData>();
        }

        public void TableDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("TableDelete()");
            var command = "TABLEDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void TableDolly(string handleOrKeyword, string value)
        {
            _logger.Trace("TableDolly()");
            var command = "TABLEDOLLY";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The display mode is sent as an int after the handle-or-keyword and value pair.
        /// </summary>
        public void TableSetDisplayMode(string handleOrKeyword, string value, int mode)
        {
            _logger.Trace("TableSetDisplayMode()");
            var command = "TABLESETDISPLAYMODE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();
            command += " " + mode.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void TableZoom(string handleOrKeyword, string value)
        {
            _logger.Trace("TableZoom()");
            var command = "TABLEZOOM";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Sends the bare keyword; the reply is only checked for an error.
        /// </summary>
        public void BSystemLabelCreateBlocks()
        {
            _logger.Trace("BSystemLabelCreateBlocks()");
            var command = "BSYSTEMLABELCREATEBLOCKS";


            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Returns the reply text unparsed, like the other create commands that return raw text.
        /// </summary>
        public string BSystemLabelCreateFromSelection(string selectionSet)
        {
            _logger.Trace("BSystemLabelCreateFromSelection()");
            var command = "BSYSTEMLABELCREATEFROMSELECTION";
            command += " " + selectionSet.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        public void BSystemLabelDelete(string handleOrKeyword, string value)
        {
            _logger.Trace("BSystemLabelDelete()");
            var command = "BSYSTEMLABELDELETE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void BSystemLabelDolly(string handleOrKeyword, string value)
        {
            _logger.Trace("BSystemLabelDolly()");
            var command = "BSYSTEMLABELDOLLY";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// No arguments; the reply is parsed into a string collection.
        /// </summary>
        public ICollection<string> BSystemLabelGetAllNames()
        {
            _logger.Trace("BSystemLabelGetAllNames()");
            var command = "BSYSTEMLABELGETALLNAMES";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<string>>();
        }

        /// <summary>
        /// The string collection is formatted by the collection overload of ToCadString and
        /// appended after the keyword.
        /// </summary>
        public void BSystemLabelSearchAndCreate(ICollection<string> json)
        {
            _logger.Trace("BSystemLabelSearchAndCreate()");
            var command = "BSYSTEMLABELSEARCHANDCREATE";
            command += " " + json.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void BSystemLabelZoom(string handleOrKeyword, string value)
        {
            _logger.Trace("BSystemLabelZoom()");
            var command = "BSYSTEMLABELZOOM";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Same collection formatting as the label search, under its own keyword.
        /// </summary>
        public void RoughnessSearchAndTag(ICollection<string> json)
        {
            _logger.Trace("RoughnessSearchAndTag()");
            var command = "ROUGHNESSSEARCHANDTAG";
            command += " " + json.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Returns the reply parsed as a string collection.
        /// </summary>
        public ICollection<string> FileGetLayouts()
        {
            _logger.Trace("FileGetLayouts()");
            var command = "GETLAYOUTS";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<string>>();
        }

        /// <summary>
        /// The reply is parsed as a JSON string, so the engine's text is unquoted by the parser.
        /// </summary>
        public string FileGetActiveLayoutName()
        {
            _logger.Trace("FileGetActiveLayoutName()");
            var command = "GETACTIVELAYOUT";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<string>();
        }

        /// <summary>
        /// Used by ShowAnnotations, AnnotationsVisible and CreateOrModifyLayers; every call asks
        /// the engine again, so results are never cached.
        /// </summary>
        public ICollection<Layer> FileGetLayers()
        {
            _logger.Trace("FileGetLayers()");
            var command = "GETLAYERS";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<Layer>>();
        }

        /// <summary>
        /// PrepareLayers calls this with the stamp layer name, including its leading asterisk.
        /// </summary>
        public void FileSetCurrentLayer(string layerName)
        {
            _logger.Trace("FileSetCurrentLayer()");
            var command = "LAYERSETCURRENT";
            command += " " + layerName.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Layout name is formatted as one argument.
        /// </summary>
        public void FileSwitchToLayout(string layoutName)
        {
            _logger.Trace("FileSwitchToLayout()");
            var command = "SWITCHTOLAYOUTS";
            command += " " + layoutName.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Returns the reply parsed as a string collection; FileGetImgReferences below does the
        /// same under another keyword.
        /// </summary>
        public ICollection<string> FileResolveImgReferences()
        {
            _logger.Trace("FileResolveImgReferences()");
            var command = "RESOLVEIMGREFS";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<string>>();
        }

        public ICollection<string> FileGetImgReferences()
        {
            _logger.Trace("FileGetImgReferences()");
            var command = "GETIMGREFS";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<string>>();
        }

        /// <summary>
        /// Used by LoadFile for .dwg files and by LoadFromDatabase for the loadable binary.
        /// </summary>
        public void FileImportDwg(string path)
        {
            _logger.Trace("FileImportDwg()");
            var command = "IMPORTDWG";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Save calls this with onlyStamps false; the flag is sent after the path.
        /// </summary>
        public void FileExportDwg(string path, bool onlyStamps)
        {
            _logger.Trace("FileExportDwg()");
            var command = "EXPORTDWG";
            command += " " + path.ToCadString();
            command += " " + onlyStamps.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Each import wrapper below sends just the formatted path under its own keyword; LoadFile
        /// picks one by extension.
        /// </summary>
        public void FileImportDxf(string path)
        {
            _logger.Trace("FileImportDxf()");
            var command = "IMPORTDXF";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void FileImportIges(string path)
        {
            _logger.Trace("FileImportIges()");
            var command = "IMPORTIGES";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void FileImportTiff(string path)
        {
            _logger.Trace("FileImportTiff()");
            var command = "IMPORTTIFF";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void FileImportJpeg(string path)
        {
            _logger.Trace("FileImportJpeg()");
            var command = "IMPORTJPEG";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void FileImportBmp(string path)
        {
            _logger.Trace("FileImportBmp()");
            var command = "IMPORTBMP";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void FileImportPng(string path)
        {
            _logger.Trace("FileImportPng()");
            var command = "IMPORTPNG";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void FileImportGif(string path)
        {
            _logger.Trace("FileImportGif()");
            var command = "IMPORTGIF";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// LoadFile does not call this for PDFs; it uses FileImportPdfConvert instead.
        /// </summary>
        public void FileImportPdf(string path)
        {
            _logger.Trace("FileImportPdf()");
            var command = "IMPORTPDF";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void FileImportPdfConvert(string path)
        {
            _logger.Trace("FileImportPdfConvert()");
            var command = "IMPORTPDFCONVERT";
            command += " " + path.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Sends the bare keyword; the reply is only checked for an error.
        /// </summary>
        public void FileAudit()
        {
            _logger.Trace("FileAudit()");
            var command = "AUDIT";

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The parameter object is formatted by its ToCadString overload and appended after the
        /// keyword; ExportSvg below follows the same shape.
        /// </summary>
        public void ExportPdf(ExportParameterPdf json)
        {
            _logger.Trace("ExportPdf()");
            var command = "EXPORTPDF";
            command += " " + json.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ExportSvg(ExportParameterSvg json)
        {
            _logger.Trace("ExportSvg()");
            var command = "EXPORTSVG";
            command += " " + json.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The parameter object is formatted the same way; the reply is parsed into file-name
        /// entries.
        /// </summary>
        public ICollection<StampFileName> ExportRasterImage(ExportParameterRasterImage json)
        {
            _logger.Trace("ExportRasterImage()");
            var command = "EXPORTRASTERIMAGE";
            command += " " + json.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<StampFileName>>();
        }

        /// <summary>
        /// Returns the reply parsed as characteristic quadrants, as ExportCharacteristicQuadrant
        /// does without any parameter.
        /// </summary>
        public ICollection<CharacteristicQuadrant> ExportFeaturePos(ExportParameterFeaturePos json)
        {
            _logger.Trace("ExportFeaturePos()");
            var command = "EXPORTFEATUREPOS";
            command += " " + json.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CharacteristicQuadrant>>();
        }

        public ICollection<CharacteristicQuadrant> ExportCharacteristicQuadrant()
        {
            _logger.Trace("ExportCharacteristicQuadrant()");
            var command = "EXPORTCHARACTERISTICQUADRANT";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CharacteristicQuadrant>>();
        }

        /// <summary>
        /// Keyword in mixed case; LoadFile calls it last, after the layers are prepared, passing
        /// its wasPdf flag.
        /// </summary>
        public void OptimizationImportFixes(bool wasPdf)
        {
            _logger.Trace("OptimizationImportFixes()");
            var command = "ImportFixes";
            command += " " + wasPdf.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Same keyword as the macro handled in ExecuteMacros; here the flag goes through
        /// ToCadString, while there "yes" or "no" is appended.
        /// </summary>
        public void OptimizationReplaceRgbWithPaletteColor(bool wasPdf)
        {
            _logger.Trace("OptimizationReplaceRgbWithPaletteColor()");
            var command = "REPLACERGBWITHPALETTECOLOR";
            command += " " + wasPdf.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Filter, names and verify flag are sent in that order.
        /// </summary>
        public void OptimizationPurge(string filter, string names, bool verify)
        {
            _logger.Trace("OptimizationPurge()");
            var command = "PURGE";
            command += " " + filter.ToCadString();
            command += " " + names.ToCadString();
            command += " " + verify.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Reply parsed into ParamsModelExtent.
        /// </summary>
        public ParamsModelExtent ViewerModelExtents()
        {
            _logger.Trace("ViewerModelExtents()");
            var command = "MODELEXTENTS";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ParamsModelExtent>();
        }

        /// <summary>
        /// Start point is sent before end point; the synced variant below inserts the database
        /// pointer first.
        /// </summary>
        public void ViewerDolly(Point3D startPoint, Point3D endPoint)
        {
            _logger.Trace("ViewerDolly()");
            var command = "DOLLY";
            command += " " + startPoint.ToCadString();
            command += " " + endPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerDollySyncedDocument(IntPtr database, Point3D startPoint, Point3D endPoint)
        {
            _logger.Trace("ViewerDollySyncedDocument()");
            var command = "DOLLYSYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + startPoint.ToCadString();
            command += " " + endPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Sends only the start point; the synced variant sends only the database pointer.
        /// </summary>
        public void ViewerOrbit3d(Point3D startPoint)
        {
            _logger.Trace("ViewerOrbit3d()");
            var command = "ORBIT3D";
            command += " " + startPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerOrbit3dSyncedDocument(IntPtr database)
        {
            _logger.Trace("ViewerOrbit3dSyncedDocument()");
            var command = "ORBIT3DSYNCEDDOCUMENT";
            command += " " + database.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Bare keyword with no arguments.
        /// </summary>
        public void ViewerRegen()
        {
            _logger.Trace("ViewerRegen()");
            var command = "REGEN";

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerRegenSyncedDocument(IntPtr database)
        {
            _logger.Trace("ViewerRegenSyncedDocument()");
            var command = "REGENSYNCEDDOCUMENT";
            command += " " + database.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The angle is an int formatted by ToCadString.
        /// </summary>
        public void ViewerRotate(int angle)
        {
            _logger.Trace("ViewerRotate()");
            var command = "ROTATE";
            command += " " + angle.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerRotateSyncedDocument(IntPtr database, int angle)
        {
            _logger.Trace("ViewerRotateSyncedDocument()");
            var command = "ROTATESYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + angle.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// ZOOM and ZOOMFACTOR below each take one double formatted by ToCadString under different
        /// keywords.
        /// </summary>
        public void ViewerZoom(double factor)
        {
            _logger.Trace("ViewerZoom()");
            var command = "ZOOM";
            command += " " + factor.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Start and end points are sent in that order.
        /// </summary>
        public void ViewerZoomDynamic(Point3D startPoint, Point3D endPoint)
        {
            _logger.Trace("ViewerZoomDynamic()");
            var command = "ZOOMDYNAMIC";
            command += " " + startPoint.ToCadString();
            command += " " + endPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerZoomDynamicSyncedDocument(IntPtr database, Point3D startPoint, Point3D endPoint)
        {
            _logger.Trace("ViewerZoomDynamicSyncedDocument()");
            var command = "ZOOMDYNAMICSYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + startPoint.ToCadString();
            command += " " + endPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Bare keyword; the synced variant adds only the database pointer.
        /// </summary>
        public void ViewerZoomExtents()
        {
            _logger.Trace("ViewerZoomExtents()");
            var command = "ZOOMEXTENTS";

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerZoomExtentsSyncedDocument(IntPtr database)
        {
            _logger.Trace("ViewerZoomExtentsSyncedDocument()");
            var command = "ZOOMEXTENTSSYNCEDDOCUMENT";
            command += " " + database.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerZoomFactor(double factor)
        {
            _logger.Trace("ViewerZoomFactor()");
            var command = "ZOOMFACTOR";
            command += " " + factor.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerZoomFactorSyncedDocument(IntPtr database, double factor)
        {
            _logger.Trace("ViewerZoomFactorSyncedDocument()");
            var command = "ZOOMFACTORSYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + factor.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Factor is sent before the point.
        /// </summary>
        public void ViewerZoomFactorToPoint(double factor, Point3D pt)
        {
            _logger.Trace("ViewerZoomFactorToPoint()");
            var command = "ZOOMFACTORTOPOINT";
            command += " " + factor.ToCadString();
            command += " " + pt.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerZoomFactorToPointSyncedDocument(IntPtr database, double factor, Point3D pt)
        {
            _logger.Trace("ViewerZoomFactorToPointSyncedDocument()");
            var command = "ZOOMFACTORTOPOINTSYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + factor.ToCadString();
            command += " " + pt.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The view name is formatted as one argument.
        /// </summary>
        public void ViewerZoomNamedView(string viewName)
        {
            _logger.Trace("ViewerZoomNamedView()");
            var command = "ZOOMNAMEDVIEW";
            command += " " + viewName.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The view string is followed by the render mode as an int.
        /// </summary>
        public void ViewerZoomCustomView(string view, int renderMode)
        {
            _logger.Trace("ViewerZoomCustomView()");
            var command = "ZOOMCUSTOMVIEW";
            command += " " + view.ToCadString();
            command += " " + renderMode.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// First and second corner points are sent in that order.
        /// </summary>
        public void ViewerZoomWindow(Point3D firstPoint, Point3D secondPoint)
        {
            _logger.Trace("ViewerZoomWindow()");
            var command = "ZOOMWINDOW";
            command += " " + firstPoint.ToCadString();
            command += " " + secondPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void ViewerZoomWindowSyncedDocument(IntPtr database, Point3D firstPoint, Point3D secondPoint)
        {
            _logger.Trace("ViewerZoomWindowSyncedDocument()");
            var command = "ZOOMWINDOWSYNCEDDOCUMENT";
            command += " " + database.ToCadString();
            command += " " + firstPoint.ToCadString();
            command += " " + secondPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The reply is parsed into a Point3D.
        /// </summary>
        public Point3D ViewerGetActiveViewPosition()
        {
            _logger.Trace("ViewerGetActiveViewPosition()");
            var command = "VIEWERGETACTIVEVIEWPOSITION";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<Point3D>();
        }

        /// <summary>
        /// Same shape as CharacteristicSelect but under the general select keyword; the overload
        /// below takes a string as the last argument instead of a point.
        /// </summary>
        public ICollection<CadSelectedItem> SelectionSelect(SelectFunctionEnum function, SelectOptionFlags options, string name,
            Point3D position)
        {
            _logger.Trace("SelectionSelect()");
            var command = "SELECT";
            command += " " + function.ToCadString();
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();
            command += " " + position.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        public ICollection<CadSelectedItem> SelectionSelect(SelectFunctionEnum function, SelectOptionFlags options, string name,
            string param)
        {
            _logger.Trace("SelectionSelect()");
            var command = "SELECT";
            command += " " + function.ToCadString();
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();
            command += " " + param.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// Flags come before the name in this and the following selection wrappers that take no
        /// function enum.
        /// </summary>
        public ICollection<CadSelectedItem> SelectionSelectAllVisibleEntities(SelectOptionFlags options, string name)
        {
            _logger.Trace("SelectionSelectAllVisibleEntities()");
            var command = "SELECTIONSELECTALLVISIBLEENTITIES";
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// The handle is formatted with ToCadString here, unlike GetCadCharacteristic and
        /// GetCadStamp, which append the handle as is.
        /// </summary>
        public ICollection<CadSelectedItem> SelectionSelectByHandle(SelectOptionFlags options, string name, string handle)
        {
            _logger.Trace("SelectionSelectByHandle()");
            var command = "SELECTIONSELECTBYHANDLE";
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();
            command += " " + handle.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        public ICollection<CadSelectedItem> SelectionSelectLastVisibleEntity(SelectOptionFlags options, string name)
        {
            _logger.Trace("SelectionSelectLastVisibleEntity()");
            var command = "SELECTIONSELECTLASTVISIBLEENTITY";
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        public ICollection<CadSelectedItem> SelectionSelectPrevious(SelectOptionFlags options, string name)
        {
            _logger.Trace("SelectionSelectPrevious()");
            var command = "SELECTIONSELECTPREVIOUS";
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// Same four arguments as SelectionSelect with its own keyword; the reply is parsed into
        /// selected items.
        /// </summary>
        public ICollection<CadSelectedItem> SelectionSelectVisual(SelectFunctionEnum function, SelectOptionFlags options,
            string name, Point3D position)
        {
            _logger.Trace("SelectionSelectVisual()");
            var command = "SELECTIONSELECTVISUAL";
            command += " " + function.ToCadString();
            command += " " + options.ToCadString();
            command += " " + name.ToCadString();
            command += " " + position.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadSelectedItem>>();
        }

        /// <summary>
        /// Seven values in parameter order: name, three points, width, height and the perspective
        /// flag.
        /// </summary>
        public void NamedViewCreate(string name, Point3D position, Point3D target, Point3D upVector, double width, double height,
            bool isPerspective)
        {
            _logger.Trace("NamedViewCreate()");
            var command = "CREATENAMEDVIEW";
            command += " " + name.ToCadString();
            command += " " + position.ToCadString();
            command += " " + target.ToCadString();
            command += " " + upVector.ToCadString();
            command += " " + width.ToCadString();
            command += " " + height.ToCadString();
            command += " " + isPerspective.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// SyncStampTemplatesDbToDwg calls this on every run with the fixed style name and font
        /// file.
        /// </summary>
        public void TextStyleCreate(string name, string fontName)
        {
            _logger.Trace("TextStyleCreate()");
            var command = "CREATETEXTSTYLE";
            command += " " + name.ToCadString();
            command += " " + fontName.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// LoadFile calls this with "Auto" and an empty value when automatic explode is enabled.
        /// </summary>
        public void EditorExplode(string handleOrKeyword, string value)
        {
            _logger.Trace("EditorExplode()");
            var command = "SYRETIA_EXPLODE";
            command += " " + handleOrKeyword.ToCadString();
            command += " " + value.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Filter flags and the two int coordinates are sent in that order; the reply text is
        /// returned unparsed.
        /// </summary>
        public string EditorHitTest(HitTestFlags filter, int x, int y)
        {
            _logger.Trace("EditorHitTest()");
            var command = "HITTEST";
            command += " " + filter.ToCadString();
            command += " " + x.ToCadString();
            command += " " + y.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// Two int coordinates; the reply is only checked for an error.
        /// </summary>
        public void EditorGripEdit(int x, int y)
        {
            _logger.Trace("EditorGripEdit()");
            var command = "GRIPEDIT";
            command += " " + x.ToCadString();
            command += " " + y.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void EditorHighlightAtPosition(int x, int y)
        {
            _logger.Trace("EditorHighlightAtPosition()");
            var command = "HIGHLIGHTATPOSITION";
            command += " " + x.ToCadString();
            command += " " + y.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Reply parsed into element infos; the AsOne variant below uses its own keyword with the
        /// same name argument.
        /// </summary>
        public ICollection<CadElementInfo> TextParserAnalyzeSelection(string name)
        {
            _logger.Trace("TextParserAnalyzeSelection()");
            var command = "ANALYZESELECTION";
            command += " " + name.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadElementInfo>>();
        }

        public ICollection<CadElementInfo> TextParserAnalyzeSelectionAsOne(string name)
        {
            _logger.Trace("TextParserAnalyzeSelectionAsOne()");
            var command = "ANALYZESELECTIONASONE";
            command += " " + name.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<CadElementInfo>>();
        }

        /// <summary>
        /// The database pointer comes first, then the flag; the reply is parsed into found
        /// characteristics.
        /// </summary>
        public ICollection<RefoundCharacteristic> CompareFindEqualCharacterisitics(IntPtr database, bool compareActualView)
        {
            _logger.Trace("CompareFindEqualCharacterisitics()");
            var command = "FINDEQUALCHARACTERISTICS";
            command += " " + database.ToCadString();
            command += " " + compareActualView.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<RefoundCharacteristic>>();
        }

        /// <summary>
        /// The parameter object is formatted by ToCadString; the reply is parsed as a string
        /// collection.
        /// </summary>
        public ICollection<string> CompareIcpRepairSubstituteReferencedCadElements(ParamsRepairIcpInput json)
        {
            _logger.Trace("CompareIcpRepairSubstituteReferencedCadElements()");
            var command = "ICPREPAIRSUBSTITUTEREFERENCEDCADELEMENTS";
            command += " " + json.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<string>>();
        }

        /// <summary>
        /// Bare keyword; the reply is parsed as a collection of doubles.
        /// </summary>
        public ICollection<double> CompareIsOldStyleRasterImport()
        {
            _logger.Trace("CompareIsOldStyleRasterImport()");
            var command = "ISOLDSTYLERASTERIMPORT";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<double>>();
        }

        /// <summary>
        /// Bare engine commands. StartTransaction, EndTransaction and AbortTransaction wrap them
        /// with the per-instance semaphore, so calling these directly bypasses it.
        /// </summary>
        public void TransactionStart()
        {
            _logger.Trace("TransactionStart()");
            var command = "TRANSACTIONSTART";

            CheckResult(ExecuteCommand(command));
        }

        public void TransactionEnd()
        {
            _logger.Trace("TransactionEnd()");
            var command = "TRANSACTIONEND";

            CheckResult(ExecuteCommand(command));
        }

        public void TransactionAbort()
        {
            _logger.Trace("TransactionAbort()");
            var command = "TRANSACTIONABORT";

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The string collection is formatted by ToCadString and appended after the keyword.
        /// </summary>
        public void CustomerZfBlockSearchAndExplode(ICollection<string> json)
        {
            _logger.Trace("CustomerZfBlockSearchAndExplode()");
            var command = "CUSTOMERZF_BLOCKSEARCHANDEXPLODE";
            command += " " + json.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Two corner points in order; the column-line variant takes a parameter object instead.
        /// </summary>
        public void DrawingBorderDefine(Point3D firstPoint, Point3D secondPoint)
        {
            _logger.Trace("DrawingBorderDefine()");
            var command = "DEFINEDRAWINGBORDER";
            command += " " + firstPoint.ToCadString();
            command += " " + secondPoint.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        public void DrawingBorderDefineColumnLines(ParamsDrawingBorder json)
        {
            _logger.Trace("DrawingBorderDefineColumnLines()");
            var command = "DEFINEDRAWINGBORDERCOLUMNLINES";
            command += " " + json.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The reply is parsed into ParamsDrawingBorder.
        /// </summary>
        public ParamsDrawingBorder DrawingBorderGetDrawingBorder()
        {
            _logger.Trace("DrawingBorderGetDrawingBorder()");
            var command = "GETDRAWINGBORDER";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ParamsDrawingBorder>();
        }

        /// <summary>
        /// The annotation collection is formatted by ToCadString; the reply is parsed as a list of
        /// strings in the engine's order.
        /// </summary>
        public List<string> AnnotationSort(ICollection<DocumentAnnotation> handles)
        {
            _logger.Trace("AnnotationSort()");
            var command = "SORTANNOTATIONS";
            command += " " + handles.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<List<string>>();
        }

        /// <summary>
        /// Start position before the handle collection; the reply is parsed into annotation hits,
        /// as in AnnotationHit below.
        /// </summary>
        public ICollection<AnnotationHit> AnnotationDrag(Point3D startPosition, ICollection<string> handles)
        {
            _logger.Trace("AnnotationDrag()");
            var command = "DRAGANNOTATION";
            command += " " + startPosition.ToCadString();
            command += " " + handles.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<AnnotationHit>>();
        }

        public ICollection<AnnotationHit> AnnotationHit(Point3D position, ICollection<string> handles)
        {
            _logger.Trace("AnnotationHit()");
            var command = "SELECTANNOTATION";
            command += " " + position.ToCadString();
            command += " " + handles.ToCadString();

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<AnnotationHit>>();
        }

        /// <summary>
        /// The annotation collection is formatted by ToCadString; the reply is only checked for an
        /// error.
        /// </summary>
        public void AnnotationHighlight(ICollection<DocumentAnnotation> annotations)
        {
            _logger.Trace("AnnotationHighlight()");
            var command = "HIGHLIGHTANNOTATION";
            command += " " + annotations.ToCadString();

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Every handler below first drops the event when the instance is disposed (_project null)
        /// or not fully loaded, so events during Open or LoadFile never touch the drawing. This one
        /// resyncs only the stamps of the characteristics listed in the event.
        /// </summary>
        public void OnEventHandler(CharacteristicsUpdatedTagsEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampStyleToMatchDb(e.Characteristics.ToArray());
        }

        /// <summary>
        /// No filter is passed, so every stamp referenced in this version is resynced.
        /// </summary>
        public void OnEventHandler(CharacteristicTagsUpdatedEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampStyleToMatchDb();
        }

        /// <summary>
        /// The filter holds the single characteristic from the event.
        /// </summary>
        public void OnEventHandler(CharacteristicUpdatedSpecialCategoryEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampStyleToMatchDb(e.Characteristic);
        }

        public void OnEventHandler(MergeFinishedEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            if (_documentVersion.Id != e.TargetDocumentVersion.Id)
            {
                return;
            }

            // only sync changed transferred characteristics
            SyncStampStyleToMatchDb(new Characteristic { Id = e.TargetCharacteristic.Id });
        }

        /// <summary>
        /// Resyncs the stamps of the renumbered characteristics listed in the event.
        /// </summary>
        public void OnEventHandler(CharacteristicNumberUpdatedEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampStyleToMatchDb(e.Characteristics.ToArray());
        }

        /// <summary>
        /// Template events resync templates first and stamps second, since the stamp sync needs
        /// each template's reference row for this version, which the template sync adds.
        /// </summary>
        public void OnEventHandler(StampTemplatesUpdateEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampTemplatesDbToDwg();
            SyncStampStyleToMatchDb();
        }

        /// <summary>
        /// Same two-step resync as the plural template event.
        /// </summary>
        public void OnEventHandler(StampTemplateUpdatedEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampTemplatesDbToDwg();
            SyncStampStyleToMatchDb();
        }

        /// <summary>
        /// No filter is passed, so every stamp of this version is resynced.
        /// </summary>
        public void OnEventHandler(StampUpdatedEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampStyleToMatchDb();
        }

        /// <summary>
        /// Only the stamps of the transferred characteristics are resynced.
        /// </summary>
        public void OnEventHandler(TransferFinishedEvent e)
        {
            if (_project == null)
            {
                return;
            }

            if (!LoadingFinished)
            {
                return;
            }

            SyncStampStyleToMatchDb(e.Characteristics.ToArray());
        }

        /// <summary>
        /// Draws the added annotations of this version and keeps the handle each gets with it in the
        /// database, so later changes find it.
        /// </summary>
        public void OnEventHandler(AnnotationsAddedEvent e)
        {
            // Same guard as the handlers above, written as one condition.
            if (_project == null || !LoadingFinished)
            {
                return;
            }

            // The event may carry annotations of several versions; only those of this version are
            // drawn.
            var annotations = e.Annotations.Where(a => a.DocumentVersionId == _documentVersion.Id).ToList();
            if (!annotations.Any())
            {
                return;
            }

            // Pairing is by index: the i-th hit's handle goes to the i-th annotation. If the
            // counts differ, the loop stops at the shorter one and the extra annotations keep no
            // handle.
            var hits = CreateDocumentAnnotations(annotations).ToList();
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                for (var i = 0; i < annotations.Count && i < hits.Count; i++)
                {
                    // The event's own objects get the handle too, so they carry it after this
                    // handler, not only the database rows.
                    annotations[i].Handle = hits[i].Handle;
                    var id = annotations[i].Id;
                    // Looked up by Id in a fresh context; a row missing from the database is
                    // skipped while the event object keeps its handle.
                    var dbAnnotation = context.DocumentAnnotations.FirstOrDefault(a => a.Id == id);
                    if (dbAnnotation != null)
                    {
                        dbAnnotation.Handle = hits[i].Handle;
                    }
                }

                // One save for all handles of the event.
                context.SaveChanges();
            });
        }

        public void OnEventHandler(AnnotationsModifiedEvent e)
        {
            if (_project == null || !LoadingFinished)
            {
                return;
            }

            // Annotations without a handle have no drawing entity to address, so only those with
            // one are sent; the reply of the modify command is not used.
            var annotations = e.ModifiedAnnotations.Where(a => a.DocumentVersionId == _documentVersion.Id && !string.IsNullOrEmpty(a.Handle)).ToList();
            if (annotations.Any())
            {
                ModifyDocumentAnnotations(annotations);
            }
        }

        public void OnEventHandler(AnnotationsDeletedEvent e)
        {
            if (_project == null || !LoadingFinished)
            {
                return;
            }

            // Same handle filter as for modifications; annotations never drawn in this version are
            // not sent for deletion.
            var annotations = e.Annotations.Where(a => a.DocumentVersionId == _documentVersion.Id && !string.IsNullOrEmpty(a.Handle)).ToList();
            if (annotations.Any())
            {
                DeleteAnnotations(annotations);
            }
        }

        /// <summary>
        /// Makes the drawing's stamp templates match the database: matched templates get the
        /// database values, missing ones are created, and drawing templates without a database row
        /// are deleted. Example: database has A and B, drawing has A and C, so A is modified, B
        /// created and C deleted.
        /// </summary>
        public void SyncStampTemplatesDbToDwg()
        {
            _logger.Trace("SyncStampTemplatesDbToDwg");
            // Blocks every other instance's template sync until this one finishes, because the
            // lock is static.
            LockSync.Wait();
            try
            {
                // Engine commands and database reads run inside one database operation, so
                // reference rows added while creating templates are saved by the same context
                // below.
                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    // update textstyle
                    TextStyleCreate(TextStyleName, Font);

                    // now use db
                    var hasChanged = false;
                    // The includes load the reference rows and localized names that the reference
                    // check and ModifyProperties need; ToList reads all templates at once.
                    var stampTemplates = context.StampTemplates
                        .Include(r => r.ReferencedCadStampTemplates)
                        .Include(r => r.LocalizedProperties).ToList();
                    // Matched entries are removed from this list as the loop runs, so whatever
                    // remains at the end are drawing templates with no database row.
                    var dwgTemplates = GetCadStampTemplates();
                    var modifyDwgTemplates = new Collection<CadStampTemplate>();

                    // update dwg templates
                    foreach (var stampTemplate in stampTemplates)
                    {
                        if (stampTemplate == null)
                        {
                            continue;
                        }

                        // Matching compares the drawing template's Guid with the database Id;
                        // AddTemplateToDwgDocument sets that Guid, so new templates match on the
                        // next sync.
                        var existingStampTemplate = dwgTemplates.FirstOrDefault(d => d.Guid == stampTemplate.Id);
                        if (existingStampTemplate != null)
                        {
                            modifyDwgTemplates.Add(ModifyProperties(stampTemplate, existingStampTemplate));
                            dwgTemplates.Remove(existingStampTemplate);
                            // A reference row is added only when this version has none with the
                            // same handle, so repeated syncs do not create duplicates.
                            if (stampTemplate.ReferencedCadStampTemplates.FirstOrDefault(rct =>
                                    rct.Handle == existingStampTemplate.Handle &&
                                    rct.VersionId == _documentVersion.Id) == null)
                            {
                                var entry = new ReferencedCadStampTemplate
                                {
                                    Handle = existingStampTemplate.Handle,
                                    VersionId = _documentVersion.Id
                                };

                                stampTemplate.ReferencedCadStampTemplates.Add(entry);
                                hasChanged = true;
                            }
                        }
                        else
                        {
                            // Marked changed because AddTemplateToDwgDocument adds a reference row
                            // to the tracked template.
                            hasChanged = true;
                            // add missing templates to dwg
                            AddTemplateToDwgDocument(stampTemplate);
                        }
                    }

                    // All matched templates go out in one batch, and the command is sent even when
                    // the batch is empty.
                    ModifyCadStampTemplates(modifyDwgTemplates);

                    if (dwgTemplates.Count >= 1)
                    {
                        // Handles, not Guids, are sent. These are the drawing templates with no
                        // matching database row.
                        var orphanTemplateHandles = dwgTemplates.Select(c => c.Handle).ToList();
                        DeleteCharacteristicStampTemplates(orphanTemplateHandles);
                    }

                    // Runs that changed nothing skip the database write; the drawing updates above
                    // were sent regardless.
                    if (hasChanged)
                    {
                        context.SaveChanges();
                    }
                });
            }
            finally
            {
                LockSync.Release();
            }
        }

        /// <summary>
        /// Copies the database template's name and style onto the drawing template and returns that
        /// same object. A null target returns null; a null source returns the target unchanged. The
        /// name is null when there are no localized properties, and the text style is always set to
        /// the fixed style, whatever the database holds.
        /// </summary>
        private CadStampTemplate ModifyProperties(StampTemplate source, CadStampTemplate target)
        {
            _logger.Trace("ModifyProperties");
            if (target == null)
            {
                return null;
            }

            if (source == null)
            {
                return target;
            }

            target.Name = source.GetLocalizedProperties()?.Name;
            target.Style.Color = source.Color;
            target.Style.DefaultPosition = source.DefaultPosition;
            target.Style.DistanceToText = source.DistanceToText;
            target.Style.ConnectionLineThickness = source.ConnectionLineThickness;
            target.Style.FillStamp = source.FillStamp;
            target.Style.Form = source.Form;
                target.Style.MinDistanceForConnectionLine = source.MinDistanceForConnectionLine;
                target.Style.Radius = source.Radius;
            target.Style.TextStyleName = TextStyleName;

            return target;
        }

        /// <summary>
        /// Creates a drawing template from a database template and records the returned handle as a
        /// reference row for this version. The row is only added to the tracked entity; the
        /// caller's SaveChanges stores it.
        /// </summary>
        private void AddTemplateToDwgDocument(StampTemplate template)
        {
            _logger.Trace("AddTemplateToDwgDocument");
            if (template == null)
            {
                return;
            }

            // A fresh StampStyle is attached so ModifyProperties has a style object to write into.
            var cadTemplate = new CadStampTemplate { Style = new StampStyle() };
            var modifiedTemplate = ModifyProperties(template, cadTemplate);
            // The Guid ties this drawing template to its database row for the next sync's match.
            modifiedTemplate.Guid = template.Id;

            // The engine's raw reply is used as the template handle.
            var templateHandle = CreateCadStampTemplate(modifiedTemplate);
            var referenceEntry = new ReferencedCadStampTemplate { Handle = templateHandle, VersionId = this._documentVersion.Id };
            template.ReferencedCadStampTemplates.Add(referenceEntry);
        }

        /// <summary>
        /// Rewrites stamp text and style from the database. With no arguments every stamp
        /// referenced in this version is updated; with arguments only stamps whose characteristic
        /// Id is listed. Each stamp gets its highest-priority tag and its template handle for this
        /// version, and all changes go out in one batch.
        /// </summary>
        public void SyncStampStyleToMatchDb(params Characteristic[] filter)
        {
            _logger.Trace("SyncStampStyleToMatchDb");
            // Only Ids are used, so callers may pass Characteristic objects with just Id set.
            // Example: Ids 5 and 7 restrict the update to stamps of those two characteristics.
            var filterCharIds = filter.Select(x => x.Id).ToList();
            var referencesStampData = _databaseContextProxy.ExecuteDbFunc(context =>
            {
                return context?.ReferencedCadStamps
                    .Where(r => r.Version == _documentVersion)
                    .Where(r => filterCharIds == null || !filterCharIds.Any() ||
                                filterCharIds.Contains(r.Stamp.Characteristic.Id))
                    .Include(r => r.Stamp)
                    .ThenInclude(s => s.StampTemplate)
                    .ThenInclude(s => s.ReferencedCadStampTemplates)
                    .Include(r => r.Stamp)
                    .ThenInclude(r => r.Characteristic)
                    .ThenInclude(r => r.TaggedCharacteristics)
                    .ThenInclude(r => r.CharacteristicTag)
                    .ToList();

            });

            // Tags are read in a second database call and matched in memory by Id.
            var characteristicTags =
                _databaseContextProxy.ExecuteDbFunc(context => context.CharacteristicTags.ToList());

            var modifyStampDatas = new List<CadStamp>();
            foreach (var stamp in referencesStampData)
            {
                // Highest priority wins: tags with priorities 1 and 3 give the one with 3.
                // OrderByDescending puts null priorities and unmatched tags last, and a
                // characteristic without tags yields null, which UpdateCadStamp treats as
                // untagged.
                var characteristicTag = stamp.Stamp.Characteristic.TaggedCharacteristics
                    .Select(t => characteristicTags.SingleOrDefault(tag => tag.Id.Equals(t.CharacteristicTagId)))
                    .OrderByDescending(f => f?.Priority)
                    .FirstOrDefault();
                // First throws InvalidOperationException when the template has no reference row
                // for this version, which is why the template sync runs before this method.
                var stampTemplate =
                    stamp.Stamp.StampTemplate.ReferencedCadStampTemplates.First(r =>
                        r.VersionId == _documentVersion.Id);

                var data = UpdateCadStamp(stamp, stampTemplate, characteristicTag);
                if (data != null)
                {
                    modifyStampDatas.Add(data);
                }
            }

            // With no referenced stamps nothing is sent.
            if (modifyStampDatas.Any())
            {
                ModifyCadStamps(modifyStampDatas);
            }
        }

        /// <summary>
        /// Builds the change set for one stamp. The caption is the stored text, or else the
        /// characteristic's stamp number built with the minimum-digits setting. A tag with a colour
        /// overrides the colour and clears the Color and Measuring template flags; a tag without
        /// colour adds those flags back; no tag sets the template flags to StampData.
        /// </summary>
        private CadStamp UpdateCadStamp(ReferencedCadStamp stamp, ReferencedCadStampTemplate template,
            CharacteristicTag tag)
        {
            _logger.Trace("UpdateCadStamp");
            var text = stamp.Stamp?.Text ?? string.Empty;
            if (string.IsNullOrWhiteSpace(text))
            {
                text = stamp.Stamp?.Characteristic?.StampNumberFull(
                           (int)_settingsManager.Settings.MinimumStampNumberDigits) ?? string.Empty;
                // Only a non-empty generated number is written back through the stamp logic, so a
                // characteristic without number leaves an empty caption and the stored text
                // untouched.
                if (!string.IsNullOrWhiteSpace(text) && stamp.Stamp != null)
                {
                    stamp.Stamp.Text = text;
                    _stampLogic.UpdateText(stamp.Stamp);
                }

            }

            // The stamp keeps its own handle and is pointed at the template handle for this
            // version.
            var cadStamp = new CadStamp
            {
                Handle = stamp.Handle, TemplateHandle = template.Handle, Caption = text
            };

            if (tag != null)
            {
                if (tag.Color.HasValue)
                {
                    cadStamp.Style = new StampStyle { Color = tag.Color.Value };
                    cadStamp.ClearTemplateBitFlags = UseTemplateBitFlags.Color | UseTemplateBitFlags.Measuring;
                }
                else
                {
                    cadStamp.AddTemplateBitFlags = UseTemplateBitFlags.Color | UseTemplateBitFlags.Measuring;
                }
            }
            else
            {
                cadStamp.TemplateBitFlags = UseTemplateBitFlags.StampData;
            }

            return cadStamp;
        }

        /// <summary>
        /// The JSON wrappers below serialize their argument and append it after the keyword and one
        /// space, without ToCadString. Each keyword has a collection form and a single-object form;
        /// this one returns the reply parsed as strings.
        /// </summary>
        public ICollection<string> CreateCadCharacteristics(ICollection<CadCharacteristic> collection)
        {
            _logger.Trace("CreateCadCharacteristic()");
            var data = collection.GetJsonFromCollection();
            var command = "CHARACTERISTICCREATEFROMJSON " + data;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetCollectionFromJson<string>();
        }

        /// <summary>
        /// Single-object form: the reply text is returned without parsing.
        /// </summary>
        public string CreateCadCharacteristic(CadCharacteristic data)
        {
            _logger.Trace("CreateCadCharacteristic()");
            var cmdData = data.GetJsonFromObject();
            var command = "CHARACTERISTICCREATEFROMJSON " + cmdData;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// The handle collection is serialized to JSON and sent under the delete keyword.
        /// </summary>
        public void DeleteCharacteristics(ICollection<string> collection)
        {
            _logger.Trace("DeleteCharacteristics()");
            var data = collection.GetJsonFromCollection();
            var command = "CHARACTERISTICDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The string argument is itself serialized with GetJsonFromObject rather than appended
        /// raw; the other single-string JSON wrappers do the same.
        /// </summary>
        public void DeleteCharacteristic(string data)
        {
            _logger.Trace("DeleteCharacteristic()");
            var cmdData = data.GetJsonFromObject();
            var command = "CHARACTERISTICDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Both modify forms send the same keyword; only the JSON shape differs.
        /// </summary>
        public void ModifyCadCharacteristics(ICollection<CadCharacteristic> collection)
        {
            _logger.Trace("ModifyCadCharacteristics()");
            var data = collection.GetJsonFromCollection();
            var command = "CHARACTERISTICMODIFYFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void ModifyCadCharacteristic(CadCharacteristic data)
        {
            _logger.Trace("ModifyCadCharacteristic()");
            var cmdData = data.GetJsonFromObject();
            var command = "CHARACTERISTICMODIFYFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// "ALL" asks for every characteristic; the reply is parsed as a collection.
        /// </summary>
        public ICollection<CadCharacteristic> GetCadCharacteristics()
        {
            _logger.Trace("GetCadCharacteristics()");
            var command = "CHARACTERISTICTOJSON ALL";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetCollectionFromJson<CadCharacteristic>();
        }

        /// <summary>
        /// The handle is appended as is, with neither ToCadString nor JSON serialization.
        /// </summary>
        public CadCharacteristic GetCadCharacteristic(string handle)
        {
            _logger.Trace("GetCadCharacteristic()");
            var command = "CHARACTERISTICTOJSON " + handle;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<CadCharacteristic>();
        }

        /// <summary>
        /// Collection form of the undelete under the JSON keyword.
        /// </summary>
        public void UnDeleteCharacteristics(ICollection<string> collection)
        {
            _logger.Trace("UnDeleteCharacteristics()");
            var data = collection.GetJsonFromCollection();
            var command = "CHARACTERISTICUNDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void UnDeleteCharacteristic(string data)
        {
            _logger.Trace("UnDeleteCharacteristic()");
            var cmdData = data.GetJsonFromObject();
            var command = "CHARACTERISTICUNDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Returns the reply parsed as strings, one entry per created stamp as the engine reports
        /// them.
        /// </summary>
        public ICollection<string> CreateCadStamps(ICollection<CadStamp> collection)
        {
            _logger.Trace("CreateCadStamp()");
            var data = collection.GetJsonFromCollection();
            var command = "STAMPCREATEFROMJSON " + data;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetCollectionFromJson<string>();
        }

        public string CreateCadStamp(CadStamp data)
        {
            _logger.Trace("CreateCadStamp()");
            var cmdData = data.GetJsonFromObject();
            var command = "STAMPCREATEFROMJSON " + cmdData;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// The handle collection is serialized and sent under the stamp delete keyword.
        /// </summary>
        public void DeleteCharacteristicStamps(ICollection<string> collection)
        {
            _logger.Trace("DeleteCharacteristicStamps()");
            var data = collection.GetJsonFromCollection();
            var command = "STAMPDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void DeleteCharacteristicStamp(string data)
        {
            _logger.Trace("DeleteCharacteristicStamp()");
            var cmdData = data.GetJsonFromObject();
            var command = "STAMPDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Used by SetStampsVisibility and SyncStampStyleToMatchDb to send their batches.
        /// </summary>
        public void ModifyCadStamps(ICollection<CadStamp> collection)
        {
            _logger.Trace("ModifyCadStamps()");
            var data = collection.GetJsonFromCollection();
            var command = "STAMPMODIFYSFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void ModifyCadStamp(CadStamp data)
        {
            _logger.Trace("ModifyCadStamp()");
            var cmdData = data.GetJsonFromObject();
            var command = "STAMPMODIFYSFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// "ALL" asks for every stamp; GetCadStamp below appends a single handle as is.
        /// </summary>
        public ICollection<CadStamp> GetCadStamps()
        {
            _logger.Trace("GetCadStamps()");
            var command = "STAMPTOJSON ALL";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetCollectionFromJson<CadStamp>();
        }

        public CadStamp GetCadStamp(string handle)
        {
            _logger.Trace("GetCadStamp()");
            var command = "STAMPTOJSON " + handle;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<CadStamp>();
        }

        /// <summary>
        /// Collection form of the stamp undelete under the JSON keyword.
        /// </summary>
        public void UnDeleteCharacteristicStamps(ICollection<string> collection)
        {
            _logger.Trace("UnDeleteCharacteristicStamps()");
            var data = collection.GetJsonFromCollection();
            var command = "STAMPUNDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void UnDeleteCharacteristicStamp(string data)
        {
            _logger.Trace("UnDeleteCharacteristicStamp()");
            var cmdData = data.GetJsonFromObject();
            var command = "STAMPUNDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// AddTemplateToDwgDocument stores the raw reply of this command as the new template's
        /// handle.
        /// </summary>
        public string CreateCadStampTemplate(CadStampTemplate data)
        {
            _logger.Trace("CreateCadStampTemplate()");
            var cmdData = data.GetJsonFromObject();
            var command = "TEMPLATECREATEFROMJSON " + cmdData;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult;
        }

        /// <summary>
        /// SyncStampTemplatesDbToDwg passes the handles of orphan drawing templates here.
        /// </summary>
        public void DeleteCharacteristicStampTemplates(ICollection<string> collection)
        {
            _logger.Trace("DeleteCharacteristicStampTemplates()");
            var data = collection.GetJsonFromCollection();
            var command = "TEMPLATEDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void DeleteCharacteristicStampTemplate(string data)
        {
            _logger.Trace("DeleteCharacteristicStampTemplate()");
            var cmdData = data.GetJsonFromObject();
            var command = "TEMPLATEDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// SyncStampTemplatesDbToDwg sends all matched templates through this in one call.
        /// </summary>
        public void ModifyCadStampTemplates(ICollection<CadStampTemplate> collection)
        {
            _logger.Trace("ModifyCadStampTemplates()");
            var data = collection.GetJsonFromCollection();
            var command = "TEMPLATEMODIFYFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void ModifyCadStampTemplate(CadStampTemplate data)
        {
            _logger.Trace("ModifyCadStampTemplate()");
            var cmdData = data.GetJsonFromObject();
            var command = "TEMPLATEMODIFYFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The sync uses the returned collection as a mutable working list and removes matched
        /// entries from it.
        /// </summary>
        public ICollection<CadStampTemplate> GetCadStampTemplates()
        {
            _logger.Trace("GetCadStampTemplates()");
            var command = "TEMPLATETOJSON ALL";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetCollectionFromJson<CadStampTemplate>();
        }

        public CadStampTemplate GetCadStampTemplate(string handle)
        {
            _logger.Trace("GetCadStampTemplate()");
            var command = "TEMPLATETOJSON " + handle;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<CadStampTemplate>();
        }

        /// <summary>
        /// Collection form of the template undelete under the JSON keyword.
        /// </summary>
        public void UnDeleteCharacteristicStampTemplates(ICollection<string> collection)
        {
            _logger.Trace("UnDeleteCharacteristicStampTemplates()");
            var data = collection.GetJsonFromCollection();
            var command = "TEMPLATEUNDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void UnDeleteCharacteristicStampTemplate(string data)
        {
            _logger.Trace("UnDeleteCharacteristicStampTemplate()");
            var cmdData = data.GetJsonFromObject();
            var command = "TEMPLATEUNDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Table handles are serialized and sent under the table delete keyword.
        /// </summary>
        public void DeleteTables(ICollection<string> collection)
        {
            _logger.Trace("DeleteTables()");
            var data = collection.GetJsonFromCollection();
            var command = "TABLEDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void DeleteTable(string data)
        {
            _logger.Trace("DeleteTable()");
            var cmdData = data.GetJsonFromObject();
            var command = "TABLEDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// "ALL" asks for every table; GetTableData below appends a single handle as is.
        /// </summary>
        public ICollection<TableData> GetTableDatas()
        {
            _logger.Trace("GetTableDatas()");
            var command = "TABLETOJSON ALL";

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetCollectionFromJson<TableData>();
        }

        public TableData GetTableData(string handle)
        {
            _logger.Trace("GetTableData()");
            var command = "TABLETOJSON " + handle;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<TableData>();
        }

        /// <summary>
        /// Label handles are serialized and sent under the label delete keyword.
        /// </summary>
        public void DeleteBSystemLabels(ICollection<string> collection)
        {
            _logger.Trace("DeleteBSystemLabels()");
            var data = collection.GetJsonFromCollection();
            var command = "BSYSTEMLABELDELETEFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void DeleteBSystemLabel(string data)
        {
            _logger.Trace("DeleteBSystemLabel()");
            var cmdData = data.GetJsonFromObject();
            var command = "BSYSTEMLABELDELETEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// CreateOrModifyLayers calls this for each requested layer that no existing name ends
        /// with.
        /// </summary>
        public void CreateLayer(Layer data)
        {
            _logger.Trace("CreateLayer()");
            var cmdData = data.GetJsonFromObject();
            var command = "LAYERCREATEFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Collection form; the single-layer form below is the one ShowAnnotations and
        /// CreateOrModifyLayers use.
        /// </summary>
        public void ModifyLayers(ICollection<Layer> collection)
        {
            _logger.Trace("ModifyLayers()");
            var data = collection.GetJsonFromCollection();
            var command = "LAYERMODIFYFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// Used by ShowAnnotations and CreateOrModifyLayers; the whole layer object is serialized.
        /// </summary>
        public void ModifyLayer(Layer data)
        {
            _logger.Trace("ModifyLayer()");
            var cmdData = data.GetJsonFromObject();
            var command = "LAYERMODIFYFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// LoadFontReplacements passes the deserialized replacement file here.
        /// </summary>
        public void ModifyTextReplacementss(ICollection<TextReplacements> collection)
        {
            _logger.Trace("ModifyTextReplacementss()");
            var data = collection.GetJsonFromCollection();
            var command = "MODIFYTEXTREPLACEMENT " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void ModifyTextReplacements(TextReplacements data)
        {
            _logger.Trace("ModifyTextReplacements()");
            var cmdData = data.GetJsonFromObject();
            var command = "MODIFYTEXTREPLACEMENT " + cmdData;

            CheckResult(ExecuteCommand(command));
        }

        /// <summary>
        /// The reply is parsed with GetCollectionFromJson; the AnnotationsAdded handler pairs its
        /// entries with the input by position.
        /// </summary>
        public ICollection<AnnotationHit> CreateDocumentAnnotations(ICollection<DocumentAnnotation> collection)
        {
            _logger.Trace("CreateDocumentAnnotation()");
            var data = collection.GetJsonFromCollection();
            var command = "CREATEANNOTATIONFROMJSON " + data;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetCollectionFromJson<AnnotationHit>();
        }

        public AnnotationHit CreateDocumentAnnotation(DocumentAnnotation data)
        {
            _logger.Trace("CreateDocumentAnnotation()");
            var cmdData = data.GetJsonFromObject();
            var command = "CREATEANNOTATIONFROMJSON " + cmdData;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<AnnotationHit>();
        }

        /// <summary>
        /// Unlike the create form, the reply is parsed with GetObjectFromJson as a collection; the
        /// AnnotationsModified handler does not use it.
        /// </summary>
        public ICollection<AnnotationHit> ModifyDocumentAnnotations(ICollection<DocumentAnnotation> collection)
        {
            _logger.Trace("ModifyDocumentAnnotations()");
            var data = collection.GetJsonFromCollection();
            var command = "MODIFYANNOTATIONFROMJSON " + data;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<ICollection<AnnotationHit>>();
        }

        public AnnotationHit ModifyDocumentAnnotation(DocumentAnnotation data)
        {
            _logger.Trace("ModifyDocumentAnnotation()");
            var cmdData = data.GetJsonFromObject();
            var command = "MODIFYANNOTATIONFROMJSON " + cmdData;

            var result = ExecuteCommand(command);
            CheckResult(result);
            return result.JsonResult.GetObjectFromJson<AnnotationHit>();
        }

        /// <summary>
        /// The AnnotationsDeleted handler sends its filtered annotations through this collection
        /// form.
        /// </summary>
        public void DeleteAnnotations(ICollection<DocumentAnnotation> collection)
        {
            _logger.Trace("DeleteAnnotations()");
            var data = collection.GetJsonFromCollection();
            var command = "DELETEANNOTATIONFROMJSON " + data;

            CheckResult(ExecuteCommand(command));
        }

        public void DeleteAnnotation(DocumentAnnotation data)
        {
            _logger.Trace("DeleteAnnotation()");
            var cmdData = data.GetJsonFromObject();
            var command = "DELETEANNOTATIONFROMJSON " + cmdData;

            CheckResult(ExecuteCommand(command));
        }
    }
}
