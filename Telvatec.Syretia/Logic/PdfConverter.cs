/*
 * Converts PDF pages through the static FlySdkWrapper. The parameterless Initialize configures the
 * library and the option index. Initialize(string, Func<string>) stores the path and settles the
 * password. The page methods then use the stored path to count pages, list layers, render previews
 * or write a page to a temporary DXF or image file. A single-count semaphore serialises access to
 * the path and password. When layers are chosen, GetDxf reloads the converted file into scoped CAD
 * commands, switches unselected layers off and writes the file back.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Ninject;

// ReSharper disable once CheckNamespace
namespace Telvatec.Syretia.Logic
{
    public class PdfConverter : IImportFilter, IInitializable
    {
        public enum PdfImportOptionsEnum
        {
            Ask,
            ImportFirstPage,
            ImportAllPages,
        }

        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private string _filePath;
        private int _selectedMultiPageImportOptionIndex;
        private string _password;

        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap creates in GetPreview, since garbage
        /// collection does not release it.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        public void Initialize()
        {
            // Library settings are applied here. The ini file and font folder are located from the
            // folder of the executing assembly, not from the working directory.
            var executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            FlySdkWrapper.SetMessageFile(Path.Combine(SpecialFolders.TempRoot, "flysdk.log"));
            FlySdkWrapper.Unlock();
            var iniFilePath = executingAssemblyPath + "\\pdf2xxx.ini";
            FlySdkWrapper.LoadOptions(6, iniFilePath);
            FlySdkWrapper.SetFontPath(executingAssemblyPath + "\\Convert\\Pdf\\fonts");

            // Option names follow enum order, so index 2 is ImportAllPages. An unknown stored
            // setting gives -1, which the setter ignores, and any index left out of range falls
            // back to 0, Ask.
            var pdfImportOptionsEnumValues = Enum.GetValues(typeof(PdfImportOptionsEnum)) as PdfImportOptionsEnum[] 
                ?? throw new ArgumentNullException(nameof(PdfImportOptionsEnum));
            MultiPageImportOptions =
                pdfImportOptionsEnumValues.Select(v => v.ToString()).ToList();
            SelectedMultiPageImportOptionIndex = MultiPageImportOptions.IndexOf(SettingsManager.Settings.PdfDefaultImportSetting);
            if (SelectedMultiPageImportOptionIndex < 0
                || SelectedMultiPageImportOptionIndex >= MultiPageImportOptions.Count)
            {
                SelectedMultiPageImportOptionIndex = 0;
            }
        }

        public bool Initialize(string filePath, Func<string> passwordCallback)
        {
            try
            {
                _semaphore.Wait();
                _filePath = filePath;

                // For an encrypted file the empty password is tried first, then each value from
                // passwordCallback in turn until one is accepted. A null from the callback ends
                // the loop with false. Example: a wrong entry followed by the right one returns
                // true after two callback calls.
                if (FlySdkWrapper.IsPdfEncrypted(filePath))
                {
                    _password = "";

                    do
                    {
                        if (FlySdkWrapper.IsPdfPasswordCorrect(filePath, _password))
                        {
                            // Tell the convert functions that we know a password.
                            FlySdkWrapper.SetPasswordPDF(_password);
                            return true;
                        }

                        _password = passwordCallback();
                    } while (_password != null);

                    return false;
                }
                else
                {
                    // An unencrypted file sets an empty password both here and in the library,
                    // which replaces any password kept from an earlier file.
                    FlySdkWrapper.SetPasswordPDF(_password = "");
                }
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
            // With _filePath null, GetDxf, GetLayers, GetPreview and GetImage return null and
            // GetPageCount returns -1.
            _filePath = null;
            _semaphore.Release();
        }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }
        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }
        [Inject]
        public ILocalization Localization { get; set; }

        public IList<string> MultiPageImportOptions { get; set; }

        public int SelectedMultiPageImportOptionIndex
        {
            get => _selectedMultiPageImportOptionIndex;

            set
            {
                if (value < 0 || value >= MultiPageImportOptions.Count)
                {
                    return;
                }

                _selectedMultiPageImportOptionIndex = value;
                // A valid index is saved at once as the PDF import default; out-of-range values
                // are ignored.
                SettingsManager.Settings.PdfDefaultImportSetting.Value = MultiPageImportOptions[value];
            }
        }

        public bool AskUser => Equals(SelectedMultiPageImportOptionIndex, (int)PdfImportOptionsEnum.Ask);

        public bool LayerSelectionSupported => true;

        public bool ConvertsFileType(string extension)
        {
            return string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase);
        }

        public DocumentVersionDescriptor GetDxf(int pageNumber, IList<string> layers, int pageRotation)
        {
            _semaphore.Wait();

            try
            {
                if (string.IsNullOrWhiteSpace(_filePath) || pageNumber < 0)
                {
                    return null;
                }

                // Each call writes into a new random folder with a subfolder named after the page
                // number, so pages and repeated exports do not collide. The created directory's
                // full path replaces the combined one when it is available.
                var randomDirectory = Extensions.GetRandomFilenameWithoutExtension();
                var tempDirectory = Path.Combine(SpecialFolders.TempPath, randomDirectory, pageNumber.ToString());

                var tempDirectoryInfo = Directory.CreateDirectory(tempDirectory);
                if (tempDirectoryInfo.Exists)
                {
                    if (tempDirectoryInfo.FullName != string.Empty)
                        tempDirectory = tempDirectoryInfo.FullName;
                }

                // The length test appends "-000.dxf" to the base name. If that path is too long,
                // the random folder name becomes the file name.
                var fileName = Path.Combine(tempDirectory, Path.GetFileNameWithoutExtension(_filePath) + "-000.dxf").IsPathTooLong()
                    ? randomDirectory
                    : Path.GetFileNameWithoutExtension(_filePath);

                var dxfFilePath = Path.Combine(tempDirectory, fileName + ".dxf");
                var resultingDxfFilePath = Path.Combine(tempDirectory, fileName + ".dxf");
                var dxfDocumentName = Path.GetFileName(_filePath);

                // Only multi-page PDFs add a "-N" suffix to the result path and the document name.
                // The converter gets the suffixed path only for page 1, and the plain path for
                // other pages, yet the result is always looked for at the suffixed path. Example:
                // page 3 of "plan.pdf" is converted with the plain "plan.dxf" path and expected at
                // that path with "-3" appended.
                if (FlySdkWrapper.PdfNoPages(_filePath) > 1)
                {
                    var pageNumberSuffix = $"-{pageNumber}";
                    resultingDxfFilePath = resultingDxfFilePath.AppendToFilename(pageNumberSuffix);
                    dxfDocumentName = dxfDocumentName.AppendToFilename(pageNumberSuffix);

                    if (pageNumber == 1)
                    {
                        dxfFilePath = dxfFilePath.AppendToFilename(pageNumberSuffix);
                    }
                }

                FlySdkWrapper.PdfConvertPageWithLayers(_filePath, dxfFilePath, OutputFormatsEnum.DXF,
                    pageNumber, null, pageRotation, _password);
                // A missing output file is raised as an exception rather than returned as null.
                if (!File.Exists(resultingDxfFilePath))
                {
                    throw new FileLoadException("Pdf file could no be converted");
                }

                // With a layer list, the DXF is loaded into a CAD drawing and every layer not in
                // the list is switched off, except layer "0". The drawing is then exported back
                // over the same path. A null list returns the converted file untouched, and an
                // empty list leaves only layer "0" on.
                if (layers != null)
                {
                    // Each page gets a drawing of its own: the scoper keeps one per document id.
                    var document = new CrossCutting.DataModel.DocumentVersion { Id = Guid.NewGuid(), OriginalFileName = Path.GetFileName(resultingDxfFilePath) };
                    var commands = CadCommandsScoper.Get(document);
                    commands.LoadingFinished = false;
                    commands.LoadingInProgress = true;
                    commands.FileImportDxf(resultingDxfFilePath);

                    var commandsLayers = commands.FileGetLayers();
                    foreach (var layer in commandsLayers)
                    {
                        if (!layers.Contains(layer.Name) && !layer.Name.Equals("0"))
                        {
                            layer.Off = true;
                        }
                    }

                    // The changed flags take effect through ModifyLayers. Remove then releases the
                    // scoped commands for this page's document.
                    commands.ModifyLayers(commandsLayers);

                    commands.FileExportDwg(resultingDxfFilePath, false);
                    CadCommandsScoper.Remove(document);
                }

                return new DocumentVersionDescriptor
                {
                    BaseFilePath = _filePath,
                    DocumentVersion = new CrossCutting.DataModel.DocumentVersion { OriginalFileName = dxfDocumentName, Title = dxfDocumentName },
                    FilePath = resultingDxfFilePath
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
                if (string.IsNullOrWhiteSpace(_filePath) || pageNumber < 1)
                {
                    return null;
                }

                // Layers are read per page from the PDF; null means no open file or a page below
                // 1.
                return FlySdkWrapper.PdfGetLayerInfoOnPage(_filePath, pageNumber);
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
                if (string.IsNullOrWhiteSpace(_filePath))
                {
                    return -1;
                }

                // Returns -1, not 0, when no file is open.
                return FlySdkWrapper.PdfNoPages(_filePath);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public BitmapSource GetPreview(int pageNumber, IList<string> layers, Size size, int pageRotation)
        {
            _semaphore.Wait();
            try
            {
                if (string.IsNullOrWhiteSpace(_filePath) || pageNumber < 1)
                {
                    return null;
                }

                // The page is rendered at twice the requested size, and each size is truncated to
                // whole pixels before doubling. So 300.7 by 200 requests 600 by 400.
                using (var imgBitmap = FlySdkWrapper.PdfConvertPage2DIB(_filePath, pageNumber, layers,
                    (int)size.Width * 2, (int)size.Height * 2, pageRotation))
                {
                    // The inner finally deletes the GDI handle even if building the BitmapSource
                    // throws. Freeze lets the result be used from other threads.
                    var hBitmap = imgBitmap.GetHbitmap(System.Drawing.Color.Transparent);
                    try
                    {
                        var image = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                            IntPtr.Zero, new Int32Rect(0, 0, imgBitmap.Width, imgBitmap.Height), null);
                        image.Freeze();
                        return image;
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Needs no open file: the name is the localized page title, a space and the number, so
        /// page 2 ends in " 2".
        /// </summary>
        public string GetPageName(int pageNumber)
        {
            var pageResourceName = Localization.GetLocalizedStringFromResource("UIResources", "pageTitle");
            return $"{pageResourceName} {pageNumber}";
        }

        public bool IsPageSelectedByDefault(int pageNumber)
        {
            // Page 1 is always preselected; other pages are preselected only under ImportAllPages.
            // So Ask and ImportFirstPage both select page 1 alone.
            return pageNumber == 1 || SelectedMultiPageImportOptionIndex == (int)PdfImportOptionsEnum.ImportAllPages;
        }

        public bool IsPageSelectedBySpBehavior(int pageNumber, string fileImportBehavior)
        {
            // Only the behaviour "ImportFirstPage", in any case, limits the selection to page 1.
            // Any other value, including null, "Ask" or an unknown string, selects every page.
            return pageNumber == 1 || !string.Equals(fileImportBehavior, PdfImportOptionsEnum.ImportFirstPage.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public string GetWarning(int i)
        {
            return string.Empty;
        }

        public void InformAboutMissingFonts()
        {
        }

        public string GetDefaultStartParameterImportBehaviour()
        {
            return PdfImportOptionsEnum.ImportFirstPage.ToString();
        }

        public System.Drawing.SizeF GetPageSize(int pageNumber)
        {
            _semaphore.Wait();

            try
            {
                // Width and height are the differences between the upper-right and lower-left
                // corners of the page box that the library returns.
                var pdfExtents = FlySdkWrapper.PdfGetPageSize(_filePath, pageNumber, false);
                return new System.Drawing.SizeF((float)(pdfExtents.urX - pdfExtents.llX), (float)(pdfExtents.urY - pdfExtents.llY));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public DocumentVersionDescriptor GetImage(int pageNumber, IList<string> selectedLayers, int dpi, ColorModeEnum colorMode, int pageRotation)
        {
            _semaphore.Wait();

            try
            {
                if (string.IsNullOrWhiteSpace(_filePath) || pageNumber < 1)
                {
                    return null;
                }
            
                // Uses the same folder layout and name-length test as GetDxf, "-000.dxf" probe
                // included, so the TIFF gets the same base name.
                var randomDirectory = Extensions.GetRandomFilenameWithoutExtension();
                var tempDirectory = Path.Combine(SpecialFolders.TempPath, randomDirectory, pageNumber.ToString());
                var tempDirectoryInfo = Directory.CreateDirectory(tempDirectory);

                if (tempDirectoryInfo.Exists)
                {
                    if (tempDirectoryInfo.FullName != string.Empty)
                        tempDirectory = tempDirectoryInfo.FullName;
                }

                var fileName = Path.Combine(tempDirectory, Path.GetFileNameWithoutExtension(_filePath) + "-000.dxf").IsPathTooLong() 
                    ? randomDirectory 
                    : Path.GetFileNameWithoutExtension(_filePath);

                var tifFilePath = Path.Combine(tempDirectory, fileName + ".tif");
                var resultingFilePath = Path.Combine(tempDirectory, fileName + ".tif");
                var documentName = Path.GetFileName(_filePath);

                if (FlySdkWrapper.PdfNoPages(_filePath) > 1)
                {
                    var pageNumberSuffix = $"-{pageNumber}";
                    resultingFilePath = resultingFilePath.AppendToFilename(pageNumberSuffix);
                    documentName = documentName.AppendToFilename(pageNumberSuffix);

                    if (pageNumber == 1)
                    {
                        tifFilePath = tifFilePath.AppendToFilename(pageNumberSuffix);
                    }
                }

                // To get a PNG we need to convert it separately
                if (colorMode == ColorModeEnum.VG_COLORMAP)
                {
                    // Colormap output starts from a true-colour TIFF. The TIFF is reloaded and
                    // re-encoded as GIF, which limits it to a palette, and that GIF is saved as
                    // the PNG that becomes the returned file.
                    FlySdkWrapper.PdfConvert2Image(_filePath, tifFilePath, pageNumber, selectedLayers, dpi, ColorModeEnum.VG_TRUECOLOR, pageRotation);
                    var gifFilePath = Path.ChangeExtension(resultingFilePath, "gif");

                    using (var image = System.Drawing.Image.FromFile(resultingFilePath))
                    {
                        image.Save(gifFilePath, System.Drawing.Imaging.ImageFormat.Gif);

                        using (var bitmap = (System.Drawing.Bitmap) System.Drawing.Image.FromFile(gifFilePath))
                        {
                            // Copies the TIFF's resolution onto the bitmap so that the PNG keeps
                            // the DPI the page was rendered at.
                            bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                            var pngFilePath = Path.ChangeExtension(resultingFilePath, "png");
                            bitmap.Save(pngFilePath, System.Drawing.Imaging.ImageFormat.Png);
                            resultingFilePath = pngFilePath;
                        }
                    }
                }
                else
                {
                    FlySdkWrapper.PdfConvert2Image(_filePath, tifFilePath, pageNumber, selectedLayers, dpi, colorMode, pageRotation);
                }

                // Raises an exception rather than returning null when the expected TIFF or PNG is
                // missing.
                if (!File.Exists(resultingFilePath))
                {
                    throw new FileLoadException("Pdf file could not be converted");
                }

                return new DocumentVersionDescriptor
                {
                    BaseFilePath = _filePath,
                    DocumentVersion = new CrossCutting.DataModel.DocumentVersion { OriginalFileName = documentName, Title = documentName },
                    FilePath = resultingFilePath
                };
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
