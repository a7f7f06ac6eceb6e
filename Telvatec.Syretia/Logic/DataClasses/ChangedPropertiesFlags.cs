/*
 * Each member holds one bit, so a set of differing properties is the bitwise OR of its members and
 * None is the empty set.
 */
using System;

namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// The properties that differ between a source and a target characteristic.
  /// </summary>
  [Flags]
  public enum ChangedPropertiesFlags
  {
    None = 0,
    Text = 1 << 0,
    Type = 1 << 1,
    NominalValue = 1 << 2,
    NominalUnit = 1 << 3,
    UpperTolerance = 1 << 4,
    LowerTolerance = 1 << 5,
    ToleranceUnit = 1 << 6,
    Fit = 1 << 7,
    Count = 1 << 8,
    Reference = 1 << 9,
    ReferenceSystem = 1 << 10,
    MinMax = 1 << 11,
    Conditions = 1 << 12,
    UseToleranceTable = 1 << 13,
    ToleranceTableId = 1 << 14,
    ToleranceTableColumn = 1 << 15,
    Class = 1 << 16,
    Category = 1 << 17,
    CustomProperties = 1 << 18,
    Tag = 1 << 19,
    Comment = 1 << 20,
    /// <summary>
    /// (1 &lt;&lt; 21) - 1 sets the 21 low bits, so All equals the OR of every member from Text to
    /// Comment.
    /// </summary>
    All = (1 << 21) - 1,
  }
}
