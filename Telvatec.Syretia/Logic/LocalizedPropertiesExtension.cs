/*
 * Extension methods that pick one localized entry from an ILocalizable's LocalizedProperties for a
 * culture, a language code or the current culture of the ILocalization service. The two shorter
 * overloads check the target and forward to the CultureInfo overload, which does the search.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Infrastructure;

namespace Telvatec.Syretia.Logic
{
  public static class LocalizedPropertiesExtension
  {
    /// <summary>
    /// Resolved from IocKernel on first use and then reused for every later call.
    /// </summary>
    private static ILocalization _localization;
    private static ILocalization Localizer
    {
      get
      {
        return _localization ?? (_localization = IocKernel.Get<ILocalization>());
      }
    }

    public static TLocalized GetLocalizedProperties<TLocalized>(this ILocalizable<TLocalized> localizable)
      where TLocalized : ILocalized
    {
      if(localizable == null)
      {
        throw new ArgumentNullException(nameof(localizable), "localizable can not be null");
      }

      return localizable.GetLocalizedProperties(Localizer.CurrentCulture);
    }

    public static TLocalized GetLocalizedProperties<TLocalized>(this ILocalizable<TLocalized> localizable, string languageCode)
      where TLocalized : ILocalized
    {
      if(localizable == null)
      {
        throw new ArgumentNullException(nameof(localizable), "localizable can not be null");
      }

      // The CultureInfo constructor throws CultureNotFoundException for a name it does not know.
      var cultureInfo = new System.Globalization.CultureInfo(languageCode);
      return localizable.GetLocalizedProperties(cultureInfo);
    }

    public static TLocalized GetLocalizedProperties<TLocalized>(this ILocalizable<TLocalized> localizable, System.Globalization.CultureInfo cultureInfo)
      where TLocalized : ILocalized
    {
      if(localizable == null)
      {
        throw new ArgumentNullException(nameof(localizable), "localizable can not be null");
      }

      if(localizable.LocalizedProperties == null)
      {
        throw new ArgumentNullException(nameof(localizable.LocalizedProperties), "localizable.LocalizedProperties can not be null");
      }

      if(cultureInfo == null)
      {
        throw new ArgumentNullException(nameof(cultureInfo), "cultureInfo can not be null");
      }

      // Matching uses only the two-letter language, case-insensitively, so de-AT looks for "de".
      // Fallbacks try the installed UI culture's language, then "en", then the first entry; an
      // empty list returns null.
      var languageCode = cultureInfo.TwoLetterISOLanguageName;
      var result = localizable.LocalizedProperties.FirstOrDefault(lp => lp.LanguageCode.Equals(languageCode, StringComparison.OrdinalIgnoreCase));

      if(result == null)
      {
        languageCode = System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
        result = localizable.LocalizedProperties.FirstOrDefault(lp => lp.LanguageCode.Equals(languageCode, StringComparison.OrdinalIgnoreCase));
      }

      if(result == null)
      {
        result = localizable.LocalizedProperties.FirstOrDefault(lp => lp.LanguageCode.Equals("en", StringComparison.OrdinalIgnoreCase));
      }

      if(result == null)
      {
        result = localizable.LocalizedProperties.FirstOrDefault();
      }

      return result;
    }
  }
}
