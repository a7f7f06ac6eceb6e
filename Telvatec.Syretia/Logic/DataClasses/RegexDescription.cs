using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Telvatec.Syretia.Logic.DataClasses
{
    /// <summary>
    /// One filter of the drawing-text recognition, as built in or read from CustomDefinitions.json.
    /// The parser reads the named groups lowerLim, upperLim, Brackets, InShapes, Count,
    /// ConditionFlag, MinMax, NominalValue, Tolerance1, Tolerance2, Tolerance12, Comment,
    /// Reference, Fit, Infotext and AddConditions of a match.
    /// </summary>
    public class RegexDescription
    {
        private Regex _regex;

        /// <summary>
        /// Custom definitions replace built-in ones of the same name.
        /// </summary>
        public string Name { get; set; }

        public string Pattern { get; set; }

        /// <summary>
        /// Filters of one list run in ascending order.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Replacement text of a prework filter; without it a prework filter does nothing.
        /// </summary>
        public string Replace { get; set; }

        /// <summary>
        /// A prework replacement is applied to the original text too.
        /// </summary>
        public bool PermanentReplace { get; set; }

        /// <summary>
        /// Friendly name of the class a match sets.
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// Friendly name of the special category a match sets.
        /// </summary>
        public string SpecialCategory { get; set; }

        /// <summary>
        /// Friendly names of the tags a match adds.
        /// </summary>
        public List<string> CharacteristicTags { get; set; }

        /// <summary>
        /// The compiled pattern; a match that runs longer than two seconds throws
        /// RegexMatchTimeoutException.
        /// </summary>
        [JsonIgnore]
        public Regex Regex => _regex ??= new Regex(Pattern, RegexOptions.None, TimeSpan.FromSeconds(2));
    }
}
