using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.DataClasses;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <summary>
    /// Builds a characteristic from the parts the regex parser read.
    /// </summary>
    public interface ICharacteristicCreator
    {
        /// <summary>
        /// Returns null when the settings refuse the characteristic (unless forceCreation) or when
        /// it cannot be built.
        /// </summary>
        Characteristic CreateCharacteristic(
            RegexCharacteristic regexCharacteristic,
            ICollection<CharacteristicClass> classes,
            ICollection<CharacteristicTag> characteristicTags,
            ICollection<SpecialCategory> specialCategories,
            SpecialCategory scUserOverride,
            Project project,
            CharacteristicClass stampAsClass,
            bool multiSelection,
            bool forceCreation);
    }
}
