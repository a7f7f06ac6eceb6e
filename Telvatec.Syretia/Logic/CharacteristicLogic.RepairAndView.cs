/*
 * Repairs the source and compare-source links of characteristics and their stamps, and sets or
 * resets the CAD view of selected stamps. RepairCharSource collects a project's characteristics as
 * (plan version id, document version id, characteristic) tuples. It clears compare ids on sourced
 * characteristics and re-points their direct descendants. It then re-resolves each SourceId
 * through FindInheritedSource or FindNewSource and passes every touched characteristic to
 * PutModifiedIdsToDB. RepairAdjustStampCompareSourceToChar works on its own, inside a single
 * database operation. DefineView and ResetView share the same guards and event publishing, and
 * differ only in the CAD command they send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Microsoft.EntityFrameworkCore;
using Environment = System.Environment;
using HasUnsavedChangesEvent = Telvatec.Syretia.Data.DatabaseContext.Contract.HasUnsavedChangesEvent;

namespace Telvatec.Syretia.Logic;

public partial class CharacteristicLogic : ICharacteristicLogic, ISubscriber<CharacteristicsAddedEvent>,
    ISubscriber<DocumentVersionDeletedEvent>
{
    /// <summary>
    /// Follows the target's DirectCompareSourceId chain upward to find the last Source met on it.
    /// It then collects every characteristic that hangs below that source through
    /// DirectCompareSourceId, skipping the target itself. Returns null when no Source was found
    /// along the chain.
    /// </summary>
    private List<Characteristic> FindInheritedSource(
        List<Tuple<Guid, Guid, Characteristic>> globalAllCharacteristics,
        Guid docverId, Characteristic target)
    {
        Characteristic inheritedSource = null;
        Characteristic? currChar = target;
        List<Characteristic> traversedChars = new();
        // A null or empty DirectCompareSourceId ends the chain. The target's own Source is never
        // read here, only the Sources of the characteristics it points to.
        while (currChar.DirectCompareSourceId != null &&
               currChar.DirectCompareSourceId != Guid.Empty)
        {
            // The lookup matches on the first tuple item, not on the characteristic id.
            var nextChar =
                globalAllCharacteristics.Find(x => x.Item1 == currChar.DirectCompareSourceId)
                    ?.Item3;

            // Stops at a missing link, at an already visited characteristic (which prevents
            // endless cycles), or at a link without a Source. In each case inheritedSource keeps
            // the value from the previous step.
            if (nextChar == null || traversedChars.Contains(nextChar) || nextChar.Source == null)
            {
                break;
            }

            inheritedSource = nextChar.Source;
            currChar = nextChar;
            traversedChars.Add(currChar);
        }

        if (inheritedSource != null)
        {
            // Breadth-first walk. The list grows while it is read, so the loop reaches every
            // level. For example, S has children X and Y, and Y has child Z: descendents becomes
            // S, X, Y, Z. The target is filtered out, so its own subtree is never added.
            List<Guid> descendents = new() { inheritedSource.Id };
            for (int i = 0; i < descendents.Count; i++)
            {
                var currSource = descendents[i];
                List<Guid> cds = globalAllCharacteristics
                    .FindAll(x => x.Item3.DirectCompareSourceId == currSource)
                    .Select(x => x.Item3.Id)
                    .ToList()
                    .FindAll(x => !x.Equals(target.Id));
                descendents.AddRange(cds);
            }

            // The result holds the source itself plus all found descendants, as long as each
            // appears in the tuple list.
            return globalAllCharacteristics.FindAll(x => descendents.Contains(x.Item3.Id))
                .Select(x => x.Item3).ToList();
        }

        return null;
    }

    /// <summary>
    /// Searches downward from the target's SourceId for a non-deleted characteristic that lives in
    /// docverId. It follows both CompareSourceId and DirectCompareSourceId links, one level at a
    /// time.
    /// </summary>
    private Characteristic FindNewSource(List<Tuple<Guid, Guid, Characteristic>> globalAllCharacteristics, Guid docverId,
        Characteristic target)
    {
        if (!target.SourceId.HasValue)
        {
            return null;
        }

        // The first level is made of characteristics whose CompareSourceId or
        // DirectCompareSourceId equals the target's SourceId. Deleted ones are ignored on every
        // level.
        var compareSourceMatches =
            globalAllCharacteristics.FindAll(x => !x.Item3.Deleted && (
                x.Item3.CompareSourceId == target.SourceId
                ||
                (x.Item3.DirectCompareSourceId == target.SourceId ||
                 (x.Item3.DirectCompareSourceId == null && target.SourceId == null)
                )
            ));

        var toSearchIds = new List<Guid> { target.SourceId.GetValueOrDefault(Guid.Empty) };
        //O(n²) über die globalAllCharacteristics..
        int fallBackLimit = 0;
        // The counter caps the walk at 200 levels, so cyclic links cannot loop forever. An empty
        // level ends the search with null.
        while (compareSourceMatches.Count != 0 && fallBackLimit < 200)
        {
            fallBackLimit++;
            // Trace: the target in D2 has SourceId A. B in D1 has CompareSourceId A, so it forms
            // level one, but it is not in D2. C in D2 has DirectCompareSourceId B, so it is found
            // on level two and returned.
            int searchVersIndex = compareSourceMatches.FindIndex(x => x.Item2 == docverId);
            if (searchVersIndex != -1)
            {
                return compareSourceMatches[searchVersIndex].Item3;
            }

            // Only the ids of the current level seed the next query, so each pass moves exactly
            // one link further down.
            toSearchIds = compareSourceMatches.Select(x => x.Item3.Id).ToList();
            compareSourceMatches = globalAllCharacteristics.FindAll(x =>
                !x.Item3.Deleted && (toSearchIds.Contains(x.Item3.CompareSourceId.GetValueOrDefault(Guid.Empty))
                                     || toSearchIds.Contains(x.Item3.DirectCompareSourceId
                                         .GetValueOrDefault(Guid.Empty))));
        }

        return null;
    }

    /// <summary>
    /// Makes each stamp's CompareSourceId agree with the compare source of its characteristic. It
    /// saves only when at least one stamp changed. Any exception is logged and swallowed, so
    /// callers never see a failure.
    /// </summary>
    public void RepairAdjustStampCompareSourceToChar()
    {
        _databaseContextProxy.ExecuteDbOperation(context =>
        {
            try
            {
                // Only non-deleted characteristics can serve as match targets. Their stamps are
                // loaded so the first one can be read below.
                var chars = context.Characteristics.Include(c => c.Stamps).Where(c => c.Deleted == false).ToList();
                var allStamps = context.Stamps.Include(s => s.Characteristic);
                var changedStamps = new List<Stamp>();
                foreach (var stamp in allStamps)
                {
                    // The characteristic has a compare source. The stamp takes the valid
                    // compare-source id of the first stamp of that compare-source characteristic.
                    var charCSId = stamp.Characteristic.CompareSourceId;
                    if (charCSId != null && charCSId != Guid.Empty)
                    {
                        var matchChar = chars.Find(c => c.Id == charCSId);
                        // A compare source that is deleted or absent leaves the stamp unchanged.
                        if (matchChar == null)
                        {
                            continue;
                        }

                        var validStampToChar = matchChar.Stamps.FirstOrDefault();
                        if (validStampToChar.GetValidOrDefaultCompareSourceId() ==
                            stamp.CompareSourceId)
                        {
                            continue;
                        }

                        stamp.CompareSourceId = validStampToChar.GetValidOrDefaultCompareSourceId();
                        changedStamps.Add(stamp);
                        continue;
                    }
                    // The characteristic has no compare source, so any compare-source id left on
                    // the stamp is reset to Guid.Empty.
                    if (stamp.CompareSourceId != null && stamp.CompareSourceId != Guid.Empty)
                    {
                        stamp.CompareSourceId = Guid.Empty;
                        changedStamps.Add(stamp);
                    }
                }

                if (changedStamps.Any())
                {
                    _logger.Warn($"Fixed {changedStamps.Count} Stamp ComparesourceIds");
                    context.SaveChanges();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Something went wrong on fixing Stamps comparesourceId..");
            }
        });
    }

    /// <summary>
    /// Rebuilds SourceId, CompareSourceId and DirectCompareSourceId for all characteristics of the
    /// given project, then writes the changed ones back in a single call at the end.
    /// </summary>
    public void RepairCharSource(Project actProject)
    {
        List<Tuple<Guid, Guid, Characteristic>> allProjectChars = new();
        foreach (var ipv in actProject.InspectionPlanVersions)
        {
            foreach (var docVer in ipv.DocumentVersions)
            {
                // Skips null document versions and those without an id, since they cannot be
                // matched against ReferencedCadCharacteristics.
                if (docVer == null || docVer.Id == Guid.Empty)
                {
                    continue;
                }

                // Each query loads the characteristics referenced by one document version, with
                // their stamps and source, ordered by CharacteristicNumber. A characteristic
                // referenced by several versions therefore yields one tuple per version.
                var resultDocVers = _databaseContextProxy.ExecuteDbFunc(context => context.Characteristics
                    .Include(x => x.Stamps)
                    .Include(x => x.Source)
                    .Where(x => x.ReferencedCadCharacteristics.Any(r => r.VersionId == docVer.Id))
                    .OrderBy(x => x.CharacteristicNumber)
                    .ToList());

                foreach (var dbChar in resultDocVers)
                {
                    allProjectChars.Add(Tuple.Create(ipv.Id, docVer.Id, dbChar));
                }
            }
        }

        // A set, so a characteristic touched by several of the steps below is collected only once.
        HashSet<Characteristic> changeInDb = new();
        foreach (var tuple in allProjectChars)
        {
            (Guid _, Guid _, Characteristic currChar) = tuple;

            // First pass. It applies only to characteristics that have a real source, are not
            // flagged Optional, and still carry a compare or direct-compare id.
            if (currChar.SourceId != null
                && currChar.SourceId != Guid.Empty
                && !currChar.SourceType.HasFlag(CharacteristicSourceTypeFlag.Optional)
                && (currChar.CompareSourceId != null &&
                    currChar.CompareSourceId != Guid.Empty
                    ||
                    (currChar.DirectCompareSourceId != null &&
                     currChar.DirectCompareSourceId != Guid.Empty)
                )
               )
            {
                //Lösche alle kaputten Ids
                currChar.CompareSourceId = Guid.Empty;
                currChar.DirectCompareSourceId = Guid.Empty;
                changeInDb.Add(currChar);

                // Breadth-first over DirectCompareSourceId, capped at 200 levels. Every descendant
                // at any depth gets this characteristic as its CompareSourceId, while its
                // DirectCompareSourceId stays unchanged.
                List<Guid> currParent = new() { currChar.Id };

                //Updated alle Hängenden darunteren direktCompareIds auf den Sourceknoten
                //Fallback loop, normaly the stamp is in the latest charsVersion
                for (int j = 0; j < 200; j++)
                {
                    var foundChild =
                        allProjectChars.FindAll(x => currParent.Contains(x.Item3.DirectCompareSourceId ?? Guid.Empty))
                            .Select(x => x.Item3).ToList();
                    foreach (var child in foundChild)
                    {
                        child.CompareSourceId = currChar.Id;
                        changeInDb.Add(child);
                    }

                    currParent = foundChild.Select(x => x.Id).ToList();
                    //Beende, wenn das child leer ist
                    if (currParent.Count == 0)
                    {
                        break;
                    }
                }
            }
        }

        // Second pass. It re-resolves SourceId, which relies on the compare ids already rewritten
        // by the first pass.
        foreach (var tuple in allProjectChars)
        {
            (Guid _, Guid currDocVerId, Characteristic currChar) = tuple;
            // A characteristic without a source cannot be a duplicate, so both duplicate flags are
            // removed. It is recorded only if a flag was actually set.
            if ((currChar.SourceId == null || currChar.SourceId == Guid.Empty))
            {
                var cc = false;
                if (currChar.SourceType.HasFlag(CharacteristicSourceTypeFlag.DocumentVersionDuplicate))
                {
                    currChar.SourceType &= ~CharacteristicSourceTypeFlag.DocumentVersionDuplicate;
                    cc = true;
                }

                if ((currChar.SourceType & CharacteristicSourceTypeFlag.PartProgramDuplicate) ==
                    CharacteristicSourceTypeFlag.PartProgramDuplicate)
                {
                    currChar.SourceType &= ~CharacteristicSourceTypeFlag.PartProgramDuplicate;
                    cc = true;
                }

                if (cc)
                {
                    changeInDb.Add(currChar);
                }
                continue;
            }

            //DocSourceId
            var CSIndex = allProjectChars.FindIndex(
                x => x.Item3.Id == currChar.SourceId && x.Item2 == currDocVerId);

            // The current source lies in the same document version. The source is replaced only
            // when the inherited candidates exist and do not already contain it.
            if (CSIndex != -1)
            {
                var searchChar = FindInheritedSource(allProjectChars, currDocVerId, currChar);
                if (searchChar.NotNullAny())
                {
                    Characteristic oldSource = allProjectChars[CSIndex].Item3;
                    if (!searchChar.Contains(oldSource))
                    {
                        var currNumber = currChar.CharacteristicNumber;
                        // Prefers the candidate with the same number. For example, with candidates
                        // numbered 3 and 5 and a current number of 5, the 5 is chosen. Otherwise
                        // the first candidate is used.
                        var nn = searchChar.Find(x => x.CharacteristicNumber == currNumber);
                        if (nn != null)
                        {
                            currChar.Source = nn;
                            currChar.SourceId = nn.Id;
                            changeInDb.Add(currChar);
                        }
                        else
                        {
                            currChar.Source = searchChar[0];
                            currChar.SourceId = searchChar[0].Id;
                            changeInDb.Add(currChar);
                        }
                    }
                }
            }
            else
            {
                // The source is not in this document version, so a linked characteristic inside it
                // is looked for downward.
                var searchChar = FindNewSource(allProjectChars, currDocVerId, currChar);
                if (searchChar != null)
                {
                    currChar.SourceId = searchChar.Id;
                    currChar.Source = searchChar;
                    changeInDb.Add(currChar);
                }
                else
                {
                    // No replacement was found. The source link is cut and both duplicate flags
                    // are cleared, which matches the no-source rule above.
                    currChar.Source = null;
                    currChar.SourceId = null;
                    currChar.SourceType &= ~CharacteristicSourceTypeFlag.DocumentVersionDuplicate;
                    currChar.SourceType &= ~CharacteristicSourceTypeFlag.PartProgramDuplicate;
                    changeInDb.Add(currChar);
                }
            }
        }

        PutModifiedIdsToDB(changeInDb.ToList());
    }


    /// <summary>
    /// Sends a set-view command for the first stamp of each non-null selected characteristic in the
    /// given document version. Characteristics without a stamp are skipped silently.
    /// </summary>
    public void DefineView(ICollection<Characteristic> selectedCharacteristics, DocumentVersion documentVersion,
        bool publishEvents)
    {
        _logger.Trace(nameof(DefineView));
        // Empty selections and unsaved document versions (empty id) return before any CAD command
        // is resolved.
        if (selectedCharacteristics.IsNullOrEmpty())
        {
            return;
        }

        if (documentVersion == null || documentVersion.Id == Guid.Empty)
        {
            return;
        }

        // Commands are resolved per document version, so they target that version's CAD session.
        var cadCommands = _cadCommandsScoper.Get(documentVersion);
        foreach (var characteristic in selectedCharacteristics.WhereNotNull())
        {
            var stamp = GetStamps(characteristic, documentVersion)?.FirstOrDefault();
            if (stamp is not null)
            {
                // The stamp is addressed by the key "Guid" and its id as a string.
                cadCommands.CharacteristicStampSetView("Guid", stamp.Id.ToString());
            }
        }

        // Both events are raised for the whole selection, even if no stamp was found.
        if (publishEvents)
        {
            _eventAggregator.PublishEvent(new CharacteristicsUpdatedEvent(selectedCharacteristics));
            _eventAggregator.PublishEvent(new HasUnsavedChangesEvent());
        }
    }

    /// <summary>
    /// Mirror of DefineView. It sends the reset-view command for the same stamps, under the same
    /// guards and with the same event publishing.
    /// </summary>
    public void ResetView(ICollection<Characteristic> selectedCharacteristics, DocumentVersion documentVersion,
        bool publishEvents)
    {
        _logger.Trace(nameof(ResetView));
        if (selectedCharacteristics.IsNullOrEmpty())
        {
            return;
        }

        if (documentVersion == null || documentVersion.Id == Guid.Empty)
        {
            return;
        }

        var cadCommands = _cadCommandsScoper.Get(documentVersion);
        foreach (var characteristic in selectedCharacteristics.WhereNotNull())
        {
            var stamp = GetStamps(characteristic, documentVersion)?.FirstOrDefault();
            if (stamp is not null)
            {
                cadCommands.CharacteristicStampResetView("Guid", stamp.Id.ToString());
            }
        }

        if (publishEvents)
        {
            _eventAggregator.PublishEvent(new CharacteristicsUpdatedEvent(selectedCharacteristics));
            _eventAggregator.PublishEvent(new HasUnsavedChangesEvent());
        }
    }
}
