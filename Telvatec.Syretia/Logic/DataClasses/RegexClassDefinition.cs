using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.DataClasses
{
    /// <summary>
    /// The three filter lists of the drawing-text recognition: prework filters rewrite the text,
    /// rough filters all run, main filters run until the text is used up.
    /// </summary>
    public class RegexClassDefinition
    {
        public List<RegexDescription> PreworkFilters { get; set; } = new List<RegexDescription>();

        public List<RegexDescription> RoughFilters { get; set; } = new List<RegexDescription>();

        public List<RegexDescription> MainFilters { get; set; } = new List<RegexDescription>();
    }
}
