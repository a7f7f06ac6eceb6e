using System;
using System.Globalization;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Localized strings from the resource sets of the resources assembly, in the current culture.
    /// </summary>
    public interface ILocalization
    {
        /// <summary>
        /// The culture of the program's texts. Setting it raises the culture-changed event.
        /// </summary>
        CultureInfo CurrentCulture { get; set; }

        /// <summary>
        /// The string of the key in the given resource set, in the current culture, filled with the
        /// arguments.
        /// </summary>
        string GetLocalizedStringFromResource(string resource, string key, params object[] args);

        /// <summary>
        /// The string of the key in the given resource set, in the given culture.
        /// </summary>
        string GetLocalizedStringFromResource(string resource, string key, CultureInfo culture);

        /// <summary>
        /// The string of the key in the default resource set.
        /// </summary>
        string GetLocalizedString(string key);

        void SubscribeCultureChangedEvent(EventHandler<CultureChangedEventArgs> handler);

        void UnsubscribeCultureChangedEvent(EventHandler<CultureChangedEventArgs> handler);
    }
}
