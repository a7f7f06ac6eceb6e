/*
 * Configures AutoMapper maps that turn domain objects (projects, inspection plan versions,
 * characteristics, stamps, classes, categories, tags, tables and plans) into JSON export objects.
 * Many member mappings read per-call values from the mapping context's Items dictionary under the
 * keys "languageCode", "tableService", "characteristicClassesExt", "cadStamps" and
 * "stampCoordinates", so the caller must put them there when it calls Map. Settings are read in
 * two ways: the stamp file extension is fixed once, when the constructor runs, while significant
 * digits and stamp file names are read each time a value is mapped. The stamp geometry helpers
 * each look up the stamp's first referenced CAD stamp handle in "cadStamps" and return an empty
 * string when a lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AutoMapper;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.Json;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Logic.CadCommands.Contract;

namespace Telvatec.Syretia.Logic.Exporter
{
	/// <summary>
	/// The constructor registers every map, and the injected services are kept in fields because
	/// the mapping lambdas call instance helpers later, at map time.
	/// </summary>
	public class JsonExportProfile : Profile
	{
		/// <summary>
		/// Supplies the localized characteristic label used by GetLabel.
		/// </summary>
		private readonly ICharacteristicCreatorFillProperties _creatorFillProperties;
		/// <summary>
		/// Used in the constructor for the stamp file extension, and at map time for significant
		/// digits and stamp export file names.
		/// </summary>
		private readonly ISettingsManager _settingsManager;
		/// <summary>
		/// Builds the requirement text in GetRequirement.
		/// </summary>
		private readonly ICharacteristicCreatorSettings _creatorSettings;

		public JsonExportProfile(
			ICharacteristicCreatorFillProperties creatorFillProperties,
			ISettingsManager settingsManager,
			ICharacteristicCreatorSettings creatorSettings)
		{
			_creatorFillProperties = creatorFillProperties;
			_settingsManager = settingsManager;
			_creatorSettings = creatorSettings;

			// Inspection plan versions are sorted with InspectionPlanVersionLogic.Comparer, so
			// their export order follows that comparer and not the order of the source collection.
			CreateMap<Project, JsonExportProject>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Title))
				.ForMember(dest => dest.InspectionPlanVersions, opt => opt.MapFrom(src => src.InspectionPlanVersions.OrderBy(ipv => ipv, InspectionPlanVersionLogic.Comparer)));

			// Files come from DocumentVersions and are sorted by title with
			// NaturalOrderComparer.Instance before they are mapped through the DocumentVersion map
			// below.
			CreateMap<InspectionPlanVersion, JsonExportInspectionPlanVersion>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Title))
				.ForMember(dest => dest.Version, opt => opt.MapFrom(src => src.Version))
				.ForMember(dest => dest.Attributes, opt => opt.MapFrom(src => src.Attributes))
				.ForMember(dest => dest.Files, opt => opt.MapFrom(src => src.DocumentVersions.OrderBy(x => x.Title, NaturalOrderComparer.Instance)));

			// Only Key is configured explicitly here; any other member is left to AutoMapper's own
			// conventions.
			CreateMap<InspectionPlanVersionAttribute, KeyValuePair<string, string>>()
                .ForMember(dest => dest.Key, opt => opt.MapFrom(src => src.Key));

			CreateMap<DocumentVersion, JsonExportFile>()
			    .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.OriginalFileName))
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id));

			// For attributive characteristics, the nominal and tolerance values, units, tolerance
			// table column, conditions, reference, reference system and tolerance table are all
			// exported as null. Nullable compare source ids become Guid.Empty instead of null. For
			// other characteristics, a null ConditionsString is exported as an empty string.
			CreateMap<Characteristic, JsonExportCharacteristic>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.SourceId, opt => opt.MapFrom(src => src.SourceId))
				.ForMember(dest => dest.CompareSourceId, opt => opt.MapFrom(src => src.CompareSourceId.GetValueOrDefault(Guid.Empty)))
				.ForMember(dest => dest.DirectCompareSourceId, opt => opt.MapFrom(src => src.DirectCompareSourceId.GetValueOrDefault(Guid.Empty)))
				.ForMember(dest => dest.CharacteristicType, opt => opt.MapFrom(src => src.CharacteristicType))
				.ForMember(dest => dest.ClassId, opt => opt.MapFrom(src => src.ClassId))
				.ForMember(dest => dest.SpecialCategoryId, opt => opt.MapFrom(src => src.SpecialCategoryId))
				.ForMember(dest => dest.CharacteristicTagIds, opt => opt.MapFrom(src => src.TaggedCharacteristics.Select(c => c.CharacteristicTagId)))
				.ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.Text))
				.ForMember(dest => dest.Requirement, opt => opt.MapFrom((source, destination, destMember, context) => GetRequirement(source, context)))
				.ForMember(dest => dest.NominalValue, opt => opt.MapFrom(src => ProcessValue(src, src.NominalValue)))
				.ForMember(dest => dest.NominalUnit, opt => opt.MapFrom(src => src.IsAttributiveType ? null : src.NominalUnit.ToString()))
				.ForMember(dest => dest.UpperTolerance, opt => opt.MapFrom(src => ProcessValue(src, src.UpperTolerance)))
				.ForMember(dest => dest.LowerTolerance, opt => opt.MapFrom(src => ProcessValue(src, src.LowerTolerance)))
				.ForMember(dest => dest.ToleranceUnit, opt => opt.MapFrom(src => src.IsAttributiveType ? null : src.ToleranceUnit.ToString()))
				.ForMember(dest => dest.ToleranceTableColumn, opt => opt.MapFrom(src => src.IsAttributiveType ? null : src.ToleranceTableColumn))
				.ForMember(dest => dest.MinMax, opt => opt.MapFrom(src => src.MinMax))
				.ForMember(dest => dest.Fit, opt => opt.MapFrom(src => src.Fit))
				.ForMember(dest => dest.Count, opt => opt.MapFrom(src => src.Count))
				.ForMember(dest => dest.Conditions, opt => opt.MapFrom(src => src.IsAttributiveType ? null : (src.ConditionsString ?? string.Empty)))
				.ForMember(dest => dest.Reference, opt => opt.MapFrom(src => src.IsAttributiveType ? null : src.Reference))
				.ForMember(dest => dest.ReferenceSystem, opt => opt.MapFrom(src => src.IsAttributiveType ? null : src.ReferenceSystem))
				.ForMember(dest => dest.Stamps, opt => opt.MapFrom(src => src.Stamps))
				.ForMember(dest => dest.IcpId, opt => opt.MapFrom(src => src.IcpId))
				.ForMember(dest => dest.ToleranceTable, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					// Null means no tolerance table applies, either because there is no id or
					// because the characteristic is attributive.
					if (!source.ToleranceTableId.HasValue || source.IsAttributiveType)
					{
						return null;
					}
					// The table service must be present in Items under "tableService" whenever a
					// characteristic carries a table id; the dictionary indexer throws if the key
					// is absent.
					var tableService = (IToleranceTableService)context.Items["tableService"];
					// An id the service cannot resolve gives "" rather than null, so "table
					// referenced but not found" stays distinct from "no table".
					return tableService.GetTable(source.ToleranceTableId.Value)?.Name ?? "";
				}))
				.ForMember(dest => dest.Label, opt => opt.MapFrom((source, destination, destMember, context) => GetLabel(source, context)))
				.ForMember(dest => dest.Comment, opt => opt.MapFrom((source, destination, destMember, context) => GetComment(source, context)));


			// Computed once per profile instance, so later changes to the setting do not reach
			// these maps. An empty last-used extension falls back to the GraphicsExportStamps
			// format, or "" when that is missing, and the result is lowercased, for example "SVG"
			// becomes "svg".
			var lastStampExtension = _settingsManager.LastStampExtension.Value;
			if (lastStampExtension == "")
				lastStampExtension = _settingsManager.Settings.GraphicsExportStamps?.Value?.Format ?? "";
			lastStampExtension = lastStampExtension.ToLower();
			// A stamp's file, graphic file name and geometry are all derived from its first
			// referenced CAD stamp.
			CreateMap<Stamp, JsonExportStamp>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.CompareSourceId, opt => opt.MapFrom(src => src.CompareSourceId.GetValueOrDefault(Guid.Empty)))
				.ForMember(dest => dest.Text, opt => opt.MapFrom(src => src.Text))
			    .ForMember(dest => dest.File, opt =>
			        opt.MapFrom((source, destination, destMember, context) =>
			        {
			            // When the stamp has no referenced CAD stamp or no version, Name is null
			            // and Id is Guid.Empty instead of an exception being thrown.
			            var exportFile = new JsonExportFile()
			            {
			                Name = source.ReferencedCadStamps.FirstOrDefault()?.Version?.OriginalFileName,
			                Id = source.ReferencedCadStamps.FirstOrDefault()?.Version?.Id ?? Guid.Empty,
			            };
			            return exportFile;
			        })
			    )
				.ForMember(dest => dest.StampGraphicFile, opt => opt.MapFrom((source, destination, destMember, context) =>
			    {
			        // ipv is null when the stamp has no referenced CAD stamp; it is passed on to
			        // GetStampExportFilename in that state.
			        var ipv = source.ReferencedCadStamps.FirstOrDefault()?.Version?.InspectionPlanVersion;
			        // The file name is the settings-built base name joined to the extension fixed
			        // in the constructor, for example "base" and "svg" give "base.svg".
			        string filename = _settingsManager.GetStampExportFilename(source, ipv) + "." + lastStampExtension;
					return filename;
				}))

				.ForMember(dest => dest.DrawingQuadrant, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					// The quadrant comes from the "stampCoordinates" entry, keyed by stamp id.
					return GetCoordinates(source, context);
				}))
				.ForMember(dest => dest.PositionX, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					// The position members are read from the CAD stamp's Center, and the target
					// members from its Destination.
					return GetPositionX(source, context);
				}))
				.ForMember(dest => dest.PositionY, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					return GetPositionY(source, context);
				}))
				.ForMember(dest => dest.TargetX, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					return GetTargetX(source, context);
				}))
				.ForMember(dest => dest.TargetY, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					return GetTargetY(source, context);
				}))
				.ForMember(dest => dest.Radius, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					// The radius is scaled by the value stored next to the CAD stamp in
					// "cadStamps".
					return GetRadius(source, context);
				}));


			// The class, category and tag maps share one pattern: Name and Description come from
			// the localized properties for the "languageCode" context item, while FriendlyName is
			// copied unchanged.
			CreateMap<CharacteristicClass, JsonExportClass>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.FriendlyName, opt => opt.MapFrom(src => src.FriendlyName))
				.ForMember(dest => dest.Name, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					var languageCode = (string)context.Items["languageCode"];
					return source.GetLocalizedProperties(languageCode).Name;
				}))
				.ForMember(dest => dest.Description, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					var languageCode = (string)context.Items["languageCode"];
					return source.GetLocalizedProperties(languageCode).Description;
				}));

			CreateMap<SpecialCategory, JsonExportCategory>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.FriendlyName, opt => opt.MapFrom(src => src.FriendlyName))
				.ForMember(dest => dest.Name, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					var languageCode = (string)context.Items["languageCode"];
					return source.GetLocalizedProperties(languageCode).Name;
				}))
				.ForMember(dest => dest.Description, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					var languageCode = (string)context.Items["languageCode"];
					return source.GetLocalizedProperties(languageCode).Description;
				}));

			CreateMap<CharacteristicTag, JsonExportCharacteristicTag>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.FriendlyName, opt => opt.MapFrom(src => src.FriendlyName))
				.ForMember(dest => dest.Name, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					var languageCode = (string)context.Items["languageCode"];
					return source.GetLocalizedProperties(languageCode).Name;
				}))
				.ForMember(dest => dest.Description, opt => opt.MapFrom((source, destination, destMember, context) =>
				{
					var languageCode = (string)context.Items["languageCode"];
					return source.GetLocalizedProperties(languageCode).Description;
				}));

			// Cells are mapped element by element through the CadTableCell map below, and each
			// cell's Content through the Content map.
			CreateMap<TableData, JsonExportTable>()
				.ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.Title))
				.ForMember(dest => dest.Rows, opt => opt.MapFrom(src => src.Rows))
				.ForMember(dest => dest.Columns, opt => opt.MapFrom(src => src.Columns))
				.ForMember(dest => dest.Cells, opt => opt.MapFrom(src => src.Cells));

			CreateMap<CadTableCell, JsonExportTableCell>()
				.ForMember(dest => dest.Row, opt => opt.MapFrom(src => src.Row))
				.ForMember(dest => dest.RowSpan, opt => opt.MapFrom(src => src.RowSpan))
				.ForMember(dest => dest.Column, opt => opt.MapFrom(src => src.Column))
				.ForMember(dest => dest.ColumnSpan, opt => opt.MapFrom(src => src.ColumnSpan))
				.ForMember(dest => dest.Content, opt => opt.MapFrom(src => src.Content));

			// Both namespaces define a type named Content, so the names are written out in full.
			CreateMap<CrossCutting.DataClasses.Content, CrossCutting.DataClasses.Json.Content>()
				.ForMember(dest => dest.Text, opt => opt.MapFrom(src => src.Text));

			// A drawing of the measure plan; the exporter sets index, revision, extent and quadrants.
			CreateMap<Document, JsonExportPlan>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name));

			// These maps rely on AutoMapper's name-matching conventions only.
			CreateMap<ReferenceFrame, JsonExportReferenceFrame>();

			CreateMap<DataRow, JsonExportDataRow>();
		}

		/// <summary>
		/// Returns null for attributive characteristics. Otherwise the value goes through
		/// AngleConverter with the two significant-digit settings, cast to int and read on each
		/// call, so a change in settings applies to the next export.
		/// </summary>
		private string ProcessValue(Characteristic c, string value)
		{
			if (c.IsAttributiveType)
			{
				return null;
			}

			return AngleConverter.ConvertFromAngle(
				value,
				(int) _settingsManager.Settings.SignificantDigitsDefault.Value,
				(int) _settingsManager.Settings.SignificantDigitsOne.Value);
		}

		/// <summary>
		/// Finds the class extension whose Id equals the characteristic's ClassId and passes its
		/// RequirementTemplate to AssembleRequirement. The template is null when the extension list
		/// is absent or has no match; a missing "languageCode" makes the indexer throw.
		/// </summary>
		private string GetRequirement(Characteristic source, ResolutionContext context)
		{
			var languageCode = (string)context.Items["languageCode"];
			var ccExts = context.Items["characteristicClassesExt"] as ICollection<CharacteristicClassExt>;
			var requirement = ccExts?.FirstOrDefault(x => x.Id == source.ClassId)?.RequirementTemplate;
			var assembledRequirement = _creatorSettings.AssembleRequirement(source, languageCode, requirement);
			return assembledRequirement;
		}

		/// <summary>
		/// Each guard returns "" so that missing context data leaves the field empty. The result is
		/// Center.X formatted with "0000", which rounds to a whole number and pads to at least four
		/// digits: 12.6 gives "0013", 12345.2 gives "12345" and -5 gives "-0005".
		/// </summary>
		private string GetPositionX(Stamp source, ResolutionContext context)
		{
			if (source == null)
			{
				return string.Empty;
			}

			if (context?.Items == null)
			{
				return string.Empty;
			}

			if (!context.Items.ContainsKey("cadStamps"))
			{
				return string.Empty;
			}

			var cadStamps = context.Items["cadStamps"] as Dictionary<string, Tuple<CadCommands.Contract.CadStamp, double>>;

			if(cadStamps == null)
			{
				return string.Empty;
			}			

			// A stamp with no referenced CAD stamp, or with a null handle, is looked up under "",
			// which normally fails the key check below.
			var stampHandle = source.ReferencedCadStamps?.FirstOrDefault()?.Handle ?? string.Empty;

			if (!cadStamps.ContainsKey(stampHandle))
			{
				return string.Empty;
			}

			// Item1 holds the CAD stamp geometry; Item2 holds the scale factor used by GetRadius.
			var stamp = cadStamps[stampHandle].Item1;
			if (stamp?.Center == null)
			{
				return string.Empty;
			}

			return stamp.Center.X.ToString("0000");
		}

		/// <summary>
		/// Same lookup chain as GetPositionX, but it formats Center.Y.
		/// </summary>
		private string GetPositionY(Stamp source, ResolutionContext context)
		{
			if (source == null)
			{
				return string.Empty;
			}

			if (context?.Items == null)
			{
				return string.Empty;
			}

			if (!context.Items.ContainsKey("cadStamps"))
			{
				return string.Empty;
			}

			var cadStamps = context.Items["cadStamps"] as Dictionary<string, Tuple<CadCommands.Contract.CadStamp, double>>;

             if(cadStamps == null)
             {
                 return string.Empty;
             }			

			var stampHandle = source.ReferencedCadStamps?.FirstOrDefault()?.Handle ?? string.Empty;

			if (!cadStamps.ContainsKey(stampHandle))
			{
				return string.Empty;
			}

			var stamp = cadStamps[stampHandle].Item1;
			if (stamp?.Center == null)
			{
				return string.Empty;
			}

			return stamp.Center.Y.ToString("0000");
		}

		/// <summary>
		/// Same lookup chain, but it reads the Destination point, which is the target the stamp
		/// points to, and formats its X.
		/// </summary>
		private string GetTargetX(Stamp source, ResolutionContext context)
		{
			if (source == null)
			{
				return string.Empty;
			}

			if (context?.Items == null)
			{
				return string.Empty;
			}

			if (!context.Items.ContainsKey("cadStamps"))
			{
				return string.Empty;
			}

			var cadStamps = context.Items["cadStamps"] as Dictionary<string, Tuple<CadCommands.Contract.CadStamp, double>>;

             if(cadStamps == null)
             {
                 return string.Empty;
             }		

			var stampHandle = source.ReferencedCadStamps?.FirstOrDefault()?.Handle ?? string.Empty;

			if (!cadStamps.ContainsKey(stampHandle))
			{
				return string.Empty;
			}

			var stamp = cadStamps[stampHandle].Item1;
			if (stamp?.Destination == null)
			{
				return string.Empty;
			}

			return stamp.Destination.X.ToString("0000");
		}

		/// <summary>
		/// Same lookup chain as GetTargetX, but it formats Destination.Y.
		/// </summary>
		private string GetTargetY(Stamp source, ResolutionContext context)
		{
			if (source == null)
			{
				return string.Empty;
			}

			if (context?.Items == null)
			{
				return string.Empty;
			}

			if (!context.Items.ContainsKey("cadStamps"))
			{
				return string.Empty;
			}

			var cadStamps = context.Items["cadStamps"] as Dictionary<string, Tuple<CadCommands.Contract.CadStamp, double>>;

            if(cadStamps == null)
            {
                return string.Empty;
            }			

			var stampHandle = source.ReferencedCadStamps?.FirstOrDefault()?.Handle ?? string.Empty;

			if (!cadStamps.ContainsKey(stampHandle))
			{
				return string.Empty;
			}

			var stamp = cadStamps[stampHandle].Item1;
			if (stamp?.Destination == null)
			{
				return string.Empty;
			}

			return stamp.Destination.Y.ToString("0000");
		}

		/// <summary>
		/// The radius is the template radius times the scale stored as Item2, plus 0.5, formatted
		/// with "0000". For example, radius 4 and scale 2.3 give 9.7, which prints as "0010".
		/// </summary>
		private static string GetRadius(Stamp source, ResolutionContext context)
		{
			if (context?.Items == null)
			{
				return string.Empty;
			}

			if (!context.Items.ContainsKey("cadStamps"))
			{
				return string.Empty;
			}

			var cadStamps = context.Items["cadStamps"] as Dictionary<string, Tuple<CadCommands.Contract.CadStamp, double>>;

			if (cadStamps == null)
			{
				return string.Empty;
			}
			var stampHandle = source.ReferencedCadStamps?.FirstOrDefault()?.Handle ?? string.Empty;

			if (!cadStamps.ContainsKey(stampHandle))
			{
				return string.Empty;
			}

			// The scale is read before the template check, but it is only used when the stamp has
			// a template.
			var scale = cadStamps[stampHandle].Item2;

			if(source?.StampTemplate == null)
			{
			    return String.Empty;
			}

			return ((source.StampTemplate.Radius * scale) + 0.5).ToString("0000");
		}

		/// <summary>
		/// Returns Row and Column joined as text, for example "B" and "3" give "B3". It returns ""
		/// when the stamp, the context, the "stampCoordinates" entry or the stamp's id is missing.
		/// </summary>
		private static string GetCoordinates(Stamp stamp, ResolutionContext context)
		{
			if (stamp == null)
			{
				return string.Empty;
			}

			if (context == null)
			{
				return string.Empty;
			}

			if (!context.Items.ContainsKey("stampCoordinates"))
			{
				return string.Empty;
			}

			// A value of another type under this key makes the cast yield null and the result "".
			var stampCoordinates = context.Items["stampCoordinates"] as Dictionary<Guid, Coordinate>;
			if (stampCoordinates == null)
			{
				return string.Empty;
			}

			if (!stampCoordinates.ContainsKey(stamp.Id))
			{
				return string.Empty;
			}

			var coordinate = stampCoordinates[stamp.Id];
			return coordinate.Row + coordinate.Column;
		}

		/// <summary>
		/// Builds a CultureInfo from "languageCode" and asks the fill-properties service for the
		/// label. Any exception, such as a missing key, an invalid culture name or a failure in the
		/// service, is swallowed, and null becomes "".
		/// </summary>
		private string GetLabel(Characteristic characteristic, ResolutionContext context)
		{
			if (characteristic == null)
			{
				return string.Empty;
			}

			if (context == null)
			{
				return string.Empty;
			}

			string label = null;
			try
			{
				var language = (string)context.Items["languageCode"];
				// A null language code makes the CultureInfo constructor throw, which the catch
				// below absorbs.
				var culture = new CultureInfo(language);
				label = _creatorFillProperties.GetLabel(characteristic, culture);
			}
			catch
			{
				//just continue
			}

			if (label == null)
			{
				label = string.Empty;
			}

			return label;
		}

		/// <summary>
		/// Reads the comment from the characteristic's localized properties for "languageCode".
		/// Exceptions are swallowed, and a missing comment or missing properties give "".
		/// </summary>
		private static string GetComment(Characteristic characteristic, ResolutionContext context)
		{
			if (characteristic == null)
			{
				return string.Empty;
			}

			if (context == null)
			{
				return string.Empty;
			}

			string comment = null;
			try
			{
				var language = (string)context.Items["languageCode"];

				comment = characteristic.GetLocalizedProperties(language)?.Comment;
			}
			catch
			{
				//just continue
			}

			if (comment == null)
			{
				comment = string.Empty;
			}

			return comment;
		}
	}
}
