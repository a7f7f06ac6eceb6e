using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// A view model whose characteristics get their tags edited from a context menu.
    /// </summary>
    public interface ICharacteristicsEditTagsContract
    {
        IEnumerable<Characteristic> Characteristics { get; }
    }
}
