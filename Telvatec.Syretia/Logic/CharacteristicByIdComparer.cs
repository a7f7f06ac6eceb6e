/*
 * Treats two characteristics as equal when their Id values match, whatever their other properties
 * are, so collections and LINQ set operations can deduplicate characteristics by identity.
 */
using System;
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
    public class CharacteristicByIdComparer : IEqualityComparer<Characteristic>
    {
        /// <summary>
        /// Compares only Id.
        /// </summary>
        public bool Equals(Characteristic x, Characteristic y)
        {
            // The same reference, including both being null, counts as equal before any Id is
            // read.
            if (ReferenceEquals(x, y))
                return true;

            if (x is null)
                return false;
            
            if (y is null)
                return false;
            
            return x.Id.Equals(y.Id);
        }

        /// <summary>
        /// Hash over Id. If Id is empty, 0.
        /// </summary>
        public int GetHashCode(Characteristic obj)
        {
            if (!obj.Id.Equals(Guid.Empty))
                return obj.Id.GetHashCode();

            return 0;
        }
    }


}
