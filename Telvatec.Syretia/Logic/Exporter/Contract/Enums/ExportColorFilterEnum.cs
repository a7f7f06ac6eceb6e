namespace Telvatec.Syretia.Logic.Exporter.Contract.Enums
{
    /// <summary>
    /// The colours of an exported drawing. The values are those of the CAD colour policy
    /// (ColorFilterEnum), so a target's option is handed on to the CAD export by name.
    /// </summary>
    public enum ExportColorFilterEnum
    {
        /// <summary>
        /// The colours of the PDF palette
        /// </summary>
        PdfPalette,

        /// <summary>
        /// All colours
        /// </summary>
        All
    }
}
