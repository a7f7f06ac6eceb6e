namespace Telvatec.Syretia.Data.DatabaseContext
{
    /// <summary>
    /// Builds a new DatabaseContext on the project file of the current options (bound with
    /// Ninject.Extensions.Factory).
    /// </summary>
    public interface IDatabaseContextFactory
    {
        DatabaseContext Create();
    }
}
