using System.Collections.Generic;
using System.Globalization;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <summary>
    /// Fills the properties of a new characteristic from master data and tolerance tables, and
    /// names characteristics.
    /// </summary>
    public interface ICharacteristicCreatorFillProperties
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        CharacteristicTypesEnum GetType(Characteristic characteristic);

        /// <summary>
        /// Gets the label in the current culture.
        /// </summary>
        string GetLabel(Characteristic characteristic);

        /// <summary>
        /// Gets the label in the given culture.
        /// </summary>
        string GetLabel(Characteristic characteristic, CultureInfo culture);

        /// <summary>
        /// Determines the tolerance.
        /// </summary>
        Characteristic DetermTolerance(Characteristic characteristic);

        /// <summary>
        /// Fills the comment.
        /// </summary>
        Characteristic FillComment(Characteristic characteristic, string comment);

        /// <summary>
        /// Fills the characteristic tags.
        /// </summary>
        Characteristic FillCharacteristicTags(Characteristic characteristic, List<string> characteristicTags, ICollection<CharacteristicTag> characteristicTagsFromContext);

        /// <summary>
        /// Finds the special category.
        /// </summary>
        Characteristic FindSpecialCategory(Characteristic characteristic, string specialType, ICollection<SpecialCategory> specialCategories);

        /// <summary>
        /// Finds the class and sets the corresponding characteristic type.
        /// </summary>
        Characteristic FindClassAndSetCharacteristicType(Characteristic characteristic, string friendlyName, ICollection<CharacteristicClass> classes);
    }
}
