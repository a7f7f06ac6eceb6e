using System;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Ids of the special categories the program maps to by itself. The shipped category list
    /// uses the same ids.
    /// </summary>
    public static class CategoryConstants
    {
        public static readonly Guid CommonCharacteristic = new Guid("BABD1ADB-B26F-49DA-ACEE-851BAD16F0EF");

        public static readonly Guid SpecialCharacteristic = new Guid("D065849C-89D7-4549-8EFA-908E31C2CC90");

        public static readonly Guid TheoreticalDimension = new Guid("7A0E889B-1BCD-48B1-B6A3-87F2BB97FF4A");

        public static readonly Guid ControlDimension = new Guid("D6489AC0-63B7-4764-A248-0CFF50355BA9");
    }
}
