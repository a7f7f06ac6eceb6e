using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;
using Telvatec.Syretia.Logic.DataClasses;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <summary>
    /// Reads the parts of a characteristic out of a drawing text.
    /// </summary>
    public interface IRegexParser
    {
        /// <summary>
        /// Parses the text; a given class is forced onto the result. Returns null for a null text.
        /// </summary>
        RegexCharacteristic GetCharacteristic(string inputString, IDictionary<string, ClassGroup> classGroupLookup, CharacteristicClass stampAsClass);
    }
}
