/*
 * Saves and restores the docking window layout through one XML file. The save command receives an
 * already serialized layout string and writes it to that file. The load command receives the
 * DockingManager and deserializes the file into it. For each serialized pane, the load looks up
 * the workspace tool with the same ContentId and reattaches it, dropping panes with no match.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Input;
using AvalonDock;
using AvalonDock.Layout.Serialization;

using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class DockLayoutViewModel : ViewModel
    {
        /// <summary>
        /// Relative path, so the file is resolved against the process's current directory.
        /// </summary>
        private static readonly string _lastLayoutFile =
            @".\infraConvertLastLayout.config";
        private readonly ILogging _logger;
        private readonly Workspace _workspace;

        private RelayCommand _mLoadLayoutCommand;
        private RelayCommand _mSaveLayoutCommand;

        public DockLayoutViewModel(Workspace workspace, ILogging logger)
        {
            _logger = logger;
            _logger.Trace("Constructor: DockLayoutViewModel()");

            _workspace = workspace;
        }

        public ICommand LoadLayoutCommand
        {
            get
            {
                // Created lazily on first access and cached, so every binding gets the same
                // command instance.
                return _mLoadLayoutCommand ??
                    (_mLoadLayoutCommand = new RelayCommand(p =>
                    {
                        // Any parameter that is not a DockingManager, including null, makes the
                        // command do nothing.
                        if (!(p is DockingManager docManager)) return;
                        LoadDockingManagerLayout(docManager);
                    }));
            }
        }

        public ICommand SaveLayoutCommand
        {
            get
            {
                return _mSaveLayoutCommand ??
                    (_mSaveLayoutCommand = new RelayCommand(p =>
                    {
                        // The parameter must be the serialized XML text; any other value is
                        // ignored.
                        if (!(p is string xmlLayout)) return;
                        SaveDockingManagerLayout(xmlLayout);
                    }));
            }
        }

        private void LoadDockingManagerLayout(DockingManager docManager)
        {
            _logger.Trace("LoadDockingManagerLayout()");

            string configPath = _lastLayoutFile;
            // With no saved file, such as on a first run, the manager keeps its current layout.
            if (!File.Exists(configPath)) return;

            var serializer = new XmlLayoutSerializer(docManager);
            // The handler must be attached before Deserialize, which raises it once per serialized
            // content.
            serializer.LayoutSerializationCallback += (s, args) =>
            {
                if (args.Model.ContentId == null)
                {
                    args.Cancel = true;
                    return;
                }

                ReloadContentOnStartUp(args);
            };
            serializer.Deserialize(configPath);
        }

        [SuppressMessage("ReSharper", "ExceptionNotDocumented")]
        private void ReloadContentOnStartUp(LayoutSerializationCallbackEventArgs args)
        {
            _logger.Trace("ReloadContentOnStartUp()");

            if (string.IsNullOrWhiteSpace(args.Model.ContentId))
            {
                args.Cancel = true;
                return;
            }

            // The first tool with an exactly equal ContentId wins; setting Content keeps that pane
            // in the restored layout.
            foreach (WorkspaceToolViewModel tool in _workspace.Tools)
                if (args.Model.ContentId == tool.ContentId)
                {
                    args.Content = tool;
                    return;
                }

            // No tool matched, so the pane is cancelled instead of being restored empty.
            if (args.Content == null)
                args.Cancel = true;
        }

        private void SaveDockingManagerLayout(string xmlLayout)
        {
            _logger.Trace("SaveDockingManagerLayout(xmlLayout: {0}", xmlLayout);

            if (xmlLayout == null) return;

            // Replaces the whole file, so only the latest layout is kept.
            File.WriteAllText(_lastLayoutFile, xmlLayout);
        }
    }
}
