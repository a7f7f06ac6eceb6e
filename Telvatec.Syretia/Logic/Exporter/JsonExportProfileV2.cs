/*
 * Converts a project's domain objects (project, plan versions, documents, characteristics, stamps,
 * classes, categories, templates and tags) into the export model classes through AutoMapper. The
 * constructor keeps four services and registers every map. Nested maps cascade from Project down
 * through plan versions, documents and characteristics to stamps. Anything that varies per export
 * reaches the resolvers only through ResolutionContext.Items under fixed string keys, so the
 * caller must fill those keys before calling Map. Stamp geometry resolvers swallow lookup failures
 * and yield null, while GetFileExtents, GetStampViewExtents, GetRequirement and
 * SplitMultiCharacteristics let missing or mistyped items fail the mapping.
 */
using AutoMapper;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telvatec.Syretia.Logic.Exporter
{
    public class JsonExportProfileV2 : Profile
    {
        /// <summary>
        /// The four services are used only by the resolver helpers below, which AutoMapper calls
        /// while mapping, long after the constructor has returned.
        /// </summary>
        private readonly ICharacteristicCreatorFillProperties _creatorFillProperties;
        private readonly ISettingsManager _settingsManager;
        private readonly ICharacteristicLogic _characteristicLogic;
        private readonly ICharacteristicCreatorSettings _creatorSettings;

        /// <summary>
        /// The fields are assigned before any CreateMap call so every helper the map lambdas
        /// reference finds its service already set when mapping runs.
        /// </summary>
        public JsonExportProfileV2(ICharacteristicCreatorFillProperties creatorFillProperties, ISettingsManager settingsManager, ICharacteristicLogic characteristicLogic, ICharacteristicCreatorSettings creatorSettings)
        {
            _creatorFillProperties = creatorFillProperties;
            _settingsManager = settingsManager;
            _characteristicLogic = characteristicLogic;
            _creatorSettings = creatorSettings;
            // Null descriptions become "" so the export never carries null text. Plan versions are
            // ordered with InspectionPlanVersionLogic.Comparer rather than left in collection
            // order.
            CreateMap<Project, ProjectModel>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Title))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.Description ?? ""))
                .ForMember(dest => dest.InspectionPlanVersions, opt => opt.MapFrom(src => src.InspectionPlanVersions.OrderBy(ipv => ipv, InspectionPlanVersionLogic.Comparer)))
                .ForMember(dest => dest.Categories, opt => opt.MapFrom(src => src.SpecialCategories))
                .ForMember(dest => dest.CharacteristicTags, opt => opt.MapFrom(src => src.CharacteristicTags))
                .ForMember(dest => dest.Classes, opt => opt.MapFrom(src => src.CharacteristicClasses))
                .ForMember(dest => dest.StampTemplates, opt => opt.MapFrom(src => src.StampTemplates));

            // Documents are sorted by title with NaturalOrderComparer, which places a title ending
            // in 2 before one ending in 10 instead of using plain character order.
            CreateMap<InspectionPlanVersion, InspectionPlanVersionModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Title))
                .ForMember(dest => dest.Version, opt => opt.MapFrom(src => src.Version))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.Description ?? ""))
                .ForMember(dest => dest.Documents, opt => opt.MapFrom(src => src.DocumentVersions.OrderBy(x => x.Title, NaturalOrderComparer.Instance)))
                .ForMember(dest => dest.Attributes, opt => opt.MapFrom(src => src.Attributes));

            // Only Key is configured explicitly. Value of the pair is left to AutoMapper's own
            // rules.
            CreateMap<InspectionPlanVersionAttribute, KeyValuePair<string, string>>()
                .ForMember(dest => dest.Key, opt => opt.MapFrom(src => src.Key));

            //Calculating Physical Extents for DocumentModel
            CreateMap<DocumentVersion, DocumentModel>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.OriginalFileName))
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.Characteristics, opt => opt.MapFrom((source, destination, destMember, context) =>
                    SplitMultiCharacteristics(context, source.ReferencedCadCharacteristics.Select(refCadChar => refCadChar.Characteristic))))
                .ForMember(dest => dest.Extents, opt => opt.MapFrom((source, destination, destMember, context) => GetFileExtents(source, context)));

            // Nullable source ids map to Guid.Empty rather than null. For attributive
            // characteristics, every numeric, unit, tolerance, condition and reference field
            // becomes "". Only the first stamp of the characteristic is exported as Stamp.
            CreateMap<Characteristic, CharacteristicModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.SourceId, opt => opt.MapFrom(src => src.SourceId.GetValueOrDefault(Guid.Empty)))
                .ForMember(dest => dest.CompareSourceId, opt => opt.MapFrom(src => src.CompareSourceId.GetValueOrDefault(Guid.Empty)))
                .ForMember(dest => dest.DirectCompareSourceId, opt => opt.MapFrom(src => src.DirectCompareSourceId.GetValueOrDefault(Guid.Empty)))
                .ForMember(dest => dest.CharacteristicType, opt => opt.MapFrom(src => src.CharacteristicType))
                .ForMember(dest => dest.ClassId, opt => opt.MapFrom(src => src.ClassId))
                .ForMember(dest => dest.SpecialCategoryId, opt => opt.MapFrom(src => src.SpecialCategoryId))
                .ForMember(dest => dest.CharacteristicTagIds, opt => opt.MapFrom(src => src.TaggedCharacteristics.Select(c => c.CharacteristicTagId)))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.Text))
                .ForMember(dest => dest.Requirement, opt => opt.MapFrom((source, destination, destMember, context) => GetRequirement(source, context)))
                .ForMember(dest => dest.NominalValue, opt => opt.MapFrom(src => ProcessValue(src, src.NominalValue)))
                .ForMember(dest => dest.NominalUnit, opt => opt.MapFrom(src => src.IsAttributiveType ? "" : src.NominalUnit.ToString()))
                .ForMember(dest => dest.UpperTolerance, opt => opt.MapFrom(src => ProcessValue(src, src.UpperTolerance)))
                .ForMember(dest => dest.LowerTolerance, opt => opt.MapFrom(src => ProcessValue(src, src.LowerTolerance)))
                .ForMember(dest => dest.ToleranceUnit, opt => opt.MapFrom(src => src.IsAttributiveType ? "" : src.ToleranceUnit.ToString()))
                .ForMember(dest => dest.ToleranceTableColumn, opt => opt.MapFrom(src => src.IsAttributiveType ? "" : src.ToleranceTableColumn ?? ""))
                .ForMember(dest => dest.MinMax, opt => opt.MapFrom(src => src.MinMax))
                .ForMember(dest => dest.Fit, opt => opt.MapFrom(src => src.Fit ?? ""))
                .ForMember(dest => dest.Count, opt => opt.MapFrom(src => src.Count))
                .ForMember(dest => dest.Conditions, opt => opt.MapFrom(src => src.IsAttributiveType ? "" : src.ConditionsString ?? ""))
                .ForMember(dest => dest.Reference, opt => opt.MapFrom(src => src.IsAttributiveType ? "" : src.Reference ?? ""))
                .ForMember(dest => dest.ReferenceSystem, opt => opt.MapFrom(src => src.IsAttributiveType ? "" : src.ReferenceSystem ?? ""))
                .ForMember(dest => dest.MultiCharacteristicSplitStampTexts, opt => opt.MapFrom((src, destination, destMember, context) =>
                {
                    // A Count of 0 or 1 leaves MultiCharacteristicSplitStampTexts null, so only
                    // multi-characteristics carry split texts.
                    if (src.Count <= 1) return null;
                    return GetListOfCharacteristicSplitStampTexts(src, context);
                }))
                .ForMember(dest => dest.Stamp, opt => opt.MapFrom(src => src.Stamps.FirstOrDefault()))
                .ForMember(dest => dest.IcpId, opt => opt.MapFrom(src => src.IcpId))
                .ForMember(dest => dest.ToleranceTable, opt => opt.MapFrom((source, destination, destMember, context) =>
                {
                    // Characteristics without a tolerance table, and attributive ones, export an
                    // empty table name without touching the table service.
                    if (source.ToleranceTableId == null || source.IsAttributiveType) return "";
                    // The caller must put an IToleranceTableService under "tableService". An
                    // unknown table id yields a null table, which the ?? turns into "".
                    IToleranceTableService tableService = (IToleranceTableService)context.Items["tableService"];
                    return tableService.GetTable((Guid)source.ToleranceTableId)?.Name ?? ""; ;
                }))
                .ForMember(dest => dest.Label, opt => opt.MapFrom((source, destination, destMember, context) => GetLabel(source, context)))
                .ForMember(dest => dest.Comment, opt => opt.MapFrom((source, destination, destMember, context) => GetComment(source, context)))
                ;

            // All geometry members are resolved per stamp by finding its CAD stamp in the
            // "cadStamps" item, using the first referenced CAD stamp's VersionId and Handle. Field
            // is read from the "characteristicQuadrants" item instead.
            CreateMap<Stamp, StampModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.CompareSourceId, opt => opt.MapFrom(src => src.CompareSourceId.GetValueOrDefault(Guid.Empty)))
                .ForMember(dest => dest.Text, opt => opt.MapFrom(src => src.Text))
                .ForMember(dest => dest.Field, opt => opt.MapFrom((source, destination, destMember, context) => GetCoordinates(source, context)))
                .ForMember(dest => dest.Position, opt => opt.MapFrom((source, destination, destMember, context) => Position(source, context)))
                .ForMember(dest => dest.Target, opt => opt.MapFrom((source, destination, destMember, context) => GetTarget(source, context)))
                .ForMember(dest => dest.StampGraphicFiles, opt => opt.MapFrom((source, destination, destMember, context) => GetStampGraphicFiles(source, context)))
                .ForMember(dest => dest.ViewExtents, opt => opt.MapFrom((source, destination, destMember, context) => GetStampViewExtents(source, context)))
                .ForMember(dest => dest.DestinationBounds, opt => opt.MapFrom((source, destination, destMember, context) => GetDestinationBounds(source, context)))
                .ForMember(dest => dest.EffectiveTarget, opt => opt.MapFrom((source, destination, destMember, context) => GetEffectiveTarget(source, context)))
                ;

            // Name and Description come from the class's localized properties for the
            // "languageCode" item. Identifiers and Qdas data are copied as they are.
            CreateMap<CharacteristicClass, ClassModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.FriendlyName, opt => opt.MapFrom(src => src.FriendlyName))
                .ForMember(dest => dest.Name, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedCharacteristicClass>(source, context).Name))
                .ForMember(dest => dest.Description, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedCharacteristicClass>(source, context).Description))
                .ForMember(dest => dest.OldTelvatecId, opt => opt.MapFrom(src => src.OldTelvatecId))
                .ForMember(dest => dest.QdasClass, opt => opt.MapFrom(src => src.QdasClass))
                ;

            // Localized like classes, through GetLocalized with the export language code.
            CreateMap<SpecialCategory, CategoryModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.FriendlyName, opt => opt.MapFrom(src => src.FriendlyName))
                .ForMember(dest => dest.StampTemplateId, opt => opt.MapFrom(src => src.StampTemplateId))
                .ForMember(dest => dest.Name, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedSpecialCategory>(source, context).Name))
                .ForMember(dest => dest.Description, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedSpecialCategory>(source, context).Description))
                ;

            // Display settings are copied one to one. Only Name and Description depend on the
            // export language.
            CreateMap<StampTemplate, StampTemplateModel>()
                .ForMember(dest => dest.ColorString, opt => opt.MapFrom(src => src.ColorString))
                .ForMember(dest => dest.DefaultPosition, opt => opt.MapFrom(src => src.DefaultPosition))
                .ForMember(dest => dest.DistanceToText, opt => opt.MapFrom(src => src.DistanceToText))
                .ForMember(dest => dest.ConnectionLineThickness, opt => opt.MapFrom(src => src.ConnectionLineThickness))
                .ForMember(dest => dest.FillStamp, opt => opt.MapFrom(src => src.FillStamp))
                .ForMember(dest => dest.Form, opt => opt.MapFrom(src => src.Form))
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.MinDistanceForConnectionLine, opt => opt.MapFrom(src => src.MinDistanceForConnectionLine))
                .ForMember(dest => dest.Radius, opt => opt.MapFrom(src => src.Radius))
                .ForMember(dest => dest.Name, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedStampTemplate>(source, context).Name))
                .ForMember(dest => dest.Description, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedStampTemplate>(source, context).Description))
                ;

            // Tags follow the same pattern: fixed id, colour and priority, with localized name and
            // description.
            CreateMap<CharacteristicTag, TagModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.FriendlyName, opt => opt.MapFrom(src => src.FriendlyName))
                .ForMember(dest => dest.Name, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedCharacteristicTag>(source, context).Name))
                .ForMember(dest => dest.Description, opt => opt.MapFrom((source, destination, destMember, context) => GetLocalized<LocalizedCharacteristicTag>(source, context).Description))
                .ForMember(dest => dest.ColorString, opt => opt.MapFrom(src => src.ColorString))
                .ForMember(dest => dest.Priority, opt => opt.MapFrom(src => src.Priority));
        }

        /// <summary>
        /// Shared by the nominal value and both tolerances, so all three follow the same
        /// attributive and formatting rules.
        /// </summary>
        private string ProcessValue(Characteristic c, string value)
        {
            // Attributive characteristics have no numeric value, so "" is exported whatever the
            // stored text is.
            if (c.IsAttributiveType)
            {
                return "";
            }
            // The two significant-digit settings are read on every call, so settings changed
            // between exports apply to the next export without rebuilding the profile.
            return AngleConverter.ConvertFromAngle(value, (int)_settingsManager.Settings.SignificantDigitsDefault.Value, (int)_settingsManager.Settings.SignificantDigitsOne.Value);
        }

        /// <summary>
        /// A missing or non-dictionary "StampGraphicFiles" item gives null. A stamp with no entry
        /// gives an empty list, so callers can tell "no data supplied" from "no files for this
        /// stamp".
        /// </summary>
        private IEnumerable<string> GetStampGraphicFiles(Stamp source, ResolutionContext context)
        {
            var stampGraphicFiles = context.Items["StampGraphicFiles"] as Dictionary<Guid, List<string>>;

            if (stampGraphicFiles == null) return null;
            stampGraphicFiles.TryGetValue(source.Id, out List<string> graphicFiles);
            // Distinct drops repeated file names, for example ["a.png","a.png","b.png"] becomes
            // ["a.png","b.png"].
            return graphicFiles?.Distinct() ?? new List<string>();
        }

        /// <summary>
        /// Split texts are produced only when the "Version" item is an int of at least 21 and the
        /// MultiCharacteristicSplitt setting is on. Otherwise the member stays null, as for single
        /// characteristics.
        /// </summary>
        private ICollection<string> GetListOfCharacteristicSplitStampTexts(Characteristic characteristic, ResolutionContext context)
        {
            if (!(context.Items["Version"] is int version) || version < 21) return null;

            if (!_settingsManager.Settings.MultiCharacteristicSplitt.Value) return null;
            // ToList forces the lazy iterator now, so its UsedNumberExists queries run during
            // mapping rather than when the export is serialized.
            return GetListOfCharacteristicSplitStampTexts(characteristic).ToList();
        }

        /// <summary>
        /// The requirement template comes from the "characteristicClassesExt" entry whose Id equals
        /// the characteristic's ClassId. If the item is absent or no class matches,
        /// AssembleRequirement receives a null template.
        /// </summary>
        private string GetRequirement(Characteristic source, ResolutionContext context)
        {
            var languageCode = (string)context.Items["languageCode"];
            var characteristicClassExts = context.Items["characteristicClassesExt"] as ICollection<CharacteristicClassExt>;
            string requirementTemplate = characteristicClassExts?
                .FirstOrDefault(x => x.Id == source.ClassId)?.RequirementTemplate;
            var requirement = _creatorSettings.AssembleRequirement(source, languageCode, requirementTemplate);
            return requirement;
        }

        /// <summary>
        /// Each of Count sub-entries gets the next free index appended to the postfix, skipping
        /// indices already registered as used numbers. Example: Count 2, Postfix "A", stamp text
        /// "5", with "A.1" already used. ".1" is skipped, "5.2" is yielded, then "A.3" is free and
        /// "5.3" follows.
        /// </summary>
        private IEnumerable<string> GetListOfCharacteristicSplitStampTexts(Characteristic characteristic)
        {
            var currIdx = 1;
            for (var i = 1; i <= characteristic.Count; i++)
            {
                // A missing CharacteristicNumber is checked as 1. The three empty Guids mean the
                // candidate is not tied to any existing object.
                var entry = new UsedNumberEntry(characteristic.Prefix, characteristic.CharacteristicNumber ?? 1,
                    characteristic.Postfix + $".{currIdx}", Guid.Empty, Guid.Empty,
                    Guid.Empty);

                // The loop advances the index until the postfix is free, so no sub-entry reuses a
                // number that is already taken.
                while (_characteristicLogic.UsedNumberExists(entry, false, null))
                {
                    currIdx++;
                    entry.uniqueNumber.Postfix = characteristic.Postfix + $".{currIdx}";
                }
                // The yielded text uses the first stamp's text, not the prefix or postfix. Without
                // a stamp it starts with "." alone, for example ".2".
                yield return $"{characteristic.Stamps?.FirstOrDefault()?.Text}.{currIdx}";
                // The index moves past the value just handed out, so the next sub-entry starts
                // checking from the following number.
                currIdx++; }
        }

        /// <summary>
        /// The caller must supply "fileExtents" keyed by document version id. A version missing
        /// from that dictionary fails the mapping instead of exporting null.
        /// </summary>
        private ParamsModelExtent GetFileExtents(DocumentVersion source, ResolutionContext context)
        {
            return (context.Items["fileExtents"] as Dictionary<Guid, ParamsModelExtent>)?[source.Id];
        }

        /// <summary>
        /// Unlike the other stamp geometry helpers, this one has no catch. A stamp without
        /// referenced CAD stamps, or with no matching handle, fails the whole mapping.
        /// </summary>
        private ParamsModelExtent GetStampViewExtents(Stamp stamp, ResolutionContext context)
        {
            var cadStamps = context.Items["cadStamps"] as Dictionary<Guid, IEnumerable<CadStamp>>;
            var refCadStamp = stamp.ReferencedCadStamps.First();
            // "cadStamps" groups CAD stamps by document version id. Handle identifies the stamp
            // within that version.
            var cadStamp = cadStamps[refCadStamp.VersionId].First(cs => cs.Handle == refCadStamp.Handle);

            return new ParamsModelExtent()
            {
                MinX = cadStamp.ViewExtentsMin.X,
                MinY = cadStamp.ViewExtentsMin.Y,
                MinZ = cadStamp.ViewExtentsMin.Z,
                MaxX = cadStamp.ViewExtentsMax.X,
                MaxY = cadStamp.ViewExtentsMax.Y,
                MaxZ = cadStamp.ViewExtentsMax.Z,
            };
        }
        /// <summary>
        /// Works for any localizable entity. The language code is passed straight through, so the
        /// rule for a code with no translation is whatever GetLocalizedProperties implements.
        /// </summary>
        private TLocalized GetLocalized<TLocalized>(ILocalizable<TLocalized> localizable, ResolutionContext context) where TLocalized : ILocalized
        {
            var languageCode = (string)context.Items["languageCode"];
            return localizable.GetLocalizedProperties(languageCode);
        }

        /// <summary>
        /// Returns null if "cadStamps" holds something of another type. The callers below turn the
        /// resulting exception into a null result.
        /// </summary>
        private Dictionary<Guid, IEnumerable<CadStamp>> GetCadStamps(ResolutionContext context)
        {
            return context.Items["cadStamps"] as Dictionary<Guid, IEnumerable<CadStamp>>;
        }
        /// <summary>
        /// Same pattern as GetCadStamps, for the per-version quadrant lists used by GetCoordinates.
        /// </summary>
        private Dictionary<Guid, ICollection<CharacteristicQuadrant>> GetCharacteristicQuadrants(ResolutionContext context)
        {
            return context.Items["characteristicQuadrants"] as Dictionary<Guid, ICollection<CharacteristicQuadrant>>;
        }

        /// <summary>
        /// Destination of the matching CAD stamp. A missing dictionary, missing version key, absent
        /// reference or unmatched handle all end in the catch, so Target is null rather than
        /// aborting the export.
        /// </summary>
        private Point3D GetTarget(Stamp source, ResolutionContext context)
        {
            try
            {
                var cadStamps = GetCadStamps(context);

                var refCadStamp = source.ReferencedCadStamps.First();
                return cadStamps[refCadStamp.VersionId].First(cs => cs.Handle == refCadStamp.Handle)
                    .Destination;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as GetTarget but exports EffectiveTarget. Every failure also becomes null.
        /// </summary>
        private Point3D GetEffectiveTarget(Stamp source, ResolutionContext context)
        {
            try
            {
                var cadStamps = GetCadStamps(context);

                var refCadStamp = source.ReferencedCadStamps.First();
                return cadStamps[refCadStamp.VersionId].First(cs => cs.Handle == refCadStamp.Handle)
                    .EffectiveTarget;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the matching CAD stamp's DestinationBounds list as is, or null on any lookup
        /// failure.
        /// </summary>
        private List<Point3D> GetDestinationBounds(Stamp source, ResolutionContext context)
        {
            try
            {
                var cadStamps = GetCadStamps(context);

                var refCadStamp = source.ReferencedCadStamps.First();
                return cadStamps[refCadStamp.VersionId].First(cs => cs.Handle == refCadStamp.Handle)
                    .DestinationBounds;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exports the CAD stamp's Center as the stamp position, with the same null-on-failure
        /// rule.
        /// </summary>
        private Point3D Position(Stamp source, ResolutionContext context)
        {
            try
            {
                var cadStamps = GetCadStamps(context);

                var refCadStamp = source.ReferencedCadStamps.First();
                return cadStamps[refCadStamp.VersionId].First(cs => cs.Handle == refCadStamp.Handle)
                    .Center;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Selects the quadrant entry whose CharacteristicId equals this stamp's Id within the
        /// first referenced version. A null quadrant list, no match or any exception gives null.
        /// </summary>
        private Coordinate GetCoordinates(Stamp source, ResolutionContext context)
        {
            try
            {
                var characteristicQuadrants = GetCharacteristicQuadrants(context);

                var refCadStamp = source.ReferencedCadStamps.First();
                return characteristicQuadrants[refCadStamp.VersionId]?.FirstOrDefault(cs =>
                    cs.CharacteristicId == source.Id)?.Coordinates;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Label text is produced by the fill-properties service for the culture named in
        /// "languageCode".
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

            string result = null;
            try
            {
                // The CultureInfo constructor throws on a null or unknown culture name. The catch
                // below then leaves the label empty instead of failing the export.
                var cultureInfo = new CultureInfo((string)context.Items["languageCode"]);

                result = _creatorFillProperties.GetLabel(characteristic, cultureInfo);
            }
            catch
            {
                //Nothing to do
            }

            // A null from the service and a swallowed exception both end as "", so Label is never
            // null.
            result ??= string.Empty;

            return result;
        }

        /// <summary>
        /// Static because it needs no service, only the characteristic's own localized properties.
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

            string result = null;
            try
            {
                var languageCode = (string)context.Items["languageCode"];

                // The ?. covers a language with no localized entry. A missing or non-string
                // "languageCode" item is caught below.
                result = characteristic.GetLocalizedProperties(languageCode)?.Comment;
            }
            catch
            {
                //Nothing to do
            }

            // Like GetLabel, a missing comment and a failed lookup both export as "".
            result ??= string.Empty;

            return result;
        }

        /// <summary>
        /// Splitting is delegated entirely to a function the caller puts under
        /// "characteristicProcessing". This profile only passes each document's referenced
        /// characteristics through it. Without that item, Invoke throws a NullReferenceException
        /// and the document cannot be mapped.
        /// </summary>
        private IEnumerable<Characteristic> SplitMultiCharacteristics(ResolutionContext context, IEnumerable<Characteristic> input)
        {
            return (context.Items["characteristicProcessing"] as
                System.Func<IEnumerable<Characteristic>, IEnumerable<Characteristic>>).Invoke(input);
        }

    }


}
