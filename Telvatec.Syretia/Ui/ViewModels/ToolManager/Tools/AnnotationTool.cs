using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.SharedViews;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    /// <summary>
    /// Places a copy of the chosen annotation template where the drawing is clicked, then ends
    /// itself. A click on one of the drawing's annotations selects it instead, so that it can be
    /// changed in the tool's panel, dragged or deleted.
    /// </summary>
    public class AnnotationTool : ToolBase
    {
        private const string Black = "#FF000000";

        private DocumentAnnotation _selectedTemplate;
        private AnnotationViewModel _selectedAnnotation;

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IDocumentVersionLogic DocumentVersionLogic { get; set; }

        public override string Name => nameof(AnnotationTool);

        public override Cursor Cursor => TelvatecCursors.Cross;

        public override bool IsCursorStacked => true;

        /// <summary>
        /// The template the next click places.
        /// </summary>
        public DocumentAnnotation SelectedTemplate
        {
            get => _selectedTemplate;
            set => SetProperty(ref _selectedTemplate, value);
        }

        /// <summary>
        /// The annotation of the drawing that was clicked, or null. Each change made to it in the
        /// tool's panel is saved at once.
        /// </summary>
        public AnnotationViewModel SelectedAnnotation
        {
            get => _selectedAnnotation;
            private set => SetProperty(ref _selectedAnnotation, value);
        }

        /// <summary>
        /// The templates offered in the tool's panel; read anew each time the panel is shown.
        /// </summary>
        public IList<DocumentAnnotation> AnnotationTemplates => AnnotationTemplatesWithDefaults().ToList();

        /// <summary>
        /// The three built-in templates (text, framed text, image) followed by the templates of
        /// the settings.
        /// </summary>
        public IEnumerable<DocumentAnnotation> AnnotationTemplatesWithDefaults()
        {
            var text = new DocumentAnnotation
            {
                Id = Guid.Empty,
                Name = Localization.GetLocalizedStringFromResource("UIResources", "AnnotationDefaultText"),
                Text = Localization.GetLocalizedStringFromResource("UIResources", "AnnotationDefaultText"),
                Width = 40,
                Height = 10,
                FitToText = true,
                Padding = 1,
                TextColor = Black,
                Font = "Arial",
                FontSize = 3.5,
                LineSpacingFactor = 1,
                HorizontalAlignment = HorizontalTextAlignment.Left,
                VerticalAlignment = VerticalTextAlignment.Top
            };
            var framedText = text.Clone();
            framedText.Name = Localization.GetLocalizedStringFromResource("UIResources", "AnnotationDefaultFramedText");
            framedText.BorderShape = ShapeEnum.Rectangle;
            framedText.BorderThickness = 0.35;
            framedText.BorderColor = Black;
            var image = new DocumentAnnotation
            {
                Id = Guid.Empty,
                Name = Localization.GetLocalizedStringFromResource("UIResources", "AnnotationDefaultImage"),
                Width = 40,
                Height = 40,
                Uniform = true,
                // A path that is set but not on disk makes the settings ask for the image file.
                OriginalImagePath = Localization.GetLocalizedStringFromResource("UIResources", "AnnotationDefaultImage") + ".png"
            };

            return new[] { text, framedText, image }.Concat(SettingsManager.Settings.AnnotationTemplates.Value.Where(a => a != null));
        }

        public override void OnMouseLeftSingleClick(Point position, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            try
            {
                var point = ScreenToWorldCoordinates(position);
                var annotations = DocumentVersionLogic.GetAnnotations(DocumentVersionViewModel.DocumentVersion);
                var hit = CadCommands.AnnotationHit(point, annotations.Select(a => a.Handle).ToList())?.FirstOrDefault();
                SelectAnnotation(annotations.FirstOrDefault(a => hit != null && a.Handle == hit.Handle));
                if (SelectedAnnotation != null || SelectedTemplate == null)
                {
                    return;
                }

                var annotation = SelectedTemplate.Clone();
                annotation.Id = Guid.NewGuid();
                annotation.Handle = null;
                annotation.X = point.X;
                annotation.Y = point.Y;
                annotation.Z = point.Z;
                annotation.DocumentVersionId = DocumentVersionViewModel.DocumentVersion.Id;
                annotation.DocumentVersion = null;
                var imagePath = File.Exists(annotation.OriginalImagePath) ? annotation.OriginalImagePath : null;
                DocumentVersionLogic.AddAnnotation(annotation, imagePath);
            }
            catch (Exception ex)
            {
                DialogService.ShowExceptionDialog(ex);
            }
            finally
            {
                // The tool stays while an annotation is selected.
                if (SelectedAnnotation == null)
                {
                    SetToolFinished();
                }
            }
        }

        /// <summary>
        /// A left drag that starts on the selected annotation moves it.
        /// </summary>
        public override void OnStartDrag(Point startPoint, MouseButton mouseDownKey, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk || mouseDownKey != MouseButton.Left || SelectedAnnotation == null)
            {
                base.OnStartDrag(startPoint, mouseDownKey, modifiers);
                return;
            }

            try
            {
                var handles = new List<string> { SelectedAnnotation.Handle };
                var point = ScreenToWorldCoordinates(startPoint);
                if (CadCommands.AnnotationHit(point, handles)?.Any() != true)
                {
                    return;
                }

                SelectedAnnotation.Apply(CadCommands.AnnotationDrag(point, handles)?.FirstOrDefault());
                DocumentVersionLogic.UpdateAnnotation(SelectedAnnotation.Annotation);
                Logger.Info("Annotation " + SelectedAnnotation.Handle + " dragged to new location");
            }
            catch (Exception ex)
            {
                DialogService.ShowExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Escape drops the selected annotation before it ends the tool.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e, ModifierKeys modifiers)
        {
            if (e.Key == Key.Escape && SelectedAnnotation != null && IsStartCommandOk)
            {
                SelectAnnotation(null);
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e, modifiers);
        }

        /// <summary>
        /// Delete or Back deletes the selected annotation, and only it; without one the selected
        /// characteristics are deleted as in every tool.
        /// </summary>
        public override void OnKeyDownBase(KeyEventArgs e, ModifierKeys modifiers)
        {
            if ((e.Key == Key.Delete || e.Key == Key.Back) && SelectedAnnotation != null)
            {
                DocumentVersionLogic.DeleteAnnotation(SelectedAnnotation.Annotation);
                SelectAnnotation(null);
                return;
            }

            base.OnKeyDownBase(e, modifiers);
        }

        /// <summary>
        /// Highlights the annotation and holds it for the panel; null drops the selection.
        /// </summary>
        private void SelectAnnotation(DocumentAnnotation annotation)
        {
            if (SelectedAnnotation != null)
            {
                SelectedAnnotation.PropertyChanged -= SaveSelectedAnnotation;
            }

            SelectedAnnotation = annotation == null ? null : ViewModelFactory.CreateAnnotationViewModel(annotation, false);
            if (SelectedAnnotation != null)
            {
                SelectedAnnotation.PropertyChanged += SaveSelectedAnnotation;
            }

            CadCommands.AnnotationHighlight(annotation == null ? new List<DocumentAnnotation>() : new List<DocumentAnnotation> { annotation });
        }

        /// <summary>
        /// Each named change is saved; the nameless refresh that follows it and the switch into text
        /// editing are not changes of the annotation.
        /// </summary>
        private void SaveSelectedAnnotation(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && e.PropertyName != nameof(AnnotationViewModel.EditText))
            {
                DocumentVersionLogic.UpdateAnnotation(((AnnotationViewModel)sender).Annotation);
            }
        }
    }
}
