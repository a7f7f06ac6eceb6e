/*
 * Wraps a shallow copy of one characteristic tag for editing. Priority, Color and MappedIcpIds are
 * read from the copy in Initialize and written back only by Apply. Name and Description are edited
 * through the localized entry taken from the tag, which is reloaded whenever the culture changes.
 * Initialize needs the injected Localizer, so it must run after construction; DisposeManaged
 * removes the culture subscription it adds. SetAssigned separately works out whether the tag is on
 * all, none or some of a set of characteristics.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Interfaces;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CharacteristicTagViewModel : ValidationViewModelBase, IDeletePending
    {
        #region Fields

        private CharacteristicTagValidator _characteristicTagValidator;
        private bool? _isAssigned;
        private bool _isDeletionPending;
        private LocalizedCharacteristicTag _localizedCharacteristicTag;
        private string _name;
        private string _description;
        private int _priority;
        /// <summary>
        /// Holds the color that was active when OverwriteColor was switched off, so switching it on
        /// again restores that color instead of the default.
        /// </summary>
        private Color? _lastColor;
        private Color? _color;
        private string _mappedIcpIds;

        #endregion Fields

        #region Constructor

        public CharacteristicTagViewModel(ILogging logger, CharacteristicTag characteristicTag)
        {
            if (characteristicTag is null)
            {
                throw new ArgumentNullException(nameof(characteristicTag));
            }

            // Apply writes Priority, Color and MappedIcpIds onto this copy, not onto the argument.
            CharacteristicTag = characteristicTag.ShallowCopy();
        }

        #endregion Constructor

        #region Initialize

        /// <inheritdoc />
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            // Removes the handler added in Initialize, so a disposed view model no longer reloads
            // its localized entry.
            Localizer.UnsubscribeCultureChangedEvent(OnCultureChanged);
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();
            Localizer.SubscribeCultureChangedEvent(OnCultureChanged);

            // Created before the assignments below, because the Priority and Name setters validate
            // all properties and ValidateAllProperties calls this validator.
            _characteristicTagValidator = new CharacteristicTagValidator(Localizer);

            Priority = CharacteristicTag.Priority;
            Color = CharacteristicTag.Color;
            MappedIcpIds = CharacteristicTag.MappedIcpIds;

            UpdateLocalizedProperties();
        }

        #endregion Initialize

        #region Properties

        /// <summary>
        /// Ninject sets this by property injection after the constructor has run, which is why the
        /// subscription and the validator are set up in Initialize.
        /// </summary>
        [Inject]
        public ILocalization Localizer { get; set; }

        public CharacteristicTag CharacteristicTag { get; }

        /// <summary>
        /// true: CharacteristicTag is assigned to all characteristics
        /// false: CharacteristicTag is assigned to none characteristics
        /// null: CharacteristicTag is assigned to some characteristics
        /// </summary>
        public bool? IsAssigned
        {
            get { return _isAssigned; }

            set
            {
                SetProperty(ref _isAssigned, value);
            }
        }

        public bool IsDeletionPending
        {
            get { return _isDeletionPending; }

            set
            {
                // Changing the pending-deletion flag re-runs validation of all properties, not
                // just this one.
                SetPropertyAndValidateAllProperties(ref _isDeletionPending, value);
            }
        }

        public LocalizedCharacteristicTag LocalizedCharacteristicTag
        {
            get
            {
                return _localizedCharacteristicTag;
            }

            set
            {
                // Only a different localized entry refreshes Name and Description; their setters
                // then write the same values back into that entry.
                if (SetProperty(ref _localizedCharacteristicTag, value))
                {
                    Name = LocalizedCharacteristicTag.Name;
                    Description = LocalizedCharacteristicTag.Description;
                }
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // Name edits are mirrored into the current localized entry and re-run full
                // validation; Description below is mirrored the same way without validation.
                if (SetPropertyAndValidateAllProperties(ref _name, value))
                {
                    if (LocalizedCharacteristicTag != null)
                        LocalizedCharacteristicTag.Name = value;
                }
            }
        }

        public string Description
        {
            get { return _description; }

            set
            {
                if (SetProperty(ref _description, value))
                {
                    if (LocalizedCharacteristicTag != null)
                        LocalizedCharacteristicTag.Description = value;
                }
            }
        }

        public int Priority
        {
            get { return _priority; }

            set
            {
                SetPropertyAndValidateAllProperties(ref _priority, value);
            }
        }

        public bool OverwriteColor
        {
            get
            {
                return Color != null;
            }

            set
            {
                // Example: with Color blue, setting false saves blue in _lastColor and clears
                // Color; setting true later restores blue. If nothing was saved, Colors.Red is
                // used. Setting the value it already has changes nothing.
                if (value)
                {
                    if (Color is null)
                    {
                        Color = _lastColor ?? Colors.Red;
                    }
                }
                else
                {
                    if (Color is not null)
                    {
                        _lastColor = Color;
                        Color = null;
                    }
                }
            }
        }

        public Color? Color
        {
            get { return _color; }

            set
            {
                if (SetProperty(ref _color, value))
                {
                    // TextColor and OverwriteColor are computed from Color, so bindings to them
                    // are told to refresh as well.
                    NotifyColorDependents();
                }
            }
        }

        private void NotifyColorDependents()
        {
            OnPropertyChanged(nameof(TextColor));
            OnPropertyChanged(nameof(OverwriteColor));
        }

        public Color TextColor
        {
            get
            {
                // No color is treated as white, which gives black text.
                return IsColorDark(Color ?? Colors.White) ? Colors.White : Colors.Black;
            }
        }

        private bool IsColorDark(Color c)
        {
            // Weighted brightness below 140 on the 0 to 255 scale counts as dark, but only for
            // mostly opaque colors with alpha above 127. Example: pure red (255, 0, 0) weighs 255
            // × 0.299 ≈ 76, so it is dark and gets white text; a half-transparent dark color
            // counts as light and gets black text.
            return (c.R * 0.299 + c.G * 0.587 + c.B * 0.114 < 140) && (c.A > 127);
        }

        public string MappedIcpIds
        {
            get { return _mappedIcpIds; }

            set
            {
                SetProperty(ref _mappedIcpIds, value);
            }
        }

        #endregion Properties

        #region Methods

        public override void ValidateAllProperties()
        {
            ValidationResult = _characteristicTagValidator.Validate(this);
            base.ValidateAllProperties();
        }

        public void SetAssigned(ICharacteristicsEditTagsContract characteristicsEditTagsContract)
        {
            // A null contract or a null characteristic list leaves the state undetermined (null).
            if (characteristicsEditTagsContract?.Characteristics is not null)
            {
                // True when every characteristic has a tagged entry with this tag's Id. An empty
                // characteristic list also passes, since All is true when there are no elements.
                if (characteristicsEditTagsContract.Characteristics.All(
                    c => c.TaggedCharacteristics?.Any(tc => tc.CharacteristicTagId == CharacteristicTag.Id) == true))
                {
                    IsAssigned = true;
                    return;
                }

                // A characteristic whose TaggedCharacteristics is null counts as untagged here,
                // because null != false is true. A mix of tagged and untagged characteristics
                // falls through to null.
                if (characteristicsEditTagsContract.Characteristics.All(
                     c => c.TaggedCharacteristics?.All(tc => tc.CharacteristicTagId != CharacteristicTag.Id) != false))
                {
                    IsAssigned = false;
                    return;
                }
            }

            IsAssigned = null;
        }

        public void Apply()
        {
            // Only these three values are copied back; Name and Description were already written
            // into the localized entry by their setters.
            CharacteristicTag.Priority = Priority;
            CharacteristicTag.Color = Color;
            CharacteristicTag.MappedIcpIds = MappedIcpIds;
        }

        private void UpdateLocalizedProperties()
        {
            // Going through the LocalizedCharacteristicTag setter also refreshes Name and
            // Description.
            LocalizedCharacteristicTag = CharacteristicTag.GetLocalizedProperties();
        }

        private void OnCultureChanged(object sender, EventArgs e)
        {
            UpdateLocalizedProperties();
        }

        #endregion Methods
    }
}
