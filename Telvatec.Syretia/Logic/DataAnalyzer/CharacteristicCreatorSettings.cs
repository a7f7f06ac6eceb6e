/*
 * Adjusts Characteristic objects according to the user settings read from ISettingsManager. It
 * decides whether a characteristic is created at all, switches it between variable and
 * attributive, rewrites nominal and tolerance strings for roughness, GD&T and min/max cases,
 * attaches a tolerance table id and column from the Project, and builds the requirement and title
 * text by replacing placeholders in a template. Most public methods change the passed
 * characteristic in place and return the same instance, so the calls can be chained.
 * FillUseToleranceTable calls UseToleranceOptions and AuxiliaryDimensionUseToleranceOptions
 * itself, and DetermMinMaxWithOptions does nothing unless the table id and column are already set.
 * CreateTitleText chooses a pattern, runs AssembleRequirement on a shallow copy, and may swap the
 * result for the class name plus the reference system.
 */
namespace Telvatec.Syretia.Logic.DataAnalyzer
{
	using Telvatec.Syretia.CrossCutting.Common;
	using Telvatec.Syretia.CrossCutting.DataClasses;
	using Telvatec.Syretia.CrossCutting.DataModel;
	using Telvatec.Syretia.CrossCutting.DataModel.Enums;
	using Telvatec.Syretia.CrossCutting.Settings;
	using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;

	/// <summary>
	/// The class that changes the characteristic based on the configuration values.
	/// </summary>
	public class CharacteristicCreatorSettings : ICharacteristicCreatorSettings
	{
		private readonly ILogging _logger;
		private readonly IToleranceTableService _toleranceTableService;
		private readonly ISettingsManager _settingsManager;
		private readonly ILocalization _localizer;

		/// <summary>
		/// Initializes a new instance of the <see cref="CharacteristicCreatorSettings"/> class.
		/// </summary>
		/// <param name="logger">the logger.</param>
		/// <param name="toleranceTableService">the tolerance table service.</param>
		/// <param name="settingsManager">the settings manager.</param>
		/// <param name="localizer">the localizer.</param>
		public CharacteristicCreatorSettings(ILogging logger, IToleranceTableService toleranceTableService, ISettingsManager settingsManager, ILocalization localizer)
		{
			this._logger = logger;
			this._toleranceTableService = toleranceTableService;
			this._settingsManager = settingsManager;
			this._localizer = localizer;

			// Holds one "BsystemTo" resource string per supported culture, so
			// GetRealReferenceSystem can recognise that word in any supported language, not only
			// the current UI culture.
			this.ReferenceSystemTo = Localization.SupportedCultures
				.Select(c => this._localizer.GetLocalizedStringFromResource("UIResources", "BsystemTo", c))
				.ToList();
		}

		/// <summary>
		/// Filled once in the constructor and read only by GetRealReferenceSystem; its order
		/// follows Localization.SupportedCultures.
		/// </summary>
		private List<string> ReferenceSystemTo { get; }

		/// <summary>
		/// Rewrites the nominal and tolerance strings according to the chosen SetValueOptionEnum.
		/// nullTolerance decides whether an "empty" value is written as an empty string or as "0".
		/// It is used by RoughnessOptions and GeometricDimensioningTolerancingOptions.
		/// </summary>
		private void SetValueOption(Characteristic characteristic, SetValueOptionEnum setValueOption, bool nullTolerance)
		{
			var nullValue = nullTolerance ? string.Empty : "0";

			// Only the exact string "0" is cleared, so "0.0" stays. NominalValue must not be null
			// here because Equals is called on it.
			if (nullTolerance && characteristic.NominalValue.Equals("0"))
			{
				characteristic.NominalValue = string.Empty;
			}

			switch (setValueOption)
			{
				// PlusMinus clears both tolerances to the null value and keeps the nominal.
				case SetValueOptionEnum.PlusMinus:
					characteristic.UpperTolerance = nullValue;
					characteristic.LowerTolerance = nullValue;
					break;
				// Minus puts the negated nominal into the lower tolerance. For example, nominal
				// "0.8" gives upper equal to the null value and lower "-0.8".
				case SetValueOptionEnum.Minus:
					characteristic.UpperTolerance = nullValue;
					characteristic.LowerTolerance = "-" + characteristic.NominalValue;
					break;
				// OriginalCadText must be non-null. When it starts with "L", the nominal moves
				// into the lower tolerance; otherwise it moves into the upper tolerance. The
				// nominal is then replaced by the null value.
				case SetValueOptionEnum.Toleranced:
					//// Do Calculation
					characteristic.UpperTolerance = characteristic.OriginalCadText.StartsWith("L") ? nullValue : characteristic.NominalValue;
					characteristic.LowerTolerance = characteristic.OriginalCadText.StartsWith("L") ? characteristic.NominalValue : nullValue;
					characteristic.NominalValue = nullValue;
					break;
				// Same split as Toleranced, but the nominal is kept.
				case SetValueOptionEnum.Dimensioned:
					//// Do Calculation
					characteristic.UpperTolerance = characteristic.OriginalCadText.StartsWith("L") ? nullValue : characteristic.NominalValue;
					characteristic.LowerTolerance = characteristic.OriginalCadText.StartsWith("L") ? characteristic.NominalValue : nullValue;
					break;
				case SetValueOptionEnum.UseTolerance:
					{
						// Builds a symmetric band of half the nominal on each side, rounded by the
						// tolerance table service. For example, nominal 0.4 gives Round(0.2) and
						// Round(-0.2), written with the invariant culture; the nominal is then
						// cleared.
						var orgValue = characteristic.NominalValueAsDecimal;
						characteristic.UpperTolerance = this._toleranceTableService.Round(.5m * orgValue).ToString(CultureInfo.InvariantCulture);
						characteristic.LowerTolerance = this._toleranceTableService.Round(-.5m * orgValue).ToString(CultureInfo.InvariantCulture);
						characteristic.NominalValue = nullValue;

						break;
					}

				// Nothing and unknown values leave the tolerances alone, although a nominal of "0"
				// may already have been cleared above.
				case SetValueOptionEnum.Nothing:
				default:
					break;
			}
		}

