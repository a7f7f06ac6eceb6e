/*
 * Loads, finds, renames and deletes stamps for a CAD document version. Each database access runs
 * through the context proxy as its own function or operation, while drawing changes go through a
 * per-version command object from the scoper. Delete removes the version's stamp references from
 * the database first, then erases their handles in the drawing. When the characteristic has no
 * stamps left, it also erases the characteristic's drawing entities, marks it deleted with no
 * number, and publishes a removal event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
    public class StampLogic : IStampLogic
    {
        private readonly ICadCommandsScoper _cadCommandsScoper;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogging _logger;

        public StampLogic(ILogging logger, IEventAggregator eventAggregator, ICadCommandsScoper cadCommandsScoper, DatabaseContextProxy databaseContextProxy)
        {
            // Null dependencies fail at construction rather than on first use.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
        }

        public void Delete(Stamp stamp, DocumentVersion documentVersion)
        {
            _logger.Trace(@"{0}(stamp: {1}, documentVersion: {2})", nameof(Delete), stamp?.Text, documentVersion?.Title);

            if (stamp == null)
            {
                throw new ArgumentNullException(nameof(stamp));
            }

            if (documentVersion == null)
            {
                throw new ArgumentNullException(nameof(documentVersion));
            }

            // The queries below filter by this Id, so an empty Id is rejected up front.
            if (documentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException(@"documentVersions Id must not be null or empty", nameof(documentVersion));
            }

            var cadCommands = _cadCommandsScoper.Get(documentVersion);

            // The stamp is reloaded with its references and its characteristic's stamps; if no
            // stored stamp has this Id, the method does nothing and raises no error.
            var stampFromDatabase = _databaseContextProxy.ExecuteDbFunc(context =>
                context.Stamps
                    .Include(s => s.ReferencedCadStamps)
                    .Include(s => s.Characteristic)
                    .ThenInclude(c => c.Stamps)
                    .FirstOrDefault(s => s.Id == stamp.Id));

            if (stampFromDatabase != null)
            {
                // Only this version's references are removed: a stamp referenced in versions A and
                // B, deleted from A, keeps its reference in B.
                var referencedCadStamps = stampFromDatabase.ReferencedCadStamps
                    .Where(r => r.VersionId == documentVersion.Id)
                    .ToList();

                // Handles are copied out before the references are removed, so the drawing can
                // still be updated after the save.
                var handles = referencedCadStamps
                    .Select(r => r.Handle)
                    .ToList();

                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    context.RemoveRange(referencedCadStamps);
                    context.SaveChanges();
                });

                cadCommands.DeleteCharacteristicStamps(handles);

                // This works on the caller's stamp, not the reloaded one, so its Characteristic
                // must be loaded; the count check below uses the caller's in-memory collection.
                stamp.Characteristic.Stamps.Remove(stamp);

                if (stamp.Characteristic.Stamps.Count == 0)
                {
                    // The characteristic's drawing entities in this version are erased only once
                    // its last stamp is gone.
                    var characteristicHandles = _databaseContextProxy.ExecuteDbFunc(context =>
                        context.ReferencedCadCharacteristics
                            .Where(r => r.CharacteristicId == stamp.CharacteristicId
                                        && r.VersionId == documentVersion.Id)
                            .Select(r => r.Handle)
                            .ToList());

                    cadCommands.DeleteCharacteristics(characteristicHandles);

                    // These changes are made in memory only; no save follows here.
                    stamp.Characteristic.Deleted = true;
                    stamp.Characteristic.CharacteristicNumber = null;

                    var stampRemovedEvent = new StampRemovedEvent(stamp);
                    _eventAggregator.PublishEvent(stampRemovedEvent);
                }
            }
        }

        public void UpdateText(Stamp stamp)
        {
            _logger.Trace(@"{0}: {1} -> {2}", nameof(UpdateText), stamp?.Id, stamp?.Text);

            // Unlike Delete, a null stamp is ignored instead of throwing.
            if (stamp == null)
            {
                return;
            }

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                // If no stored stamp has this Id, nothing is changed or saved.
                var s = context.Stamps.FirstOrDefault(x => x.Id.Equals(stamp.Id));
                if (s != null)
                {
                    s.Text = stamp.Text;
                    context.SaveChanges();
                }
            });
        }

        public ICollection<Stamp> Get(DocumentVersion documentVersion)
        {
            _logger.Trace(nameof(Get) + @"({0})", documentVersion?.Title);

            if (documentVersion == null)
            {
                throw new ArgumentNullException(nameof(documentVersion));
            }

            if (documentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException(@"documentVersions Id must not be null or empty", nameof(documentVersion));
            }

            // Returns one stamp per reference in this version, so a stamp referenced twice appears
            // twice; the list is empty when there are none.
            return _databaseContextProxy.ExecuteDbFunc(context => context.ReferencedCadStamps
                .Include(r => r.Stamp)
                .Where(r => r.VersionId == documentVersion.Id)
                .Select(r => r.Stamp)
                .ToList());
        }

        public Stamp Find(Guid stampGuid)
        {
            // Returns null when no stamp matches; each reference comes with its version loaded.
            return _databaseContextProxy.ExecuteDbFunc(context =>
                context.Stamps
                    .Include(s => s.ReferencedCadStamps)
                    .ThenInclude(r => r.Version)
                    .FirstOrDefault(s => s.Id.Equals(stampGuid)));
        }
    }
}
