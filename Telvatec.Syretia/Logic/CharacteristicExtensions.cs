/*
 * Builds a UniqueNumber from a characteristic's prefix, number and postfix, and uses the default
 * value when the number is missing.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
    public static class CharacteristicExtensions
    {
        public static UniqueNumber GetUniqueNumber(this Characteristic c)
        {
            return new UniqueNumber(c.Prefix, c.CharacteristicNumber ?? default, c.Postfix);
        }
    }
}
