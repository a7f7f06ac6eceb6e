using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Compares inspection plan version attributes by Key only, so an attribute whose value
    /// changed still counts as the same attribute.
    /// </summary>
    public class JustByKeyComparer : IEqualityComparer<InspectionPlanVersionAttribute>
    {
        public bool Equals(InspectionPlanVersionAttribute x, InspectionPlanVersionAttribute y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return string.Equals(x.Key, y.Key);
        }

        public int GetHashCode(InspectionPlanVersionAttribute obj)
        {
            return obj.Key?.GetHashCode() ?? 0;
        }
    }
}
