/*
 * Keeps an access status for each user interface element. The definition is read once in the
 * constructor and stored as a list, and the class also records every element name that callers ask
 * about. Lookups by name ignore case. An element falls back to granted when it has no entry or
 * when no file was read. Setting UiAccessInfos replaces the definition, adds its names to the
 * known set and then raises DefinitionLoaded. The known names feed DefaultAccessInfos and the
 * template writer, so the template grows with every element queried before it is saved.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Holds the access status of the user interface elements. The definition is read from
    /// &lt;ConfigDir&gt;/JsonData/UiAccess.json when it exists; an element it does not name is
    /// granted. Every element name the user interface asks for becomes a known element.
    /// </summary>
    public class UiAccessLogic : IUiAccessLogic
    {
        private readonly ILogging _logger;
        private readonly ISettingsManager _settingsManager;
        private readonly object _lock = new object();
        /// <summary>
        /// Element names seen in a definition or in a query, ignoring case, so "Save" and "save"
        /// are one entry; names are added but never removed.
        /// </summary>
        private readonly HashSet<string> _knownElementNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts empty, so every lookup grants access until a definition is set; the setter
        /// replaces the whole list rather than editing it.
        /// </summary>
        private ICollection<UiAccessInfo> _uiAccessInfos = new List<UiAccessInfo>();

        public UiAccessLogic(ILogging logger, ISettingsManager settingsManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));

            // A file found here passes through the setter, so IsDefinitionAvailable is set and
            // DefinitionLoaded is raised before the constructor returns, which is before any
            // outside handler can be attached.
            Load(Path.Combine(_settingsManager.GetConfigDir(), "JsonData", "UiAccess.json"));
        }

        public event Action DefinitionLoaded;

        public ICollection<UiAccessInfo> UiAccessInfos
        {
            get => _uiAccessInfos;
            set
            {
                lock (_lock)
                {
                    // A null value becomes an empty list, and the definition still counts as
                    // available.
                    _uiAccessInfos = value ?? new List<UiAccessInfo>();
                    // Null or nameless entries stay in the list but add no known name.
                    foreach (UiAccessInfo info in _uiAccessInfos.Where(i => !string.IsNullOrEmpty(i?.AffectedElementName)))
                    {
                        _knownElementNames.Add(info.AffectedElementName);
                    }

                    IsDefinitionAvailable = true;
                }

                // Raised after the lock is released, so handlers can call methods that take the
                // lock again.
                DefinitionLoaded?.Invoke();
            }
        }

        public ICollection<UiAccessInfo> DefaultAccessInfos
        {
            get
            {
                lock (_lock)
                {
                    // Builds new granted entries on each call, sorted ignoring case; for example,
                    // known names "b" and "A" give A, then b.
                    return _knownElementNames
                        .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                        .Select(n => new UiAccessInfo { AffectedElementName = n, AccessStatus = AccessStatus.AccessGranted })
                        .ToList();
                }
            }
        }

        public bool IsDefinitionAvailable { get; private set; }

        public void SaveCurrentUiAccess(string filePath)
        {
            _logger.Info($"Save UI access to {filePath}");
            Write(filePath, UiAccessInfos);
        }

        public void SaveUiAccessTemplate(string filePath)
        {
            _logger.Info($"Save UI access template to {filePath}");

            // The template names every known element, so that it can be edited for other
            // installations; elements without a definition are granted.
            List<UiAccessInfo> current = UiAccessInfos.Where(i => !string.IsNullOrEmpty(i?.AffectedElementName)).ToList();
            // Current entries win. A known name gets a granted default only when no current entry
            // matches it ignoring case: current {Save: denied} with known {save, Print} gives
            // Print granted, Save denied.
            List<UiAccessInfo> template = current
                .Concat(DefaultAccessInfos.Where(d => !current.Any(i => string.Equals(i.AffectedElementName, d.AffectedElementName, StringComparison.OrdinalIgnoreCase))))
                .OrderBy(i => i.AffectedElementName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            Write(filePath, template);
        }

        public AccessStatus? DefaultAccessStatus(string elementName)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            lock (_lock)
            {
                // Only registers the name; the answer is granted whatever the loaded definition
                // says.
                _knownElementNames.Add(elementName);
            }

            return AccessStatus.AccessGranted;
        }

        public AccessStatus GetVisualStatusFor(string elementName)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                return AccessStatus.AccessGranted;
            }

            lock (_lock)
            {
                _knownElementNames.Add(elementName);
                // When the definition names an element twice, the first entry decides.
                UiAccessInfo info = _uiAccessInfos.FirstOrDefault(i => string.Equals(i?.AffectedElementName, elementName, StringComparison.OrdinalIgnoreCase));
                return info?.AccessStatus ?? AccessStatus.AccessGranted;
            }
        }

        private void Load(string filePath)
        {
            if (!File.Exists(filePath))
            {
                _logger.Info($"No UI access definition at {filePath}");
                return;
            }

            try
            {
                // Assigning the property rather than the field registers the names and raises the
                // event.
                UiAccessInfos = JsonConvert.DeserializeObject<List<UiAccessInfo>>(File.ReadAllText(filePath), new StringEnumConverter());
            }
            catch (Exception ex)
            {
                // A read or parse failure is only logged; the definition stays empty and
                // IsDefinitionAvailable stays false.
                _logger.Error(ex, "Cannot read UI access definition {0}", filePath);
            }
        }

        private static void Write(string filePath, IEnumerable<UiAccessInfo> infos)
        {
            // A bare file name has no directory part, so no folder is created and the file is
            // written relative to the working directory.
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Enum values are written as names, the same form Load reads with the same converter.
            File.WriteAllText(filePath, JsonConvert.SerializeObject(infos, Formatting.Indented, new StringEnumConverter()));
        }
    }
}
