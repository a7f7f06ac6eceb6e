using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Takes two access entries as equal when they name the same element.
    /// </summary>
    public class JustCompareNameEquality : IEqualityComparer<UiAccessInfo>
    {
        public bool Equals(UiAccessInfo x, UiAccessInfo y)
        {
            return x?.AffectedElementName == y?.AffectedElementName;
        }

        public int GetHashCode(UiAccessInfo obj)
        {
            return obj?.AffectedElementName?.GetHashCode() ?? 0;
        }
    }
}
