using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Interfaces;
using FluentValidation.Results;
using System;
using System.Linq;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Ui.ViewModels.Validators;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// This is the ViewModel for a certain stamp template.
    /// </summary>
    public class StampTemplateViewModel : ValidationViewModelBase, IDeletePending
    {
        /// <summary>
        /// The validator is built per instance from the localization passed in. The
        /// ValidateAllProperties override uses it.
        /// </summary>
        private readonly StampTemplateValidator _stampTemplateValidator;

        private bool _isDeletionPending;

        private string _name;

        private string _description;

        private Color _color;

        private double _radius;

        private int _selectedForm;

        private double _minDistanceForConnectionLine;

        private double _distanceToText;

        private double _connectionLineThickness;

        private bool _fillStampEnabled;

        private int _defaultPosition;

        /// <summary>
        /// The stamp template the viewModel model is based on.
        /// </summary>
        public StampTemplate StampTemplate { get; }

        /// <summary>
        /// Indicates whether this stamp template instance schedule for deletion or not.
        /// </summary>
        public bool IsDeletionPending
        {
            get => _isDeletionPending;
            // Changing this runs validation of the whole view model, not just this property.
            set => SetPropertyAndValidateAllProperties(ref _isDeletionPending, value);
        }

        /// <summary>
        /// The name of the stamp template.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetPropertyAndValidateAllProperties(ref _name, value);
        }

        /// <summary>
        /// The description of the stamp template.
        /// </summary>
        public string Description
        {
            get => _description;
            set => SetPropertyAndValidateAllProperties(ref _description, value);
        }

        /// <summary>
        /// The color of the stamp.
        /// </summary>
        public Color Color
        {
            get => _color;
            // Color, SelectedForm, FillStampEnabled and DefaultPosition use plain SetProperty, so
            // changing them does not re-run validation.
            set => SetProperty(ref _color, value);
        }

        /// <summary>
        /// The radius of the stamp.
        /// </summary>
        public double Radius
        {
            get => _radius;
            // Numeric inputs are rounded through niceNumber before they are stored and validated.
            set => SetPropertyAndValidateAllProperties(ref _radius, niceNumber(value));
        }

        /// <summary>
        /// The selected form of the stamp.
        /// </summary>
        public int SelectedForm
        {
            get => _selectedForm;
            set => SetProperty(ref _selectedForm, value);
        }

        /// <summary>
        /// The minimum distance for a connection line.
        /// </summary>
        public double MinDistanceForConnectionLine
        {
            get => _minDistanceForConnectionLine;
            set => SetPropertyAndValidateAllProperties(ref _minDistanceForConnectionLine, niceNumber(value));
        }

        /// <summary>
        /// The distance to the text.
        /// </summary>
        public double DistanceToText
        {
            get => _distanceToText;
            set => SetPropertyAndValidateAllProperties(ref _distanceToText, niceNumber(value));
        }

        /// <summary>
        /// The thickness of the connection line.
        /// </summary>
        public double ConnectionLineThickness
        {
            get => _connectionLineThickness;
            set => SetPropertyAndValidateAllProperties(ref _connectionLineThickness, niceNumber(value));
        }

        /// <summary>
        /// Is the stamp filled.
        /// </summary>
        public bool FillStampEnabled
        {
            get => _fillStampEnabled;
            set => SetProperty(ref _fillStampEnabled, value);
        }

        /// <summary>
        /// The default position of the stamp.
        /// </summary>
        public int DefaultPosition
        {
            get => _defaultPosition;
            set => SetProperty(ref _defaultPosition, value);
        }

        /// <summary>
        /// Gets the localized properties translated for the current culture.
        /// </summary>
        public LocalizedStampTemplate LocalizedStampTemplate
        {
            get => _localizedStampTemplate;
            private set => SetProperty(ref _localizedStampTemplate, value);
        }

        private LocalizedStampTemplate _localizedStampTemplate;

        /// <summary>
        /// Creates a new instance of the StampTemplateViewModel class.
        /// </summary>
        /// <param name="localization">The localization.</param>
        /// <param name="stampTemplate">The stampTemplate.</param>
        /// <exception cref="ArgumentNullException">stampTemplate is null.</exception>
        public StampTemplateViewModel(ILocalization localization, StampTemplate stampTemplate) : base()
        {
            if (stampTemplate is null)
            {
                throw new ArgumentNullException(nameof(stampTemplate));
            }

            // The validator must exist before UpdateLocalizedProperties runs below, because its
            // property setters validate through the ValidateAllProperties override, which uses it.
            _stampTemplateValidator = new StampTemplateValidator(localization);
            // Edits and Apply target the object returned by ShallowCopy, not the argument. Callers
            // must read the result from StampTemplate.
            StampTemplate = stampTemplate.ShallowCopy();
            localization.SubscribeCultureChangedEvent(OnCultureChanged);
            // This runs after StampTemplate is assigned, because it reads every value from it.
            UpdateLocalizedProperties();
        }

        /// <summary>
        /// A culture change reloads every field from StampTemplate, so edits not yet applied are
        /// lost.
        /// </summary>
        private void OnCultureChanged(object? sender, EventArgs e)
        {
            UpdateLocalizedProperties();
        }

        /// <inheritdoc />
        public override void ValidateAllProperties()
        {
            // The result is assigned before the base call so that the base sees the fresh result.
            ValidationResult = _stampTemplateValidator.Validate(this);
            base.ValidateAllProperties();
        }

        private void UpdateLocalizedProperties()
        {
            // Name and Description come from the entry for the current culture. The other values
            // are culture independent.
            LocalizedStampTemplate = StampTemplate.GetLocalizedProperties();
            Name = LocalizedStampTemplate.Name;
            Description = LocalizedStampTemplate.Description;
            Color = StampTemplate.Color;
            Radius = StampTemplate.Radius;
            SelectedForm = StampTemplate.Form;
            MinDistanceForConnectionLine = StampTemplate.MinDistanceForConnectionLine;
            FillStampEnabled = StampTemplate.FillStamp;
            DefaultPosition = StampTemplate.DefaultPosition;
            DistanceToText = StampTemplate.DistanceToText;
            ConnectionLineThickness = StampTemplate.ConnectionLineThickness;
        }

        /// <summary>
        /// Applies the changes made to a stamp template.
        /// </summary>
        public void Apply()
        {
            // Only the localized entry for the culture active at the last update receives the
            // edited Name and Description. The other cultures keep their own text.
            LocalizedStampTemplate.Name = Name;
            LocalizedStampTemplate.Description = Description;

            // Any culture entry whose Name or Description is empty gets the current text, so no
            // culture is left blank. For example, an entry with a name but no description receives
            // only the description.
            var emptyLocalizedProperties = StampTemplate
                .LocalizedProperties
                .Where(localizedProperty => string.IsNullOrEmpty(localizedProperty.Name) || string.IsNullOrEmpty(localizedProperty.Description));
            foreach (var localizedProperty in emptyLocalizedProperties)
            {
                if (string.IsNullOrEmpty(localizedProperty.Name))
                {
                    localizedProperty.Name = Name;
                }

                if (string.IsNullOrEmpty(localizedProperty.Description))
                {
                    localizedProperty.Description = Description;
                }
            }

            // These values do not depend on culture, so they are written straight into the
            // template.
            StampTemplate.Color = Color;
            StampTemplate.Radius = Radius;
            StampTemplate.Form = SelectedForm;
            StampTemplate.MinDistanceForConnectionLine = MinDistanceForConnectionLine;
            StampTemplate.FillStamp = FillStampEnabled;
            StampTemplate.DefaultPosition = DefaultPosition;
            StampTemplate.DistanceToText = DistanceToText;
            StampTemplate.ConnectionLineThickness = ConnectionLineThickness;
        }

        private double niceNumber(double value)
        {
            // Rounds to six decimals, so 1.23456789 becomes 1.234568. Math.Round rounds exact
            // midpoints to even by default.
            return Math.Round(value, 6);

        }
    }
}
