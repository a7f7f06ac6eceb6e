using System;
using System.Collections.Generic;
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
    /// itself.
    /// </summary>
    public class AnnotationTool : ToolBase
    {
        private const string Black = "#FF000000";

        private DocumentAnnotation _selectedTemplate;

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
                if (SelectedTemplate == null)
                {
                    return;
                }

                var point = ScreenToWorldCoordinates(position);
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
                SetToolFinished();
            }
        }
    }
}
