using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class RecentFilesViewModel : WorkspaceToolViewModel
    {
        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        /// <summary>
        /// Returns a fresh copy on each read, so changing the returned list does not change the
        /// stored settings.
        /// </summary>
        public List<RecentFile> MruList => SettingsManager.Settings.RecentFiles.Value.ToList();

        private readonly int _maxMruEntryCount = 12;

        public RecentFilesViewModel()
        {
            ContentId = "RecentFilesTool";
        }

        public override void Initialize()
        {
            base.Initialize();
            CleanupMruList();
        }

        public void CleanupMruList()
        {
            // Drops entries whose file no longer exists. OrderByDescending is stable and true sorts
            // before false, so pinned entries come first and unpinned ones last.
            var mruList = SettingsManager.Settings
                .RecentFiles.Value
                .Where(f => File.Exists(f.Path))
                .OrderByDescending(m => m.IsPinned)
                .ToList();

            // Keeps at most 12 entries. Because pinned entries sort first, unpinned ones are the
            // first to be cut when the list is over the limit.
            SettingsManager.Settings.RecentFiles.Value = mruList.Take(_maxMruEntryCount).ToList();

            OnPropertyChanged(nameof(MruList));
        }

        public void AddToMruList(string projectFilePath)
        {
            var mruList = SettingsManager.Settings
                .RecentFiles.Value
                .Where(f => File.Exists(f.Path))
                .ToList();

            // Maybe this entry is already in the MRU list?
            mruList.RemoveAll(m => m.Path.Equals(projectFilePath, System.StringComparison.CurrentCultureIgnoreCase));
            // The new path goes to the front, after any earlier entry with the same path has been
            // removed, so a reopened project moves up without being listed twice.
            mruList.Insert(0, new RecentFile { Path = projectFilePath });
            mruList = mruList.OrderByDescending(m => m.IsPinned).ToList();

            SettingsManager.Settings.RecentFiles.Value = mruList.Take(_maxMruEntryCount).ToList();

            OnPropertyChanged(nameof(MruList));
        }
    }
}
