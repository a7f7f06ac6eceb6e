using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;

namespace Telvatec.Syretia.CrossCutting.Localization
{
    /// <summary>
    /// Reads the strings of the resources assembly, which is named after the resource root path.
    /// A resource set "X" is the resource "resourceRootPath.X" of that assembly. The current culture
    /// is the culture of the settings, so the choice is saved with them.
    /// </summary>
    public class Localizer : ILocalization
    {
        private readonly string _resourceRootPath;
        private readonly string _defaultResource;
        private readonly Assembly _assembly;
        private readonly ISettingsManager _settingsManager;
        private readonly ConcurrentDictionary<string, ResourceManager> _resourceManagers = new ConcurrentDictionary<string, ResourceManager>();

        public Localizer(string resourceRootPath, string defaultResource, ISettingsManager settingsManager)
        {
            _resourceRootPath = resourceRootPath;
            _defaultResource = defaultResource;
            _settingsManager = settingsManager;
            _assembly = Assembly.Load(resourceRootPath);
        }

        private event EventHandler<CultureChangedEventArgs> CultureChanged;

        /// <summary>
        /// Setting it also sets the UI culture of the calling thread and of threads started later.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get => _settingsManager.Settings.Culture.Value;
            set
            {
                _settingsManager.Settings.Culture.Value = value;
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                CultureChanged?.Invoke(this, new CultureChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Without arguments the string is returned as it stands. A key missing from the set is
        /// returned as the text.
        /// </summary>
        public string GetLocalizedStringFromResource(string resource, string key, params object[] args)
        {
            var text = GetString(resource, key, CurrentCulture);
            return args == null || args.Length == 0 ? text : string.Format(CurrentCulture, text, args);
        }

        public string GetLocalizedStringFromResource(string resource, string key, CultureInfo culture)
        {
            return GetString(resource, key, culture);
        }

        public string GetLocalizedString(string key)
        {
            return GetString(_defaultResource, key, CurrentCulture);
        }

        public void SubscribeCultureChangedEvent(EventHandler<CultureChangedEventArgs> handler)
        {
            CultureChanged += handler;
        }

        public void UnsubscribeCultureChangedEvent(EventHandler<CultureChangedEventArgs> handler)
        {
            CultureChanged -= handler;
        }

        private string GetString(string resource, string key, CultureInfo culture)
        {
            var resourceManager = _resourceManagers.GetOrAdd(resource, r => new ResourceManager(_resourceRootPath + "." + r, _assembly));
            return resourceManager.GetString(key, culture) ?? key;
        }
    }
}
