/*
 * Exposes one parameterless Get that returns characteristic classes as a collection.
 */
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    public interface ICharacteristicClassLogic
    {
        ICollection<CrossCutting.DataModel.CharacteristicClass> Get();
    }
}
