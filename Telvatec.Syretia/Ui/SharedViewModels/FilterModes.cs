namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// How a filter acts on the characteristics of a document.
    /// </summary>
    public enum FilterModes
    {
        /// <summary>
        /// The filter is not applied; every characteristic passes.
        /// </summary>
        Lock,

        /// <summary>
        /// Only the characteristics that meet the criteria pass.
        /// </summary>
        Show,

        /// <summary>
        /// Only the characteristics that do not meet the criteria pass.
        /// </summary>
        Hide
    }
}
