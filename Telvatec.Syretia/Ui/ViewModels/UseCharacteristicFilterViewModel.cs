/*
 * Holds the export filters marked in settings and splits one export into a callback per marked
 * filter. It derives a distinct output path for each filter when more than one is marked.
 */
using Telvatec.Syretia.Ui.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.CrossCutting.Settings;
using System.IO;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Common;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class UseCharacteristicFilterViewModel : ViewModel
    {
        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        #region Methods


        /// <summary>
        /// Raises the change notification so bound views re-read IsMultiExport after the filter
        /// settings change.
        /// </summary>
        public void UpdateMultiExport()
        {
            OnPropertyChanged(nameof(IsMultiExport));
        }

        public bool IsMultiExport =>
            SettingsManager.Settings.Filters.Value.Count(f => f.UseForExport) > 1;

        /// <summary>
        /// No marked filter gives one callback with a null filter, and one marked filter gives one
        /// callback with that filter. Both keep the given file name. Otherwise each filter gets its
        /// own callback and path, and the returned array lists the paths in filter order.
        /// </summary>
        public string[] Export(string filename, Action<string, ExportFilterNode> exportCallback)
        {
            var nodes = SettingsManager.Settings.Filters.Value.Where(f => f.UseForExport).ToList();

            if (nodes.Count == 0)
            {
                exportCallback(filename, null);
                return new[] { filename };
            }
            if (nodes.Count == 1)
            {
                exportCallback(filename, nodes.Single());
                return new[] { filename };
            }

            var result = new List<string>();
            foreach (var node in nodes)
            {
                var ext = node.Name.ReplaceInvalidFilenameChars('_');

                // A null name stays null, as in direct-to-Excel. A name without an extension, such
                // as a folder ending in a backslash, gets the cleaned filter name combined as a
                // child path. Otherwise "_" plus the cleaned filter name is passed to
                // AppendToFilename.
                var exportFilename = filename == null ? null:
                    string.IsNullOrWhiteSpace(Path.GetExtension(filename)) ?
                    Path.Combine(filename, ext) : filename.AppendToFilename("_" + ext);

                exportCallback(exportFilename, node);
                result.Add(exportFilename);
            }

            return result.ToArray();
        }

        #endregion
    }
}
