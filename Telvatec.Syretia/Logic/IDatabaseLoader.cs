using Telvatec.Syretia.CrossCutting.DataModel;
using System.Threading.Tasks;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Loads, creates, saves, backs up and closes project database files.
    /// </summary>
    public interface IDatabaseLoader
    {
        /// <summary>
        /// Path of the temporary working copy of the database.
        /// </summary>
        string TempFilePath { get; }

        /// <summary>
        /// Loads the entire database.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        void LoadDatabase(string filePath);

        /// <summary>
        /// Loads the database data.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>true, if the database is lastest version, else false which means, that the database must be upgraded.</returns>
        Task<bool> LoadDatabaseData(string filePath);

        /// <summary>
        /// Creates a new database.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        void CreateDatabase(string fileName);

        /// <summary>
        /// Fills a new database with data from the project descriptor.
        /// </summary>
        void CreateDatabaseData(ProjectDescriptor projectDescriptor);

        /// <summary>
        /// Saves the database.
        /// </summary>
        /// <param name="filePath"></param>
        void SaveDatabase(string filePath);

        /// <summary>
        /// Writes a backup of the database for the named project.
        /// </summary>
        void BackupDatabase(string projectName);

        /// <summary>
        /// Saves the database as template.
        /// </summary>
        /// <param name="filePath"></param>
        void SaveDatabaseAsTemplate(string filePath);

        /// <summary>
        /// Closes the open database.
        /// </summary>
        void CloseDatabase();

        /// <summary>
        /// Initializes the loader.
        /// </summary>
        void Init();
    }
}
