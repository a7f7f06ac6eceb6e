/*
 * Presents one characteristic for display: a formatted nominal value and tolerances, stamp number
 * text, sort keys, and flags for selection, filtering, insertion marker and custom view. Title and
 * CharacteristicType are cached, computed from the characteristic by the injected fill-properties
 * service in Initialize and in UpdateCharacteristic. The formatted values are computed from the
 * current characteristic on each get. Initialize uses injected services, so it must run after
 * Ninject property injection. Replacing the characteristic through UpdateCharacteristic or
 * UpdateSortNumbers raises a change notification for every property.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;
using System;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CharacteristicViewModel : ViewModel
    {
        #region Fields

        private bool _isSelected;
        private Position _insertMarker;
        private bool _isFiltered;
        private string _title;
        private CharacteristicTypesEnum _characteristicType;
        private bool _customViewAssigned;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The characteristic can be swapped later through UpdateCharacteristic or
        /// UpdateSortNumbers.
        /// </summary>
        public CharacteristicViewModel(Characteristic characteristic)
        {
            Characteristic = characteristic;
        }

        #endregion Constructor

        #region Properties

        [Inject]
        public ICharacteristicCreatorFillProperties CharacteristicCreatorFillProperties { get; set; }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public SelectionService SelectionService { get; set; }

        public Characteristic Characteristic { get; private set; }

        public bool NeedsLeadingPlus
        {
            get
            {
                // Characteristics without a class, and those in the datum or feature control frame
                // class groups, show tolerances without a leading plus; every other class group
                // gets one.
                switch (Characteristic.Class?.ClassGroup)
                {
                    case null:
                    case ClassGroup.DatumClass:
                    case ClassGroup.FeatureControlFrameClass:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public string NominalValue
        {
            get
            {
                // Missing or attributive characteristics have no numeric value to show, so this
                // getter and both tolerance getters return null for them.
                if (Characteristic is null || Characteristic.IsAttributiveType)
                {
                    return null;
                }
                // Angle values go through AngleConverter.EnsureAngle; other values are shown as
                // stored.
                return Characteristic.IsAngle()
                    ? AngleConverter.EnsureAngle(Characteristic.NominalValue)
                    : Characteristic.NominalValue;
            }
        }

        public string UpperTolerance
        {
            get
            {
                if (Characteristic is null || Characteristic.IsAttributiveType)
                {
                    return null;
                }

                string toleranceValue = Characteristic.IsAngle()
                    ? AngleConverter.EnsureAngle(Characteristic.UpperTolerance)
                    : Characteristic.UpperTolerance;

                // The tolerance is angle-formatted first and only then given a leading plus, if
                // the class group needs one.
                return NeedsLeadingPlus ? toleranceValue.WithLeadingPlus() : toleranceValue;
            }
        }

        public string LowerTolerance
        {
            get
            {
                if (Characteristic is null || Characteristic.IsAttributiveType)
                {
                    return null;
                }

                string toleranceValue = Characteristic.IsAngle()
                    ? AngleConverter.EnsureAngle(Characteristic.LowerTolerance)
                    : Characteristic.LowerTolerance;

                return NeedsLeadingPlus ? toleranceValue.WithLeadingPlus() : toleranceValue;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public Position InsertMarker
        {
            get { return _insertMarker; }

            set
            {
                SetProperty(ref _insertMarker, value);
            }
        }

        public bool IsFiltered
        {
            get { return _isFiltered; }

            set { SetProperty(ref _isFiltered, value); }
        }

        public bool UndefinedProperties
        {
            get
            {
                // True only when a tolerance table is used, its Id is present and not Guid.Empty,
                // and no column is chosen. Example: a table Id with an empty column gives true; an
                // absent Id or Guid.Empty gives false.
                if (Characteristic.UseToleranceTable)
                {
                    if (Characteristic.ToleranceTableId.HasValue)
                    {
                        if (Characteristic.ToleranceTableId.Value != Guid.Empty 
                            && Characteristic.ToleranceTableColumn.IsNullOrEmpty())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                // Line feeds are stripped before storing, so the title stays on one line.
                SetProperty(ref _title, value.RemoveLineFeeds());
            }
        }

        public CharacteristicTypesEnum CharacteristicType
        {
            get { return _characteristicType; }

            set
            {
                SetProperty(ref _characteristicType, value);
            }
        }

        public string StampNumber
        {
            get
            {
                // Uses the MinimumStampNumberDigits setting; an empty string when there is no
                // characteristic.
                return Characteristic?.StampNumberFull(SettingsManager.Settings.MinimumStampNumberDigits.Value) ?? "";
            }
        }

        public string StampNumberFull
        {
            get
            {
                // A single instance, or the split setting switched off, shows just the plain stamp
                // number.
                if (Characteristic.Count < 2 || !(bool)SettingsManager.Settings.MultiCharacteristicSplitt)
                {
                    return StampNumber;
                }

                var stampNumberFull = string.Empty;
                // The postfix counts across all lines and skips numbers already in use, so a used
                // number shifts every following line.
                var postfix = 1;
                for (var i = 1; i <= Characteristic.Count; i++)
                {
                    // A line break goes before every line except the first.
                    if (!string.IsNullOrWhiteSpace(stampNumberFull))
                    {
                        stampNumberFull += "\r\n";
                    }

                    // At most 12 numbered lines are built; the 13th pass adds "..." and ends the
                    // list.
                    if (i > 12)
                    {
                        stampNumberFull += "...";
                        break;
                    }

                    // A missing characteristic number is checked as 1.
                    var usedNumberEntry = new UsedNumberEntry(
                        Characteristic.Prefix,
                        Characteristic.CharacteristicNumber ?? 1,
                        Characteristic.Postfix + $".{postfix}");

                    // Example: Count 3 with postfix .2 already used gives the lines S.1, S.3 and
                    // S.4, where S is StampNumber.
                    while (CharacteristicLogic.UsedNumberExists(usedNumberEntry))
                    {
                        postfix++;
                        usedNumberEntry.uniqueNumber.Postfix = Characteristic.Postfix + $".{postfix}";
                    }

                    // The check above uses prefix, number and postfix, but the line shown is
                    // StampNumber followed by the postfix.
                    stampNumberFull += $"{StampNumber}.{postfix}";
                    postfix++;
                }

                return stampNumberFull;
            }
        }

        public string StampNumberFullForSorting
        {
            get
            {
                return Characteristic?.StampNumberFullForSorting ?? "";
            }
        }

        public string SortNumber
        {
            get { return Characteristic.SortNumber; }
        }

        public decimal SortNumberAsDecimal
        {
            get { return Characteristic.SortNumberAsDecimal; }
        }

        public bool CustomViewAssigned
        {
            get
            {
                return _customViewAssigned;
            }

            set
            {
                SetProperty(ref _customViewAssigned, value);
            }
        }

        #endregion Properties

        #region Methods

        public override void Initialize()
        {
            base.Initialize();
            // Written to the field directly, so no change notification is raised during
            // initialization.
            _isSelected = SelectionService.IsSelected(Characteristic);
            UpdateTitle();
            UpdateType();
        }

        internal void UpdateCharacteristic(Characteristic newCharacteristic)
        {
            Characteristic = newCharacteristic;
            UpdateTitle();
            UpdateType();

            // A null property name tells bindings that every property has changed.
            OnPropertyChanged(null);
        }

        internal void UpdateSortNumbers(Characteristic newCharacteristic)
        {
            Characteristic = newCharacteristic;
            // Unlike UpdateCharacteristic, this keeps the cached Title and CharacteristicType.
            OnPropertyChanged(null);
        }

        private void UpdateType()
        {
            CharacteristicType = CharacteristicCreatorFillProperties.GetType(Characteristic);
        }

        internal void UpdateTitle()
        {
            Title = CharacteristicCreatorFillProperties.GetLabel(Characteristic);
        }

        #endregion Methods
    }
}
