/*
 * View model for one inspection plan version attribute. It wraps the object returned by Clone()
 * and exposes its key and per-language translations for editing. It also keeps a localized entry
 * for the current UI culture. Initialize must run after Ninject has set Logger and Localizer: it
 * subscribes to culture changes and computes LocalizedAttribute at once, and that computation
 * repeats on every culture change.
 */
namespace Telvatec.Syretia.Ui.ViewModels;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

[DebuggerDisplay("{Attribute.Key} = {Attribute.Value}")]
public class InspectionPlanVersionAttributeViewModel : ViewModel
{
    private LocalizedAttribute _localizedAttribute;
    private string _localizedKey;
    private bool _isDefined;
    private string _warning;

    public InspectionPlanVersionAttributeViewModel(InspectionPlanVersionAttribute attribute)
    {
        Attribute = attribute.Clone();
    }

    /// <summary>
    /// The order is base initialization, then the subscription, then the first computation; both
    /// injected properties must already be set.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        Localizer.SubscribeCultureChangedEvent(OnCultureChanged);
        UpdateLocalizedProperties();
    }

    [Inject]
    public ILogging Logger { get; set; }

    [Inject]
    public ILocalization Localizer { get; set; }

    public InspectionPlanVersionAttribute Attribute { get; }

    /// <summary>
    /// When SetProperty reports a change, the new entry's key is copied into LocalizedKey, so
    /// bindings on LocalizedKey are notified too.
    /// </summary>
    public LocalizedAttribute LocalizedAttribute
    {
        get => _localizedAttribute;
        set
        {
            if (SetProperty(ref _localizedAttribute, value))
            {
                LocalizedKey = LocalizedAttribute.LocalizedKey;
            }
        }
    }

    /// <summary>
    /// Writes the edited key back into the current LocalizedAttribute object. When called from the
    /// LocalizedAttribute setter, the value equals that object's key, so the write changes nothing.
    /// </summary>
    public string LocalizedKey
    {
        get => _localizedKey;
        set
        {
            if (SetProperty(ref _localizedKey, value) && LocalizedAttribute != null)
            {
                LocalizedAttribute.LocalizedKey = LocalizedKey;
            }
        }
    }

    public bool IsDefined
    {
        get => _isDefined;
        set => SetProperty(ref _isDefined, value);
    }

    public string Warning
    {
        get => _warning;
        set => SetProperty(ref _warning, value);
    }

    /// <summary>
    /// The resource name is "ToolTipCsvDfd" followed by Key; non-CSV keys get null and so have no
    /// tooltip.
    /// </summary>
    public string CsvDfdToolTip => IsCsvKey ? Localizer.GetLocalizedStringFromResource("ToolTips", $"ToolTipCsvDfd{Key}") : null;

    /// <summary>
    /// Looks up a translation by language code, ignoring case. The getter returns null when no list
    /// exists or no entry matches.
    /// </summary>
    public string this[string culture]
    {
        get
        {
            return Attribute?.LocalizedProperties?.FirstOrDefault(a => string.Equals(a.LanguageCode, culture, StringComparison.OrdinalIgnoreCase))?.LocalizedKey;
        }

        set
        {
            if (Attribute == null)
            {
                return;
            }

            Attribute.LocalizedProperties ??= new List<LocalizedAttribute>();
            var localizedAttribute = Attribute.LocalizedProperties.FirstOrDefault(a => string.Equals(a.LanguageCode, culture, StringComparison.OrdinalIgnoreCase));
            // A missing culture gets a copied list with the new entry appended, and that list is
            // assigned back through the property. For example, [en] becomes [en, de] after
            // this["de"] = "X"; an existing entry is updated in place.
            if (localizedAttribute == null)
            {
                var keys = Attribute.LocalizedProperties.ToList();
                keys.Add(new LocalizedAttribute(culture, value));
                Attribute.LocalizedProperties = keys;
            }
            else
            {
                localizedAttribute.LocalizedKey = value;
            }
        }
    }

    /// <summary>
    /// The key is editable only when it equals none of the default attribute keys, using
    /// case-sensitive Equals.
    /// </summary>
    public bool CanEditKey => DefaultInspectionPlanVersionAttributes.Get.All(d => !d.Key.Equals(Key));

    public bool IsCsvKey => DefaultInspectionPlanVersionAttributes.CsvKeys.Any(k => k.Equals(Key));

    public string Key
    {
        get => Attribute.Key;
        set
        {
            // An unchanged value returns early, so no change notification is raised.
            if (Attribute.Key == value)
            {
                return;
            }

            Attribute.Key = value;
            OnPropertyChanged(nameof(Key));
        }
    }

    /// <summary>
    /// Each of these properties reads and writes the indexer entry for one fixed language code;
    /// setting them raises no property-change notification.
    /// </summary>
    public string KeyEn
    {
        get => this["en"];
        set => this["en"] = value;
    }

    public string KeyDe
    {
        get => this["de"];
        set => this["de"] = value;
    }

    public string KeyFr
    {
        get => this["fr"];
        set => this["fr"] = value;
    }

    public string KeyIt
    {
        get => this["it"];
        set => this["it"] = value;
    }

    public string KeyEs
    {
        get => this["es"];
        set => this["es"] = value;
    }

    public string KeyZh
    {
        get => this["zh"];
        set => this["zh"] = value;
    }

    public string KeyCs
    {
        get => this["cs"];
        set => this["cs"] = value;
    }

    public string KeyBg
    {
        get => this["bg"];
        set => this["bg"] = value;
    }

    /// <summary>
    /// Falls back to a new "en" entry holding the raw Key when there is no localized list or the
    /// selected entry's key is null or empty. For example, a null list with Key "Part" gives ("en",
    /// "Part"). That fallback is not in Attribute.LocalizedProperties, so edits made through
    /// LocalizedKey do not reach the list.
    /// </summary>
    private void UpdateLocalizedProperties()
    {
        Logger.Trace(nameof(UpdateLocalizedProperties));
        var localizedAttribute = Attribute.LocalizedProperties == null
                                     ? new LocalizedAttribute("en", Attribute.Key)
                                     : Attribute.GetLocalizedProperties();
        LocalizedAttribute = localizedAttribute.LocalizedKey.IsNullOrEmpty() ? new LocalizedAttribute("en", Attribute.Key) : localizedAttribute;
    }

    /// <summary>
    /// Recomputes the localized entry whenever the localizer reports a culture change.
    /// </summary>
    private void OnCultureChanged(object sender, EventArgs e)
    {
        UpdateLocalizedProperties();
    }
}
