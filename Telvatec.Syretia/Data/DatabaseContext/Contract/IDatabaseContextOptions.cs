namespace Telvatec.Syretia.Data.DatabaseContext.Contract
{
    /// <summary>
    /// Options of the database contexts: the project file they open.
    /// </summary>
    public interface IDatabaseContextOptions
    {
        /// <summary>
        /// Path of the SQLite project file that every new context opens.
        /// </summary>
        string DbFile { get; set; }
    }
}
