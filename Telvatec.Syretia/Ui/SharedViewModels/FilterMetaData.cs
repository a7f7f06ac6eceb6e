using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// What a filter can choose from: the classes, special categories and tags of the project.
    /// </summary>
    public class FilterMetaData
    {
        public IList<CharacteristicClass> CharacteristicClasses { get; set; } = new List<CharacteristicClass>();

        public IList<SpecialCategory> SpecialCategories { get; set; } = new List<SpecialCategory>();

        public IList<CharacteristicTag> CharacteristicTags { get; set; } = new List<CharacteristicTag>();
    }
}