		/// <summary>
		/// Maps a creation setting to a yes/no answer. Never gives false, SingleSelect gives true
		/// only when one item is selected, and Always or any unknown value gives true.
		/// </summary>
		private static bool ShouldCreate(CreateCharacteristicOptionEnum createSetting, bool multiSelection)
		{
			switch (createSetting)
			{
				case CreateCharacteristicOptionEnum.Never:
					return false;
				case CreateCharacteristicOptionEnum.SingleSelect:
					return !multiSelection;

				case CreateCharacteristicOptionEnum.Always:
				default:
					return true;
			}
		}

		/// <summary>
		/// to get the options auxiliary dimension tolerance option settings.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic AuxiliaryDimensionUseToleranceOptions(Characteristic characteristic)
		{
			// Matches on the category's own friendly name or its parent category, ignoring case;
			// anything else is returned unchanged. SpecialCategory and its ParentCategory must not
			// be null.
			if (!characteristic.SpecialCategory.FriendlyName.Equals("AuxiliaryDimension", StringComparison.OrdinalIgnoreCase) && !characteristic.SpecialCategory.ParentCategory.Equals("AuxiliaryDimension", StringComparison.OrdinalIgnoreCase))
			{
				return characteristic;
			}

			this._logger.Trace(nameof(this.AuxiliaryDimensionUseToleranceOptions));

			// This can only switch the tolerance table off; it never switches it on.
			if (!this._settingsManager.Settings.CharacteristicAuxiliaryDimensionUseTolerance)
			{
				characteristic.UseToleranceTable = false;
			}

			return characteristic;
		}

		/// <summary>
		/// to get the options angle dimension tolerance option settings.
		/// </summary>
		/// <param name="inCharacteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic AngleDimensionsOption(Characteristic inCharacteristic)
		{
			this._logger.Trace(nameof(this.AngleDimensionsOption));

			// Only classes whose friendly name is "Angle" (case-insensitive) are changed.
			if (!inCharacteristic.Class.FriendlyName.Equals("Angle", StringComparison.OrdinalIgnoreCase))
			{
				return inCharacteristic;
			}

			// A true setting makes angles variable; false makes them attributive.
			inCharacteristic.CharacteristicType = this._settingsManager.Settings.CharacteristicAngleDimensions.Value
			? CharacteristicTypesEnum.Variable
			: CharacteristicTypesEnum.Attributive;

			return inCharacteristic;
		}

		/// <summary>
		/// to get the options chamfer edges option settings.
		/// </summary>
		/// <param name="inCharacteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic ChamferEdgesOption(Characteristic inCharacteristic)
		{
			this._logger.Trace(nameof(this.ChamferEdgesOption));

			if (!inCharacteristic.Class.FriendlyName.Equals("ChamferEdges", StringComparison.OrdinalIgnoreCase))
			{
				return inCharacteristic;
			}

			// With the setting off, chamfer edges are returned untouched.
			if (!this._settingsManager.Settings.CharacteristicChamferEdges)
			{
				return inCharacteristic;
			}

			// Gives an empty chamfer-edge nominal an explicit "0". ShouldCreate later treats
			// ChamferEdges with zero tolerances through the nominal-null creation setting.
			if (inCharacteristic.NominalValue.IsNullOrEmpty())
			{
				inCharacteristic.NominalValue = "0";
			}

			return inCharacteristic;
		}

		/// <summary>
		/// to get the options chamfer variable option settings.
		/// </summary>
		/// <param name="inCharacteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic ChamferVariable(Characteristic inCharacteristic)
		{
			this._logger.Trace(nameof(this.ChamferVariable));

			// This checks the class "Chamfer", not "ChamferEdges", which is handled by
			// ChamferEdgesOption.
			if (!inCharacteristic.Class.FriendlyName.Equals("Chamfer", StringComparison.OrdinalIgnoreCase))
			{
				return inCharacteristic;
			}

			inCharacteristic.CharacteristicType = this._settingsManager.Settings.CharacteristicChamferVariable.Value
				? CharacteristicTypesEnum.Variable
				: CharacteristicTypesEnum.Attributive;

			return inCharacteristic;
		}

		/// <summary>
		/// to get the options roughness option settings.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic RoughnessOptions(Characteristic characteristic)
		{
			this._logger.Trace(nameof(this.RoughnessOptions));

			if (characteristic.Class.ClassGroup == ClassGroup.Roughness)
			{
				// The stored roughness setting is cast to SetValueOptionEnum. A value that matches
				// no member falls to the default case and changes nothing, apart from the possible
				// clearing of a "0" nominal.
				this.SetValueOption(characteristic, (SetValueOptionEnum)this._settingsManager.Settings.CharacteristicRoughness, this._settingsManager.Settings.CharacteristicRoughnessNullTolerance);
			}

			return characteristic;
		}

		/// <summary>
		/// to get the options gdt option settings.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic GeometricDimensioningTolerancingOptions(Characteristic characteristic)
		{
			this._logger.Trace(nameof(this.GeometricDimensioningTolerancingOptions));

			// The geometric tolerances with datum references (GeometricPath) take the same options.
			if (characteristic.Class.ClassGroup != ClassGroup.GeometricDimensioningTolerancing && characteristic.Class.ClassGroup != ClassGroup.GeometricPath)
			{
				return characteristic;
			}

			// Both groups use the same GD&T value option and the same null-tolerance flag.
			this.SetValueOption(characteristic, this._settingsManager.Settings.CharacteristicGeometricDimensioningTolerancing.Value, this._settingsManager.Settings.CharacteristictGdtNullTolerance);

			return characteristic;
		}

		/// <summary>
		/// to get the options radius option settings.
		/// </summary>
		/// <param name="classFriendlyName">friendly name of charCl.</param>
		/// <returns>the radius friedly name.</returns>
		public string RadiusEnableOption(string classFriendlyName)
		{
			this._logger.Trace(nameof(this.RadiusEnableOption));

			// When radius is disabled, the name "Radius" is reported as "Roundness". This
			// comparison is ordinal and case-sensitive, unlike the class checks above, and other
			// names pass through unchanged.
			if (!this._settingsManager.Settings.CharacteristicRadiusEnable.Value && "Radius".Equals(classFriendlyName))
			{
				return "Roundness";
			}

			return classFriendlyName;
		}

