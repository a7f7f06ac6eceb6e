/*
 * Loads master data from JSON files located through the settings manager: characteristic classes,
 * special categories, characteristic tags and stamp templates. Most loaders filter out entries
 * without localized properties, and those with a try block log any exception and return an empty
 * list. SaveCharacteristicIdMapperItems takes a list of mapper items and rebuilds the ICP ID
 * mappings of special categories and tags from it. It reloads both sets from disk and writes each
 * set back only when its ID/mapping pairs changed.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Telvatec.Syretia.Logic
{
    public class MasterData : IMasterData
    {
        /// <summary>
        /// Receives every exception caught in this class; the save method also rethrows after
        /// logging.
        /// </summary>
        private readonly ILogging _logger;
        /// <summary>
        /// Provides the file paths, JSON deserialization and the write methods used by the save
        /// path.
        /// </summary>
        private readonly ISettingsManager _settingsManager;
        public MasterData(ILogging logger, ISettingsManager settingsManager)
        {
            _logger = logger;
            _settingsManager = settingsManager;
        }

        public ICollection<CharacteristicClass> LoadCharacteristicClasses()
        {
            try
            {
                // Both class loaders read the same CharacteristicClassesPath, deserialized here as
                // the base type. The StringEnumConverter lets enum values appear as names in the
                // JSON.
                var characteristicClasses = _settingsManager.DeserializeFromJson<IEnumerable<CharacteristicClass>>(
                    _settingsManager.CharacteristicClassesPath, new List<Newtonsoft.Json.JsonConverter>(){ new StringEnumConverter() });

                return characteristicClasses
                    .Where(s => s?.LocalizedProperties?.Count != 0)
                    .ToList();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new List<CharacteristicClass>();
            }
        }

        public ICollection<CharacteristicClassExt> LoadCharacteristicClassesExt()
        {
            try
            {
                // Same file as LoadCharacteristicClasses, deserialized into the extended type.
                var characteristicClassesExt = _settingsManager.DeserializeFromJson<IEnumerable<CharacteristicClassExt>>(
                    _settingsManager.CharacteristicClassesPath, new List<Newtonsoft.Json.JsonConverter>() { new StringEnumConverter() });

                return characteristicClassesExt
                    .Where(s => s?.LocalizedProperties?.Count != 0)
                    .ToList();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new List<CharacteristicClassExt>();
            }
        }

        /// <summary>
        /// Unlike the other loaders, this method has no try block, so deserialization errors reach
        /// the caller.
        /// </summary>
        public ICollection<SpecialCategory> LoadSpecialCategories()
        {
            string specialCategoriesPath = _settingsManager.SpecialCategoriesPath;

            // The null-coalescing check drops null entries and entries whose LocalizedProperties
            // is null or empty.
            List<SpecialCategory> specialCategories = _settingsManager
                .DeserializeFromJson<IEnumerable<SpecialCategory>>(specialCategoriesPath)
                .Where(sc => (sc?.LocalizedProperties?.Count ?? 0) != 0)
                .ToList();

            // If nothing survives the filter, a built-in common category with six localized names
            // and ICP ID 0 stands in, so the mapping loop below always has a category to fall back
            // on.
            if(!specialCategories.Any())
            {
                specialCategories.Add(
                    new SpecialCategory
                    {
                        Id = CategoryConstants.CommonCharacteristic,
                        FriendlyName = "CommonCharacteristic",
                        StampTemplateId = Guid.Parse("BF69C190-4BCC-4C2C-9ED1-C67328F4F90E"),
                        MappedIcpIds = new[] { 0 }.IntArrayToCsv(),
                        LocalizedProperties = new[]
                        {
                            new LocalizedSpecialCategory() { Name = "Common Characteristic", LanguageCode = "en" },
                            new LocalizedSpecialCategory() { Name = "Standard-Merkmal", LanguageCode = "de" },
                            new LocalizedSpecialCategory() { Name = "Caractéristique standard", LanguageCode = "fr" },
                            new LocalizedSpecialCategory() { Name = "Caratteristica standard", LanguageCode = "it" },
                            new LocalizedSpecialCategory() { Name = "Característica estándar", LanguageCode = "es" },
                            new LocalizedSpecialCategory() { Name = "Стандартный признак", LanguageCode = "ru" },
                        },
                    });
            }

            // Only categories with a non-empty MappedIcpIds list count as already mapping
            // something.
            var knownSpecialCategories = specialCategories
                .Where(sc => sc.MappedIcpIds != null && sc.MappedIcpIds.CsvToIntArray().Any())
                .ToList();

            // ICP ID 0 and ICP ID 1 each need an owning category: 0 belongs to the common
            // category, 1 to the special one.
            var mappings = new[]
            {
                new { IcpId = 0, SpecialCategoryId = CategoryConstants.CommonCharacteristic },
                new { IcpId = 1, SpecialCategoryId = CategoryConstants.SpecialCharacteristic },
            };

            var mappedIcpIds = knownSpecialCategories
                .SelectMany(sc => sc.MappedIcpIds.CsvToIntArray())
                .Distinct()
                .ToList();

            // Any required ICP ID that no category maps is appended to its intended category, or
            // to the first category if that one is absent. Example: if only the special category
            // maps "1", ICP ID 0 is missing and gets added to the common category's list.
            foreach (var mapping in mappings)
            {
                if (!mappedIcpIds.Contains(mapping.IcpId))
                {
                    var metaCategory =
                        specialCategories.FirstOrDefault(cat => cat.Id == mapping.SpecialCategoryId) ??
                        specialCategories.First();

                    var currentIcpIds = metaCategory.MappedIcpIds.CsvToIntArray().ToList();
                    currentIcpIds.Add(mapping.IcpId);

                    // Writes back the CSV with the new ID appended after the existing ones.
                    metaCategory.MappedIcpIds = currentIcpIds.ToArray().IntArrayToCsv();
                }
            }

            return specialCategories;
        }

        public ICollection<CharacteristicTag> LoadCharacteristicTags()
        {
            try
            {
                var characteristicTags = _settingsManager.DeserializeFromJson<IEnumerable<CharacteristicTag>>(
                    _settingsManager.CharacteristicTagsPath, new ColorJsonConverter());

                // Tags without localized properties are removed; a null list counts as empty.
                return characteristicTags
                    .Where(s => (s.LocalizedProperties?.Count ?? 0) != 0)
                    .ToList();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new List<CharacteristicTag>();
            }
        }

        public ICollection<StampTemplate> LoadStampTemplates()
        {
            try
            {
                List<StampTemplate> stampTemplates = _settingsManager.DeserializeFromJson<IEnumerable<StampTemplate>>(
                    _settingsManager.StampTemplatesPath, new ColorJsonConverter()).ToList();

                foreach (StampTemplate stampTemplate in stampTemplates)
                {
                    // An Alpha below 255 replaces the alpha channel of the deserialized colour.
                    // Example: Alpha 128 gives a colour with A = 128.
                    if (stampTemplate.Alpha < 255)
                    {
                        // Color is a struct, so it is copied, changed and assigned back; changing
                        // the property's value in place would not compile.
                        Color color = stampTemplate.Color;
                        color.A = (byte)stampTemplate.Alpha;
                        stampTemplate.Color = color;
                    }
                }

                return stampTemplates;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new List<StampTemplate>();
            }
        }

        public void SaveCharacteristicIdMapperItems(IEnumerable<CharacteristicIdMapperItem> characteristicIdMapperList)
        {
            try
            {
                // Materialized once so that the grouping and the tag loop below enumerate the same
                // items.
                characteristicIdMapperList = characteristicIdMapperList.ToList();

                // Groups the ICP IDs by the ID of each item's special category, giving one entry
                // per category that appears in the list.
                var allKnownSpecialCategoryIdsWithIcpIds = characteristicIdMapperList
                    .GroupBy(
                    mapperItem => mapperItem.SpecialCategory.Id,
                    (guid, mapperItems) => new
                    {
                        SpecialCategoryId = guid,
                        IcpIds = mapperItems.Select(mi => mi.IcpId).ToArray(),
                    });

                var emptyIntListString = new int[] { }.IntArrayToCsv();

                // The reload includes the adjustments LoadSpecialCategories makes. The snapshot is
                // taken after those changes, so they alone do not trigger a write.
                List<SpecialCategory> specialCategories = LoadSpecialCategories().ToList();
                // ToList captures the pairs now, before MappedIcpIds is overwritten below.
                var unmodifiedVersion = specialCategories.Select(sc => new { sc.Id, sc.MappedIcpIds }).ToList();
                // Every category starts from an empty mapping. Categories not referenced by any
                // mapper item end up with no ICP IDs.
                specialCategories.ForEach(sp => sp.MappedIcpIds = emptyIntListString);

                foreach (var mapping in allKnownSpecialCategoryIdsWithIcpIds)
                {
                    // Group keys that match no loaded category are ignored.
                    var specialCategory = specialCategories.SingleOrDefault(sc => sc.Id == mapping.SpecialCategoryId);

                    if (specialCategory != null)
                    {
                        specialCategory.MappedIcpIds = mapping.IcpIds.IntArrayToCsv();
                    }
                }

                var modifiedVersion = specialCategories.Select(sc => new { sc.Id, sc.MappedIcpIds });

                // SequenceEqual on anonymous types compares Id and MappedIcpIds by value and in
                // order, so the file is only rewritten when a mapping actually changed.
                if (!unmodifiedVersion.SequenceEqual(modifiedVersion))
                {
                    _settingsManager.WriteSpecialCategories(specialCategories);
                }

                var characteristicTags = LoadCharacteristicTags().ToList();

                var unmodifiedTagVersion = characteristicTags.Select(sc => new { sc.Id, sc.MappedIcpIds }).ToList();
                characteristicTags.ForEach(ct => ct.MappedIcpIds = emptyIntListString);

                // Each tag gets the ICP IDs of all mapper items that list its Id among their
                // assigned tag GUIDs. Duplicates are skipped, and the IDs keep the order of the
                // mapper list.
                foreach (var characteristicTag in characteristicTags)
                {
                    var tagAssignedIcpIds = new List<int>();

                    foreach (var mapperItem in characteristicIdMapperList)
                    {
                        int icpId = mapperItem.IcpId;

                        if (mapperItem.AssignedTagGuids.Contains(characteristicTag.Id) && !tagAssignedIcpIds.Contains(icpId))
                        {
                            tagAssignedIcpIds.Add(icpId);
                        }
                    }

                    characteristicTag.MappedIcpIds = tagAssignedIcpIds.ToArray().IntArrayToCsv();
                }

                var modifiedTagVersion = characteristicTags.Select(sc => new { sc.Id, sc.MappedIcpIds });

                // As for special categories, tags are written only when an Id/mapping pair differs
                // from the loaded state.
                if (!unmodifiedTagVersion.SequenceEqual(modifiedTagVersion))
                {
                    _settingsManager.WriteCharacteristicTags(characteristicTags);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so callers see the save as failed.
                _logger.Error(ex, "Error saving JSON", nameof(SaveCharacteristicIdMapperItems));
                throw;
            }
        }
    }
}
