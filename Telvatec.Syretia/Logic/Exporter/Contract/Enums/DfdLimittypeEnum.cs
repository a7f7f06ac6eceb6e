namespace Telvatec.Syretia.Logic.Exporter.Contract.Enums
{
    /// <summary>
    /// The kind of a lower or upper limit, written to the DFD keys K2120 and K2121.
    /// </summary>
    public enum DfdLimittypeEnum
    {
        /// <summary>
        /// There is no limit
        /// </summary>
        Missing = 0,

        /// <summary>
        /// The limit lies symmetric to the nominal value
        /// </summary>
        Symmetric = 1,

        /// <summary>
        /// The limit lies unsymmetric to the nominal value
        /// </summary>
        Unsymmetric = 2
    }
}
