/*
 * Presents one compared characteristic, a source and a target characteristic taken from two
 * document versions, as bindable text for the view. Update is the single refresh path. It
 * recomputes the stamp numbers and titles of both sides, copies the change state and the
 * source-free flag from the compared characteristic, and then builds the change summary. It runs
 * from Initialize and again whenever ComparedCharacteristic is replaced with a different value.
 * Update uses the injected services, so they must be set before Initialize runs; the constructor
 * only stores its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels;

/// <summary>
///     The <see cref="ComparedCharacteristicViewModel" /> class is the model representation of an characteristic which has
///     beeen compared to another <see cref="CrossCutting.DataModel.Characteristic" /> on different <see cref="DocumentVersion" />.
/// </summary>
public class ComparedCharacteristicViewModel : ViewModel
{
    /// <summary>
    /// Each side's stamps are filtered against its own version: the source characteristic against
    /// this one, the target against _targetDocumentVersion.
    /// </summary>
    private readonly DocumentVersion _sourceDocumentVersion;
    private readonly DocumentVersion _targetDocumentVersion;
    /// <summary>
    /// Holds the "; "-joined change entries built by UpdateChangedProperties, or an empty string
    /// when the state is not Changed.
    /// </summary>
    private string _changedProperties;
    /// <summary>
    /// Not readonly because the ComparedCharacteristic setter replaces it; Update reads this field
    /// directly.
    /// </summary>
    private ComparedCharacteristic _comparedCharacteristic;
    private ChangeStateEnum _changeState;
    private bool _isMergeActive;
    private bool _isSourceFreeCharacteristic;
    private string _sourceCharacteristicStampNumber;
    private string _sourceCharacteristicTitle;
    private string _targetCharacteristicStampNumber;
    private string _targetCharacteristicTitle;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ComparedCharacteristicViewModel" /> class.
    /// </summary>
    /// <param name="comparedCharacteristic">The compared characteristic.</param>
    /// <param name="targetDocumentVersion">The target document version.</param>
    /// <param name="sourceDocumentVersion">The source document version.</param>
    /// <exception cref="System.ArgumentNullException">
    ///     targetDocumentVersion
    ///     or
    ///     sourceDocumentVersion
    ///     or
    ///     comparedCharacteristic
    /// </exception>
    public ComparedCharacteristicViewModel(ComparedCharacteristic comparedCharacteristic, DocumentVersion targetDocumentVersion,
                                           DocumentVersion sourceDocumentVersion)
    {
        // Arguments are checked in the order target, source, compared, so the exception names the
        // first null one in that order.
        _targetDocumentVersion = targetDocumentVersion ?? throw new ArgumentNullException(nameof(targetDocumentVersion));
        _sourceDocumentVersion = sourceDocumentVersion ?? throw new ArgumentNullException(nameof(sourceDocumentVersion));
        _comparedCharacteristic = comparedCharacteristic ?? throw new ArgumentNullException(nameof(comparedCharacteristic));
    }

    /// <summary>
    /// Gets the characteristic creator fill properties.
    /// </summary>
    /// <value>
    /// The characteristic creator fill properties.
    /// </value>
    [Inject]
    public ICharacteristicCreatorFillProperties CharacteristicCreatorFillProperties { get; set; }

    /// <summary>
    /// Gets the characteristic logic.
    /// </summary>
    /// <value>
    /// The characteristic logic.
    /// </value>
    [Inject]
    public ICharacteristicLogic CharacteristicLogic { get; set; }

    /// <summary>
    /// Gets the localization.
    /// </summary>
    /// <value>
    /// The localization.
    /// </value>
    [Inject]
    public ILocalization Localization { get; set; }

    /// <summary>
    /// Gets the tolerance table service.
    /// </summary>
    /// <value>
    /// The tolerance table service.
    /// </value>
    [Inject]
    public IToleranceTableService ToleranceTableService { get; set; }

    /// <summary>
    /// Gets the compared characteristic.
    /// </summary>
    /// <value>
    /// The compared characteristic.
    /// </value>
    public ComparedCharacteristic ComparedCharacteristic
    {
        get => _comparedCharacteristic;
        set
        {
            // Update runs only when SetProperty reports a new value, so assigning the same
            // instance again does not rebuild any text.
            if (SetProperty(ref _comparedCharacteristic, value))
            {
                Update();
            }
        }
    }


    /// <summary>
    /// Gets the source characteristic.
    /// </summary>
    /// <value>
    /// The source characteristic.
    /// </value>
    public Characteristic SourceCharacteristic => ComparedCharacteristic?.SourceCharacteristic;

    /// <summary>
    /// Gets the target characteristic.
    /// </summary>
    /// <value>
    /// The target characteristic.
    /// </value>
    public Characteristic TargetCharacteristic => ComparedCharacteristic?.TargetCharacteristic;

    /// <summary>
    /// Gets the source characteristic title.
    /// </summary>
    /// <value>
    /// The source characteristic title.
    /// </value>
    public string SourceCharacteristicTitle
    {
        // Empty string when the source side is absent; set only through UpdateTitles.
        get => _sourceCharacteristicTitle;
        private set => SetProperty(ref _sourceCharacteristicTitle, value);
    }

    /// <summary>
    /// Gets the target characteristic title.
    /// </summary>
    /// <value>
    /// The target characteristic title.
    /// </value>
    public string TargetCharacteristicTitle
    {
        get => _targetCharacteristicTitle;
        private set => SetProperty(ref _targetCharacteristicTitle, value);
    }

    /// <summary>
    /// Gets the source characteristic stamp number.
    /// </summary>
    /// <value>
    /// The source characteristic stamp number.
    /// </value>
    public string SourceCharacteristicStampNumber
    {
        // Null, not empty, when the source side is absent, unlike the title.
        get => _sourceCharacteristicStampNumber;
        private set => SetProperty(ref _sourceCharacteristicStampNumber, value);
    }

    /// <summary>
    /// Gets the target characteristic stamp number.
    /// </summary>
    /// <value>
    /// The target characteristic stamp number.
    /// </value>
    public string TargetCharacteristicStampNumber
    {
        get => _targetCharacteristicStampNumber;
        private set => SetProperty(ref _targetCharacteristicStampNumber, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is merge active.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is merge active; otherwise, <c>false</c>.
    /// </value>
    public bool IsMergeActive
    {
        get => _isMergeActive;
        // Only stored and raised for binding; nothing in this class reads it.
        set => SetProperty(ref _isMergeActive, value);
    }

    /// <summary>
    /// Gets the changed properties.
    /// </summary>
    /// <value>
    /// The changed properties.
    /// </value>
    public string ChangedProperties
    {
        get => _changedProperties;
        private set => SetProperty(ref _changedProperties, value);
    }



    /// <summary>
    /// Gets or sets the state of the change.
    /// </summary>
    /// <value>
    /// The state of the change.
    /// </value>
    public ChangeStateEnum ChangeState
    {
        get => _changeState;
        // Copied from the compared characteristic in Update; UpdateChangedProperties reads this
        // property, not the model's value.
        set => SetProperty(ref _changeState, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is source free characteristic.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is source free characteristic; otherwise, <c>false</c>.
    /// </value>
    public bool IsSourceFreeCharacteristic
    {
        get => _isSourceFreeCharacteristic;
        set => SetProperty(ref _isSourceFreeCharacteristic, value);
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public override void Initialize()
    {
        // Update runs here rather than in the constructor because the [Inject] properties are
        // filled by Ninject only after construction.
        base.Initialize();

        Update();
    }

    /// <summary>
    /// Treats two tagged characteristics as equal when they share a runtime type and a
    /// CharacteristicTagId. This lets Except compare tag sets by tag identity rather than by object
    /// reference.
    /// </summary>
    private class TaggedCharacteristicByTagIdComparer : IEqualityComparer<TaggedCharacteristic>
    {
        public bool Equals(TaggedCharacteristic x, TaggedCharacteristic y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null))
            {
                return false;
            }

            if (ReferenceEquals(y, null))
            {
                return false;
            }

            // Objects of different runtime types never match, even with the same tag id;
            // GetHashCode uses only the id, which stays consistent because equal objects always
            // share it.
            if (x.GetType() != y.GetType())
            {
                return false;
            }

            return x.CharacteristicTagId.Equals(y.CharacteristicTagId);
        }

        public int GetHashCode(TaggedCharacteristic obj)
        {
            return obj.CharacteristicTagId.GetHashCode();
        }
    }

    /// <summary>
    /// ChangeState is assigned before UpdateChangedProperties because that method decides from the
    /// ChangeState property whether to build any text.
    /// </summary>
    internal void Update()
    {
        UpdateStampNumbers();
        UpdateTitles();
                ChangeState = _comparedCharacteristic.ChangeState;
        IsSourceFreeCharacteristic = _comparedCharacteristic.IsSourceFreeCharacteristic;

        UpdateChangedProperties();
    }

    private void UpdateTitles()
    {
        // A missing side gets an empty title; a present side gets the label built by
        // CharacteristicCreatorFillProperties.
        SourceCharacteristicTitle = SourceCharacteristic != null
            ? CharacteristicCreatorFillProperties.GetLabel(SourceCharacteristic)
            : string.Empty;
        TargetCharacteristicTitle = TargetCharacteristic != null
            ? CharacteristicCreatorFillProperties.GetLabel(TargetCharacteristic)
            : string.Empty;
    }

    private void UpdateStampNumbers()
    {
        // Each side is paired with its own document version, so the two stamp numbers can differ
        // for the same stamps.
        TargetCharacteristicStampNumber = TargetCharacteristic != null ? GenerateStampNumber(TargetCharacteristic, _targetDocumentVersion): null;
        SourceCharacteristicStampNumber = SourceCharacteristic != null ? GenerateStampNumber(SourceCharacteristic, _sourceDocumentVersion): null;
    }

    private static string GenerateStampNumber(Characteristic characteristic, DocumentVersion documentVersion)
    {
        // Keeps the texts of stamps shown on the given version and joins them with " / ". For
        // example, stamps "A" and "B" give "A / B". If no stamp passes the filter, the
        // characteristic number is used, so number 7 gives "7".
        var result = characteristic.Stamps
                                    .Where(ShouldBeDisplayedOnDocumentVersion(documentVersion))
                                    .Select(s => s.Text)
                                    .ToArray();
        return result.Length == 0 ? characteristic.CharacteristicNumber.ToString() : string.Join(" / ", result);
    }

    private static Func<Stamp, bool> ShouldBeDisplayedOnDocumentVersion(DocumentVersion documentVersion)
    {
        // All returns true on an empty sequence, so a stamp with no referenced CAD stamps is shown
        // on every version; otherwise every reference must carry this version's id.
        return c => c.ReferencedCadStamps.All(r => r.VersionId == documentVersion?.Id);
    }

    private string MaskUndefined(string s)
    {
        // Null or empty values become the localized "PropertyUndefined" text, or "" if that lookup
        // returns null, so an empty side is still visible in "a -> b".
        return s.IsNullOrEmpty() ? Localization.GetLocalizedStringFromResource("CharacteristicDetails", "PropertyUndefined") ?? "" : s;
    }

    private string GetChangedProperty<T>(string name, T source, T target)
    {
        // Fallback overload for any other value type, producing "Label: source -> target" through
        // string.Format, where a null value prints as nothing. Calls with string, bool or
        // CharacteristicTypesEnum arguments bind to the specific overloads below, because an exact
        // non-generic match is preferred.
        return string.Format("{0}: {1} -> {2}", Localization.GetLocalizedStringFromResource("CharacteristicDetails", name), source, target);
    }

    private string GetChangedProperty(string name, string source, string target)
    {
        // Each side is masked separately, so changing from nothing to "5" reads "Label: <undefined
        // text> -> 5".
        return Localization.GetLocalizedStringFromResource("CharacteristicDetails", name) + ": " + MaskUndefined(source) + " -> " +
               MaskUndefined(target);
    }

    private string GetChangedProperty(string name, bool source, bool target)
    {
        // Booleans are shown with the localized Yes/No button captions from UIResources instead of
        // True/False.
        return Localization.GetLocalizedStringFromResource("CharacteristicDetails", name) + ": " + this.GetLocalized(source) + " -> " +
               this.GetLocalized(target);
    }

    private string GetChangedProperty(string name, CharacteristicTypesEnum source, CharacteristicTypesEnum target)
    {
        return Localization.GetLocalizedStringFromResource("CharacteristicDetails", name) + ": " + this.GetLocalized(source) +
               " -> " + this.GetLocalized(target);
    }

    private string GetLocalized(CharacteristicTypesEnum type)
    {
        // Only Variable and Attributive have captions; any other value renders as an empty string.
        switch (type)
        {
            case CharacteristicTypesEnum.Variable:
                return Localization.GetLocalizedStringFromResource("CharacteristicDetails", "TypeVariable");
            case CharacteristicTypesEnum.Attributive:
                return Localization.GetLocalizedStringFromResource("CharacteristicDetails", "TypeAttributive");
            default:
                return string.Empty;
        }
    }

    private string GetLocalized(bool value)
    {
        return Localization.GetLocalizedStringFromResource("UIResources", value ? "BtnYes" : "BtnNo");
    }

    /// <summary>
    /// Builds "Added: x, y; Removed: z" from tag names, with either half left out when it has
    /// nothing. If neither has anything, the result is an empty string. sourceTags is the source
    /// collection and targetTags the target.
    /// </summary>
    private string GetChangedProperties(ICollection<TaggedCharacteristic> sourceTags, ICollection<TaggedCharacteristic> targetTags)
    {
        // Builds "Added: x, y; Removed: z" from tag names using localized labels. Either half is
        // left out when it has no tags, and the result is empty when neither half has any.
        var added = Localization.GetLocalizedStringFromResource("UIResources", "TagAdded");
        var removed = Localization.GetLocalizedStringFromResource("UIResources", "TagRemoved");

        // ToList materializes both iterators once, so Any and Join below do not enumerate them
        // again and repeat the name lookups.
        var addedTags = this.GetAddedTags(sourceTags, targetTags).ToList();
        var removedTags = this.GetRemovedTags(sourceTags, targetTags).ToList();

        var addedString = addedTags.Any() ? added + ": " + string.Join(", ", addedTags) : null;
        var removedString = removedTags.Any() ? removed + ": " + string.Join(", ", removedTags) : null;


        // For example, added X, Y and removed Z give "Added: X, Y; Removed: Z"; with only Z
        // removed the result is "Removed: Z".
        if (addedTags.Any())
        {
            return !removedTags.Any() ? addedString : addedString + "; " + removedString;
        }

        return removedTags.Any() ? removedString : string.Empty;
    }

    private IEnumerable<string> GetAddedTags(ICollection<TaggedCharacteristic> sourceTags, ICollection<TaggedCharacteristic> targetTags)
    {
        // With no target tags nothing counts as added; with no source tags every target tag counts
        // as added.
        if (targetTags == null)
        {
            yield break;
        }

        if (sourceTags == null)
        {
            foreach (var c in targetTags)
            {
                yield return c.CharacteristicTag.GetLocalizedProperties().Name;
            }
        }
        else
        {
            // Except also drops duplicate tag ids within targetTags, so each added tag id is listed
            // at most once.
            foreach (var c in targetTags.Except(sourceTags, new TaggedCharacteristicByTagIdComparer()))
            {
                yield return c.CharacteristicTag.GetLocalizedProperties().Name;
            }
        }
    }

    /// <summary>
    /// Mirror of GetAddedTags: source tags whose tag id is absent from the target count as removed,
    /// and with no target collection every source tag counts as removed.
    /// </summary>
    private IEnumerable<string> GetRemovedTags(ICollection<TaggedCharacteristic> sourceTags, ICollection<TaggedCharacteristic> targetTags)
    {
        if (sourceTags == null)
        {
            yield break;
        }
        if (targetTags == null)
        {
            foreach (var c in sourceTags)
            {
                yield return c.CharacteristicTag.GetLocalizedProperties().Name;
            }
        }
        else
        {
            foreach (var c in sourceTags.Except(targetTags, new TaggedCharacteristicByTagIdComparer()))
            {
                yield return c.CharacteristicTag.GetLocalizedProperties().Name;
            }
        }
    }

    private IEnumerable<string> GetAllChanges()
    {
        // Each flag set in ChangedProperties adds at most one entry, in the fixed order below.
        // This method dereferences both sides, so it relies on both being present whenever the
        // state is Changed.
        var flags = ComparedCharacteristic.ChangedProperties;

        // A type change is reported on its own, and the type-specific fields are then skipped,
        // because a value comparison across types would not be meaningful.
        if (flags.HasFlag(ChangedPropertiesFlags.Type))
        {
            yield return GetChangedProperty("Type", SourceCharacteristic.CharacteristicType, TargetCharacteristic.CharacteristicType);
        }
        else
        {
            // Variable characteristics report their numeric and tolerance fields; every other type
            // falls to the else branch, which compares only Text.
            if (SourceCharacteristic.CharacteristicType == CharacteristicTypesEnum.Variable)
            {
                if (flags.HasFlag(ChangedPropertiesFlags.NominalValue))
                {
                    yield return GetChangedProperty("NominalValue", SourceCharacteristic.NominalValue, TargetCharacteristic.NominalValue);
                }
                if (flags.HasFlag(ChangedPropertiesFlags.UpperTolerance))
                {
                    yield return GetChangedProperty("UpperTolerance", SourceCharacteristic.UpperTolerance, TargetCharacteristic.UpperTolerance);
                }
                if (flags.HasFlag(ChangedPropertiesFlags.LowerTolerance))
                {
                    yield return GetChangedProperty("LowerTolerance", SourceCharacteristic.LowerTolerance, TargetCharacteristic.LowerTolerance);
                }
                if (flags.HasFlag(ChangedPropertiesFlags.MinMax))
                {
                    yield return GetChangedProperty("MinMax", SourceCharacteristic.MinMax, TargetCharacteristic.MinMax);
                }
                // Tolerance-table settings are reported only when neither tolerance is flagged.
                // Even then only the first flag found in the order UseToleranceTable, Fit,
                // ToleranceTableId, ToleranceTableColumn produces an entry.
                if(!flags.HasFlag(ChangedPropertiesFlags.UpperTolerance) && !flags.HasFlag(ChangedPropertiesFlags.LowerTolerance))
                {
                    if (flags.HasFlag(ChangedPropertiesFlags.UseToleranceTable))
                    {
                        yield return GetChangedProperty("UseToleranceTable", SourceCharacteristic.UseToleranceTable,
                                                        TargetCharacteristic.UseToleranceTable);
                    }
                    else if (flags.HasFlag(ChangedPropertiesFlags.Fit))
                    {
                        yield return GetChangedProperty("Fit", SourceCharacteristic.Fit, TargetCharacteristic.Fit);
                    }
                    else if (flags.HasFlag(ChangedPropertiesFlags.ToleranceTableId))
                    {
                        // Shows table names rather than ids. A missing id shows as two quote
                        // characters, while an id whose table GetTable cannot find gives a null
                        // name, which MaskUndefined turns into the undefined text.
                        yield return GetChangedProperty("ToleranceTable",
                            SourceCharacteristic.ToleranceTableId.HasValue
                                ? ToleranceTableService.GetTable(SourceCharacteristic.ToleranceTableId.Value)?.Name
                                : "\"\"",
                            TargetCharacteristic.ToleranceTableId.HasValue
                                ? ToleranceTableService.GetTable(TargetCharacteristic.ToleranceTableId.Value)?.Name
                                : "\"\"");
                    }
                    else if (flags.HasFlag(ChangedPropertiesFlags.ToleranceTableColumn))
                    {
                        yield return GetChangedProperty("ToleranceTableColumn", SourceCharacteristic.ToleranceTableColumn,
                                                        TargetCharacteristic.ToleranceTableColumn);
                    }
                }
            }
            else
            {
                if (flags.HasFlag(ChangedPropertiesFlags.Text))
                {
                    // Quoting means an empty text shows as "" rather than the undefined text,
                    // because the quoted string is never empty when it reaches MaskUndefined.
                    yield return GetChangedProperty("Text", "\"" + SourceCharacteristic.Text + "\"", "\"" + TargetCharacteristic.Text + "\"");
                }
            }
        }

        // These flags are checked whatever the type branch above did, so a type change can still
        // be followed by class, category, tag and other entries.
        if (flags.HasFlag(ChangedPropertiesFlags.Class))
        {
            yield return GetChangedProperty("Class", SourceCharacteristic.Class.GetLocalizedProperties().Name,
                                            TargetCharacteristic.Class.GetLocalizedProperties().Name);
        }
        if (flags.HasFlag(ChangedPropertiesFlags.Category))
        {
            yield return GetChangedProperty("Category", SourceCharacteristic.SpecialCategory.GetLocalizedProperties().Name,
                                            TargetCharacteristic.SpecialCategory.GetLocalizedProperties().Name);
        }
        if (flags.HasFlag(ChangedPropertiesFlags.Tag))
        {
            // The tag entry has no "Label:" prefix; GetChangedProperties supplies its own
            // Added/Removed labels.
            yield return GetChangedProperties(SourceCharacteristic.TaggedCharacteristics, TargetCharacteristic.TaggedCharacteristics);
        }
        if (flags.HasFlag(ChangedPropertiesFlags.Reference))
        {
            yield return GetChangedProperty("Reference", "\"" + SourceCharacteristic.Reference + "\"", "\"" + TargetCharacteristic.Reference + "\"");
        }
        if (flags.HasFlag(ChangedPropertiesFlags.ReferenceSystem))
        {
            yield return GetChangedProperty("ReferenceSystem", "\"" + SourceCharacteristic.ReferenceSystem + "\"",
                                            "\"" + TargetCharacteristic.ReferenceSystem + "\"");
        }
        if (flags.HasFlag(ChangedPropertiesFlags.Conditions))
        {
            yield return GetChangedProperty("Conditions", "\"" + SourceCharacteristic.ConditionsString + "\"",
                                            "\"" + TargetCharacteristic.ConditionsString + "\"");
        }
        if (flags.HasFlag(ChangedPropertiesFlags.Comment))
        {
            // GetLocalizedProperties may yield null, and a missing comment then shows as empty
            // quotes.
            yield return GetChangedProperty("Comment", "\"" + SourceCharacteristic.GetLocalizedProperties()?.Comment + "\"",
                                            "\"" + TargetCharacteristic.GetLocalizedProperties()?.Comment + "\"");
        }
        if (flags.HasFlag(ChangedPropertiesFlags.Count))
        {
            yield return GetChangedProperty("Count", SourceCharacteristic.Count, TargetCharacteristic.Count);
        }
    }

    private void UpdateChangedProperties()
    {
        // Entries are joined with "; ", the same separator used inside the tag entry, so a tag
        // entry's Added and Removed parts read like two separate entries.
        ChangedProperties = ChangeState == ChangeStateEnum.Changed ? string.Join("; ", GetAllChanges()) : string.Empty;
    }
}
