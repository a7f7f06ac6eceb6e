namespace Telvatec.Syretia.Data.DatabaseContext.Contract
{
    /// <summary>
    /// Listener that the DatabaseContext tells about every save of the project file.
    /// </summary>
    public interface ISubscriberHelper
    {
        /// <summary>
        /// Called after each save with the number of rows written.
        /// </summary>
        void DatabaseModified(int changes);
    }
}
