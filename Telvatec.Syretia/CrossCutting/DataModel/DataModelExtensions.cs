using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Drawing symbols of the characteristic classes, looked up by the friendly name of the class.
    /// </summary>
    public static class DataModelExtensions
    {
        /// <summary>
        /// Symbol per class friendly name, ignoring case. The marks of a class variant follow the
        /// symbol ("⌖S⌀" for a position of a spherical diameter). Classes without symbol are not
        /// listed.
        /// </summary>
        public static IDictionary<string, string> SymbolMap { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Diameter", "⌀" },
            { "SphericalDiameter", "S⌀" },
            { "Radius", "R" },
            { "SphericalRadius", "SR" },
            { "Square", "□" },
            { "SlopeGradientPercent", "⌳" },
            { "TaperingPercent", "⌲" },
            { "Straightness", "⏤" },
            { "StraightnessDiameter", "⏤⌀" },
            { "Flatness", "⏥" },
            { "Roundness", "○" },
            { "Circularity", "○" },
            { "Cylindricity", "⌭" },
            { "ProfileOfLine", "⌒" },
            { "ProfileOfSurface", "⌓" },
            { "Parallelism", "⫽" },
            { "ParallelismDiameter", "⫽⌀" },
            { "Perpendicularity", "⟂" },
            { "PerpendicularityDiameter", "⟂⌀" },
            { "Inclination", "⦟" },
            { "InclinationDiameter", "⦟⌀" },
            { "Angularity", "⦟" },
            { "Position", "⌖" },
            { "PositionDiameter", "⌖⌀" },
            { "PositionSphericalDiameter", "⌖S⌀" },
            { "Concentricity", "⭗" },
            { "ConcentricityDiameter", "⭗⌀" },
            { "Coaxility", "⭗" },
            { "CoaxialityDiameter", "⭗⌀" },
            { "Symmetry", "⌯" },
            { "RunOut", "↗" },
            { "AxialRunOut", "↗" },
            { "TotalRunOut", "⌰" },
            { "CompleteAxialRunOut", "⌰" },
        };

        /// <summary>
        /// Symbol of the class; empty when the class has none or is null.
        /// </summary>
        public static string GetSymbol(this CharacteristicClass characteristicClass)
        {
            if (characteristicClass?.FriendlyName == null)
            {
                return string.Empty;
            }

            return SymbolMap.TryGetValue(characteristicClass.FriendlyName, out var symbol) ? symbol : string.Empty;
        }

        /// <summary>
        /// Symbol of the class of the characteristic; empty without class.
        /// </summary>
        public static string GetSymbol(this Characteristic characteristic)
        {
            return characteristic?.Class.GetSymbol() ?? string.Empty;
        }
    }
}
