using System;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    ///     <para>
    ///         Represents a unique number usually used for temporary keys. The objects format
    ///         is 'prefix''counter''postfix'
    ///     </para>
    /// </summary>
    public class UniqueNumber : IEquatable<UniqueNumber>, IComparable<UniqueNumber>
    {
        #region IEquatable<UniqueNumber> Members

        /// <summary>
        ///     <para>Defines a equality relation between two unique numbers.</para>
        /// </summary>
        /// <param name="other">An other unique number.</param>
        /// <returns>True if the unique numbers are equal.</returns>
        public bool Equals(UniqueNumber other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // Null and empty parts count as equal here, and the text comparison is ordinal, so it
            // is case-sensitive.
            return Number == other.Number && string.Equals(Prefix ?? "", other.Prefix ?? "", StringComparison.Ordinal) && string.Equals(Postfix ?? "", other.Postfix ?? "", StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The exact type must match, so a derived instance never equals a base instance
            // through this overload.
            return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((UniqueNumber)obj);
        }

        public override int GetHashCode()
        {
            return (((Prefix ?? "").GetHashCode()*397) ^ Number)*397 ^ (Postfix ?? "").GetHashCode();
        }

        #endregion

        #region Construction

        /// <summary>
        ///     <para>Constructs a unique number object composed of a prefix string,
        ///         a unique number and a postfix.Used for temporary keys only.</para>
        /// </summary>
        /// <param name="prefix">A prefix string.</param>
        /// <param name="number">A unique number used for temporary key creation.</param>
        /// <param name="postfix">A postfix string.</param>
        public UniqueNumber(string prefix, int number, string postfix)
        {
            Prefix = prefix;
            Number = number;
            Postfix = postfix;
        }

        #endregion

        #region Relational Operators

        public static bool operator ==(UniqueNumber first, UniqueNumber second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
            {
                return false;
            }
            return first.Equals(second);
        }

        public static bool operator !=(UniqueNumber first, UniqueNumber second)
        {
            return !(first == second);
        }

        #endregion

        #region IComparable<UniqueNumber> Members

        /// <summary>
        ///     <para>Defines an ordering relationship on unique number objects.</para>
        /// </summary>
        /// <param name="other">An other unique number.</param>
        /// <returns>The compare result as a integer.</returns>
        public int CompareTo(UniqueNumber other)
        {
            // Order follows the printed text, not the numeric value, so "K10" sorts before "K9". A
            // null other prints as an empty string. Different splits such as ("A1", 2, "") and
            // ("A", 12, "") both print "A12", so they compare as 0 while Equals returns false.
            return string.Compare(string.Format("{0}", this), string.Format("{0}", other), StringComparison.Ordinal);
        }

        #endregion

        public override string ToString()
        {
            // Null parts print as nothing, so ("A", 1, null) gives "A1".
            return $"{Prefix}{Number}{Postfix}";
        }

        /// <summary>
        ///     <para>Decreases the unique number.</para>
        /// </summary>
        /// <param name="step">A integer value representing the decrease step.</param>
        public void DecreaseNumber(int step = 1)
        {
            // In the default unchecked context this wraps instead of throwing, so int.MinValue - 1
            // becomes int.MaxValue.
            Number -= step;
        }

        /// <summary>
        ///     <para>Increases the unique number.</para>
        /// </summary>
        /// <param name="step">A integer value representing the increase step (default 1).</param>
        public void IncreaseNumber(int step = 1)
        {
            // Wraps the same way, so int.MaxValue + 1 becomes int.MinValue.
            Number += step;
        }

        #region Properties

        /// <summary>
        ///     <para>The prefix part.</para>
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        ///     <para>The number part.</para>
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        ///     <para>The postfix part.</para>
        /// </summary>
        public string Postfix { get; set; }

        #endregion
    }
}
