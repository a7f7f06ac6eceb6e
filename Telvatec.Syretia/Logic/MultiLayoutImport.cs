/*
 * Imports DXF and DWG drawings one layout at a time. The import works through an ICadCommands
 * object that Initialize(string, Func<string>) creates for each file and Uninitialize disposes.
 * Page numbers map, 1-based, to the layout names from FileGetLayouts. GetDxf, GetPreview and
 * GetPageSize switch the drawing to that layout before they export a DWG, render a PNG or read the
 * model extents. A single-count semaphore serialises every use of the shared command object, path
 * and document, and GetPageName runs without it.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Ninject;
using System.Drawing;
using System.IO;
using Telvatec.Syretia.CrossCutting.DataClasses;

// ReSharper disable once CheckNamespace
namespace Telvatec.Syretia.Logic
{
    public class MultiLayoutImport : IImportFilter, IInitializable
    {
        /// <summary>
        /// Declaration order matters: MultiPageImportOptions is built from these names in order. So
        /// an option's index equals its integer value, and the code compares
        /// SelectedMultiPageImportOptionIndex with casts such as (int)ImportModel, which is 1.
        /// </summary>
        public enum MultiLayoutImportOptionsEnum
        {
            Ask,
            ImportModel,
            ImportPaperSpaces,
            ImportAllLayouts
        }

        /// <summary>
        /// Only one permit, and SemaphoreSlim is not re-entrant, so no method may wait on it while
        /// it already holds it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private string _filePath;
        private ICadCommands _cadCommands;
        private DocumentVersion _document;
        private int _selectedMultiPageImportOptionIndex;

        [Inject]
        public ICadCommandsFactory CadCommandsFactory { get; set; }

        /// <summary>
        /// Ninject calls this after property injection because the class is IInitializable, so
        /// SettingsManager is already set here.
        /// </summary>
        public void Initialize()
        {
            var multiLayoutImportOptionsEnumValues = Enum.GetValues(typeof(MultiLayoutImportOptionsEnum)) as MultiLayoutImportOptionsEnum[] 
                ?? throw new ArgumentNullException(nameof(MultiLayoutImportOptionsEnum));
            MultiPageImportOptions =
                multiLayoutImportOptionsEnumValues.Select(v => v.ToString()).ToList();
            // The stored setting is looked up by name. No match gives -1, which the setter
            // ignores, so the index keeps its previous value. Any value still out of range falls
            // back to 0, Ask. Going through the setter writes the matched name back into the
            // setting.
            SelectedMultiPageImportOptionIndex = MultiPageImportOptions.IndexOf(SettingsManager.Settings.MultiLayoutDefaultImportSetting);
            if (SelectedMultiPageImportOptionIndex < 0
                || SelectedMultiPageImportOptionIndex >= MultiPageImportOptions.Count)
            {
                SelectedMultiPageImportOptionIndex = 0;
            }
        }
        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ILocalization Localizer { get; set; }

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        public IList<string> MultiPageImportOptions { get; set; }

        public int SelectedMultiPageImportOptionIndex
        {
            get => _selectedMultiPageImportOptionIndex;

            // Out-of-range values are dropped silently, so the old index and the stored setting
            // stay as they were. A valid value is saved at once as the new default.
            set
            {
                if (value < 0 || value >= MultiPageImportOptions.Count)
                {
                    return;
                }

                _selectedMultiPageImportOptionIndex = value;
                SettingsManager.Settings.MultiLayoutDefaultImportSetting.Value = MultiPageImportOptions[value];
            }
        }

        public bool AskUser => SelectedMultiPageImportOptionIndex == (int)MultiLayoutImportOptionsEnum.Ask;

        public bool LayerSelectionSupported => false;

        public bool Initialize(string filePath, Func<string> passwordCallback)
        {
            // Called before taking the semaphore, because Uninitialize waits on it itself and
            // would block forever inside the lock. It also disposes the command object left from
            // any previously opened file.
            Uninitialize();

            _semaphore.Wait();
            try
            {
                _filePath = filePath;
                // A fresh document with a new Id gives the factory a separate drawing for this
                // file; only the file name, without its directory, is kept.
                _document = new DocumentVersion
                {
                    Id = Guid.NewGuid(),
                    OriginalFileName = Path.GetFileName(filePath)
                };
                _cadCommands = CadCommandsFactory.CreateCommands(_document);
                _cadCommands.LoadFile(filePath, true, false);
                _cadCommands.LoadingFinished = false;
                _cadCommands.LoadingInProgress = true;
            }
            finally
            {
                _semaphore.Release();
            }
            return true;
        }

        public void Uninitialize()
        {
            _semaphore.Wait();
            try
            {
                _filePath = null;
                _document = null;
                _cadCommands?.Dispose();
                _cadCommands = null;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public bool ConvertsFileType(string extension)
        {
            return string.Equals(extension, ".dxf", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".dwg", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The layer list is not applied, since LayerSelectionSupported is false; this overload
        /// just forwards to the layout-only export.
        /// </summary>
        public DocumentVersionDescriptor GetDxf(int pageNumber, IList<string> layers,
            int pageRotation)
        {
            return GetDxf(pageNumber, pageRotation);
        }
        public DocumentVersionDescriptor GetDxf(int pageNumber, int pageRotation)
        {
            _semaphore.Wait();
            try
            {
                if (_cadCommands == null)
                {
                    return null;
                }
                // Without the pro option only the first layout can be exported. Later pages return
                // null, which matches the notice from GetWarning.
                if (!LicenseChecker.HasProOption && pageNumber > 1)
                {
                    return null;
                }

                var pageName = GetPageName(pageNumber);
                _cadCommands.FileSwitchToLayout(pageName);

                // Each export gets its own randomly named folder under the temp path, so repeated
                // exports of one layout do not overwrite each other.
                var dwgFileDirectoryPath = Path.Combine(SpecialFolders.TempPath, Guid.NewGuid().AsShortString());

                Directory.CreateDirectory(dwgFileDirectoryPath);

                // The model layout keeps the source's base name, and any other layout adds an
                // underscore and its name. Example: "site.dxf" with layout "Sheet2" exports to
                // "site_Sheet2.dwg", while "Model" in any case gives "site.dwg".
                var pageNameSuffix = pageName.Equals("model", StringComparison.OrdinalIgnoreCase)
                    ? ""
                    : $"_{pageName}";
                var dwgFileName = Path.GetFileNameWithoutExtension(_filePath) +
                                  pageNameSuffix +
                                  ".dwg";
                var dwgFilePath = Path.Combine(dwgFileDirectoryPath, dwgFileName);

                if (dwgFilePath.IsPathTooLong())
                {
                    var tempDwgFileName = Path.GetRandomFileName();
                    dwgFilePath = Path.Combine(dwgFileDirectoryPath,
                        Path.ChangeExtension(tempDwgFileName, "dwg"));
                }

                _cadCommands.FileExportDwg(dwgFilePath, false);

                // The title comes from the full source file name with the layout suffix, even when
                // a random DWG name was used above because the path was too long.
                var dwgedDxfFileName = Path.GetFileName(_filePath).AppendToFilename(pageNameSuffix);

                return new DocumentVersionDescriptor
                {
                    BaseFilePath = _filePath,
                    DocumentVersion = new DocumentVersion
                        { OriginalFileName = dwgedDxfFileName, Title = dwgedDxfFileName },
                    FilePath = dwgFilePath
                };
            }
            finally
            {
                _semaphore.Release();
            }
        }
        public IList<string> GetLayers(int pageNumber)
        {
            _semaphore.Wait();
            try
            {
                if (_cadCommands == null)
                {
                    return null;
                }

                return _cadCommands.FileGetLayers().Select(l => l.Name).ToList();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public int GetPageCount()
        {
            _semaphore.Wait();
            try
            {
                if (_cadCommands == null)
                {
                    return 0;
                }

                // Every layout, model included, counts as a page; 0 means no file is open.
                return _cadCommands.FileGetLayouts().Count;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public BitmapSource GetPreview(int pageNumber, IList<string> layers, System.Windows.Size size,
            int pageRotation)
        {
            // filePath is assigned inside the lock and read after release, so the PNG is loaded
            // and deleted without holding the semaphore.
            _semaphore.Wait();
            string filePath;
            try
            {
                if (_cadCommands == null)
                {
                    return null;
                }

                var pageName = GetPageName(pageNumber);
                _cadCommands.FileSwitchToLayout(pageName);

                var directoryPath = Path.Combine(SpecialFolders.TempPath, Guid.NewGuid().AsShortString());
                Directory.CreateDirectory(directoryPath);
                filePath = Path.Combine(directoryPath, $@"{pageName}.png");

                var extents = _cadCommands.ViewerModelExtents();
                // A model without geometry reports minimums above maximums on all three axes. In
                // that case nothing is exported and null is returned.
                if (extents.MinX > extents.MaxX && extents.MinY > extents.MaxY && extents.MinZ > extents.MaxZ)
                {
                    return null;
                }
                // The raster keeps the drawing's aspect ratio inside the requested size. Example:
                // extents of 200 by 100 give geometryRatio 2, and a 400 by 300 target gives
                // imageRatio of about 1.33. Since 2 is larger, the width is fixed and the image is
                // 400 by 200. A taller drawing fixes the height and scales the width instead.
                var geometryRatio = (extents.MaxX - extents.MinX) / (extents.MaxY - extents.MinY);
                var imageRatio = size.Width / size.Height;
                var paramsExportRasterImage = new ExportParameterRasterImage
                {
                    FileName = filePath,
                    Dpi = 96,
                    RescaleAlgorithm = size.Width >= 1920 ? RasterImageRescaleEnum.VgRiscNotToBig : RasterImageRescaleEnum.VgRiscToGreyIfColored,
                    RescaleFactor = size.Width >= 1920 ? 1 : 2,
                    Width = geometryRatio > imageRatio ? (uint)size.Width : (uint)(size.Height * geometryRatio),
                    Height = geometryRatio > imageRatio ? (uint)(size.Width / geometryRatio) : (uint)size.Height
                };
                _cadCommands.ExportRasterImage(paramsExportRasterImage);
            }
            finally
            {
                _semaphore.Release();
            }

            if (!System.IO.File.Exists(filePath))
            {
                return null;
            }

            // The bytes are copied into memory so the bitmap does not hold the PNG file, which is
            // deleted right after. Freeze lets the bitmap be used from other threads.
            var streamSource = new MemoryStream(System.IO.File.ReadAllBytes(filePath));

            var previewImage = new BitmapImage();
            previewImage.BeginInit();
            previewImage.StreamSource = streamSource;
            previewImage.EndInit();
            previewImage.Freeze();

            System.IO.File.Delete(filePath);

            return previewImage;
        }

        /// <summary>
        /// Takes no lock, so the locked methods above can call it while they hold the semaphore.
        /// Page 0, negative pages, pages past the layout count or no open file all yield an empty
        /// string.
        /// </summary>
        public string GetPageName(int pageNumber)
        {
            if (_cadCommands == null || pageNumber < 1)
            {
                return string.Empty;
            }

            var layouts = _cadCommands.FileGetLayouts();
            if (layouts != null && pageNumber <= layouts.Count)
            {
                return layouts.ElementAt(pageNumber - 1);
            }

            return string.Empty;
        }

        /// <summary>
        /// Without the pro option only page 1 is preselected. Otherwise ImportModel picks the
        /// layout named "model", ImportPaperSpaces picks every other layout, ImportAllLayouts picks
        /// all, and Ask falls through to page 1 alone.
        /// </summary>
        public bool IsPageSelectedByDefault(int pageNumber)
        {
            if (!LicenseChecker.HasProOption)
            {
                return pageNumber == 1;
            }

            var pageName = GetPageName(pageNumber);

            if (SelectedMultiPageImportOptionIndex == (int)MultiLayoutImportOptionsEnum.ImportModel)
            {
                return string.Equals(pageName, "model", StringComparison.OrdinalIgnoreCase);
            }
            else if (SelectedMultiPageImportOptionIndex == (int)MultiLayoutImportOptionsEnum.ImportPaperSpaces)
            {
                return !string.Equals(pageName, "model", StringComparison.OrdinalIgnoreCase);
            }
            else if (SelectedMultiPageImportOptionIndex == (int)MultiLayoutImportOptionsEnum.ImportAllLayouts)
            {
                return true;
            }

            return pageNumber == 1;
        }

        public bool IsPageSelectedBySpBehavior(int pageNumber, string fileImportBehavior)
        {
            var hasPermission = LicenseChecker.HasProOption || pageNumber < 2;
            var pageName = GetPageName(pageNumber);

            // The behaviour is parsed case-insensitively, and pages after the first always need
            // the pro option. An unparsable string or "Ask" ends below and selects only the model
            // layout, the same as ImportModel.
            if (Enum.TryParse(fileImportBehavior, true,
                    out MultiLayoutImportOptionsEnum multiLayoutImportBehavior))
            {
                switch (multiLayoutImportBehavior)
                {
                    case MultiLayoutImportOptionsEnum.ImportModel:
                        {
                            return hasPermission && string.Equals(pageName, "model", StringComparison.OrdinalIgnoreCase);
                        }

                    case MultiLayoutImportOptionsEnum.ImportPaperSpaces:
                        {
                            return hasPermission && !string.Equals(pageName, "model", StringComparison.OrdinalIgnoreCase);
                        }

                    case MultiLayoutImportOptionsEnum.ImportAllLayouts:
                        {
                            return hasPermission;
                        }
                }
            }

            return hasPermission && string.Equals(pageName, "model", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the localized pro-option notice for every page after the first when the option
        /// is missing; otherwise it returns an empty string.
        /// </summary>
        public string GetWarning(int i)
        {
            if (!LicenseChecker.HasProOption && i > 1)
            {
                return Localizer.GetLocalizedStringFromResource("UIResources",
                    "ICproIsNeededForPaperspaceImport");
            }

            return string.Empty;
        }

        // for cad files fonts are handled differently in cadcommands 
        public List<Tuple<string, int, string>> MissingFonts => _cadCommands.MissingFonts;

        public string GetDefaultStartParameterImportBehaviour()
        {
            return MultiLayoutImportOptionsEnum.ImportModel.ToString();
        }

        public SizeF GetPageSize(int pageNumber)
        {
            if (_cadCommands == null || pageNumber < 1)
            {
                throw new NotImplementedException();
            }

            _semaphore.Wait();
            try
            {
                if (_cadCommands == null)
                {
                    return new SizeF();
                }

                var pageName = GetPageName(pageNumber);

                // The size comes from the model extents of the page asked for, so that layout is
                // made current first.
                _cadCommands.FileSwitchToLayout(pageName);
                var extents = _cadCommands.ViewerModelExtents();
                return new SizeF((float)(extents.MaxX - extents.MinX), (float)(extents.MaxY - extents.MinY));
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
