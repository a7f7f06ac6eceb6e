using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;

namespace Telvatec.Syretia.Logic.ToleranceTableService
{
    /// <summary>
    /// Looks up tolerances in the table definitions of the folder Settings.ToleranceTablePath and
    /// computes ISO 286 fit tolerances from the formulas of ISO 286-1, rounded to whole µm, for
    /// sizes up to 500 mm. The definitions are read on first use and again when the folder
    /// setting changes.
    /// </summary>
    public class ToleranceTableService : IToleranceTableService
    {
        /// <summary>
        /// Limits of the ISO 286 nominal size ranges in mm.
        /// </summary>
        private static readonly double[] SizeSteps = { 0, 3, 6, 10, 18, 30, 50, 80, 120, 180, 250, 315, 400, 500 };

        /// <summary>
        /// Fit letters the service computes; holes in upper case, shafts in lower case.
        /// </summary>
        private static readonly string[] FitLetters = { "a", "b", "c", "d", "e", "f", "g", "h", "js", "k", "m", "n", "p", "r", "s" };

        private static readonly Regex FitPattern = new Regex(@"^(?<letters>[A-Za-z]{1,2})(?<grade>\d{1,2})$", RegexOptions.Compiled);

        private readonly ILogging _logger;
        private readonly ISettingsManager _settingsManager;
        private readonly object _loadLock = new object();
        private List<ToleranceTableImplementation> _tables;
        private string _loadedFolder;

        public ToleranceTableService(ILogging logger, ISettingsManager settingsManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
        }

        /// <summary>
        /// Reads every definition file (*.json) of the folder. A missing folder gives no tables.
        /// </summary>
        public static IEnumerable<ToleranceTableImplementation> LoadToleranceTableDefinitions(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new List<ToleranceTableImplementation>();
            }

