/*
 * Importer contract resolved by Ninject. IInitializable adds a parameterless Initialize that runs
 * after activation, separate from Initialize(filePath, passwordCallback), which opens one file and
 * returns a bool. The page members then take a page number, and Uninitialize is the counterpart.
 */
using Ninject;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Telvatec.Syretia.Logic
{
    public interface IImportFilter : IInitializable
    {
        bool AskUser { get; }
        bool LayerSelectionSupported { get; }
        IList<string> MultiPageImportOptions { get; }
        int SelectedMultiPageImportOptionIndex { get; set; }

        bool Initialize(string filePath, System.Func<string> passwordCallback);
        void Uninitialize();
        bool ConvertsFileType(string extension);
        BitmapSource GetPreview(int pageNumber, IList<string> layers, Size size, int pageRotation);
        int GetPageCount();
        IList<string> GetLayers(int pageNumber);
        /// <summary>
        /// Takes the same layers and pageRotation as GetPreview, so preview and conversion can
        /// share one selection.
        /// </summary>
        DataClasses.DocumentVersionDescriptor GetDxf(int pageNumber, IList<string> layers, int pageRotation);
        string GetPageName(int pageNumber);
        bool IsPageSelectedByDefault(int pageNumber);

        bool IsPageSelectedBySpBehavior(int pageNumber, string fileImportBehavior);

        string GetWarning(int i);

        string GetDefaultStartParameterImportBehaviour();

        System.Drawing.SizeF GetPageSize(int pageNumber);
    }
}
