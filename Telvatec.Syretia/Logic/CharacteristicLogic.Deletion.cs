/*
 * Deletes characteristics from a document version and reads back the characteristics a version
 * still references. Delete checks its inputs and may ask the user to confirm. Then, in one
 * database function, it hands the matching characteristics to DeleteStampsInCad and
 * DeleteCharacteristicsInCad, removes their inspection plan links, detaches characteristics
 * sourced from them, renumbers the rest and saves once. After that it drops the used-number
 * entries and can publish deletion and renumbering events. Get loads characteristics with their
 * related data and keeps those linked to the version.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Ninject.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace Telvatec.Syretia.Logic
{
    public partial class CharacteristicLogic : ICharacteristicLogic, ISubscriber<DocumentVersionDeletedEvent>, ISubscriber<CharacteristicsAddedEvent>
    {
        /// <summary>
        /// Returns silently on a null or empty list, a null version or an empty version id. With
        /// publishEventsAndConfirm false there is no dialog and no deletion or sort-number event,
        /// but the progress events are still published.
        /// </summary>
        public void Delete(ICollection<Characteristic> characteristics, DocumentVersion documentVersion, bool publishEventsAndConfirm)
        {
            if (characteristics == null || !characteristics.Any())
            {
                return;
            }
            if (documentVersion == null)
            {
                return;
            }

            if (documentVersion.Id == Guid.Empty)
            {
                return;
            }
            // The dialog appears only when both the flag and the ConfirmCharacteristicDelete
            // setting are true. One characteristic gets the singular message; otherwise the count
            // goes into the multi message.
            if (publishEventsAndConfirm)
            {
                if (_settingsManager.Settings.ConfirmCharacteristicDelete)
                {
                    var resultDeleteDocumentVersion = _dialogService.ShowConfirmation(
                    characteristics.Count == 1 ? _localization.GetLocalizedStringFromResource("UIResources", "DeleteConfirmationMessageSingle") : _localization.GetLocalizedStringFromResource("UIResources", "DeleteConfirmationMessageMulti", characteristics.Count),
                    _localization.GetLocalizedStringFromResource("UIResources", "DeleteConfirmationTitle"),
                    MessageBoxButtonEnum.OkCancel,
                    MessageBoxImage.Question, yesButtonText: _localization.GetLocalizedStringFromResource("UIResources", "Delete"));

                    // Cancelling here leaves everything untouched, because nothing has been
                    // logged, published or changed yet.
                    if (resultDeleteDocumentVersion.Confirmed == false)
                    {
                        return;
                    }
                }
            }

            _logger.InfoFunction(characteristics.Select(c => (object)c.Id));

            _eventAggregator.PublishEvent(new ProgramProgressStartEvent("Progress_DeleteCharacteristics"));

            var cadCommands = _cadCommandsScoper.Get(documentVersion);

            // The ids are captured once and used both inside the database function and by
            // UsedNumbersRemoveCharEntries afterwards.
            List<Guid> CharIdsToDelete = characteristics.Select(currChar => currChar.Id).ToList();
            var returnValue = _databaseContextProxy.ExecuteDbFunc(context =>
            {
                // Loads every characteristic with its includes and then filters in memory to
                // non-deleted ones with any reference to this version. Unlike Get, this filter
                // does not check the reference's own Deleted flag.
                var charList = context.Characteristics.Include(x => x.CharacteristicInspectionPlanVersions)
                    .ThenInclude(x => x.InspectionPlanVersion).Include(x => x.ReferencedCadCharacteristics).ThenInclude(x => x.Version)
                    .Include(x => x.CharacteristicInspectionPlanVersions).Include(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps).ToArray().Where(x => !x.Deleted && x.ReferencedCadCharacteristics.Any(r => r.VersionId == documentVersion.Id)).ToArray();
                // Matching is by id, so the caller's instances need not be tracked by this
                // context. Ids with no match in charList are ignored.
                var charactForDelete = charList.Where(x => characteristics.Any(y => y.Id == x.Id)).ToArray();

                DeleteStampsInCad(charactForDelete, documentVersion, context, cadCommands);
                DeleteCharacteristicsInCad(charactForDelete, documentVersion, cadCommands);

                // Only links whose characteristic is flagged Deleted at this point are removed, so
                // this depends on the flag state left by the CAD steps above.
                var characteristicInspectionPlans = charactForDelete.SelectMany(c => c.CharacteristicInspectionPlanVersions)
                    .Where(x => x.Characteristic.Deleted).ToList();
                context.RemoveRange(characteristicInspectionPlans);

                // Scans all characteristics, not just this version's, for any whose source is one
                // of the deleted ids.
                foreach (var currChar in context.Characteristics.AsEnumerable().Where(x => CharIdsToDelete.Contains(x.SourceId.GetValueOrDefault(Guid.Empty))))
                {
                    currChar.Source = null;
                    currChar.SourceId = null;
                    // Clearing each bit with &= ~ leaves any other source flags intact.
                    currChar.SourceType &= ~CharacteristicSourceTypeFlag.statistically;
                    currChar.SourceType &= ~CharacteristicSourceTypeFlag.normal;
                }

                // Survivors are renumbered from 1 in SortNumberAsDecimal order. For example, if
                // sort numbers "1","3","4" remain, they become "1","2","3", and only the last two
                // are changed and returned.
                var characteristicsToUpdate = charList.Where(c => !c.Deleted).OrderBy(c => c.SortNumberAsDecimal).ToList();
                var charsToUpdateTransferModel = new List<Characteristic>();
                var sortNumberCounter = 1;
                foreach (var currentChar in characteristicsToUpdate)
                {
                    var newSortNumber = sortNumberCounter.ToString();
                    if (currentChar.SortNumber != newSortNumber)
                    {
                        currentChar.SortNumber = newSortNumber;
                        charsToUpdateTransferModel.Add(currentChar);
                    }
                    sortNumberCounter++;
                }

                // A single SaveChanges commits the link removals, the source detaching and the
                // renumbering together.
                context.SaveChanges();
                return charsToUpdateTransferModel;
            });
            UsedNumbersRemoveCharEntries(CharIdsToDelete);
            _eventAggregator.PublishEvent(new ProgramProgressFinishedEvent(""));

            if (publishEventsAndConfirm)
            {
                _eventAggregator.PublishEvent(new CharacteristicDeletedEvent(characteristics, documentVersion));
                // returnValue holds only the characteristics whose sort number changed.
                _eventAggregator.PublishEvent(new CharacteristicSortNumberUpdatedEvent(returnValue, PresentationMode.TopVisible));
            }
        }

        public List<Characteristic> Get(DocumentVersion documentVersion)
        {
            _logger.Trace("Get");


            // Returns null, not an empty list, for a missing version or an empty id.
            if (documentVersion == null || documentVersion.Id == Guid.Empty)
            {
                return null;
            }

            return _databaseContextProxy.ExecuteDbFunc(context =>
            {
                // The in-memory filter keeps non-deleted characteristics that have a non-deleted
                // reference to the version.
                return context.Characteristics.Include(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps).Include(x => x.LocalizedProperties)
                .Include(x => x.TaggedCharacteristics).ThenInclude(t => t.CharacteristicTag).Include(x => x.SpecialCategory)
                .Include(x => x.Class).ThenInclude(x => x.LocalizedProperties)
                .Include(x => x.ReferencedCadCharacteristics).ThenInclude(r => r.Version).ToList().Where(x => !x.Deleted && x.ReferencedCadCharacteristics.Any(y => y.VersionId == documentVersion.Id && !y.Deleted)).ToList();

            });
        }
    }
}
