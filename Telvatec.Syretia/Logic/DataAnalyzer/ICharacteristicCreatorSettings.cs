using System.Globalization;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <summary>
    /// Changes a characteristic according to the configuration values.
    /// </summary>
    public interface ICharacteristicCreatorSettings
    {
        Characteristic AngleDimensionsOption(Characteristic inCharacteristic);

        Characteristic ChamferEdgesOption(Characteristic inCharacteristic);

        Characteristic ChamferVariable(Characteristic inCharacteristic);

        Characteristic RoughnessOptions(Characteristic characteristic);

        Characteristic GeometricDimensioningTolerancingOptions(Characteristic characteristic);

        string RadiusEnableOption(string classFriendlyName);

        void DetermMinMaxWithOptions(Characteristic characteristic);

        Characteristic FillMinMaxWithOptions(Characteristic characteristic);

        string CreateTitleText(Characteristic characteristic, CultureInfo culture);

        /// <summary>
        /// Fills the requirement template with the values of the characteristic.
        /// </summary>
        string AssembleRequirement(Characteristic characteristic, string languageCode, string requirementTemplate);

        /// <summary>
        /// Whether the settings allow creating the characteristic.
        /// </summary>
        bool ShouldCreate(Characteristic characteristic, bool multiSelection);

        Characteristic FillUseToleranceTable(Characteristic characteristic, Project project);

        Characteristic FillMissingToleranceOption(Characteristic characteristic);

        string FillWithDecimalPlaces(string value);
    }
}
