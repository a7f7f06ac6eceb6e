using System;

namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Hints on how an export is run and laid out.
    /// </summary>
    [Flags]
    public enum ExportHints
    {
        /// <summary>
        /// No hint
        /// </summary>
        None = 0,

        /// <summary>
        /// Show the inspection plan data and the filters before the export
        /// </summary>
        ShowInspectionPlanDataAndFilters = 1,

        /// <summary>
        /// All drawings of the inspection plan version go into one file
        /// </summary>
        SingleInspectionPlanVersionCombinedFile = 2,

        /// <summary>
        /// One file per drawing
        /// </summary>
        MultiExport = 4,

        /// <summary>
        /// The export goes to the clipboard instead of a file
        /// </summary>
        CopyToClipboard = 8,

        /// <summary>
        /// All documents are put on one page, which is the combined file
        /// </summary>
        AllDocumentsOnOnePage = SingleInspectionPlanVersionCombinedFile,

        /// <summary>
        /// The drawings are exported together, each into its own file
        /// </summary>
        CombinedDrawings = MultiExport
    }
}