            var converters = new JsonConverter[] { new StringEnumConverter() };
            return Directory.GetFiles(folder, "*.json")
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => JsonConvert.DeserializeObject<ToleranceTableImplementation>(File.ReadAllText(f), converters))
                .Where(t => t != null)
                .ToList();
        }

        public Tolerance GetFitTolerance(decimal nominal, string fit)
        {
            if (!IsFit(fit))
            {
                return null;
            }

            double size = (double)Math.Abs(nominal);
            if (size <= 0 || size > SizeSteps[SizeSteps.Length - 1])
            {
                return null;
            }

            int range = 1;
            while (size > SizeSteps[range])
            {
                range++;
            }

            // The geometric mean of the range stands for every size in it; the first range
            // starts at 1 mm for this purpose.
            double d = Math.Sqrt(Math.Max(SizeSteps[range - 1], 1) * SizeSteps[range]);

            Match match = FitPattern.Match(fit);
            string letters = match.Groups["letters"].Value;
            int grade = int.Parse(match.Groups["grade"].Value);
            bool isHole = char.IsUpper(letters[0]);
            double it = Math.Round(StandardTolerance(grade, d));

            double lower;
            double upper;
            string letter = letters.ToLowerInvariant();
            if (letter == "js")
            {
                lower = -it / 2;
                upper = it / 2;
            }
            else if (!isHole)
            {
                double? es = ShaftUpperDeviation(letter, d);
                if (es.HasValue)
                {
                    upper = es.Value;
                    lower = upper - it;
                }
                else
                {
                    lower = ShaftLowerDeviation(letter, d, grade);
                    upper = lower + it;
                }
            }
            else
            {
                double? es = ShaftUpperDeviation(letter, d);
                if (es.HasValue)
                {
                    // Holes A to H mirror the shafts: EI = -es.
                    lower = -es.Value;
                    upper = lower + it;
                }
                else
                {
                    // Holes K to S: ES = -ei, plus the difference to the next finer grade for the
                    // fine grades.
                    upper = -ShaftLowerDeviation(letter, d, grade);
                    bool withDelta = (letter == "k" || letter == "m" || letter == "n") ? grade <= 8 : grade <= 7;
                    if (withDelta && grade > 1)
                    {
                        upper += it - Math.Round(StandardTolerance(grade - 1, d));
                    }
                    else if (letter == "n")
                    {
                        upper = 0;
                    }

                    lower = upper - it;
                }
            }

            return new Tolerance(Round((decimal)lower / 1000m), Round((decimal)upper / 1000m));
        }

        public Tolerance GetTolerance(decimal nominal, Guid table, string column)
        {
            ToleranceTableImplementation toleranceTable = Tables.FirstOrDefault(t => t.Id == table);
            if (toleranceTable == null)
            {
                throw new UnknownToleranceFieldException($"Unknown tolerance table {table}");
            }

            if (column == null || !toleranceTable.Columns.Contains(column))
            {
                throw new UnknownToleranceFieldException($"Unknown column {column} in tolerance table {toleranceTable.Name}");
            }

            decimal value = Math.Abs(nominal);
            ToleranceTableRow row = toleranceTable.Rows.FirstOrDefault(r => value >= r.Over && value <= r.UpTo);

            // A value outside the ranges (0.3 below a first row from 0.5) and a range without a
            // value for the column give an empty tolerance, which the callers fill with their
            // default.
            return row != null && row.Tolerances.TryGetValue(column, out Tolerance tolerance) ? tolerance : new Tolerance(null, null);
        }

        public bool IsFit(string fit)
        {
            if (string.IsNullOrEmpty(fit))
            {
                return false;
            }

            Match match = FitPattern.Match(fit);
            if (!match.Success)
            {
                return false;
            }

            string letters = match.Groups["letters"].Value;
            // Both letters of a designation are of the same case: "JS7" or "js7", not "Js7".
            if (letters != letters.ToUpperInvariant() && letters != letters.ToLowerInvariant())
            {
                return false;
            }

            int grade = int.Parse(match.Groups["grade"].Value);
            return FitLetters.Contains(letters.ToLowerInvariant()) && grade >= 1 && grade <= 18;
        }

        public decimal Round(decimal value)
        {
            // Four decimals; dividing by 1.0000m drops the trailing zeros, so 0.20 becomes 0.2.
            return Math.Round(value, 4, MidpointRounding.AwayFromZero) / 1.0000m;
        }

        public IToleranceTable GetTable(Guid id)
        {
            return Tables.FirstOrDefault(t => t.Id == id);
        }

        public IToleranceTable GetTable(string name)
        {
            return Tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<string> GetColumnNames(Guid id)
        {
            return Tables.FirstOrDefault(t => t.Id == id)?.Columns ?? new List<string>();
        }

        public IEnumerable<IToleranceTable> GetTables(ToleranceTableGroup group, bool onlyEnabled)
        {
            return Tables.Where(t => t.Group == group && (!onlyEnabled || t.Enabled)).ToList();
        }

        public string GetDatabaseVersion()
        {
            // The highest version among the loaded definitions.
            return Tables.Select(t => t.Version).Where(v => !string.IsNullOrEmpty(v))
                       .OrderBy(v => v, NaturalOrderComparer.Instance).LastOrDefault() ?? string.Empty;
        }

        private List<ToleranceTableImplementation> Tables
        {
            get
            {
                string folder = _settingsManager.Settings.ToleranceTablePath.Value;
                lock (_loadLock)
                {
                    if (_tables == null || !string.Equals(folder, _loadedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            _tables = LoadToleranceTableDefinitions(folder).ToList();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            _tables = new List<ToleranceTableImplementation>();
                        }

                        _loadedFolder = folder;
                        _logger.Info($"{_tables.Count} tolerance tables loaded from {folder}");
                    }

                    return _tables;
                }
            }
        }

        /// <summary>
        /// ISO 286 standard tolerance IT of the grade in µm for the mean size d in mm.
        /// </summary>
        private static double StandardTolerance(int grade, double d)
        {
            double i = 0.45 * Math.Pow(d, 1.0 / 3.0) + 0.001 * d;
            double it1 = 0.8 + 0.02 * d;
            double it5 = 7 * i;
            if (grade < 5)
            {
                // IT2 to IT4 lie geometrically between IT1 and IT5.
                return it1 * Math.Pow(it5 / it1, (grade - 1) / 4.0);
            }

            // IT5 = 7i, and each further grade is 10^(1/5) times the one before, rounded as the
            // standard does: 10i, 16i, 25i, 40i, 64i, 100i, ...
            double[] factors = { 7, 10, 16, 25, 40, 64, 100, 160, 250, 400, 640, 1000, 1600, 2500 };
            return factors[grade - 5] * i;
        }

        /// <summary>
        /// ISO 286 upper deviation es in µm of the shafts a to h; null for the others.
        /// </summary>
        private static double? ShaftUpperDeviation(string letter, double d)
        {
            switch (letter)
            {
                case "a": return -Math.Round(d <= 120 ? 265 + 1.3 * d : 3.5 * d);
                case "b": return -Math.Round(d <= 160 ? 140 + 0.85 * d : 1.8 * d);
                case "c": return -Math.Round(d <= 40 ? 52 * Math.Pow(d, 0.2) : 95 + 0.8 * d);
                case "d": return -Math.Round(16 * Math.Pow(d, 0.44));
                case "e": return -Math.Round(11 * Math.Pow(d, 0.41));
                case "f": return -Math.Round(5.5 * Math.Pow(d, 0.41));
                case "g": return -Math.Round(2.5 * Math.Pow(d, 0.34));
                case "h": return 0;
                default: return null;
            }
        }

        /// <summary>
        /// ISO 286 lower deviation ei in µm of the shafts k to s.
        /// </summary>
        private static double ShaftLowerDeviation(string letter, double d, int grade)
        {
            double it6 = Math.Round(StandardTolerance(6, d));
            double it7 = Math.Round(StandardTolerance(7, d));
            double it8 = Math.Round(StandardTolerance(8, d));
            double p = it7;
            double s = d <= 50 ? it8 + 1 : it7 + 0.4 * d;
            switch (letter)
            {
                case "k": return grade >= 4 && grade <= 7 ? Math.Round(0.6 * Math.Pow(d, 1.0 / 3.0)) : 0;
                case "m": return it7 - it6;
                case "n": return Math.Round(5 * Math.Pow(d, 0.34));
                case "p": return p;
                case "r": return Math.Round(Math.Sqrt(p * s));
                case "s": return Math.Round(s);
                default: throw new UnknownToleranceFieldException($"Unknown fit letter {letter}");
            }
        }
    }
}