		/// <summary>
		/// to get the options for min and max characteristics for tolerance table.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		public void DetermMinMaxWithOptions(Characteristic characteristic)
		{
			this._logger.Trace(nameof(this.DetermMinMaxWithOptions));

			// All three guards must pass, meaning the table flag, the table id and a non-blank
			// column; otherwise the tolerances are left exactly as they are.
			if (!characteristic.UseToleranceTable)
			{
				return; // no tolerance table we are done.
			}

			if (!characteristic.ToleranceTableId.HasValue)
			{
				return; // no tolerance table we are done.
			}

			if (string.IsNullOrWhiteSpace(characteristic.ToleranceTableColumn))
			{
				return; // no tolerance table column we are done.
			}

			// Tolerances are looked up only for the ToleranceTable option. For Max, the table's
			// upper value at the nominal becomes UpperTolerance and the lower tolerance becomes
			// "0"; Min is the mirror. A missing table value becomes "0", and MinMax None is not
			// touched here.
			if ((MinMaxOptionEnum)this._settingsManager.Settings.CharacteristicMinMax == MinMaxOptionEnum.ToleranceTable)
			{
				switch (characteristic.MinMax)
				{
					case MinMaxEnum.Max:
						{
							var upper = this._toleranceTableService.GetTolerance(characteristic.NominalValueAsDecimal, characteristic.ToleranceTableId.Value, characteristic.ToleranceTableColumn).Upper;

							characteristic.UpperTolerance = upper.HasValue ? upper.Value.ToString(CultureInfo.InvariantCulture) : "0";
							characteristic.LowerTolerance = "0";
							break;
						}

					case MinMaxEnum.Min:
						{
							var lower = this._toleranceTableService.GetTolerance(characteristic.NominalValueAsDecimal, characteristic.ToleranceTableId.Value, characteristic.ToleranceTableColumn).Lower;

							characteristic.UpperTolerance = "0";
							characteristic.LowerTolerance = lower.HasValue ? lower.Value.ToString(CultureInfo.InvariantCulture) : "0";
							break;
						}
				}
			}

			// This runs for every min/max option, not only ToleranceTable, so zero values may be
			// blanked even when nothing was looked up.
			this.ReplaceMinMaxNullTolerances(characteristic);
		}

		/// <summary>
		/// to get the options fill upper and lower tolerance for tolerance table.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic FillMinMaxWithOptions(Characteristic characteristic)
		{
			this._logger.Trace(nameof(this.FillMinMaxWithOptions));

			// Non-min/max characteristics skip the null-tolerance replacement as well.
			if (characteristic.MinMax == MinMaxEnum.None)
			{
				return characteristic;
			}

			switch ((MinMaxOptionEnum)this._settingsManager.Settings.CharacteristicMinMax)
			{
				// Dimension keeps the nominal and sets both tolerances to "0".
				case MinMaxOptionEnum.Dimension:
					characteristic.LowerTolerance = "0";
					characteristic.UpperTolerance = "0";
					break;
				// Minus moves the nominal into one tolerance without changing its sign. For
				// example, Max with nominal "5" gives upper "0" and lower "5", and Min gives upper
				// "5" and lower "0".
				case MinMaxOptionEnum.Minus:
					switch (characteristic.MinMax)
					{
						case MinMaxEnum.Max:
							characteristic.UpperTolerance = "0";
							characteristic.LowerTolerance = characteristic.NominalValue;
							break;
						case MinMaxEnum.Min:
							characteristic.UpperTolerance = characteristic.NominalValue;
							characteristic.LowerTolerance = "0";
							break;
					}

					break;
				// Same as Minus, but the nominal is then set to "0".
				case MinMaxOptionEnum.MinusDimensioned:
					switch (characteristic.MinMax)
					{
						case MinMaxEnum.Max:
							characteristic.UpperTolerance = "0";
							characteristic.LowerTolerance = characteristic.NominalValue;
							characteristic.NominalValue = "0";
							break;
						case MinMaxEnum.Min:
							characteristic.UpperTolerance = characteristic.NominalValue;
							characteristic.LowerTolerance = "0";
							characteristic.NominalValue = "0";
							break;
					}

					break;
				// ToleranceTable and other values, including UseTolerance, change nothing here;
				// the table lookup happens in DetermMinMaxWithOptions.
				case MinMaxOptionEnum.ToleranceTable:
				default:
					break;
			}

			// Runs after the option, so zeros written above can become empty strings.
			this.ReplaceMinMaxNullTolerances(characteristic);

			return characteristic;
		}

		/// <summary>
		/// When the min/max null-tolerance setting is on, the lower tolerance, the upper tolerance
		/// and the nominal are each blanked if their decimal view equals 0. This also catches
		/// "0.00", not only "0".
		/// </summary>
		private void ReplaceMinMaxNullTolerances(Characteristic characteristic)
		{
			if (this._settingsManager.Settings.CharacteristicMinMaxNullTolerance)
			{
				if (characteristic.LowerToleranceAsDecimal == 0)
				{
					characteristic.LowerTolerance = string.Empty;
				}

				if (characteristic.UpperToleranceAsDecimal == 0)
				{
					characteristic.UpperTolerance = string.Empty;
				}

				if (characteristic.NominalValueAsDecimal == 0)
				{
					characteristic.NominalValue = string.Empty;
				}
			}
		}

		/// <summary>
		/// indicates whether to use the tolerance table or is to calculate.
		/// </summary>
		/// <returns>true if to tabele, false otherwise.</returns>
		public bool ShouldMinMaxUseToleranceTable()
		{
			// True for both UseTolerance and ToleranceTable. FillUseToleranceTable uses it to
			// decide the table flag for min/max characteristics.
			return (MinMaxOptionEnum)this._settingsManager.Settings.CharacteristicMinMax == MinMaxOptionEnum.UseTolerance || (MinMaxOptionEnum)this._settingsManager.Settings.CharacteristicMinMax == MinMaxOptionEnum.ToleranceTable;
		}

