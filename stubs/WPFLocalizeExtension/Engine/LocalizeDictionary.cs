// Stand-in for WPFLocalizeExtension (not served by any registry): the culture of the localized texts and the
// lookup of "Assembly:Dictionary:Key" in the resources "Assembly.Dictionary" of that assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private readonly Dictionary<string, ResourceManager> _resourceManagers = new Dictionary<string, ResourceManager>();
        private CultureInfo _culture = Thread.CurrentThread.CurrentUICulture;

        private LocalizeDictionary()
        {
        }

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        /// <summary>
        /// When true, setting Culture also sets the culture of the calling thread.
        /// </summary>
        public bool SetCurrentThreadCulture { get; set; } = true;

        /// <summary>
        /// Setting it shows every bound localized text again in the new culture.
        /// </summary>
        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                }

                CultureChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CultureChanged;

        /// <summary>
        /// The resource of the key path "Assembly:Dictionary:Key" in the given culture; null when
        /// the assembly, the dictionary or the key is missing.
        /// </summary>
        public object GetLocalizedObject(string keyPath, CultureInfo culture)
        {
            var parts = keyPath.Split(':');
            if (parts.Length != 3)
            {
                return null;
            }

            var resourceManager = GetResourceManager(parts[0], parts[1]);
            try
            {
                return resourceManager?.GetObject(parts[2], culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        private ResourceManager GetResourceManager(string assemblyName, string dictionary)
        {
            var baseName = assemblyName + "." + dictionary;
            lock (_resourceManagers)
            {
                if (!_resourceManagers.TryGetValue(baseName, out var resourceManager))
                {
                    var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? Assembly.Load(assemblyName);
                    resourceManager = new ResourceManager(baseName, assembly);
                    _resourceManagers[baseName] = resourceManager;
                }

                return resourceManager;
            }
        }
    }
}
