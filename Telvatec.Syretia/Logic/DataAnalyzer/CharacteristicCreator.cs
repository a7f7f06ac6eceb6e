/*
 * Builds a Characteristic from a parsed RegexCharacteristic by copying its raw text and values,
 * then passing the object through a fixed chain of steps: class lookup, special category,
 * tolerance-table flag, creation check, tags, min/max, tolerance, options and comment. The work is
 * split between two injected collaborators. One fills properties from lookup collections and
 * tolerance tables; the other applies settings-driven rules such as decimal places and the
 * creation decision. The value returned by each call is reassigned to the local variable before
 * the next step runs. A failed creation check or any exception in the chain gives a null result.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.DataClasses;

using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <inheritdoc cref="ICharacteristicCreator"/>
    public class CharacteristicCreator : ICharacteristicCreator
    {
        private readonly ICharacteristicCreatorFillProperties _creatorFillProperties;
        private readonly ICharacteristicCreatorSettings _creatorWithSettings;
        private readonly ILogging _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacteristicCreator"/> class.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        /// <param name="creatorFillProperties">The creator fill properties.</param>
        /// <param name="creatorWithSettings">The creator with settings.</param>
        public CharacteristicCreator(
            ILogging logger,
            ICharacteristicCreatorFillProperties creatorFillProperties,
            ICharacteristicCreatorSettings creatorWithSettings)
        {
            _logger = logger;
            _logger.Trace("Constructor {0}", nameof(CharacteristicCreator));

            _creatorFillProperties = creatorFillProperties;
            _creatorWithSettings = creatorWithSettings;
        }

        /// <summary>
        /// Creates the characteristic.
        /// </summary>
        public Characteristic CreateCharacteristic(
        RegexCharacteristic regexCharacteristic,
        ICollection<CharacteristicClass> classes,
        ICollection<CharacteristicTag> characteristicTags,
        ICollection<SpecialCategory> specialCategories,
        SpecialCategory scUserOverride,
        Project project,
        CharacteristicClass stampAsClass,
        bool multiSelection,
        bool forceCreation)
        {
            _logger.Trace($"{nameof(CreateCharacteristic)}");
            try
            {
                // Null nominal and tolerance strings are replaced by empty strings, so the
                // characteristic starts with non-null text in these three fields.
                var characteristic = new Characteristic
                {
                    OriginalCadText = regexCharacteristic.OriginalText,
                    Text = regexCharacteristic.OriginalText,
                    LocalizedProperties = new List<LocalizedCharacteristic>(),
                    NominalValue = regexCharacteristic.NominalValue != null ?  regexCharacteristic.NominalValue : string.Empty,
                    UpperTolerance = regexCharacteristic.UpperTolerance != null ? regexCharacteristic.UpperTolerance : string.Empty,
                    LowerTolerance = regexCharacteristic.LowerTolerance != null ? regexCharacteristic.LowerTolerance : string.Empty,
                    MinMax = regexCharacteristic.MinMax,
                    ConditionsString = regexCharacteristic.ConditionFlag,
                    Fit = regexCharacteristic.Fit
                };

                if (!string.IsNullOrWhiteSpace(regexCharacteristic.Reference))
                {
                    characteristic.Reference = regexCharacteristic.Reference;
                }

                // Count is copied only when it differs from its type's default value; otherwise
                // the characteristic keeps its own initial Count.
                if (regexCharacteristic.Count != default)
                {
                    characteristic.Count = regexCharacteristic.Count;
                }

                // A class stamped by the caller takes precedence over the class name parsed from
                // the text. Resolving the class first puts its type and units on the
                // characteristic before every later step runs.
                characteristic = _creatorFillProperties.FindClassAndSetCharacteristicType(characteristic, stampAsClass?.FriendlyName ?? regexCharacteristic.Class, classes);

                //specialCategories
                if (scUserOverride != null)
                {
                    //set from user selection in Dialog
                    characteristic.SpecialCategory = scUserOverride;
                    // A user-chosen category bypasses the name lookup in FindSpecialCategory
                    // entirely.
                    characteristic.SpecialCategoryId = scUserOverride.Id;
                }
                else
                    characteristic = _creatorFillProperties.FindSpecialCategory(characteristic, regexCharacteristic.SpecialCategory, specialCategories);

                characteristic = _creatorWithSettings.FillUseToleranceTable(characteristic, project);

                // With forceCreation set, ShouldCreate is never consulted. When the check rejects
                // the characteristic, null is returned before tags, tolerances and the comment are
                // filled, so callers must expect null.
                if (!forceCreation)
                    if (!_creatorWithSettings.ShouldCreate(characteristic, multiSelection))
                        return null;

                characteristic = _creatorFillProperties.FillCharacteristicTags(characteristic, regexCharacteristic.CharacteristicTags, characteristicTags);
                characteristic = _creatorWithSettings.FillMinMaxWithOptions(characteristic);
                // Tolerance determination runs after the min/max options are applied and before
                // the missing-tolerance option, so each step sees the output of the one before it.
                characteristic = _creatorFillProperties.DetermTolerance(characteristic);
                characteristic = _creatorWithSettings.FillMissingToleranceOption(characteristic);
                characteristic = Options(characteristic);

                //comment
                characteristic = _creatorFillProperties.FillComment(characteristic, regexCharacteristic.Comment);

                // Decimal places are applied again at the end, because the tolerance steps may
                // have replaced the tolerance strings.
                characteristic.NominalValue = _creatorWithSettings.FillWithDecimalPlaces(characteristic.NominalValue);
                characteristic.UpperTolerance = _creatorWithSettings.FillWithDecimalPlaces(characteristic.UpperTolerance);
                characteristic.LowerTolerance = _creatorWithSettings.FillWithDecimalPlaces(characteristic.LowerTolerance);

                return characteristic;

            }
            catch (System.Exception ex)
            {
                // Exceptions from any step end up here, including the ArgumentException raised
                // when no class or special category exists at all. They are logged as a warning
                // and turned into a null result.
                _logger.Warn(ex, "Cannot CreateCharacteristic from regexCharacteristic");
                return null;
            }
        }

        #region options

        /// <summary>
        /// Options.
        /// </summary>
        private Characteristic Options(Characteristic characteristic)
        {
            // Applies five settings-driven option rules in a fixed order, each receiving the
            // characteristic returned by the one before.
            characteristic = _creatorWithSettings.AngleDimensionsOption(characteristic);
            characteristic = _creatorWithSettings.GeometricDimensioningTolerancingOptions(characteristic);
            characteristic = _creatorWithSettings.RoughnessOptions(characteristic);
            characteristic = _creatorWithSettings.ChamferEdgesOption(characteristic);
            characteristic = _creatorWithSettings.ChamferVariable(characteristic);
            return characteristic;
        }
        #endregion
    }
}