		/// <summary>
		/// to create the title text from it.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <param name="culture">first character language.</param>
		/// <returns>the created char text.</returns>
		public string CreateTitleText(Characteristic characteristic, CultureInfo culture)
		{
			this._logger.Trace(nameof(this.CreateTitleText));

			// Characteristics of type None get no title.
			if (characteristic.CharacteristicType == CharacteristicTypesEnum.None)
			{
				return string.Empty;
			}

			// Variable types use TitlePattern and all other types use TitlePatternAttributive. A
			// mapping keyed by the class friendly name overrides both.
			var characteristicPattern = characteristic.CharacteristicType == CharacteristicTypesEnum.Variable ? this._settingsManager.Settings.TitlePattern.Value : this._settingsManager.Settings.TitlePatternAttributive.Value;

			if (this._settingsManager.Settings.TitlePatternMappings.Value.TryGetValue(characteristic.Class.FriendlyName, out var value))
			{
				characteristicPattern = value;
			}

			// The template language comes from the Culture setting; the culture parameter is used
			// only for the class name in the reference-system label.
			var assembleRequirement = this.AssembleRequirement(characteristic, this._settingsManager.Settings.Culture.Value.TwoLetterISOLanguageName, characteristicPattern);

			// The assembled text is only the fallback; a non-empty reference system replaces it.
			return this.BuildLabelWithReferencSystem(characteristic, culture, assembleRequirement);
		}

		/// <summary>
		/// Finds the reference system without any "BsystemTo Reference" tail. The candidates are
		/// tried in culture order, the first one IsSuffix accepts wins, and a null result becomes
		/// an empty string.
		/// </summary>
		private string GetRealReferenceSystem(Characteristic c)
		{
			// Without a Reference there is no tail to look for, so the stored system is returned,
			// with null turned into an empty string.
			if (string.IsNullOrWhiteSpace(c.Reference))
			{
				return c.ReferenceSystem ?? "";
			}

			foreach (var sysTo in this.ReferenceSystemTo)
			{
				if ((" " + sysTo + " " + c.Reference).IsSuffix(c.ReferenceSystem, out var realRefSys))
				{
					return realRefSys ?? "";
				}
			}

			return c.ReferenceSystem ?? "";
		}

		private string BuildLabelWithReferencSystem(Characteristic characteristic, CultureInfo culture, string defaultValue)
		{
			this._logger.Trace(nameof(this.BuildLabelWithReferencSystem));

			if (characteristic.Class == null)
			{
				return defaultValue;
			}

			var realRefSys = this.GetRealReferenceSystem(characteristic);
			var langDep = this._localizer.GetLocalizedStringFromResource("UIResources", "BsystemTo");
			// The parts are joined only when both Reference and the reference system are
			// non-blank. For example, system "A", reference "B" and localized word W give "A W B";
			// otherwise only the system is used. The word comes from the current localization, not
			// from the culture parameter.
			var dimReference = string.IsNullOrWhiteSpace(characteristic.Reference) || string.IsNullOrWhiteSpace(realRefSys) ?
												realRefSys :
												realRefSys + " " + langDep + " " + characteristic.Reference;

			// With no reference system at all, the label falls back to the assembled requirement
			// text.
			if (string.IsNullOrEmpty(dimReference))
			{
				return defaultValue;
			}

			// The label is the class name in the requested culture, a space, then the reference
			// part. If no localized properties exist, the name is empty and the text begins with a
			// space.
			return characteristic.Class.GetLocalizedProperties(culture)?.Name + " " + dimReference;
		}

		/// <summary>
		/// to create the requirment text from it.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <param name="languageCode">first character language.</param>
		/// <param name="requirementTemplate">the characteristic template.</param>
		/// <returns>the created char text.</returns>
		public string AssembleRequirement(Characteristic characteristic, string languageCode, string requirementTemplate)
		{
			// A null template yields an empty requirement.
			if (requirementTemplate == null)
			{
				return string.Empty;
			}

			// Works on a shallow copy, so the angle formatting below changes only the copy's
			// string properties and not the stored characteristic.
			var tempCharCopy = characteristic.ShallowCopy();

			if (tempCharCopy.Class.ClassGroup == ClassGroup.Angle)
			{
				// Removes the template's degree sign after {N}, leaving the angle formatting of
				// the values to AngleConverter.EnsureAngle.
				requirementTemplate = requirementTemplate.Replace("{N}°", "{N}");
				tempCharCopy.NominalValue = AngleConverter.EnsureAngle(tempCharCopy.NominalValue);
				tempCharCopy.UpperTolerance = AngleConverter.EnsureAngle(tempCharCopy.UpperTolerance);
				tempCharCopy.LowerTolerance = AngleConverter.EnsureAngle(tempCharCopy.LowerTolerance);
			}

			return this.AssembleRequirementInternal(tempCharCopy, languageCode, requirementTemplate);
		}

