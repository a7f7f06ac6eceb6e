/*
 * Manages a working copy of a project database file inside a temporary project folder and moves
 * data between that copy, the in-memory IDatabaseData container and files on disk.
 * BuildTempWorkingCopyPath runs first in the create and load methods: it makes a fresh temp folder
 * and points TempFilePath, which lives in the injected options object, at a file inside it.
 * Loading copies the chosen file there, then either migrates it through the proxy's active context
 * or reads every table into IDatabaseData through a short-lived factory context. Saving and
 * backups copy the working file outward, so they need TempFilePath to name an existing file.
 * CloseDatabase closes the active context and removes the temporary data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Provides all functions related to databases.
    /// </summary>
    public class DatabaseLoader : IDatabaseLoader
    {
        private readonly Telvatec.Syretia.CrossCutting.Common.ILogging _logger;
        /// <summary>
        /// Holds the shared active context that InitDatabase reuses or creates and that
        /// CloseDatabase closes.
        /// </summary>
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly IDatabaseContextFactory _databaseContextFactory;
        private readonly IDatabaseData _databaseData;
        /// <summary>
        /// Reference-type options object whose DbFile is the only storage behind TempFilePath, so
        /// setting TempFilePath changes this object for every holder of it.
        /// </summary>
        private readonly DatabaseContextOptions _options;
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseLoader"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="options">The options defining where the database is stored.</param>
        /// <param name="databaseContextProxy">The proxy maintaining a (static) database context.</param>
        /// <param name="databaseContextFactory">The factory for creating database contexts.</param>
        /// <param name="databaseData">The container for database data records (which must be initialized by this constructor).</param>
        /// <param name="settingsManager">The manager for application settings.</param>
        public DatabaseLoader(
            Telvatec.Syretia.CrossCutting.Common.ILogging logger,
            DatabaseContextOptions options,
            ISettingsManager settingsManager,
            DatabaseContextProxy databaseContextProxy,
            IDatabaseContextFactory databaseContextFactory,
            IDatabaseData databaseData
        )
        {
            // All six arguments are required; settingsManager is checked first but stored last,
            // with the same effect as the other checks.
            if (settingsManager == null) throw new ArgumentNullException("settingsManager");
            _logger = logger ?? throw new ArgumentNullException("logger");
            _options = options ?? throw new ArgumentNullException("options");
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException("databaseContextProxy");
            _databaseContextFactory = databaseContextFactory ?? throw new ArgumentNullException("databaseContextFactory");
            _databaseData = databaseData ?? throw new ArgumentNullException("databaseData");
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Path to the database temporary file.
        /// </summary>
        public string TempFilePath
        {
            get { return _options.DbFile; }
            // Private setter: only BuildTempWorkingCopyPath and CloseDatabase change the working
            // path.
            private set { _options.DbFile = value; }
        }

        /// <summary>
        /// Creates a database at the specified location.
        /// </summary>
        /// <param name="fileName">Identifies the file.</param>
        public void CreateDatabase(string fileName)
        {
            _logger.Trace("CreateDatabase");

            // A new temp folder is made on each call, and the database file does not exist yet;
            // InitDatabase then migrates through the active context.
            BuildTempWorkingCopyPath(fileName);
            InitDatabase();
        }

        /// <summary>
        /// Creates the database data.
        /// </summary>
        /// <param name="projectDescriptor">The source descriptor.</param>
        public void CreateDatabaseData(ProjectDescriptor projectDescriptor)
        {
            // Only the in-memory data is created here; no file is copied and no context is opened,
            // only the working path is set.
            _databaseData.Create(projectDescriptor);
            // Example: Title "Pump" gives "Pump.icpx" inside a new temp folder; a null Title
            // concatenates as empty and gives ".icpx".
            var fileName = projectDescriptor.Title + ".icpx";
            BuildTempWorkingCopyPath(fileName);
        }

        /// <summary>
        /// Loads the specified sqlite database and retrieves all data as objects.
        /// </summary>
        /// <param name="filePath">The file to load.</param>
        public void LoadDatabase(string filePath)
        {
            _logger.Trace("LoadDatabase");

            var fileName = Path.GetFileName(filePath);
            BuildTempWorkingCopyPath(fileName);

            // Overwrite is true, so a same-named file in the folder is replaced; later edits go to
            // this copy, not to filePath.
            File.Copy(filePath, TempFilePath, true);

            // Reuses the proxy's active context if one exists, so no second context is opened for
            // the new copy.
            InitDatabase();
        }

        /// <summary>
        /// Loads the database data.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns><c>true</c> if successful; otherwise <c>false</c>.</returns>
        public async Task<bool> LoadDatabaseData(string filePath)
        {
            _logger.Trace("LoadDatabaseData");
            var result = true;

            // Any failure in the copy, in opening the context or in reading a table is caught: the
            // data is reset with CreateEmpty, the error is logged and false is returned. The
            // working path stays changed even on failure.
            try
            {
                var fileName = Path.GetFileName(filePath);
                BuildTempWorkingCopyPath(fileName);

                File.Copy(filePath, TempFilePath, true);

                // A separate context from the factory is used only for reading and is disposed
                // afterwards; it is not the proxy's active context.
                using (var databaseContext = _databaseContextFactory.Create())
                {
                    // Tables are awaited one after another; if one read throws, lists already
                    // assigned remain until CreateEmpty in the catch replaces them.
                    _databaseData.Projects = await databaseContext.Projects.ToListAsync();
                    _databaseData.InspectionPlanVersions = await databaseContext.InspectionPlanVersions.ToListAsync();
                    _databaseData.DocumentVersions = await databaseContext.DocumentVersions.ToListAsync();
                    _databaseData.DocumentBinaries = await databaseContext.DocumentBinaries.ToListAsync();
                    _databaseData.Characteristics = await databaseContext.Characteristics.ToListAsync();
                    _databaseData.Documents = await databaseContext.Documents.ToListAsync();
                    _databaseData.CharacteristicTags = await databaseContext.CharacteristicTags.ToListAsync();
                    _databaseData.CharacteristicClasses = await databaseContext.CharacteristicClasses.ToListAsync();
                    _databaseData.SpecialCategories = await databaseContext.SpecialCategories.ToListAsync();
                    _databaseData.StampTemplates = await databaseContext.StampTemplates.ToListAsync();
                    _databaseData.Stamps = await databaseContext.Stamps.ToListAsync();
                    _databaseData.CadTables = await databaseContext.CadTables.ToListAsync();
                    _databaseData.CadTableInspectionPlanVersions = await databaseContext.CadTableInspectionPlanVersions.ToListAsync();
                    _databaseData.CharacteristicInspectionPlanVersions = await databaseContext.CharacteristicInspectionPlanVersions.ToListAsync();
                    _databaseData.TaggedCharacteristics = await databaseContext.TaggedCharacteristics.ToListAsync();
                    _databaseData.ReferencedCadCharacteristics = await databaseContext.ReferencedCadCharacteristics.ToListAsync();
                    _databaseData.ReferencedCadStamps = await databaseContext.ReferencedCadStamps.ToListAsync();
                    _databaseData.ReferencedCadTables = await databaseContext.ReferencedCadTables.ToListAsync();
                    _databaseData.ReferencedCadStampTemplates = await databaseContext.ReferencedCadStampTemplates.ToListAsync();
                    _databaseData.LocalizedCharacteristic = await databaseContext.LocalizedCharacteristic.ToListAsync();
                    _databaseData.LocalizedCharacteristicClasses = await databaseContext.LocalizedCharacteristicClasses.ToListAsync();
                    _databaseData.LocalizedSpecialCategories = await databaseContext.LocalizedSpecialCategories.ToListAsync();
                    _databaseData.LocalizedCharacteristicTags = await databaseContext.LocalizedCharacteristicTags.ToListAsync();
                    _databaseData.LocalizedStampTemplates = await databaseContext.LocalizedStampTemplates.ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _databaseData.CreateEmpty();
                result = false;
                _logger.Fatal(ex);
            }

            // IsValid is set on both paths, so it always reflects the last load attempt.
            _databaseData.IsValid = result;
            return result;
        }

        /// <summary>
        /// Saves the active SQLite database to the specified location.
        /// </summary>
        /// <param name="filePath">The location to save the file at.</param>
        public void SaveDatabase(string filePath)
        {
            _logger.Trace("SaveDatabase");

            // The working copy must exist; after CloseDatabase TempFilePath is empty, File.Exists
            // returns false and this throws.
            if (File.Exists(TempFilePath) == false)
            {
                var errorMessage = $"Error! The temporary database file '{TempFilePath}' has not been written to file and cannot be written to the target file path '{filePath}'.";
                _logger.Error(errorMessage);
                throw new FileNotFoundException(errorMessage);
            }

            var directoryName = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);

            // An existing target is moved to the first free backup name, the working copy is
            // copied in, and only then is the backup removed. If the copy throws, the old file
            // stays under its backup name.
            if (File.Exists(filePath))
            {
                string backupFile;
                var i = 0;
                do
                {
                    // Post-increment makes the first candidate "_backup0". Example: with
                    // Plan_backup0.icpx present, "C:\p\Plan.icpx" is moved to Plan_backup1.icpx.
                    backupFile = Path.Combine(directoryName, fileName + $"_backup{i++}" + extension);
                } while (File.Exists(backupFile));
                File.Move(filePath, backupFile);
                File.Copy(TempFilePath, filePath);
                File.Delete(backupFile);
            }
            else
            {
                var directory = Path.GetDirectoryName(filePath);
                // Only the new-file branch creates the folder; in the other branch the target
                // already exists, so its folder does too.
                if (directory != null) Directory.CreateDirectory(directory);
                File.Copy(TempFilePath, filePath);
            }
        }

        /// <summary>
        /// Makes a backup of the project file (keeps last n project backups).
        /// </summary>
        public void BackupDatabase(string projectName)
        {
            _logger.Trace("BackupDatabase");

            try
            {
                // Numbering starts at 0 and moves up to the first unused number. Example: with
                // _backup000 to _backup002 present, the new backup becomes _backup003.
                var lastBackupNumber = 0;
                var backupFilePath = GetBackupFilePath(projectName, lastBackupNumber);

                //find first new backup file
                while (File.Exists(backupFilePath))
                {
                    backupFilePath = GetBackupFilePath(projectName, ++lastBackupNumber);
                }

                _logger.Debug("Writing project backup to " + backupFilePath);
                File.Copy(TempFilePath, backupFilePath);

                // Example with ProjectBackupCount 3 and number 3 just written: oldest is 1, so the
                // loop deletes 000 and shifts 001, 002 and 003 down to 000, 001 and 002, leaving
                // three files. With ProjectBackupCount 5 the value is -1 and nothing is removed.
                var oldestAllowedBackupNumber = 1 + lastBackupNumber - (int)_settingsManager.Settings.ProjectBackupCount;
                if (oldestAllowedBackupNumber < 1) return;

                //replace all old backup files
                for (var i = 0; File.Exists(GetBackupFilePath(projectName, i + oldestAllowedBackupNumber)); ++i)
                {
                    // Only the lowest slots are deleted before being reused; higher slots are
                    // simply overwritten by the move from above.
                    if (i < oldestAllowedBackupNumber)
                    {
                        _logger.Debug("Deleting project backup " + GetBackupFilePath(projectName, i));
                        File.Delete(GetBackupFilePath(projectName, i));
                    }

                    _logger.Trace("Rename project backup " + GetBackupFilePath(projectName, i));
                    File.Move(GetBackupFilePath(projectName, i + oldestAllowedBackupNumber),
                        GetBackupFilePath(projectName, i));
                }
            }
            catch (Exception)
            {
                // Every exception is swallowed after logging, so a failed backup never reaches the
                // caller.
                _logger.Error("Backup database failed");
            }
        }

        private string GetBackupFilePath(string projectName, int i)
        {
            // Backups sit beside the working copy with a three-digit suffix and always end in
            // ".icpx". Example: "Plan" and 7 give Plan_backup007.icpx. If the directory is null,
            // the path is relative.
            return Path.Combine(Path.GetDirectoryName(TempFilePath) ?? string.Empty, $"{projectName}_backup{i:D3}.icpx");
        }

        /// <summary>
        /// Saves the database as a template (removes user defined data in all collections).
        /// </summary>
        /// <param name="filePath">The file path of the template.</param>
        public void SaveDatabaseAsTemplate(string filePath)
        {
            _logger.Trace("SaveDatabase");

            if (File.Exists(TempFilePath) == false)
            {
                var errorMessage = $"Error! The temporary database file '{TempFilePath}' has not been written to file and cannot be written to the target file path '{filePath}'.";
                _logger.Error(errorMessage);
                throw new FileNotFoundException(errorMessage);
            }

            // Replaces the target with the same move, copy and delete sequence as SaveDatabase,
            // but without creating a missing folder.
            var directoryName = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);

            if (File.Exists(filePath))
            {
                string backupFile;

                var i = 0;
                do
                {
                    backupFile = Path.Combine(directoryName, fileName + $"_backup{i++}" + extension);
                } while (File.Exists(backupFile));
                File.Move(filePath, backupFile);
                File.Copy(TempFilePath, filePath);
                File.Delete(backupFile);
            }
            else
            {
                File.Copy(TempFilePath, filePath);
            }

            // This context opens the copied template at filePath, not the working copy, so the
            // working database keeps all its data.
            var context = new DatabaseContext(filePath);
            // A failed open throws after the file has already been written, so the template then
            // still holds the full data.
            if (context.OpenConnection() == false)
            {
                throw new InvalidOperationException("Open connection to template database failed");
            }

            try
            {
                // These removals clear characteristics, documents, CAD tables, stamps and their
                // link and localized tables; projects, plan versions, tags, classes, special
                // categories and stamp templates with their localized rows are kept.
                context.Characteristics.RemoveRange(context.Characteristics);
                context.LocalizedCharacteristic.RemoveRange(context.LocalizedCharacteristic);
                context.ReferencedCadCharacteristics.RemoveRange(context.ReferencedCadCharacteristics);
                context.CharacteristicInspectionPlanVersions.RemoveRange(context.CharacteristicInspectionPlanVersions);
                context.TaggedCharacteristics.RemoveRange(context.TaggedCharacteristics);
                context.CadTableInspectionPlanVersions.RemoveRange(context.CadTableInspectionPlanVersions);
                context.CadTables.RemoveRange(context.CadTables);
                context.ReferencedCadTables.RemoveRange(context.ReferencedCadTables);
                context.DocumentBinaries.RemoveRange(context.DocumentBinaries);
                context.DocumentVersions.RemoveRange(context.DocumentVersions);
                context.Documents.RemoveRange(context.Documents);
                context.ReferencedCadStampTemplates.RemoveRange(context.ReferencedCadStampTemplates);
                context.Stamps.RemoveRange(context.Stamps);
                context.ReferencedCadStamps.RemoveRange(context.ReferencedCadStamps);
                // One SaveChanges commits all removals together; the finally block closes the
                // connection even if saving throws.
                context.SaveChanges();
            }
            finally
            {
                context.CloseConnection();
            }
        }

        /// <summary>
        /// Closes the currently open database.
        /// </summary>
        public void CloseDatabase()
        {
            _logger.Trace("CloseDatabase");
            // The active context is closed first so the database file is released before the
            // cleanup below deletes it.
            _databaseContextProxy.CloseActiveContext();

            // Clearing the path makes later saves and backups fail their existence checks until a
            // new database is created or loaded.
            TempFilePath = string.Empty;

            CleanupProjectDirectory();
            DeleteOldProjectBackups();

            // Cleared last because CleanupProjectDirectory reads this path to find the folder.
            _settingsManager.TempProjectPath = string.Empty;
        }

        private void CleanupProjectDirectory()
        {
            try
            {
                var projectDirectory = new DirectoryInfo(_settingsManager.TempProjectPath);
                // With backups enabled, every .icpx file in the folder is kept, both the working
                // copy and its numbered backups; all other files and subfolders are deleted. The
                // extension comparison is case-sensitive.
                if ((bool)_settingsManager.Settings.ProjectBackupEnabled)
                {
                    _logger.Debug($"Deleting temporary project data except icpx file from {projectDirectory}");
                    foreach (var file in projectDirectory.GetFiles())
                    {
                        if (file.Extension != ".icpx")
                        {
                            file.Delete();
                        }
                    }

                    foreach (var subDirectory in projectDirectory.GetDirectories())
                    {
                        subDirectory.Delete(true);
                    }
                }
                else
                {
                    _logger.Debug($"Deleting temporary project data from {projectDirectory}");
                    // Without backups, the whole temp project folder is removed recursively.
                    projectDirectory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so CloseDatabase continues with the next
                // steps.
                _logger.Error(ex, "Failed to cleanup temporary project folder");
            }
        }

        private void DeleteOldProjectBackups()
        {
            try
            {
                const int oldestProjectBackupAllowedInDayCount = 30;
                // Any subfolder of ProjectPath whose last write time is more than 30 days before
                // now is deleted recursively.
                var projectDirectory = new DirectoryInfo(SpecialFolders.ProjectPath);
                var oldDirectories = projectDirectory.GetDirectories()
                    .Where(d => DateTime.Now - d.LastWriteTime > TimeSpan.FromDays(oldestProjectBackupAllowedInDayCount)).ToList();

                // Returns early so nothing is logged when there is nothing to delete.
                if (oldDirectories.Any() == false) return;

                _logger.Debug($"Deleting {oldDirectories.Count} project backups");
                foreach (var oldDirectory in oldDirectories)
                {
                    oldDirectory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to delete old project backups");
            }
        }

        /// <summary>
        /// Initializes the database connection when Telvatec SYRETIA is starting by executing a dummy context.
        /// </summary>
        public void Init()
        {
            // Uses its own options object, so the injected options and TempFilePath are not
            // changed.
            var options = new DatabaseContextOptions
            {
                DbFile = Path.Combine(SpecialFolders.TempPath, "DummyDatabase.icpx"), // create temp file to determine version
            };

            using (var dbContext = new DatabaseContext(options.Options))
            {
                dbContext.OpenConnection();
                // Migrate brings the dummy file to the current schema, creating it if needed,
                // before any project is opened.
                dbContext.Database.Migrate();
                dbContext.CloseConnection();
            }
        }

        private void InitDatabase()
        {
            _logger.Trace("InitDatabase");
            // Creates and opens a context only when none is active; otherwise the existing one is
            // migrated.
            var activeContext = _databaseContextProxy.GetActiveContext();
            if (activeContext == null)
            {
                _databaseContextProxy.CreateAndOpenActiveContext();
                activeContext = _databaseContextProxy.GetActiveContext();
            }

            try
            {
                // A migration failure closes the active context and rethrows, so no unmigrated
                // context stays in the proxy.
                activeContext.Database.Migrate();
            }
            catch (Exception ex)
            {
                _databaseContextProxy.CloseActiveContext();
                _logger.Error(ex, "Cannot migrate database");
                throw;
            }
        }

        private void BuildTempWorkingCopyPath(string fileName)
        {
            _logger.Trace("BuildTempWorkingCopyPath");

            // Each call replaces TempProjectPath with a new folder; the previous folder is not
            // removed here.
            _settingsManager.TempProjectPath = SpecialFolders.CreateTempProjectFolder();

            // Sets DbFile in the shared options, so contexts built from these options afterwards
            // can use the new file.
            TempFilePath = Path.Combine(_settingsManager.TempProjectPath, fileName);
        }
    }
}
