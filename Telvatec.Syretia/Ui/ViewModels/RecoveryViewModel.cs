/*
 * Lists project backups for the recovery dialog and reopens the chosen one. Initialize scans each
 * subdirectory of SpecialFolders.ProjectPath, newest first. Every subdirectory becomes a Backup
 * holding its top-level .icpx files, newest first, and directories without such files are dropped.
 * Recover closes the dialog with a true result. It then publishes an OpenProjectEvent for the
 * chosen file.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class BackupVersion
    {
        public BackupVersion(string path) {
            this.ProjectPath = path;
        }
        
        public string ProjectPath { get; }
        public string ProjectDirectory => Path.GetDirectoryName(ProjectPath);
        public string ProjectName => Path.GetFileNameWithoutExtension(ProjectPath);
        /// <summary>
        /// Directory.GetLastWriteTime also accepts a file path. "G" gives the general date and time
        /// and "d" the short date, both in the current culture.
        /// </summary>
        public string LastWriteTime => Directory.GetLastWriteTime(ProjectPath).ToString("G");
        
        public string LastWriteDate => Directory.GetLastWriteTime(ProjectPath).ToString("d");
    }

    public class Backup
    {
        /// <summary>
        /// Matches names ending in "_backup" followed by one or more digits.
        /// </summary>
        private static readonly Regex BackupPattern = new(@"_backup\d+$");

        public Backup(string path)
        {
            ProjectPath = path;
            // Only files directly in the directory are listed.
            Versions    = Directory.EnumerateFiles(path, "*.icpx")
                                   .OrderByDescending(Directory.GetLastWriteTime)
                                   .Select(f => new BackupVersion(f))
                                   .ToList();
            var firstVersion = Versions.FirstOrDefault();
            // Both values come from the newest file, taken before any versions are filtered out.
            FullPath      = firstVersion?.ProjectDirectory;
            LastWriteDate = firstVersion?.LastWriteDate;
            // If any name ends in the backup suffix, the project name is that name with the suffix
            // removed, for example "Plant_backup12" becomes "Plant". All versions without the
            // suffix are then dropped. Otherwise the newest file's name is used.
            var namedVersion = Versions.FirstOrDefault(v => v?.ProjectName != null && BackupPattern.IsMatch(v.ProjectName));

            if (namedVersion != null)
            {
                var name  = namedVersion.ProjectName;
                var match = BackupPattern.Match(name);

                ProjectName = match.Success ? name.Remove(match.Index, match.Length) : name;
                Versions.RemoveAll(v => !(BackupPattern?.IsMatch(v.ProjectName) ?? false));
            }
            else
            {
                ProjectName = firstVersion?.ProjectName;
            }
        }
        
        public string         ProjectPath   { get; }
        public string         ProjectName   { get; }
        public string         FullPath      { get; }
        public string         LastWriteDate { get; }
        public List<BackupVersion> Versions      { get; }
    }
    
    public class RecoveryViewModel : DialogViewModel
    {
        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        public override string DialogTitle => Localization.GetLocalizedStringFromResource("MainMenuItems", "Recovery");
        
        [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
        public List<Backup> Backups { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            // A Backup is built for every directory before the filter, so each directory's files
            // are listed.
            Backups = Directory.EnumerateDirectories(SpecialFolders.ProjectPath)
                               .OrderByDescending(Directory.GetLastWriteTime)
                               .Select(f => new Backup(f))
                               .Where(b => b.Versions.Any())
                               .ToList();
            // The command can execute only when its parameter is a BackupVersion.
            RecoverCommand = new DirectCommand(Recover, b => b is BackupVersion);
        }

        private void Recover(object obj)
        {
            if (obj is not BackupVersion backupVersion)
            {
                return;
            }

            // The dialog closes with a true result before the open request is published.
            CloseResultDialog(true);

            this.PublishEvent(new OpenProjectEvent(backupVersion.ProjectPath, clearSourcePath: true));
        }

        public ICommand RecoverCommand { get; set; }

        private BackupVersion _selectedProject;
        public BackupVersion SelectedProject
        {
            get => _selectedProject;
            set => SetProperty(ref _selectedProject, value);
        }
    }
}
