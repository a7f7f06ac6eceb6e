using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// The parts the regex parser reads out of a drawing text. WorkingText is the part not yet
  /// consumed by a filter; OriginalText is the text the characteristic keeps.
  /// </summary>
  public class RegexCharacteristic
  {
    public string OriginalText { get; set; }

    public string WorkingText { get; set; }

    public string Infotext { get; set; }

    /// <summary>
    /// Friendly name of the characteristic class.
    /// </summary>
    public string Class { get; set; }

    /// <summary>
    /// Friendly name of the special category.
    /// </summary>
    public string SpecialCategory { get; set; }

    /// <summary>
    /// Friendly names of the characteristic tags.
    /// </summary>
    public List<string> CharacteristicTags { get; set; }

    public string NominalValue { get; set; }

    public string UpperTolerance { get; set; }

    public string LowerTolerance { get; set; }

    public MinMaxEnum MinMax { get; set; } = MinMaxEnum.None;

    public string ConditionFlag { get; set; }

    public string Fit { get; set; }

    public string Reference { get; set; }

    public int Count { get; set; }

    public string Comment { get; set; }

    /// <summary>
    /// False when a prework filter left no text to analyse.
    /// </summary>
    public bool ShouldCreateCharacteristic { get; set; } = true;
  }
}
