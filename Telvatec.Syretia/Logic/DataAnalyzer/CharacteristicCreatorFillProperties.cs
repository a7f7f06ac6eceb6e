/*
 * Supplies the property-filling steps used while a characteristic is created. These resolve the
 * class and special category from lookup collections by friendly name, attach tags, write a
 * localized comment and compute tolerances. Tolerances come from the tolerance table service,
 * either by fit designation or by table id and column. For explicit min/max values the work is
 * delegated to the settings object. Table results are formatted with the invariant culture and
 * passed through WithLeadingPlus. Several methods change the passed characteristic in place and
 * return the same instance, or return null for a null characteristic. The class and
 * special-category lookups fall back to a default entry and throw only when the collection is
 * empty.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <inheritdoc cref="ICharacteristicCreatorFillProperties"/>
    public class CharacteristicCreatorFillProperties : ICharacteristicCreatorFillProperties
    {
        private readonly ICharacteristicCreatorSettings _creatorWithSettings;
        private readonly ILogging _logger;
        private readonly IToleranceTableService _toleranceTableService;
        private readonly ILocalization _localization;

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacteristicCreatorFillProperties"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="toleranceTableService">The tolerance table service.</param>
        /// <param name="creatorWithSettings">The creator with settings.</param>
        /// <param name="localization">The localization.</param>
        public CharacteristicCreatorFillProperties(
            ILogging logger,
            IToleranceTableService toleranceTableService,
            ICharacteristicCreatorSettings creatorWithSettings,
            ILocalization localization)
        {
            _logger = logger;
            _logger.Trace("Constructor {0}", nameof(CharacteristicCreatorFillProperties));

            _toleranceTableService = toleranceTableService;
            _creatorWithSettings = creatorWithSettings;
            _localization = localization;
        }

        #region fill characteristic

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <returns></returns>
        public CharacteristicTypesEnum GetType(Characteristic characteristic)
        {
            // Unlike most members here, a null characteristic raises ArgumentNullException instead
            // of producing null.
            _logger.Trace("GetType");
            if (characteristic == null)
            {
                throw new System.ArgumentNullException(nameof(characteristic));
            }

            return characteristic.CharacteristicType;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public string GetLabel(Characteristic characteristic)
        {
            _logger.Trace("GetLabel");
            // A null characteristic yields an empty string; otherwise the label is built for the
            // current UI culture.
            return characteristic != null ? GetLabel(characteristic, _localization.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The friendly name of the Characteristic in the provided culture.</returns>
        public string GetLabel(Characteristic characteristic, CultureInfo culture)
        {
            // The label text is built entirely by the settings object.
            return _creatorWithSettings.CreateTitleText(characteristic, culture);
        }

        /// <summary>
        /// Determines the tolerance.
        /// </summary>
        public Characteristic DetermTolerance(Characteristic characteristic)
        {
            _logger.Trace("DetermTolerance");
            if (characteristic == null)
            {
                return null;
            }

            // A fit designation takes priority over the tolerance-table flag. If neither applies,
            // the existing tolerance strings are returned unchanged and no decimal places are
            // applied.
            if (!string.IsNullOrEmpty(characteristic.Fit))
            {
                // Passing an empty string means a bound the service cannot supply becomes empty
                // rather than null.
                DetermToleranceByFit(characteristic, "");
                characteristic.UpperTolerance = _creatorWithSettings.FillWithDecimalPlaces(characteristic.UpperTolerance);
                characteristic.LowerTolerance = _creatorWithSettings.FillWithDecimalPlaces(characteristic.LowerTolerance);
            }
            else if (characteristic.UseToleranceTable)
            {
                // A non-default MinMax is handled by the settings object; only otherwise is the
                // table column consulted.
                if (characteristic.MinMax != default)
                {
                    DetermToleranceByMinMax(characteristic);
                }
                else
                {
                    DetermToleranceByTableColumn(characteristic, "");
                }

                characteristic.UpperTolerance = _creatorWithSettings.FillWithDecimalPlaces(characteristic.UpperTolerance);
                characteristic.LowerTolerance = _creatorWithSettings.FillWithDecimalPlaces(characteristic.LowerTolerance);
            }

            return characteristic;
        }

        /// <summary>
        /// Determs the fit tolerance.
        /// </summary>
        private void DetermToleranceByFit(Characteristic characteristic, string defaultValue = default)
        {
            if (characteristic == null)
            {
                return;
            }

            // The lookup uses the decimal form of the nominal value. A null tolerance, or a
            // missing bound, leaves that bound at defaultValue. The invariant culture keeps a '.'
            // decimal separator whatever the current culture is.
            var tolerance = _toleranceTableService.GetFitTolerance(characteristic.NominalValueAsDecimal, characteristic.Fit);
            characteristic.LowerTolerance =
                string.Concat(tolerance?.Lower.HasValue == true ? tolerance.Lower.Value.ToString(CultureInfo.InvariantCulture).WithLeadingPlus() : defaultValue);
            characteristic.UpperTolerance =
                string.Concat(tolerance?.Upper.HasValue == true ? tolerance.Upper.Value.ToString(CultureInfo.InvariantCulture).WithLeadingPlus() : defaultValue);
            // The flag is cleared after fit bounds are written, so the characteristic no longer
            // reports tolerance-table use.
            characteristic.UseToleranceTable = false;
        }

        /// <summary>
        /// Determs the explicit min/max tolerance.
        /// </summary>
        private void DetermToleranceByMinMax(Characteristic characteristic)
        {
            if (characteristic == null)
            {
                return;
            }

            _creatorWithSettings.DetermMinMaxWithOptions(characteristic);
        }

        /// <summary>
        /// Determs the tolerance from table column.
        /// </summary>
        private void DetermToleranceByTableColumn(Characteristic characteristic, string defaultValue = default)
        {
            if (characteristic == null)
            {
                return;
            }

            var toleranceTableId = characteristic.ToleranceTableId;
            // Without a table id or a column, the method returns early and the existing tolerance
            // strings stay as they are.
            if (!toleranceTableId.HasValue)
            {
                return;
            }

            var toleranceTableColumn = characteristic.ToleranceTableColumn;
            if (toleranceTableColumn == null)
            {
                return;
            }

            // Starting from an empty Tolerance means that an UnknownToleranceFieldException leaves
            // both bounds at defaultValue. Other exception types propagate to the caller.
            var tolerance = new Tolerance(null, null);
            try
            {
                tolerance = _toleranceTableService.GetTolerance(characteristic.NominalValueAsDecimal, toleranceTableId.Value, toleranceTableColumn);
            }
            catch (UnknownToleranceFieldException)
            {
                _logger.Warn($"Tolerance not found for value {characteristic.NominalValueAsDecimal} in table {toleranceTableId.Value}, column {toleranceTableColumn}");
            }
            // This requires characteristic.Class to be set, which
            // FindClassAndSetCharacteristicType does. For the Angle class group a degree sign is
            // appended to each bound found in the table, but not to defaultValue.
            var angle = characteristic.Class.ClassGroup == CrossCutting.DataModel.Enums.ClassGroup.Angle ? "°" : "";

            characteristic.LowerTolerance =
                string.Concat(tolerance?.Lower.HasValue == true ? tolerance.Lower.Value.ToString(CultureInfo.InvariantCulture).WithLeadingPlus() + angle : defaultValue);
            characteristic.UpperTolerance =
                string.Concat(tolerance?.Upper.HasValue == true ? tolerance.Upper.Value.ToString(CultureInfo.InvariantCulture).WithLeadingPlus() + angle : defaultValue);
        }

        /// <summary>
        /// Fills the comment.
        /// </summary>
        public Characteristic FillComment(Characteristic characteristic, string comment)
        {
            _logger.Trace("FillComment");

            // Only a null comment leaves localized data untouched. An empty or whitespace comment
            // skips the first branch and replaces the list with a single entry holding that
            // comment.
            if (comment == null)
            {
                return characteristic;
            }

            if (characteristic.LocalizedProperties.NotNullAny() && !string.IsNullOrWhiteSpace(comment))
            {
                var localizedCharacteristic = characteristic.GetLocalizedProperties();
                // If the entry returned by GetLocalizedProperties matches the current two-letter
                // language, only its comment is changed. Otherwise the whole list is replaced, so
                // entries in other languages are dropped.
                if (localizedCharacteristic.LanguageCode.Equals(_localization.CurrentCulture.TwoLetterISOLanguageName))
                {
                    localizedCharacteristic.Comment = comment;
                }
                else
                {
                    characteristic = CreateLocalizedCharacteristicsWithComment(characteristic, comment);
                }
            }
            else
            {
                characteristic = CreateLocalizedCharacteristicsWithComment(characteristic, comment);
            }

            return characteristic;
        }

        private Characteristic CreateLocalizedCharacteristicsWithComment(Characteristic characteristic, string comment)
        {
            _logger.Trace("CreateLocalizedCharacteristicsWithComment");

            if (characteristic == null)
            {
                return null;
            }
            // Any existing localized list is discarded, leaving exactly one entry for the current
            // language.
            characteristic.LocalizedProperties = new List<LocalizedCharacteristic>() {
                    new LocalizedCharacteristic(){
                        LanguageCode = _localization.CurrentCulture.TwoLetterISOLanguageName,
                        Comment = comment} };
            return characteristic;
        }

        /// <summary>
        /// Fills the characteristic tags.
        /// </summary>
        public Characteristic FillCharacteristicTags(Characteristic characteristic, List<string> characteristicTags, ICollection<CharacteristicTag> characteristicTagsFromContext)
        {
            _logger.Trace("FillCharacteristicTags");
            if (characteristic == null)
            {
                return null;
            }

            if (characteristicTags == null)
            {
                return characteristic;
            }

            // A non-null tag list always replaces the existing tagged list, even when no name
            // matches, which leaves an empty list. Names are matched case-insensitively and
            // unknown or blank names are skipped. Duplicates are kept: ["Key", "key"] against a
            // tag named "KEY" adds two entries with the same id.
            characteristic.TaggedCharacteristics = new List<TaggedCharacteristic>();
            foreach (var tag in characteristicTags)
            {
                if (!string.IsNullOrWhiteSpace(tag))
                {
                    var ct = characteristicTagsFromContext.FirstOrDefault(t => t.FriendlyName.Equals(tag, StringComparison.OrdinalIgnoreCase));
                    if (ct != null)
                    {
                        var taggedCharacteristic = new TaggedCharacteristic
                        {
                            CharacteristicTagId = ct.Id
                        };

                        characteristic.TaggedCharacteristics.Add(taggedCharacteristic);
                    }
                }
            }

            return characteristic;
        }

        /// <summary>
        /// Find the special category.
        /// </summary>
        public Characteristic FindSpecialCategory(Characteristic characteristic, string specialType, ICollection<SpecialCategory> specialCategories)
        {
            _logger.Trace($"{nameof(FindSpecialCategory)}");
            if (characteristic == null)
            {
                return null;
            }
            // A null category collection returns null rather than the characteristic.
            if (specialCategories == null)
            {
                return null;
            }

            try
            {
                var sp = (SpecialCategory)null;
                // The requested name is matched exactly and case-sensitively. When there is no
                // match, the lookup falls back to the category named "CommonCharacteristic" and
                // then to the first entry.
                if (!string.IsNullOrEmpty(specialType))
                {
                    sp = specialCategories.FirstOrDefault(s => s.FriendlyName.Equals(specialType));
                }
                if (sp == null)
                {
                    sp = specialCategories.FirstOrDefault(s => s.FriendlyName.Equals("CommonCharacteristic")) ??
                         specialCategories.FirstOrDefault();
                }

                // This is reached only when the collection is empty. The catch below logs the
                // exception and rethrows it unchanged.
                if (sp == null)
                    throw new ArgumentException("Could not found any class", nameof(specialType));

                characteristic.SpecialCategoryId = sp.Id;
                characteristic.SpecialCategory = sp;
            }
            catch (Exception ex)
            {
                _logger.Error(nameof(FindSpecialCategory), ex);
                throw;
            }
            return characteristic;
        }

        /// <summary>
        /// Finds the class type and set the corresponding characteristic type.
        /// </summary>
        public Characteristic FindClassAndSetCharacteristicType(Characteristic characteristic, string friendlyName, ICollection<CharacteristicClass> classes)
        {
            _logger.Trace("FindClassAndSetCharacteristicType");
            if (characteristic == null)
            {
                return null;
            }

            // A null class collection returns the characteristic unchanged, with no class, type or
            // units set.
            if (classes == null)
            {
                return characteristic;
            }

            CharacteristicClass cc = null;
            // The name first passes through RadiusEnableOption, which may change it. The lookup
            // then tries three matches in turn: exact, case-insensitive, and case-insensitive with
            // all whitespace removed. For example, "Outer  Diameter" finds a class named
            // "outerdiameter" only at the third match.
            friendlyName = _creatorWithSettings.RadiusEnableOption(friendlyName);
            if (!string.IsNullOrWhiteSpace(friendlyName))
            {
                cc = classes.FirstOrDefault(c => c.FriendlyName.Equals(friendlyName));
                if (cc == null)
                {
                    cc = classes.FirstOrDefault(c => c.FriendlyName.Equals(friendlyName, StringComparison.OrdinalIgnoreCase));
                    if (cc == null)
                    {
                        var cleanFriendlyName = Regex.Replace(friendlyName, @"\s+", "");
                        cc = classes.FirstOrDefault(c => Regex.Replace(c.FriendlyName, @"\s+", "").Equals(cleanFriendlyName, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }

            if (cc == null)
            {
                // An unmatched or blank name falls back to the class named "Infotext" and then to
                // the first class.
                cc = classes.FirstOrDefault(c => c.FriendlyName.Equals("Infotext")) ?? classes.FirstOrDefault();
            }

            if (cc == null)
                throw new ArgumentException($"Could not found any class", nameof(friendlyName));

            // The class id, type and both units are copied from the chosen class.
            // DetermToleranceByTableColumn later reads the Class set here.
            characteristic.ClassId = cc.Id;
            characteristic.Class = cc;
            characteristic.CharacteristicType = cc.CharacteristicType;
            characteristic.NominalUnit = cc.NominalUnit;
            characteristic.ToleranceUnit = cc.ToleranceUnit;
            return characteristic;
        }

        #endregion fill characteristic
    }
}
