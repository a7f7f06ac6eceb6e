/*
 * Turns one text snippet from a drawing into a RegexCharacteristic with a class, nominal value,
 * tolerances, fit, count, min/max, conditions, reference, comment and infotext. GetCharacteristic
 * first rewrites the snippet through the roughness dictionary and any forced class symbol.
 * WorkSequence then runs the prework filters and a fixed reorder regex. After that, UseAllPatterns
 * runs the rough filters and then the main filters. Each matching filter fills empty fields from
 * its named groups and cuts its match out of WorkingText. The filter set is loaded once on a
 * background task, merged with CustomDefinitions.json and sorted by Order. Every call blocks on
 * that task.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Telvatec.Syretia.Logic.DataAnalyzer {
    /// <summary>
    /// Holds no per-call state: every parse works on a fresh RegexCharacteristic, and the only
    /// shared state is the filter set that loads once.
    /// </summary>
    public class RegexParser : IRegexParser {
        /// <summary>
        /// Markers are stripped from the input only when it holds one of the GdtIdentifiers below.
        /// </summary>
        private static readonly string[] TheoDimMarks = { "<inRect>", "</inRect>" };

        /// <summary>
        /// Any one of these characters marks the input as a geometric tolerance; GetCharacteristic
        /// tests them with a plain substring Contains.
        /// </summary>
        private static readonly string[] GdtIdentifiers = {
            "○", // circularity
            "⏤", // straightness
            "⏥", // flatness
            "⌭", // cylindricity
            "⌒",
            "⌓",
            "⫽", // parallelism
            "⟂", // perpendicularity
            "⦟", // angularity
            "⌖", // position
            "⌯", // symmetry
            "⭗", // concentricity
            "↗", // runout circular
            "⌰", // runout total planar
        };

        /// <summary>
        /// Sorts a leftover token into reference or modifier with an exact, case-sensitive key
        /// match. AddToReferenceOrModificator uses this table; a token that is missing here falls
        /// back to the hint the caller passes in.
        /// </summary>
        private static readonly Dictionary<string, RefOrMod> ReferenceOrModificators = new Dictionary<string, RefOrMod> {
            {"A", RefOrMod.Reference},
            {"ACS", RefOrMod.Modifier},
            {"ALS", RefOrMod.Modifier},
            {"C", RefOrMod.Reference},
            {"CA", RefOrMod.Modifier},
            {"CC", RefOrMod.Modifier},
            {"CE", RefOrMod.Modifier},
            {"CF", RefOrMod.Modifier},
            {"CI", RefOrMod.Modifier},
            {"CT", RefOrMod.Modifier},
            {"CV", RefOrMod.Modifier},
            {"CZ", RefOrMod.Modifier},
            {"E", RefOrMod.Modifier},
            {"F", RefOrMod.Reference},
            {"G", RefOrMod.Reference},
            {"GC", RefOrMod.Modifier},
            {"GE", RefOrMod.Modifier},
            {"GG", RefOrMod.Modifier},
            {"GI", RefOrMod.Modifier},
            {"GN", RefOrMod.Modifier},
            {"GX", RefOrMod.Modifier},
            {"L", RefOrMod.Reference},
            {"LC", RefOrMod.Modifier},
            {"LD", RefOrMod.Modifier},
            {"LG", RefOrMod.Modifier},
            {"LL", RefOrMod.Modifier},
            {"LP", RefOrMod.Modifier},
            {"LS", RefOrMod.Modifier},
            {"M", RefOrMod.Reference},
            {"MD", RefOrMod.Modifier},
            {"N", RefOrMod.Reference},
            {"OZ", RefOrMod.Modifier},
            {"P", RefOrMod.Reference},
            {"PD", RefOrMod.Modifier},
            {"Q", RefOrMod.Reference},
            {"R", RefOrMod.Reference},
            {"SA", RefOrMod.Modifier},
            {"UF", RefOrMod.Modifier},
            {"SCS", RefOrMod.Modifier},
            {"SD", RefOrMod.Modifier},
            {"SM", RefOrMod.Modifier},
            {"SN", RefOrMod.Modifier},
            {"SQ", RefOrMod.Modifier},
            {"SR", RefOrMod.Modifier},
            {"SX", RefOrMod.Modifier},
            {"SZ", RefOrMod.Modifier},
            {"T", RefOrMod.Reference},
            {"V", RefOrMod.Reference},
            {"VA", RefOrMod.Modifier},
            {"X", RefOrMod.Reference},
        };

        private enum RefOrMod {
            Modifier = 0,
            Reference,
        }

        /// <summary>
        /// Matches an optional tolerance, a main value with an optional ⌀, and another optional
        /// tolerance, all split by whitespace or newlines. For example "+0,1\n10\n-0,2" becomes "10
        /// +0,1 -0,2". Spaces inside a tolerance such as "+ 0,1" are removed. The Tol groups wrap
        /// an optional body, so on a match they can succeed with empty text. Matching times out
        /// after two seconds.
        /// </summary>
        private readonly Regex _reSortRegex = new Regex(@"^(?<Tol1>(?:(?:0(?:[\.\,]0+)?|[\+\-]\s?\d+(?:[\.\,]\d+)?))?)[\n\s]+(?<mainval>(?:[⌀]\s*)?\d+(?:[\.\,]\d+)?)[\n\s]+(?<Tol2>(?:(?:0(?:[\.\,]0+)?|[\+\-]\s?\d+(?:[\.\,]\d+)?))?)(?:$|\s|\n)", RegexOptions.Compiled, TimeSpan.FromSeconds(2));
        private readonly ILogging _logger;
        private readonly IToleranceTableService _toleranceService;
        private readonly IDialogService _dialogService;
        private readonly ISettingsManager _settingsManager;

        public RegexParser(
            ILogging logger,
            IToleranceTableService toleranceService,
            ISettingsManager settingsManager,
            IDialogService dialogService) {
            _logger = logger;
            _toleranceService = toleranceService;
            _dialogService = dialogService;
            _settingsManager = settingsManager;
            // The four fields must be assigned before this line, because InitRegexDefinitions
            // reads _settingsManager on the pool thread. Loading starts here so the JSON read
            // overlaps with other startup work.
            _allRegexPattern = Task.Run(InitRegexDefinitions);
        }

        /// <summary>
        /// Blocks the caller until loading has finished. If the task faulted, Result throws an
        /// AggregateException.
        /// </summary>
        private RegexClassDefinition AllRegexPattern => _allRegexPattern.Result;

        /// <summary>
        /// Returns the dictionary value whose key equals the whole text exactly, for example the
        /// whole snippet and not a part of it. Text with no matching entry comes back unchanged.
        /// </summary>
        public string UseRougnessDictionary(string text) {
            _logger.Trace(nameof(UseRougnessDictionary));
            var roughnessDictionary = _settingsManager.Settings.RoughnessDictionary.Value.FirstOrDefault(c => c.Key.Equals(text));
            if (roughnessDictionary != null) {
                _logger.Debug("Replacing " + text + " with " + roughnessDictionary.Value);
                return roughnessDictionary.Value;
            }
            return text;
        }

        /// <summary>
        /// Replaces whatever class symbol the text starts with by the symbol of the forced class,
        /// and keeps leading markers in front. Suppose the class is RoughnessRa and the text is "Rz
        /// 6,3". "Rz" is stripped and the rest is trimmed to "6,3", so unless a SymbolMap value
        /// also prefixes it, the result is "Ra 6,3". A null class leaves the text as it is.
        /// </summary>
        public string AddForcedClassSymbol(string text, CharacteristicClass stampAsClass) {
            if (stampAsClass != null) {
                // remove leading stuff like <<-2Ra, <Rz2,...
                string leading = string.Empty;
                // Each prefix is tested only once, in list order. A prefix that shows up again
                // after a later one has been removed stays in the text.
                foreach (var remove in Extensions.ToRemove.Concat(new[] { "(", "[" })) {
                    if (text.StartsWith(remove)) {
                        leading += remove;
                        text = text.Substring(remove.Length);
                    }
                }

                // Remove all others abstract and false symbols,
                // then add the selected abstract symbol again
                var allAbstractesAndFalsesSymbols = DataModelExtensions.SymbolMap.Values.ToList();
                // Inserting at index 0 puts "Rz" first and "Ra" second, so both are tested before
                // the SymbolMap values. Each symbol is stripped at most once, and a stripped
                // symbol can expose the next one in the list.
                allAbstractesAndFalsesSymbols.Insert(0, "Ra");
                allAbstractesAndFalsesSymbols.Insert(0, "Rz");
                foreach (var symbol in allAbstractesAndFalsesSymbols) {
                    if (text.StartsWith(symbol)) {
                        text = text.Substring(symbol.Length).TrimStart();
                    }
                }

                // Remove (Nominal) Symbol "S", when it's there
                if (text.StartsWith("S")) {
                    text = text.Substring(1);
                }
                text = text.Trim();

                // Coordinate classes put their own FriendlyName in front of the value. The
                // roughness classes put "Ra " or "Rz " with a trailing space, since the value is
                // glued on directly.
                var symbol1 = stampAsClass.FriendlyName switch {
                    "XCoordinate" => "XCoordinate",
                    "YCoordinate" => "YCoordinate",
                    "ZCoordinate" => "ZCoordinate",
                    "RoughnessRa" => "Ra ",
                    "RoughnessRz" => "Rz ",
                    _ => stampAsClass.GetSymbol(),
                };

                return leading + symbol1 + text;
            }
            return text;
        }

        /// <summary>
        /// Removes every occurrence of the class name from OriginalText, not only the first one.
        /// </summary>
        private void RemoveExtraClassSymbol(RegexCharacteristic c) {
            if(!c.Class.IsNullOrEmpty()) {
                c.OriginalText = c.OriginalText.Replace(c.Class, string.Empty);
            }
        }

        /// <summary>
        /// Returns null for null input. If text is still left after all filters, there are two
        /// outcomes. When a real class was found, the rest becomes conditions or a reference.
        /// Otherwise the parsed result is thrown away and the whole cleaned input becomes an
        /// "Infotext" characteristic.
        /// </summary>
        public RegexCharacteristic GetCharacteristic(string inputString, IDictionary<string, ClassGroup> classGroupLookup, CharacteristicClass stampAsClass) {
            _logger.Trace(nameof(GetCharacteristic));

            if (inputString == null) {
                return null;
            }
            inputString = UseRougnessDictionary(inputString);
            inputString = AddForcedClassSymbol(inputString, stampAsClass);

            // Text in the shown marks is treated as a theoretical dimension, but inside a
            // geometric tolerance the marks are dropped and only their contents are kept.
            if (GdtIdentifiers.Any(inputString.Contains)) {
                foreach (var tdm in TheoDimMarks) {
                    inputString = inputString.Replace(tdm, "");
                }
            }

            RegexCharacteristic ch = new RegexCharacteristic {
                OriginalText = inputString,
                WorkingText = inputString.Trim(),
            };
            WorkSequence(ch, classGroupLookup, stampAsClass);
            RemoveExtraClassSymbol(ch);
            if (!string.IsNullOrWhiteSpace(ch.WorkingText)) {
                if (ch.Class != null && ch.Class != "Undefined") {
                    // The Modifier hint means an unknown leftover token ends up in ConditionFlag.
                    // A token listed as Reference becomes the reference only for a class in the
                    // GeometricPath group; in any other case it is silently dropped.
                    AddToReferenceOrModificator(ch.WorkingText, ch, classGroupLookup, RefOrMod.Modifier);
                }
                else {
                    // The new object starts from the input as it was before WorkSequence, so any
                    // class, tolerance or other value found so far is not carried over.
                    ch = new RegexCharacteristic {
                        OriginalText = inputString.WithoutGeomMarkings(),
                        Infotext = inputString.WithoutGeomMarkings().Trim(),
                        Class = "Infotext"
                    };
                }
            }
            return ch;
        }

        /// <summary>
        /// Starts from PredefinedRegexes, lays the custom file on top, and then sorts each list by
        /// Order. Because sorting comes after the merge, custom entries slot in between the
        /// built-in ones by their Order. List.Sort is not stable, so the relative order of equal
        /// Order values is not guaranteed.
        /// </summary>
        private RegexClassDefinition InitRegexDefinitions() {
            _logger.Trace(nameof(InitRegexDefinitions));

            PredefinedRegexes regexes = new PredefinedRegexes();
            var customDefinitionFilePath = Path.Combine(_settingsManager.GetConfigDir(), "JsonData", "CustomDefinitions.json");
            LoadCustomDefinitions(regexes, customDefinitionFilePath);            

            regexes.PreworkFilters?.Sort((a, b) => a.Order.CompareTo(b.Order));
            regexes.RoughFilters?.Sort((a, b) => a.Order.CompareTo(b.Order));
            regexes.MainFilters?.Sort((a, b) => a.Order.CompareTo(b.Order));

            return regexes;
        }

        /// <summary>
        /// A custom entry replaces the built-in entry with the same Name. With a blank Pattern it
        /// removes that entry and adds nothing. A missing file leaves the built-in set as it is. A
        /// read or parse failure is shown in a dialog, and the built-in set stays in use with
        /// whatever was merged before the failure.
        /// </summary>
        private void LoadCustomDefinitions(PredefinedRegexes regexes, string filePath) {
            _logger.Trace(nameof(LoadCustomDefinitions));
            try {
                if (File.Exists(filePath)) {
                    _logger.Info("Custom regex definitions found: {0}", filePath);
                    var customDefinitions = JsonConvert.DeserializeObject<RegexClassDefinition>(File.ReadAllText(filePath));

                    if (customDefinitions?.PreworkFilters != null) {
                        foreach (var regexDescription in customDefinitions.PreworkFilters) {
                            // Only the first entry with that Name is removed. Name matching is
                            // case-sensitive.
                            var r = regexes.PreworkFilters.FirstOrDefault(r => r.Name == regexDescription.Name);
                            if (r != null) {
                                regexes.PreworkFilters.Remove(r);
                            }
                            if (!string.IsNullOrWhiteSpace(regexDescription.Pattern)) {
                                regexes.PreworkFilters.Add(regexDescription);
                            }
                        }
                    }
                    if (customDefinitions?.RoughFilters != null) {
                        foreach (var regexDescription in customDefinitions.RoughFilters) {
                            var r = regexes.RoughFilters.FirstOrDefault(r => r.Name == regexDescription.Name);
                            if (r != null) {
                                regexes.RoughFilters.Remove(r);
                            }
                            if (!string.IsNullOrWhiteSpace(regexDescription.Pattern)) {
                                regexes.RoughFilters.Add(regexDescription);
                            }
                        }
                    }
                    if(customDefinitions?.MainFilters != null) {
                        foreach (var regexDescription in customDefinitions.MainFilters) {
                            var r = regexes.MainFilters.FirstOrDefault(r => r.Name == regexDescription.Name);
                            if (r != null) {
                                regexes.MainFilters.Remove(r);
                            }
                            if (!string.IsNullOrWhiteSpace(regexDescription.Pattern)) {
                                regexes.MainFilters.Add(regexDescription);
                            }
                        }
                    }                    
                }
            } catch (Exception e) {
                _dialogService.ShowExceptionDialog(e);
            }

        }


        /// <summary>
        /// Appends the input followed by a line of '=' characters to InPutStrings.txt in the folder
        /// of the running assembly, and creates the file if it is missing.
        /// </summary>
        private void WriteInputStringToFile(string input) {
            _logger.Trace(nameof(WriteInputStringToFile));
            // Open the file to write to
            using (StreamWriter sw = File.AppendText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\InPutStrings.txt")) {
                sw.Write(input);
                sw.Write("\r\n==========");
                sw.Write("\r\n");
            }
        }

        /// <summary>
        /// The order is fixed: prework filters, then the tolerance reorder, then rough and main
        /// filters. If a prework filter empties the text, the characteristic's fields stay unset
        /// and GetCharacteristic returns it with no class.
        /// </summary>
        private void WorkSequence(RegexCharacteristic characteristic, IDictionary<string, ClassGroup> classGroupLookup, CharacteristicClass stampAsClass) {
            _logger.Trace(nameof(WorkSequence));
            if (characteristic == null) {
                return;
            }
            UseAllPreworkFilters(characteristic);
            if (!characteristic.ShouldCreateCharacteristic) {
                return;
            }

            try {
                Match match = _reSortRegex.Match(characteristic.WorkingText);
                var groups = match.Groups;
                if (match.Success) {
                    GroupCollection grp = groups;
                    Group g1 = grp["Tol1"], g2 = grp["mainval"], g3 = grp["Tol2"];
                    var success1 = g1.Success;
                    var success2 = g2.Success;
                    var success3 = g3.Success;
                    // This is true whenever the match succeeds, because both Tol groups always
                    // take part and may be empty.
                    if (success1 && success2 && success3) {
                        characteristic.WorkingText = $"{g2} {g1.ToString().Replace(" ", "")} {g3.ToString().Replace(" ", "")}";
                        // OriginalText is overwritten too, so later removals such as the comment
                        // text work on the reordered form.
                        characteristic.OriginalText = characteristic.WorkingText;
                    }
                }
            }
            catch (RegexMatchTimeoutException e) {
                _logger.Warn(nameof(WorkSequence));
                _logger.Warn(e, "Timeout for regex matching ");
                _logger.Warn(characteristic.WorkingText);
                _logger.Warn(_reSortRegex.ToString());
            }

            UseAllPatterns(characteristic, classGroupLookup, stampAsClass);


        }

        /// <summary>
        /// Runs the prework filters in Order and stops as soon as one leaves the working text
        /// blank.
        /// </summary>
        private void UseAllPreworkFilters(RegexCharacteristic characteristic) {
            _logger.Trace(nameof(UseAllPreworkFilters));

            if(characteristic == null) {
                return;
            }

            foreach (var pattern in AllRegexPattern.PreworkFilters) {
                RegexPreWorkPattern(pattern, characteristic);
                if (!characteristic.ShouldCreateCharacteristic) {
                    return;
                }
            }
        }

        /// <summary>
        /// Set once in the constructor and only read through AllRegexPattern.
        /// </summary>
        private readonly Task<RegexClassDefinition> _allRegexPattern;

        /// <summary>
        /// Every rough filter runs. The main filters stop once WorkingText is blank, because later
        /// filters would have nothing to match. A forced class always wins in the end, whatever
        /// class the filters set.
        /// </summary>
        private void UseAllPatterns(RegexCharacteristic characteristic, IDictionary<string, ClassGroup> classGroupLookup, CharacteristicClass stampAsClass) {
            _logger.Trace(nameof(UseAllPatterns));

            if (characteristic == null) {
                return;
            }

            foreach (var pattern in AllRegexPattern.RoughFilters) {
                UseRegexPattern(characteristic, pattern, classGroupLookup);
            }
            foreach (var pattern in AllRegexPattern.MainFilters) {
                UseRegexPattern(characteristic, pattern, classGroupLookup);
                if (string.IsNullOrWhiteSpace(characteristic.WorkingText)) {
                    break;
                }
            }
            if (stampAsClass != null && characteristic.Class != stampAsClass.FriendlyName) {
                characteristic.Class = stampAsClass.FriendlyName;
            }
            characteristic.WorkingText = characteristic.WorkingText.WithoutGeomMarkings();
            characteristic.OriginalText = characteristic.OriginalText.WithoutGeomMarkings();
        }

        /// <summary>
        /// Filters with a null Replace do nothing here. A replacement can empty the text, and that
        /// stops creation of the characteristic.
        /// </summary>
        private void RegexPreWorkPattern(RegexDescription regexDescription, RegexCharacteristic characteristic) {
            _logger.Trace(nameof(RegexPreWorkPattern));

            if (characteristic == null) {
                return;
            }

            if (regexDescription.Replace != null) {
                characteristic.WorkingText = regexDescription.Regex.Replace(characteristic.WorkingText, regexDescription.Replace);
                if (regexDescription.PermanentReplace) {
                    // OriginalText is built by applying the pattern again to the WorkingText that
                    // was just replaced, not to the old OriginalText.
                    characteristic.OriginalText = regexDescription.Regex.Replace(characteristic.WorkingText, regexDescription.Replace);
                }

                if (string.IsNullOrWhiteSpace(characteristic.WorkingText)) {
                    characteristic.ShouldCreateCharacteristic = false;
                }
            }
        }

        /// <summary>
        /// Takes the reference path when the token is listed as a Reference, or when it is unlisted
        /// and the hint is Reference; '&amp;&amp;' binds tighter than '||'. Otherwise the untrimmed
        /// token is appended to ConditionFlag. For example, "CZ" with a Reference hint still
        /// becomes a condition. Returns false only when a reference is rejected because the class
        /// is not in the GeometricPath group.
        /// </summary>
        private bool AddToReferenceOrModificator(string input, RegexCharacteristic characteristic, IDictionary<string, ClassGroup> classGroupLookup, RefOrMod regexHint) {
            var str = input.WithoutGeomMarkings();
            var str2 = str.Trim();
            var success = ReferenceOrModificators.TryGetValue(str2, out var refOrMod);
            // Not explicitly said modifier nor have a name saying reference, but hinted by regex
            if (success && refOrMod == RefOrMod.Reference || !success && regexHint == RefOrMod.Reference) {
                if (characteristic.Class != null && classGroupLookup.TryGetValue(characteristic.Class, out var value) && value == ClassGroup.GeometricPath) {
                    SetReference(characteristic, str);
                    return true;
                }
                return false;
            }
            // Not explicitly said reference nor it's hinted being a reference, but modifier or hinted to be so
            AddConditions(characteristic, str);
            return true;
        }

        /// <summary>
        /// Applies one filter. Its named groups fill only empty fields, so the first filter in
        /// Order that sets a value wins. In most branches the matched span is then cut out of
        /// WorkingText. A timeout, a failed match or a rejected fit leaves the characteristic
        /// untouched.
        /// </summary>
        private void UseRegexPattern(RegexCharacteristic c, RegexDescription regexDescription, IDictionary<string, ClassGroup> classGroupLookup) {
            _logger.Trace(nameof(UseRegexPattern));

            if (c == null) {
                return;
            }

            var reg = regexDescription.Regex;

            Match match;

            try {
                match = reg.Match(c.WorkingText);
            } catch (RegexMatchTimeoutException exc) {
                _logger.Warn(exc, $"Timeout for regex matching {regexDescription.Name} ({regexDescription.Order})");
                _logger.Warn(c.WorkingText);
                _logger.Warn(reg.ToString());
                return;
            }
                        
            if (!match.Success) {
                return;
            }
            // A class already set to Diameter (any case) blocks filters whose class is exactly
            // "Linear". This keeps them from taking a diameter value.
            if(!string.IsNullOrEmpty(c.Class) && !string.IsNullOrEmpty(regexDescription.Class) && string.Equals(c.Class, "Diameter", StringComparison.OrdinalIgnoreCase) && string.Equals(regexDescription.Class, "Linear")) {
                return;
            }

            var groups = match.Groups;

            var lowerLim = groups["lowerLim"];
            var upperLim = groups["upperLim"];

            // Limit groups are used only while both tolerances are empty. The lower and upper
            // order is checked here, so that SetTolerance2 does not swap nonsense limits.
            if (lowerLim.Success && upperLim.Success && (c.UpperTolerance.IsNullOrEmpty() && c.LowerTolerance.IsNullOrEmpty())) {
                var upperVal = upperLim.Value.ConvertToDecimal();
                var lowerVal = lowerLim.Value.ConvertToDecimal();
                if (upperVal < lowerVal && upperVal.HasValue && lowerVal.HasValue) {
                    return; //invalid comb("-1,5°-0,2°"), limits make no sense
                }

                SetTolerance2(c, lowerLim.Value, upperLim.Value);
            }

            // Class, special category and tags are taken from every matching filter, before any
            // group decides to return early.
            SetClass(c, regexDescription);
            SetSpecialCategory(c, regexDescription);
            SetCharacteristicTags(c, regexDescription);

            var brackets = groups["Brackets"];
            if (brackets.Success) {
                // Assumes the bracketed part sits at the start with one delimiter on each side.
                // For "[12] hole", 4 characters are removed, leaving "hole" as the comment.
                // OriginalText then becomes "[12]" and WorkingText becomes "12".
                string comment = c.WorkingText.Remove(0, brackets.Value.Length + 2).Trim();
                if (!string.IsNullOrWhiteSpace(comment)) {
                    c.Comment = comment;
                    c.OriginalText = c.WorkingText.Replace(c.Comment, "").TrimEnd();
                }
                c.WorkingText = brackets.Value.Trim();
            }
            else {
                // The shape contents replace WorkingText, and the match is not cut out, so later
                // main filters parse the inner value.
                var inShapes = groups["InShapes"];
                if (inShapes.Success) {
                    c.OriginalText = c.OriginalText.WithoutGeomMarkings();
                    c.WorkingText = inShapes.Value.Trim();
                }
                else {
                    var count = groups["Count"];
                    // Only a count below 2 is overwritten, so an earlier count of 2 or more is
                    // kept.
                    if (count.Success && c.Count < 2) {
                        SetCount(c, count.Value);
                    }
                    var conditionFlag = groups["ConditionFlag"];
                    if (conditionFlag.Success) {
                        AddConditions(c, conditionFlag.Value);
                    }
                    var minMax = groups["MinMax"];
                    if (minMax.Success && c.MinMax == MinMaxEnum.None) {
                        SetMinMax(c, minMax.Value);
                    }
                    var nominalValue = groups["NominalValue"];
                    if (nominalValue.Success && c.NominalValue.IsNullOrEmpty()) {
                        SetNominalValue(c, nominalValue.Value);
                    }
                    var tolerance1 = groups["Tolerance1"];
                    var tolerance2 = groups["Tolerance2"];
                    // This runs whenever both tolerances and the fit are empty, even if neither
                    // group matched. In that case it passes null, which only sets both tolerances
                    // to null again.
                    if ((c.LowerTolerance.IsNullOrEmpty() && c.UpperTolerance.IsNullOrEmpty() && c.Fit.IsNullOrEmpty())) {
                        SetTolerance2(c, tolerance1.Success ? tolerance1.Value : null, tolerance2.Success ? tolerance2.Value : null);
                    }
                    var tolerance12 = groups["Tolerance12"];
                    // Symmetric tolerance, for example "0,1" gives "+0,1" and "-0,1" (after
                    // CleanupDecimal). It applies only when no earlier group set a tolerance.
                    if (tolerance12.Success && (c.LowerTolerance.IsNullOrEmpty() && c.UpperTolerance.IsNullOrEmpty())) {
                        SetTolerancePlusMinus(c, tolerance12.Value);
                    }
                    var comment = groups["Comment"];
                    if (comment.Success) {
                        SetComment(c, comment.Value.WithoutGeomMarkings());
                    }
                    var reference = groups["Reference"];
                    // A Reference group ends the processing of this match. Infotext, fit and
                    // condition groups of the same match are ignored, and the span is removed only
                    // if the reference was accepted.
                    if (reference.Success) {
                        if (AddToReferenceOrModificator(reference.Value, c, classGroupLookup, RefOrMod.Reference)) {
                            var p1 = c.WorkingText.Substring(0, match.Index);
                            var p2 = c.WorkingText.Substring(match.Index + match.Length);
                            c.WorkingText = p1 + p2;
                            c.WorkingText = c.WorkingText.Trim();
                        }
                        return;
                    }
                    var fit = groups["Fit"];
                    if (fit.Success && c.Fit.IsNullOrEmpty()) {
                        var p = fit.Value.WithoutGeomMarkings();
                        // Text that the tolerance service does not accept as a fit leaves the
                        // whole match in WorkingText, for later filters to try.
                        if (!_toleranceService.IsFit(p)) {
                            return;
                        }
                        SetFit(c, p);
                        var p1 = c.WorkingText.Substring(0, match.Index);
                        var p2 = c.WorkingText.Substring(match.Index + match.Length);
                        c.WorkingText = p1 + p2;
                        c.WorkingText = c.WorkingText.Trim();
                        return;
                    }
                    var infoText = groups["Infotext"];
                    if (infoText.Success) {
                        SetInfotext(c, infoText.Value.WithoutGeomMarkings());
                    }
                    var addCondition = groups["AddConditions"];
                    // Applies only while no condition has been set, so a second condition group
                    // from a later filter is ignored.
                    if (addCondition.Success && c.ConditionFlag.IsNullOrEmpty()) {
                        AddToReferenceOrModificator(addCondition.Value, c, classGroupLookup, RefOrMod.Modifier);
                    }
                    // Cuts out the whole match, not just its groups. For example, "2x 10 H7" with
                    // "2x " matched at index 0 leaves "10 H7".
                    var p12 = c.WorkingText.Substring(0, match.Index);
                    var p21 = c.WorkingText.Substring(match.Index + match.Length);
                    c.WorkingText = p12 + p21;
                    c.WorkingText = c.WorkingText.Trim();
                }
            }
        }

        /// <summary>
        /// Text that cannot be parsed sets Count to 0, the default of TryParse.
        /// </summary>
        private void SetCount(RegexCharacteristic characteristic, string countValue) {
            _logger.Trace(nameof(SetCount));
            if (characteristic == null) {
                return;
            }
            int.TryParse(countValue, out var v);
            characteristic.Count = v;
        }

        private void SetClass(RegexCharacteristic characteristic, RegexDescription regexDescription) {
            _logger.Trace(nameof(SetClass));

            if (characteristic == null) {
                return;
            }

            // Already has a Class, wouldn't be overwritten
            // So, no need to continue
            if (!string.IsNullOrEmpty(characteristic.Class)) {
                return;
            }

            // Is empty, we do not have anything to do
            if (string.IsNullOrEmpty(regexDescription.Class)) {
                return;
            }

            // Else, add it as Class type
            characteristic.Class = regexDescription.Class;
        }

        private void SetSpecialCategory(RegexCharacteristic characteristic, RegexDescription regexDescription) {
            _logger.Trace(nameof(SetSpecialCategory));

            if (characteristic == null) {
                return;
            }

            // Has assigned a Special Category, so probably a more exact match
            // doesn't get overwritten
            if (!string.IsNullOrEmpty(characteristic.SpecialCategory)) {
                return;
            }

            // Is empty, we do not have anything to do
            if (string.IsNullOrEmpty(regexDescription.SpecialCategory)) {
                return;
            }

            // Else, add it as SpecialCategory type
            characteristic.SpecialCategory = regexDescription.SpecialCategory;
        }

        private void SetCharacteristicTags(RegexCharacteristic characteristic, RegexDescription regexDescription) {
            _logger.Trace(nameof(SetCharacteristicTags));

            if (characteristic == null) {
                return;
            }

            // Tags empty, do not have anything to do
            if (regexDescription.CharacteristicTags.IsNullOrEmpty()) {
                return;
            }

            // Tags add up across all matching filters and are not de-duplicated.
            characteristic.CharacteristicTags ??= new List<string>();
            characteristic.CharacteristicTags.AddRange(regexDescription.CharacteristicTags);
        }

        private void SetNominalValue(RegexCharacteristic characteristic, string value) {
            _logger.Trace(nameof(SetNominalValue));

            if (characteristic == null) {
                return;
            }

            // A value that AngleConverter cannot convert is ignored, and NominalValue stays empty.
            if (AngleConverter.CanConvertFromAngle(value)) {
                characteristic.NominalValue = CleanupAndConvert(value);
            }
        }

        /// <summary>
        /// Sorts the two values by their decimal value and then stores the smaller as lower. Text
        /// that does not parse counts as 0, so "+0,2" and "-0,1" are swapped and become lower
        /// "-0,1" and upper "+0,2".
        /// </summary>
        private void SetTolerance2(RegexCharacteristic characteristic, string groupValue1, string groupValue2) {
            _logger.Trace(nameof(SetTolerance2));
            if (characteristic == null) {
                return;
            }

            if (groupValue1.ConvertToDecimal().GetValueOrDefault() > groupValue2.ConvertToDecimal().GetValueOrDefault()) {
                var swap = groupValue2;
                groupValue2 = groupValue1;
                groupValue1 = swap;
            }

            characteristic.LowerTolerance = CleanupAndConvert(groupValue1);
            characteristic.UpperTolerance = CleanupAndConvert(groupValue2);
        }

        private void SetTolerancePlusMinus(RegexCharacteristic characteristic, string value) {
            _logger.Trace(nameof(SetTolerancePlusMinus));

            if (characteristic == null) {
                return;
            }

            characteristic.UpperTolerance = "+" + CleanupAndConvert(value);
            characteristic.LowerTolerance = "-" + CleanupAndConvert(value);
        }

        /// <summary>
        /// Cleans the number and passes it through unchanged unless it is an angle, decimal angles
        /// are switched on, and the angle unit is known. In that case the value is converted to
        /// decimal degrees, rounded by the tolerance service and written with an invariant '.' and
        /// a '°'. A value that does not convert gives null.
        /// </summary>
        private string CleanupAndConvert(string value) {
            string result = value?.CleanupDecimal();
            var isAngle = result?.IsAngle();

            if (isAngle != true) {
                return result;
            }

            if (!_settingsManager.Settings.CharacteristicCreateAnglesDecimal) {
                return result;
            }

            if (value.GetAngleUnit() == AngleConverter.AngleUnit.Unknown) {
                return result;
            }
            
            var converted = value.ConvertToDecimal();
            if (converted == null) {
                return null;
            }
            var rounded = _toleranceService.Round(converted.Value);
            var angleDecimalString = rounded.ToString(NumberFormatInfo.InvariantInfo) + "°";

            var tolValStr = result.TrimStart('+', '-');
            // Keeps the short form of the input. If the input started with a separator, as in
            // ",5", a rounded -0.5 turns into "-.5°" rather than "-0.5°".
            if (tolValStr.Length > 0 && tolValStr[0] is ',' or '.') {
                angleDecimalString = angleDecimalString.TrimStart('-').TrimStart('0');
                if (converted < 0) { 
                    angleDecimalString = "-" + angleDecimalString;
                }
            }            
            // An explicit '+' in the cleaned input is kept on the converted string.
            return result.StartsWith("+") ? angleDecimalString.WithLeadingPlus() : angleDecimalString;
        }

        private void AddConditions(RegexCharacteristic characteristic, string value) {
            _logger.Trace(nameof(AddConditions));

            if (characteristic == null) {
                return;
            }

            if (value.IsNullOrEmpty()) {
                return;
            }

            // Joins the values with single spaces and turns newlines into spaces. On a null flag
            // the concatenation yields " value", and Trim removes the leading space.
            characteristic.ConditionFlag = (characteristic.ConditionFlag + " " + value.Replace('\n', ' ')).Trim();
        }

        private void SetReference(RegexCharacteristic characteristic, string value) {
            _logger.Trace(nameof(SetReference));

            if (characteristic == null) {
                return;
            }

            characteristic.Reference = value;
        }

        private void SetFit(RegexCharacteristic characteristic, string value) {
            _logger.Trace(nameof(SetFit));

            if (characteristic == null) {
                return;
            }

            if (!string.IsNullOrEmpty(characteristic.Fit)) {
                return;
            }

            characteristic.Fit = value;
        }

        private void SetInfotext(RegexCharacteristic characteristic, String value) {
            _logger.Trace(nameof(SetInfotext));

            if (characteristic == null) {
                return;
            }

            // Damit keine Überschreibung der Description per Regex aus der Settings/JsonData/CustomDefinitions.json passiert ==> erstmal zugeteilt
            if (!string.IsNullOrEmpty(characteristic.Infotext)) {
                return;
            }

            if (!string.IsNullOrWhiteSpace(value)) {
                characteristic.Infotext = value;
            }
        }

        /// <summary>
        /// Unlike AddConditions, this keeps newlines and does not trim, and an empty (not null)
        /// flag gets a leading space.
        /// </summary>
        private void AppendConditionFlag(RegexCharacteristic characteristic, string value) {
            if (characteristic.ConditionFlag == null) {
                characteristic.ConditionFlag = value;
                return;
            }

            characteristic.ConditionFlag += " " + value;
        }

        /// <summary>
        /// Further comments are appended after a space instead of replacing earlier ones. Newlines
        /// in the joined text become spaces.
        /// </summary>
        private void SetComment(RegexCharacteristic characteristic, string value) {
            _logger.Trace(nameof(SetComment));

            if (characteristic == null) {
                return;
            }

            if (string.IsNullOrEmpty(characteristic.Comment)) {
                characteristic.Comment = value;
            }
            else {
                StringBuilder builder = new StringBuilder(characteristic.Comment);
                builder.Append(" " + value);
                characteristic.Comment = builder.ToString();
            }
            characteristic.Comment = characteristic.Comment.Replace("\n", " ");
        }

        /// <summary>
        /// Does nothing when the min/max setting is Neither or a value is already set. Only "min",
        /// "min.", "max" and "max." are recognized, in any case, and any other text leaves MinMax
        /// at None.
        /// </summary>
        private void SetMinMax(RegexCharacteristic characteristic, string value) {
            _logger.Trace(nameof(SetMinMax));

            if (characteristic == null) {
                return;
            }

            if (_settingsManager.Settings.CharacteristicMinMax.Value == MinMaxOptionEnum.Neither) {
                return;
            }

            if (!characteristic.MinMax.Equals(MinMaxEnum.None)) {
                return;
            }

            if (value.Equals("min", StringComparison.OrdinalIgnoreCase) || value.Equals("min.", StringComparison.OrdinalIgnoreCase)) {
                characteristic.MinMax = MinMaxEnum.Min;
                return;
            }

            if (value.Equals("max", StringComparison.OrdinalIgnoreCase) || value.Equals("max.", StringComparison.OrdinalIgnoreCase)) {
                characteristic.MinMax = MinMaxEnum.Max;
            }
        }
    }
}
