using System;

namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// One entry of the used-number registry: the number of a characteristic together with the
  /// characteristic, document version and inspection plan version that hold it. Two entries are
  /// equal when their numbers are equal, so an entry with empty ids finds a registered number.
  /// </summary>
  public class UsedNumberEntry : IEquatable<UsedNumberEntry>, IComparable<UsedNumberEntry>
  {
    public UniqueNumber uniqueNumber;
    public Guid charId;
    public Guid docVerId;
    public Guid inspectionPlanId;

    public UsedNumberEntry(string prefix, int number, string postfix)
      : this(prefix, number, postfix, Guid.Empty, Guid.Empty, Guid.Empty)
    {
    }

    public UsedNumberEntry(string prefix, int number, string postfix, Guid charId, Guid docVerId, Guid inspectionPlanId)
    {
      uniqueNumber = new UniqueNumber(prefix, number, postfix);
      this.charId = charId;
      this.docVerId = docVerId;
      this.inspectionPlanId = inspectionPlanId;
    }

    public bool Equals(UsedNumberEntry other)
    {
      if (ReferenceEquals(other, null))
      {
        return false;
      }

      return uniqueNumber == other.uniqueNumber;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as UsedNumberEntry);
    }

    public override int GetHashCode()
    {
      return uniqueNumber?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Orders by the number, so equal numbers lie next to each other after sorting.
    /// </summary>
    public int CompareTo(UsedNumberEntry other)
    {
      if (ReferenceEquals(other, null))
      {
        return 1;
      }

      return uniqueNumber.CompareTo(other.uniqueNumber);
    }

    public static bool operator ==(UsedNumberEntry first, UsedNumberEntry second)
    {
      if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
      {
        return ReferenceEquals(first, second);
      }

      return first.Equals(second);
    }

    public static bool operator !=(UsedNumberEntry first, UsedNumberEntry second)
    {
      return !(first == second);
    }

    public override string ToString()
    {
      return $"{uniqueNumber} ({charId})";
    }
  }
}
