/*
 * Marks a type that carries a collection of per-language entries of type T.
 */
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    public interface ILocalizable<T> where T : ILocalized
    {
        ICollection<T> LocalizedProperties { get; set; }
    }
}
