using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.DataClasses
{
    /// <summary>
    /// The built-in filters of the drawing-text recognition. CustomDefinitions.json may replace or
    /// remove each of them by Name. Class and SpecialCategory name the friendly names of the
    /// master data.
    /// </summary>
    public class PredefinedRegexes : RegexClassDefinition
    {
        /// <summary>
        /// A number with '.' or ',' as decimal separator.
        /// </summary>
        private const string Number = @"(?:\d+(?:[.,]\d+)?|[.,]\d+)";

        /// <summary>
        /// One tolerance: a signed number or a plain zero.
        /// </summary>
        private const string Tolerance = @"(?:[+\-]\s?" + Number + @"|0(?:[.,]0+)?)";

        /// <summary>
        /// The tolerance part behind a nominal value: "±t", or one or two tolerances.
        /// </summary>
        private const string Tolerances = @"(?:\s*±\s*(?<Tolerance12>" + Number + @")|\s*(?<Tolerance1>" + Tolerance + @")(?:\s*(?<Tolerance2>" + Tolerance + @"))?)?";

        /// <summary>
        /// An angle in degrees, minutes and seconds, such as 30°, 12°30' or 15'.
        /// </summary>
        private const string Angle = Number + @"\s*°(?:\s*" + Number + @"\s*['′])?(?:\s*" + Number + @"\s*(?:""|″))?|" + Number + @"\s*['′](?:\s*" + Number + @"\s*(?:""|″))?";

        /// <summary>
        /// The end of a value: a blank or the end of the text.
        /// </summary>
        private const string End = @"(?=\s|$)";

        public PredefinedRegexes()
        {
            PreworkFilters = new List<RegexDescription>
            {
                new RegexDescription { Name = "DiameterSign", Order = 10, Pattern = @"%%[cC]|[ØøΦ∅]", Replace = "⌀", PermanentReplace = true },
                new RegexDescription { Name = "DegreeSign", Order = 20, Pattern = @"%%[dD]", Replace = "°", PermanentReplace = true },
                new RegexDescription { Name = "PlusMinusSign", Order = 30, Pattern = @"%%[pP]", Replace = "±", PermanentReplace = true },
                // A text framed by a rectangle is marked with the shape marks that the InShapes filter
                // reads and that are taken off after the analysis.
                new RegexDescription { Name = "FramedText", Order = 40, Pattern = @"<inRect>([^<]*)</inRect>", Replace = "\u0001$1\u0002", PermanentReplace = true },
                new RegexDescription { Name = "Blanks", Order = 50, Pattern = @"[ \t]+", Replace = " " },
                // The sign that AddForcedClassSymbol puts back in front of a coordinate prefix goes
                // behind it again: "-XCoordinate5" becomes "XCoordinate-5".
                new RegexDescription { Name = "CoordinateSign", Order = 60, Pattern = @"^([+\-])\s*([XYZ]Coordinate)", Replace = "$2$1", PermanentReplace = true },
            };

            RoughFilters = new List<RegexDescription>
            {
                new RegexDescription { Name = "TheoreticalDimension", Order = 10, Pattern = @"^\u0001(?<InShapes>[^\u0001\u0002]+)\u0002$", SpecialCategory = "TheoreticalDimension" },
                new RegexDescription { Name = "AuxiliaryDimension", Order = 20, Pattern = @"^\((?<Brackets>[^()]+)\)", SpecialCategory = "AuxiliaryDimension" },
                // "4x ⌀10" counts 4; "2x45°" is a chamfer and no count.
                new RegexDescription { Name = "Count", Order = 30, Pattern = @"^(?<Count>\d+)\s*[xX×](?>\s*)(?!" + Number + @"\s*°)" },
                new RegexDescription { Name = "MinMax", Order = 40, Pattern = @"(?i)(?:^|\s)(?<MinMax>min\.?|max\.?)" + End },
            };

            MainFilters = new List<RegexDescription>
            {
                new RegexDescription { Name = "DiameterFit", Order = 10, Class = "Diameter", Pattern = @"^⌀\s*(?<NominalValue>" + Number + @")\s*(?<Fit>[A-Za-z]{1,2}\d{1,2})" + End },
                new RegexDescription { Name = "LinearFit", Order = 20, Class = "Linear", Pattern = @"^(?<NominalValue>" + Number + @")\s*(?<Fit>[A-Za-z]{1,2}\d{1,2})" + End },
                new RegexDescription { Name = "Diameter", Order = 30, Class = "Diameter", Pattern = @"^⌀\s*(?<NominalValue>" + Number + @")" + Tolerances + End },
                new RegexDescription { Name = "Radius", Order = 40, Class = "Radius", Pattern = @"^S?R\s*(?<NominalValue>" + Number + @")" + Tolerances + End },
                // The symbol or prefix that AddForcedClassSymbol puts in front of the text of a
                // forced class, such as "S⌀10" or "XCoordinate-5".
                Forced("SphericalDiameter", "S⌀", 41),
                Forced("Square", "□", 42),
                Forced("SlopeGradientPercent", "⌳", 43, @"(?:\s*%)?"),
                Forced("TaperingPercent", "⌲", 44, @"(?:\s*%)?"),
                Forced("XCoordinate", "XCoordinate", 45),
                Forced("YCoordinate", "YCoordinate", 46),
                Forced("ZCoordinate", "ZCoordinate", 47),
                new RegexDescription { Name = "Chamfer", Order = 50, Class = "Chamfer", Pattern = @"^(?<NominalValue>" + Number + @")\s*[xX×]\s*45\s*°" },
                new RegexDescription { Name = "Thread", Order = 60, Class = "Thread", Pattern = @"^M\s*(?<NominalValue>" + Number + @")(?:\s*[xX×]\s*" + Number + @")?(?:\s*-?\s*\d[gGhH](?:\s*\d[gGhH])?)?" + End },
                new RegexDescription { Name = "RoughnessRa", Order = 70, Class = "RoughnessRa", Pattern = @"^Ra\s*(?<NominalValue>" + Number + @")" + End },
                new RegexDescription { Name = "RoughnessRz", Order = 80, Class = "RoughnessRz", Pattern = @"^Rz\s*(?<NominalValue>" + Number + @")" + End },
                new RegexDescription { Name = "Angle", Order = 90, Class = "Angle", Pattern = @"^(?<NominalValue>" + Angle + @")(?:\s*±\s*(?<Tolerance12>" + Angle + @")|\s*(?<Tolerance1>[+\-]\s?(?:" + Angle + @"))(?:\s*(?<Tolerance2>[+\-]\s?(?:" + Angle + @")))?)?" },
                Gdt("Straightness", "⏤", 100),
                Gdt("Flatness", "⏥", 101),
                Gdt("Circularity", "○", 102),
                Gdt("Cylindricity", "⌭", 103),
                Gdt("ProfileOfLine", "⌒", 104),
                Gdt("ProfileOfSurface", "⌓", 105),
                Gdt("Parallelism", "⫽", 106),
                Gdt("Perpendicularity", "⟂", 107),
                Gdt("Angularity", "⦟", 108),
                Gdt("Position", "⌖", 109),
                Gdt("Symmetry", "⌯", 110),
                Gdt("Concentricity", "⭗", 111),
                Gdt("RunOut", "↗", 112),
                Gdt("TotalRunOut", "⌰", 113),
                // The datum letters behind a tolerance frame; single letters that are modifiers go to
                // the conditions.
                new RegexDescription { Name = "Reference", Order = 200, Pattern = @"^(?<Reference>[A-Z]{1,3}(?:(?:\s*[-|]\s*|\s+)[A-Z]{1,3})*)" + End },
                new RegexDescription { Name = "Linear", Order = 300, Class = "Linear", Pattern = @"^(?<NominalValue>" + Number + @")" + Tolerances + End },
            };
        }

        /// <summary>
        /// A value of a forced class behind its prefix, with its tolerances and what follows the
        /// value (the percent sign of a slope).
        /// </summary>
        private static RegexDescription Forced(string className, string prefix, int order, string unit = "")
        {
            return new RegexDescription { Name = className, Order = order, Class = className, Pattern = "^" + prefix + @"\s*(?<NominalValue>[+\-]?" + Number + ")" + unit + Tolerances + End };
        }

        /// <summary>
        /// A geometric tolerance: its symbol, an optional (spherical) diameter sign and the
        /// tolerance value.
        /// </summary>
        private static RegexDescription Gdt(string className, string symbol, int order)
        {
            return new RegexDescription { Name = className, Order = order, Class = className, Pattern = "^" + symbol + @"\s*(?:S?⌀\s*)?(?<NominalValue>" + Number + @")" + End };
        }
    }
}
