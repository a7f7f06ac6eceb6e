namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Min/Max for drawings
    /// </summary>
    public enum MinMaxEnum
    {     
        /// <summary>
        /// None means no min or max requirement applies.
        /// </summary>
        None = 0,
        Min = 1,
        Max = 2
    }
}
