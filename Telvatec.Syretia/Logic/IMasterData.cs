using Telvatec.Syretia.CrossCutting.DataModel;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Loads master data from the database.
    /// </summary>
    public interface IMasterData
    {
        /// <summary>
        /// load characteristic classes from database.
        /// </summary>
        ICollection<CharacteristicClass> LoadCharacteristicClasses();

        /// <summary>
        /// Loads the extended form of the characteristic classes.
        /// </summary>
        ICollection<CharacteristicClassExt> LoadCharacteristicClassesExt();

        /// <summary>
        /// load special categories from database.
        /// </summary>
        ICollection<SpecialCategory> LoadSpecialCategories();

        /// <summary>
        /// load tags files from database.
        /// </summary>
        ICollection<CharacteristicTag> LoadCharacteristicTags();

        /// <summary>
        /// load Stamp template from database.
        /// </summary>
        ICollection<StampTemplate> LoadStampTemplates();

        /// <summary>
        /// Saves mappings of characteristic ids.
        /// </summary>
        void SaveCharacteristicIdMapperItems(IEnumerable<CharacteristicIdMapperItem> characteristicIdMapperList);
    }
}
