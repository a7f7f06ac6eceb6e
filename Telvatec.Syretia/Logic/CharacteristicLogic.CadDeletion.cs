/*
 * Flags the CAD characteristics and stamps tied to one document version as deleted and asks the
 * CAD side to remove them. DeleteCharacteristicsInCad marks the version's references, sends their
 * handles to cadCommands, then retires characteristics that have no live reference left.
 * DeleteStampsInCad hides the version's stamps, detaches their references and removes them from
 * the context, drops stamps left with no reference, and finally deletes them in CAD.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Telvatec.Syretia.Logic
{
    public partial class CharacteristicLogic : ICharacteristicLogic, ISubscriber<DocumentVersionDeletedEvent>, ISubscriber<CharacteristicsAddedEvent>
    {
        #region Private methods

        [SuppressMessage("Performance", "CA1851:Possible multiple enumerations of 'IEnumerable' collection", Justification = "Bei diesem Lambda ist eine Iteration durch die Collection unkritisch, es wirken keine Deferred Operatoren die unnötige Auswertungen des Query anstoßen.")]
        private static void DeleteCharacteristicsInCad(ICollection<Characteristic> characteristics, DocumentVersion documentVersion, ICadCommands cadCommands)
        {
            var handles = new Collection<string>();
            // Only references of this version are touched; those of other versions stay live and
            // keep their characteristic alive.
            foreach (var referencedCadCharacteristic in characteristics
                .SelectMany(c => c.ReferencedCadCharacteristics)
                .Where(x => x.VersionId == documentVersion.Id)
                .ToList())
            {
                referencedCadCharacteristic.Deleted = true;
                handles.Add(referencedCadCharacteristic.Handle);
            }

            cadCommands.DeleteCharacteristics(handles);

            foreach (var characteristic in characteristics)
            {
                // All is true on an empty collection, so a characteristic without any reference is
                // deleted as well; one with a live reference in another version survives.
                if (characteristic.ReferencedCadCharacteristics.All(r => r.Deleted))
                {
                    // The number is cleared together with the deleted flag.
                    characteristic.CharacteristicNumber = null;
                    characteristic.Deleted = true;
                }
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Es ist in diesem Fall akzeptabel alle Exceptions abfangen zu dürfen.")]
        private static void DeleteStampsInCad(
            ICollection<Characteristic> characteristics,
            DocumentVersion documentVersion,
            DatabaseContext context,
            ICadCommands cadCommands)
        {
            var handles = new Collection<string>();
            var stampsToDelete = new Collection<Stamp>();

            // ToList fixes the set before the loop, which removes items from each stamp's
            // ReferencedCadStamps; enumerating the live collections meanwhile would fail.
            var stampsInCad = characteristics
                .SelectMany(c => c.Stamps)
                .SelectMany(s => s.ReferencedCadStamps)
                .Where(x => x.VersionId == documentVersion.Id)
                .ToList();

            var handlesInCad = stampsInCad.Select(r => r.Handle).ToList();

            cadCommands.SetStampsVisibility(handlesInCad, false, false);

            foreach (var cadRef in stampsInCad)
            {
                handles.Add(cadRef.Handle);
                // Removing from the navigation collection first lets the Any check below see
                // whether this was the stamp's last reference.
                cadRef.Stamp.ReferencedCadStamps.Remove(cadRef);

                context.Remove(cadRef);

                if (!cadRef.Stamp.ReferencedCadStamps.Any())
                {
                    stampsToDelete.Add(cadRef.Stamp);
                }
            }

            foreach (var stampToDelete in stampsToDelete.WhereNotNull())
            {
                // The stamp is detached from its characteristic before being removed from the
                // context.
                stampToDelete.Characteristic.Stamps.Remove(stampToDelete);
                context.RemoveRange(stampToDelete);
            }

            cadCommands.DeleteCharacteristicStamps(handles);
        }
        #endregion
    }
}
