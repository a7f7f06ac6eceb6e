/*
 * Backs a settings page for editing annotation templates. Initialize builds view models from
 * clones of the stored templates. CreateTemplate copies a chosen annotation and may ask for a
 * replacement image, and DeleteTemplate removes the active entry. SaveSettings writes the edited
 * list back to the settings manager. Initialize reads SettingsManager, ViewModelFactory and
 * Localizer, so the injected properties must be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Interfaces;
using Telvatec.Syretia.Ui.ViewModels.ToolManager;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ApplicationSettings {
    public class ApplicationSettingsAnnotationsViewModel : ValidationViewModelBase, IAmSettingPage {
        [Inject]
        public ISettingsManager SettingsManager { get; set; }
        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }
        [Inject]
        public IDialogService DialogService { get; set; }
        [Inject]
        public ToolManager.ToolManager ToolManager { get; set; }

        [Inject]
        public ILocalization Localizer { get; set; }

        public ObservableCollection<AnnotationViewModel> AnnotationTemplates { get; } = new ObservableCollection<AnnotationViewModel>();

        public ApplicationSettingsAnnotationsViewModel() {
            CreateTemplateCommand = new DirectCommand(CreateTemplate);
            // Delete is only enabled while an annotation is active and its ReadOnly flag is false.
            DeleteTemplateCommand = new DirectCommand(DeleteTemplate, _ => ActiveAnnotation is { ReadOnly: false });
        }

        private void CreateTemplate(object obj) {
            if (obj is not DocumentAnnotation source) { return; }
            var annotation = source.Clone();
            // A new Id keeps the copy distinct from the annotation it was cloned from.
            annotation.Id = Guid.NewGuid();
            // The image prompt appears only when a path is set but no file exists there;
            // cancelling the dialog abandons the whole creation, so nothing is added.
            if(!annotation.OriginalImagePath.IsNullOrEmpty() && !File.Exists(annotation.OriginalImagePath)){
                var dialogSettings = new OpenFileDialogSettings { InitialDirectory = SettingsManager.Settings.RecentAnnotationImagePath, CheckFileExists = true, Filter = new[] { "png", "jpg", "jpeg", "tif", "tiff", "gif", "bmp" } };
                if (DialogService.ShowOpenFileDialog(dialogSettings) != true) {
                    return;
                }
                annotation.OriginalImagePath = dialogSettings.FileName;
                annotation.Name = Path.GetFileNameWithoutExtension(dialogSettings.FileName);
                SettingsManager.Settings.RecentAnnotationImagePath.Value = Path.GetDirectoryName(dialogSettings.FileName);
                // DelayCreation lets the frame report its size without decoding the full image.
                var graphic = BitmapFrame.Create(new Uri(dialogSettings.FileName), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                // Width is in 96-per-inch units, so dividing by 96 and multiplying by 25.4 gives
                // millimetres, e.g. 960 → 10 in → 254 mm.
                annotation.Width = graphic.Width / 96 * 25.4;
                annotation.Height = graphic.Height / 96 * 25.4;
            }
            var viewModel = ViewModelFactory.CreateAnnotationViewModel(annotation, false);
            AnnotationTemplates.Add(viewModel);
            // Selecting the new entry makes it the one the Delete command acts on.
            ActiveAnnotation = viewModel;
        }
        private void DeleteTemplate(object obj) {
            // The command argument is ignored; removal always targets ActiveAnnotation.
            if (ActiveAnnotation == null) { return; }
            AnnotationTemplates.Remove(ActiveAnnotation);
        }

        /// <summary>
        /// Takes only the first three entries of the list that includes defaults.
        /// </summary>
        public IEnumerable<DocumentAnnotation> DefaultTemplates => ToolManager.AnnotationTool.AnnotationTemplatesWithDefaults().Take(3);

        private AnnotationViewModel _activeAnnotation;
        public AnnotationViewModel ActiveAnnotation {
            get => _activeAnnotation;
            set => SetProperty(ref _activeAnnotation, value);
        }

        public override void Initialize() {
            base.Initialize();
            var templates = SettingsManager.Settings.AnnotationTemplates.Value;
            var list = SettingsManager.Settings.AnnotationTemplates.GetChanged() as ObservableList<DocumentAnnotation>;
            // Templates found in the changed list get false as the second argument, all others
            // true; null entries stay as null view models so positions match.
            AnnotationTemplates.AddRange(templates.Select(a => a != null ? ViewModelFactory.CreateAnnotationViewModel(a.Clone(), !(list?.Value?.Contains(a) ?? false)) : null).ToArray());
            Localizer.SubscribeCultureChangedEvent((_, __) => {
                OnPropertyChanged(nameof(DefaultTemplates));
            });
        }
        public void SaveSettings() {
            // Null view models become null entries, mirroring how Initialize maps them.
            SettingsManager.Settings.AnnotationTemplates.Value = AnnotationTemplates.Select(vm => vm?.Annotation).ToList();
        }

        public ICommand CreateTemplateCommand { get; }
        public ICommand DeleteTemplateCommand { get; }
    }
}
