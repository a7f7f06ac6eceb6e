namespace Telvatec.Syretia.Logic.Exporter.Contract.Enums
{
    /// <summary>
    /// The class of a characteristic, written to the DFD key K2005.
    /// </summary>
    public enum DfdSpecialCharacteristicEnum
    {
        /// <summary>
        /// A plain dimension
        /// </summary>
        Dimension = 0,

        /// <summary>
        /// A common characteristic
        /// </summary>
        Common = 1,

        /// <summary>
        /// A control dimension
        /// </summary>
        ControlDimension = 2,

        /// <summary>
        /// A special characteristic
        /// </summary>
        Special = 3
    }
}