		/// <summary>
		/// to create the requirment text from it.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <param name="languageCode">first character language.</param>
		/// <param name="requirementTemplate">the characteristic template.</param>
		/// <returns>the created char text.</returns>
		public string AssembleRequirementInternal(Characteristic characteristic, string languageCode, string requirementTemplate)
		{
			// Placeholders are replaced in a fixed order. Earlier steps rewrite or remove tokens
			// that the general replacements at the end would otherwise fill; for example, min/max
			// turns {UT+} into {UT}, and the {N} logic may remove all tolerance tokens.
			var sbReplaced = new StringBuilder(requirementTemplate);

			// {CL} becomes the class name localized by language code, or nothing when there is no
			// class or friendly name.
			if (!string.IsNullOrEmpty(characteristic.Class?.FriendlyName))
			{
				var charClass = characteristic.Class.GetLocalizedProperties(languageCode).Name;
				_ = sbReplaced.Replace("{CL}", charClass);
			}
			else
			{
				_ = sbReplaced.Replace("{CL}", string.Empty);
			}

			if (!string.IsNullOrEmpty(characteristic.Class?.FriendlyName))
			{
				// The symbol gets a trailing space; any doubled spaces are collapsed at the end.
				var charClassSymbol = characteristic.GetSymbol() + " ";
				_ = sbReplaced.Replace("{CLSY}", charClassSymbol);
			}
			else
			{
				_ = sbReplaced.Replace("{CLSY}", string.Empty);
			}

			// {M} becomes the lower-cased enum name plus a dot, for example "max.". The
			// plus-signed tolerance tokens become plain ones, so min/max tolerances get no leading
			// plus.
			if (characteristic.MinMax != MinMaxEnum.None)
			{
				_ = sbReplaced.Replace("{M}", characteristic.MinMax.ToString().ToLower() + ".");
				_ = sbReplaced.Replace("{UT+}", "{UT}");
				_ = sbReplaced.Replace("{LT+}", "{LT}");
			}
			else
			{
				_ = sbReplaced.Replace("{M}", string.Empty);
			}

			// The value and tolerance logic runs only when the template still contains {N}.
			if (sbReplaced.ToString().Contains("{N}"))
			{
				// Attributive characteristics show no numbers. For the Position group, both
				// tolerances pass through WithLeadingPlus.
				var upperToleranceStr = characteristic.IsAttributiveType ? string.Empty : (characteristic.Class?.ClassGroup == ClassGroup.Position) ? characteristic.UpperTolerance.WithLeadingPlus() : characteristic.UpperTolerance;
				var lowerToleranceStr = characteristic.IsAttributiveType ? string.Empty : (characteristic.Class?.ClassGroup == ClassGroup.Position) ? characteristic.LowerTolerance.WithLeadingPlus() : characteristic.LowerTolerance;
				var nominalValueStr = characteristic.IsAttributiveType ? string.Empty : characteristic.NominalValue;

				// haveUp and haveDown test for non-empty strings, while isZeroUp and isZeroDown
				// come from IsEffectiveNull. The first group below uses the latter and the second
				// group uses the former.
				var haveUp = !upperToleranceStr.IsNullOrEmpty();
				var haveDown = !lowerToleranceStr.IsNullOrEmpty();

				var isZeroUp = upperToleranceStr.IsEffectiveNull();
				var isZeroDown = lowerToleranceStr.IsEffectiveNull();

				// A null Class gives a null ClassGroup, which matches no case. That value, like
				// any group not listed, reaches default and throws ArgumentOutOfRangeException.
				switch (characteristic.Class?.ClassGroup)
				{
					case ClassGroup.BasicDimension:
					case ClassGroup.Roundness:
					case ClassGroup.Angle:
					case ClassGroup.Radius:
					case ClassGroup.WeldingSymbols:
					case ClassGroup.Chamfer:
					case ClassGroup.WeldingProperties:
					case ClassGroup.MarkedBlankValue:
					case ClassGroup.TorqueWrench:
					case ClassGroup.GeometricDimensioningTolerancing:
					case ClassGroup.GeometricPath:
					case ClassGroup.Roughness:
					case ClassGroup.Position:
					case ClassGroup.DimensionalTitleBlock:
					case ClassGroup.AuxiliaryDimension:
					case ClassGroup.None:
						// When the nominal is effectively null and at least one tolerance is too,
						// the tolerances supply the {N} value and every tolerance token is
						// removed.
						if (nominalValueStr.IsEffectiveNull() && (isZeroDown || isZeroUp))
						{
							// Writes a "lower...upper" range when both tolerances exist and the
							// group is Position or either tolerance is an angle.
							if ((haveDown && haveUp) && (characteristic.Class?.ClassGroup == ClassGroup.Position || AngleConverter.IsAngle(upperToleranceStr) || AngleConverter.IsAngle(lowerToleranceStr)))
							{
								_ = sbReplaced.Replace("{N}", lowerToleranceStr + "..." + upperToleranceStr);
							}
							else
							{
								// Otherwise it shows the tolerance that is not zero: the upper one
								// when the lower is effectively null, else the lower one.
								_ = sbReplaced.Replace("{N}", isZeroDown ? upperToleranceStr : lowerToleranceStr);
							}

							_ = sbReplaced.Replace("{UT}", string.Empty);
							_ = sbReplaced.Replace("{LT}", string.Empty);
							_ = sbReplaced.Replace("{UT+}", string.Empty);
							_ = sbReplaced.Replace("{LT+}", string.Empty);
						}
						else
						{
							// The nominal fills {N}, and the tolerance tokens are left for the
							// replacements after the switch.
							_ = sbReplaced.Replace("{N}", nominalValueStr);
						}

						break;
					case ClassGroup.GeneralDimension:
					case ClassGroup.Length:
					case ClassGroup.Text:
					case ClassGroup.ControlDimension:
						// This group tests for an empty nominal rather than an effectively null
						// one, so a nominal "0" counts as present and is shown.
						if (nominalValueStr.IsNullOrEmpty() && (haveDown || haveUp))
						{
							if ((haveDown && haveUp) && (characteristic.Class?.ClassGroup == ClassGroup.Position || AngleConverter.IsAngle(upperToleranceStr) || AngleConverter.IsAngle(lowerToleranceStr)))
							{
								_ = sbReplaced.Replace("{N}", lowerToleranceStr + "..." + upperToleranceStr);
							}

							if (nominalValueStr.IsNullOrEmpty())
							{
								// Writes the lower tolerance if present, else the upper. When a
								// range was already written, {N} is gone and this finds nothing to
								// replace.
								_ = sbReplaced.Replace("{N}", haveDown ? lowerToleranceStr : upperToleranceStr);
							}
							else
							{
								var lower = "0";
								var upper = haveDown ? lowerToleranceStr : upperToleranceStr;
								if (decimal.TryParse(upper, out var val) && val < 0)
								{
									var swp = upper;
									upper = lower;
									lower = swp;
								}

								_ = sbReplaced.Replace("{N}", lower + "..." + upper);
							}

							// The value already stands in {N}, so the separate tolerance tokens
							// are dropped.
							_ = sbReplaced.Replace("{UT}", string.Empty);
							_ = sbReplaced.Replace("{LT}", string.Empty);
							_ = sbReplaced.Replace("{UT+}", string.Empty);
							_ = sbReplaced.Replace("{LT+}", string.Empty);
						}
						else
						{
							_ = sbReplaced.Replace("{N}", nominalValueStr);

							// A symmetric shortcut applies only when the original template has the
							// tolerance tokens side by side with one space.
							if (!requirementTemplate.IsNullOrEmpty() && (requirementTemplate.Contains("{UT} {LT}") || requirementTemplate.Contains("{UT+} {LT+}")) && characteristic != null && !characteristic.IsAttributiveType && characteristic.LowerTolerance != null && characteristic.UpperTolerance != null)
							{
								// Upper "+0.1" or "0.1" with lower "-0.1" becomes "±0.1". Both
								// tolerances at decimal zero with a lower value present becomes
								// "±" plus that zero. Both token forms are replaced because
								// min/max may already have turned {UT+} into {UT} in the builder.
								if (lowerToleranceStr == "-" + upperToleranceStr?.TrimStart('+') || (characteristic != null && characteristic.LowerToleranceAsDecimal == 0 && characteristic.UpperToleranceAsDecimal == 0 && haveDown))
								{
									var lowerWoOp = lowerToleranceStr?.TrimStart('-');
									_ = sbReplaced.Replace("{UT} {LT}", "±" + lowerWoOp);
									_ = sbReplaced.Replace("{UT+} {LT+}", "±" + lowerWoOp);
								}
							}
						}

						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			// Fills any tolerance tokens still left with the raw strings, not the plus-prefixed
			// Position forms; attributive types get nothing.
			_ = sbReplaced.Replace("{UT}", characteristic.IsAttributiveType ? string.Empty : characteristic.UpperTolerance);
			_ = sbReplaced.Replace("{LT}", characteristic.IsAttributiveType ? string.Empty : characteristic.LowerTolerance);

			// The plus-signed forms remain here only for non-min/max characteristics.
			_ = sbReplaced.Replace("{UT+}", characteristic.IsAttributiveType ? string.Empty : characteristic.UpperTolerance.WithLeadingPlus());
			_ = sbReplaced.Replace("{LT+}", characteristic.IsAttributiveType ? string.Empty : characteristic.LowerTolerance.WithLeadingPlus());

			// {NFIX} is always the raw nominal, regardless of how {N} was resolved.
			_ = sbReplaced.Replace("{NFIX}", characteristic.IsAttributiveType ? string.Empty : characteristic.NominalValue);

			// Removes Environment.NewLine sequences so the text stays on one line. A null text
			// gives a null replacement, which StringBuilder.Replace treats as removing the token.
			var txt = characteristic.Text?.Replace(Environment.NewLine, string.Empty);

			_ = sbReplaced.Replace("{TXT}", txt);
			// For example, Count 3 gives "(3x)"; a count of 1 or less gives nothing.
			_ = sbReplaced.Replace("{REP}", characteristic.Count > 1 ? $"({characteristic.Count}x)" : string.Empty);
			_ = sbReplaced.Replace("{F}", characteristic.Fit);

			// {C} takes the comment from the localized properties when any exist and the comment
			// is not null.
			if (characteristic.LocalizedProperties.NotNullAny() == true)
			{
				var locPropRes = characteristic.GetLocalizedProperties().Comment;
				if (locPropRes != null)
				{
					_ = sbReplaced.Replace("{C}", locPropRes);
				}
			}
			else
			{
				_ = sbReplaced.Replace("{C}", string.Empty);
			}

			_ = sbReplaced.Replace("{CON}", characteristic.ConditionsString);
			_ = sbReplaced.Replace("{REF}", characteristic.Reference);

			// Runs of two or more spaces collapse to one before {SPC} becomes a space, so
			// "{SPC}{SPC}" still yields two spaces. The result is then trimmed.
			return Regex.Replace(sbReplaced.ToString(), "[ ]{2,}", " ").Replace("{SPC}", " ").Trim();
		}

		/// <summary>
		/// to get the options for tolerance table.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic UseToleranceOptions(Characteristic characteristic)
		{
			// A category matches by its own friendly name or its parent category name, ignoring
			// case.
			bool CompareCategory(SpecialCategory cat, string s)
			{
				return cat.FriendlyName.Equals(s, StringComparison.OrdinalIgnoreCase) || cat.ParentCategory.Equals(s, StringComparison.OrdinalIgnoreCase);
			}

			this._logger.Trace(nameof(this.UseToleranceOptions));

			// Theoretical dimensions are checked first; because of the else-if, a category
			// matching both names follows only the theoretical setting. Either branch can only
			// switch the table off.
			if (CompareCategory(characteristic.SpecialCategory, "TheoreticalDimension"))
			{
				if (!this._settingsManager.Settings.CharacteristicTheoreticDimensionUseTolerace)
				{
					characteristic.UseToleranceTable = false;
				}
			}
			else if (CompareCategory(characteristic.SpecialCategory, "RoughDimension"))
			{
				if (!this._settingsManager.Settings.CharacteristicRoughDimensionUseTolerance)
				{
					characteristic.UseToleranceTable = false;
				}
			}

			return characteristic;
		}

		/// <summary>
		/// to get the info should create the charateristic by options.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <param name="multiSelection">is multiple selected.</param>
		/// <returns>if to create true false otherwise.</returns>
		public bool ShouldCreate(Characteristic characteristic, bool multiSelection)
		{
			// A null characteristic is never created.
			if (characteristic == null)
			{
				return false;
			}

			// For variable types, the first matching rule decides. A characteristic with all-zero
			// values uses the nominal-null setting even if it also belongs to a special category.
			// Class and SpecialCategory must not be null.
			if (characteristic.IsVariableType)
			{
				if (characteristic.Class.FriendlyName.Equals("ChamferEdges", StringComparison.OrdinalIgnoreCase) && characteristic != null && characteristic.LowerToleranceAsDecimal == 0 && characteristic.UpperToleranceAsDecimal == 0)
				{
					return ShouldCreate(this._settingsManager.Settings.CharacteristicDimensionNominalValueNull, multiSelection);
				}

				// Nominal and both tolerances at decimal zero fall under the nominal-null creation
				// setting.
				if (characteristic != null && characteristic.NominalValueAsDecimal == 0 && characteristic.UpperToleranceAsDecimal == 0 && characteristic.LowerToleranceAsDecimal == 0)
				{
					return ShouldCreate(this._settingsManager.Settings.CharacteristicDimensionNominalValueNull, multiSelection);
				}

				if (characteristic.SpecialCategory.FriendlyName.Equals("AuxiliaryDimension", StringComparison.OrdinalIgnoreCase) || characteristic.SpecialCategory.ParentCategory.Equals("AuxiliaryDimension", StringComparison.OrdinalIgnoreCase))
				{
					return ShouldCreate(this._settingsManager.Settings.CharacteristicAuxiliaryDimension, multiSelection);
				}

				if (characteristic.SpecialCategory.FriendlyName.Equals("TheoreticalDimension", StringComparison.OrdinalIgnoreCase) || characteristic.SpecialCategory.ParentCategory.Equals("TheoreticalDimension", StringComparison.OrdinalIgnoreCase))
				{
					return ShouldCreate(this._settingsManager.Settings.CharacteristicTheoreticDimension, multiSelection);
				}

				if (characteristic.SpecialCategory.FriendlyName.Equals("RoughDimension", StringComparison.OrdinalIgnoreCase) || characteristic.SpecialCategory.ParentCategory.Equals("RoughDimension", StringComparison.OrdinalIgnoreCase))
				{
					return ShouldCreate(this._settingsManager.Settings.CharacteristicRoughDimension, multiSelection);
				}

				if (characteristic.SpecialCategory.FriendlyName.Equals("ControlDimension", StringComparison.OrdinalIgnoreCase) || characteristic.SpecialCategory.ParentCategory.Equals("ControlDimension", StringComparison.OrdinalIgnoreCase))
				{
					return ShouldCreate(this._settingsManager.Settings.CharacteristicControlDimension, multiSelection);
				}

				// A characteristic taking its tolerance from a table uses the "dimension without
				// tolerance" setting.
				if (characteristic.UseToleranceTable)
				{
					return ShouldCreate(this._settingsManager.Settings.CharacteristicDimensionWithoutTolerance, multiSelection);
				}

				return ShouldCreate(this._settingsManager.Settings.CharacteristicVariableCharacteristic, multiSelection);
			}

			// The Infotext check is ordinal and case-sensitive; all other non-variable
			// characteristics use the attributive setting.
			if (characteristic.Class.FriendlyName.Equals("Infotext"))
			{
				return ShouldCreate(this._settingsManager.Settings.CharacteristicInfotextCharacteristic, multiSelection);
			}

			return ShouldCreate(this._settingsManager.Settings.CharacteristicAttributiveCharacteristic, multiSelection);
		}

		/// <summary>
		/// to get the options for tolerance table.
		/// </summary>
		/// <param name="characteristic">to characteristic.</param>
		/// <param name="project">the current project.</param>
		/// <returns>the characteristic with the settings.</returns>
		public Characteristic FillUseToleranceTable(Characteristic characteristic, Project project)
		{
			this._logger.Trace(nameof(this.FillUseToleranceTable));

			// Acts only when both tolerances are exactly empty strings. A null tolerance is not
			// equal to string.Empty, so it also returns here unchanged.
			if (characteristic.LowerTolerance != string.Empty)
			{
				return characteristic;
			}

			if (characteristic.UpperTolerance != string.Empty)
			{
				return characteristic;
			}

			// The radius setting chooses between the roundness and the length table and column for
			// the Radius group.
			var lenTable = this._settingsManager.Settings.CharacteristicUseRoundnessOrLengthToleranceForRadius.Value ? project.RoundnessTable : project.LengthTable;
			var lenColumn = this._settingsManager.Settings.CharacteristicUseRoundnessOrLengthToleranceForRadius.Value ? project.RoundnessColumn : project.LengthColumn;

			Guid? tolerancetable = null;
			var column = string.Empty;

			// Picks the project's table for the class group. UseToleranceTable becomes true only
			// for a present, non-empty Guid, and groups without a table switch it off. Unlisted
			// groups log an error, keep their current flag, and may later receive a null table id
			// and an empty column.
			switch (characteristic.Class.ClassGroup)
			{
				case ClassGroup.Angle:
					tolerancetable = project.AngleTable;
					column = project.AngleColumn;
					characteristic.UseToleranceTable = tolerancetable.HasValue && tolerancetable.Value != Guid.Empty;

					break;
				case ClassGroup.Position:
					characteristic.UseToleranceTable = false;
					break;
				case ClassGroup.Roundness:
					tolerancetable = project.RoundnessTable;
					column = project.RoundnessColumn;
					characteristic.UseToleranceTable = tolerancetable.HasValue && tolerancetable.Value != Guid.Empty;
					break;
				case ClassGroup.GeometricDimensioningTolerancing:
				case ClassGroup.GeometricPath:
					characteristic.UseToleranceTable = false;
					break;
				case ClassGroup.Length:
					tolerancetable = project.LengthTable;
					column = project.LengthColumn;
					characteristic.UseToleranceTable = tolerancetable.HasValue && tolerancetable.Value != Guid.Empty;
					break;
				case ClassGroup.Roughness:
					characteristic.UseToleranceTable = false;
					break;
				case ClassGroup.Radius:
					tolerancetable = lenTable;
					column = lenColumn;
					characteristic.UseToleranceTable = tolerancetable.HasValue && tolerancetable.Value != Guid.Empty;
					break;
				case ClassGroup.None:
					{
						characteristic.UseToleranceTable = false;
						break;
					}

				default:
					this._logger.Error("Unknown classgroup");
					break;
			}

			// A fit switches off the table lookup.
			if (!string.IsNullOrWhiteSpace(characteristic.Fit))
			{
				characteristic.UseToleranceTable = false;
			}

			if (characteristic.MinMax != MinMaxEnum.None)
			{
				// Assigned after the fit check, so for min/max characteristics the min/max option
				// replaces both the group and the fit rule.
				characteristic.UseToleranceTable = this.ShouldMinMaxUseToleranceTable();
			}

			// The category settings run last and can only switch the table off.
			characteristic = this.UseToleranceOptions(characteristic);
			characteristic = this.AuxiliaryDimensionUseToleranceOptions(characteristic);

			// The id and column are written only when the table is used; otherwise earlier values
			// stay.
			if (!characteristic.UseToleranceTable)
			{
				return characteristic;
			}

			characteristic.ToleranceTableId = tolerancetable;
			characteristic.ToleranceTableColumn = column;

			return characteristic;
		}

		/// <summary>
		/// Counts the characters after the decimal separator. With both "." and ",", commas are
		/// taken as grouping and removed; with only ",", it is the decimal mark. For example,
		/// "1,234.50" gives 2, "0,05" gives 2, and "12" or a blank string gives 0.
		/// </summary>
		private int GetNumDecPlaces(string numString)
		{
			if (string.IsNullOrWhiteSpace(numString))
			{
				return 0;
			}

			var testNum = numString.Trim();
			var dotContains = testNum.Contains(".");
			var commaContains = testNum.Contains(",");

			if (dotContains && commaContains)
			{
				testNum = testNum.Replace(",", "");
			}
			else if (commaContains)
			{
				testNum = testNum.Replace(",", ".");
			}

			var dotIndx = testNum.IndexOf(".");
			if (dotIndx > -1)
			{
				return testNum.Length - dotIndx - 1;
			}

			return 0;
		}

		/// <summary>
		/// Fills the missing characteristics with the given option "Set one Tolerance".
		/// </summary>
		/// <param name="characteristic">the characteristic to use.</param>
		/// <returns>the corrected/adjusted characteristic.</returns>
		public Characteristic FillMissingToleranceOption(Characteristic characteristic)
		{
			// Because && binds tighter than ||, this reads as: (Length, Angle or Radius with the
			// var setting) or (Chamfer with the chamfer-edge setting). A null characteristic fails
			// both and is returned as null.
			if ((characteristic?.Class?.ClassGroup == ClassGroup.Length || characteristic?.Class?.ClassGroup == ClassGroup.Angle || characteristic?.Class?.ClassGroup == ClassGroup.Radius) &&
										(bool)this._settingsManager.Settings.CharacteristicVarSetMissingNull ||
									(characteristic?.Class?.ClassGroup == ClassGroup.Chamfer &&
									(bool)this._settingsManager.Settings.CharacteristicChamferEdgesSetMissingNull))
			{
				// Fills a missing upper tolerance with zero at the lower tolerance's precision.
				// For example, lower "-0.05" gives upper "0.00", and lower "-1" gives "0".
				if (string.IsNullOrEmpty(characteristic.UpperTolerance) && !string.IsNullOrEmpty(characteristic.LowerTolerance))
				{
					var length = this.GetNumDecPlaces(characteristic.LowerTolerance);

					characteristic.UpperTolerance = "0";

					if (length > 0)
					{
						characteristic.UpperTolerance = characteristic.UpperTolerance + ".";
					}

					for (var zeroCount = 0; zeroCount < length; zeroCount++)
					{
						characteristic.UpperTolerance = characteristic.UpperTolerance + "0";
					}
				}

				// Mirror of the step above. After it, at most one side was missing, so only one
				// fill happens; when both are empty, neither is filled.
				if (string.IsNullOrEmpty(characteristic.LowerTolerance) && !string.IsNullOrEmpty(characteristic.UpperTolerance))
				{
					var length = this.GetNumDecPlaces(characteristic.UpperTolerance);

					characteristic.LowerTolerance = "0";

					if (length > 0)
					{
						characteristic.LowerTolerance = characteristic.LowerTolerance + ".";

						for (var zeroCount = 0; zeroCount < length; zeroCount++)
						{
							characteristic.LowerTolerance = characteristic.LowerTolerance + "0";
						}
					}
				}
			}

			return characteristic;
		}

		/// <summary>
		/// to get the value filled by minimal decimal setting options.
		/// </summary>
		/// <param name="value">the value of the dimension.</param>
		/// <returns>the result filled with zero's.</returns>
		public string FillWithDecimalPlaces(string value)
		{
			// Pads a value to the configured minimum number of decimal places; a minimum below 1
			// leaves the value unchanged.
			var minDecPlaces = this._settingsManager.Settings.CharacteristicCreateWithMinimumDecimalPlaces.Value;

			if (minDecPlaces < 1)
			{
				return value;
			}

			// Values that AngleConverter.IsSingleUnit rejects for their detected unit are returned
			// unchanged.
			if (!AngleConverter.IsSingleUnit(AngleConverter.GetAngleUnit(value)))
			{
				return value;
			}

			// Splits trailing degree, minute and second marks into a suffix that is reattached
			// after padding. For example, "12.5°" gives "12.5" and "°".
			var strCleaned = value.TrimEnd('°', '\'', '"');
			var st = value.Substring(strCleaned.Length);

			var index = strCleaned.LastIndexOfAny(new[] { '.', ',' });

			// Without a separator, a dot and the full number of zeros are added; for example, "12"
			// with minimum 2 gives "12.00". A value made only of marks returns an empty string.
			if (index < 0)
			{
				if (!strCleaned.IsNullOrEmpty())
				{
					return strCleaned + "." + new string('0', minDecPlaces) + st;
				}
				else
				{
					return strCleaned;
				}
			}
			else
			{
				// Digits after the last "." or "," are counted. For example, "12.5°" with minimum
				// 3 gives "12.500°", while longer values keep all their digits.
				var length = strCleaned.Length - index - 1;

				if (length < minDecPlaces)
				{
					return strCleaned + new string('0', minDecPlaces - length) + st;
				}

				return strCleaned + st;
			}
		}
	}
}
