/*
 * Duplicates characteristics inside one document version and gives each copy its own CAD
 * characteristic and stamp. Duplicate loads the version's ordered characteristic list, builds each
 * copy with new ids, numbers it according to the DuplicateMethod, and then calls
 * GenStampAndFillTargetCharacteristic. That call reads the source's CAD objects through the
 * document's CAD commands, creates clones and attaches the new references to the copy. Afterwards
 * the copies are stored through UpdateCharacteristicClientIds, sort numbers are rewritten from the
 * list order, the rows are read back through GetReadonly and published in a
 * CharacteristicsAddedEvent. The remaining helpers rewrite stamp text or copy properties from one
 * characteristic to another.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.Events;

using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    ///     This is the main class for handling charactistics, do all operations on characteristics via this class.
    /// </summary>
    public partial class CharacteristicLogic : ICharacteristicLogic,
                                               ISubscriber<DocumentVersionDeletedEvent>,
                                               ISubscriber<CharacteristicsAddedEvent>
    {
        /// <summary>
        ///     gets read only reference: all data that is linked to the Catalog plan gets loaded. Restriction for new
        ///     charactistics which are not saved yet and don't have an ID
        /// </summary>
        public List<Characteristic> GetReadonly(ICollection<Characteristic> characteristics)
        {
            _logger.Trace();

            // Every characteristic with its related data is loaded into memory first, and only
            // then filtered. A row is kept only if it is not deleted and its Id matches one in the
            // argument, so unsaved characteristics whose Id is not in the table are left out.
            // AsNoTracking means later edits to the result are not tracked by this context.
            return _databaseContextProxy.ExecuteDbFunc(
                context => context.Characteristics.AsNoTracking()
                                  .Include(x => x.ReferencedCadCharacteristics)
                                  .Include(x => x.LocalizedProperties)
                                  .Include(x => x.TaggedCharacteristics)
                                  .ThenInclude(t => t.CharacteristicTag)
                                  .Include(x => x.SpecialCategory)
                                  .ThenInclude(x => x.LocalizedProperties)
                                  .Include(x => x.Stamps)
                                  .ThenInclude(x => x.ReferencedCadStamps)
                                  .Include(x => x.Class)
                                  .ThenInclude(x => x.LocalizedProperties)
                                  .ToList()
                                  .Where(x => !x.Deleted && characteristics.Any(c => c.Id == x.Id))
                                  .ToList());
        }

        /// <summary>
        ///     Replaces the text of all stamps of a characteristic with the values defined in characteristic
        /// </summary>
        public void ReplaceStampText(Characteristic characteristic)
        {
            _logger.Trace();

            // A null characteristic, a null Stamps collection or an empty one returns at once and
            // changes nothing.
            if ((characteristic?.Stamps == null) || !characteristic.Stamps.Any())
            {
                return;
            }

            foreach (var stamp in characteristic.Stamps.WhereNotNull())
            {
                // The full stamp number is padded to the configured minimum digit count; a null
                // result becomes an empty text.
                stamp.Text = characteristic.StampNumberFull(_settingsManager.Settings.MinimumStampNumberDigits.Value) ??
                             "";
            }
        }


        /// <summary>
        /// Each copy is numbered according to method before its CAD objects are cloned, so the
        /// stamp text already carries the new number. All copies are stored together after the
        /// loop.
        /// </summary>
        public void Duplicate(ICollection<Characteristic> characteristics, DocumentVersion documentVersion, DuplicateMethod method)
        {
            _logger.InfoFunction(characteristics.Select(c => (object)c.Id));
            
            // This ordered list later drives UpdateSortNumbersInDatabase. Duplicates are inserted
            // into it so their sort position is decided by where they land in it.
            var databaseCharacteristics = _databaseContextProxy.ExecuteDbFunc(context =>
                                                                                  context.GetDocumentCharacteristics(documentVersion.Id)
                                                                                      .Include(cic => cic.Class)
                                                                                      .ToList());

            var newCharacteristics = new List<Characteristic>();

            foreach (var characteristic in characteristics)
            {
                var duplicateCharacteristic = new Characteristic();

                // Tags and localized properties are rebuilt below as new objects with empty keys.
                // This keeps the copy from sharing child rows with the original; each child is
                // linked to the copy only through the collection it is added to.
                Characteristic.CopyContent(characteristic, duplicateCharacteristic);

                //tags
                duplicateCharacteristic.TaggedCharacteristics = new List<TaggedCharacteristic>();

                if (characteristic.TaggedCharacteristics != null)
                {
                    foreach (var characteristicTaggedCharacteristic in characteristic.TaggedCharacteristics)
                    {
                        var duplicateCharTag = new TaggedCharacteristic();
                        duplicateCharTag.CharacteristicTagId = characteristicTaggedCharacteristic.CharacteristicTagId;
                        duplicateCharTag.CharacteristicId = Guid.Empty;
                        duplicateCharacteristic.TaggedCharacteristics.Add(duplicateCharTag);
                    }
                }

                //local props
                duplicateCharacteristic.LocalizedProperties = new List<LocalizedCharacteristic>();

                if (characteristic.LocalizedProperties != null)
                {
                    foreach (var localizedCharacteristic in characteristic.LocalizedProperties)
                    {
                        var duplicateLocalizedCharacteristic = new LocalizedCharacteristic();
                        duplicateLocalizedCharacteristic.Label = localizedCharacteristic.Label;
                        duplicateLocalizedCharacteristic.Comment = localizedCharacteristic.Comment;
                        duplicateLocalizedCharacteristic.LanguageCode = localizedCharacteristic.LanguageCode;
                        duplicateLocalizedCharacteristic.Id = Guid.Empty;
                        duplicateLocalizedCharacteristic.CharacteristicId = Guid.Empty;
                        duplicateCharacteristic.LocalizedProperties.Add(duplicateLocalizedCharacteristic);
                    }
                }

                //new id
                duplicateCharacteristic.Id = Guid.NewGuid();

                // Compare links are cleared and only the Copy bit is removed. For example,
                // SourceType Copy|Clone becomes Clone.
                duplicateCharacteristic.CompareSourceId = null;
                duplicateCharacteristic.DirectCompareSourceId = null;
                duplicateCharacteristic.SourceType &= ~CharacteristicSourceTypeFlag.Copy;

                switch (method)
                {
                    case DuplicateMethod.SourceDuplicate:
                        // ".1" is only the starting postfix handed to the reservation; the
                        // reserved unique postfix replaces it. A single-element list is passed, so
                        // index 0 is the copy's entry.
                        duplicateCharacteristic.Postfix = ".1";
                        var usedNumbers = UsedNumbersReserveNextFreePostFix(documentVersion.Id, documentVersion.InspectionPlanVersionId,
                                                                            new List<Characteristic>
                                                                            {
                                                                                duplicateCharacteristic
                                                                            });
                        duplicateCharacteristic.Postfix = usedNumbers[0].uniqueNumber.Postfix;

                        // The source always points at the root of a duplicate chain. For example,
                        // if A has no SourceId, its copy B gets SourceId A, and a copy of B also
                        // gets A.
                        duplicateCharacteristic.SourceId = characteristic.SourceId.IsNullOrEmptyGuid()
                                                               ? characteristic.Id
                                                               : characteristic.SourceId;

                        duplicateCharacteristic.SourceType |= CharacteristicSourceTypeFlag.Clone |
                                                              CharacteristicSourceTypeFlag.AutoNumbering;

                        // The copy is placed directly after its original. If the original is not
                        // in the list, FindIndex returns -1, so the copy is inserted at index 0,
                        // the top.
                        var indexOfCharacteristic = databaseCharacteristics.FindIndex(c => c.Id == characteristic.Id);
                        databaseCharacteristics.Insert(indexOfCharacteristic + 1, duplicateCharacteristic);

                        break;

                    case DuplicateMethod.ReStamp:
                        // A re-stamped copy is detached from any source. It loses the Clone and
                        // AutoNumbering bits and gets a fresh number from the number service's
                        // start, prefix and postfix, using the configured increment.
                        duplicateCharacteristic.Source = null;
                        duplicateCharacteristic.SourceId = null;
                        duplicateCharacteristic.SourceType &= ~CharacteristicSourceTypeFlag.Clone;
                        duplicateCharacteristic.SourceType &= ~CharacteristicSourceTypeFlag.AutoNumbering;
                        var increment = _settingsManager.Settings.DefaultStampIncrementSetting.Value;

                        var restampUsedNumbers = UsedNumbersReserveNewEntries(
                            _characteristicNumberService.StartNumber, increment, _characteristicNumberService.Prefix,
                            _characteristicNumberService.Postfix, documentVersion.Id, documentVersion.InspectionPlanVersionId,
                            new List<Guid> {duplicateCharacteristic.Id}, false);

                        duplicateCharacteristic.CharacteristicNumber = restampUsedNumbers[0].Number;
                        duplicateCharacteristic.Prefix = restampUsedNumbers[0].Prefix;
                        duplicateCharacteristic.Postfix = restampUsedNumbers[0].Postfix;

                        // The next start number is advanced from the number just assigned, with 1
                        // used when none was assigned. Re-stamped copies are appended at the end
                        // of the sort order.
                        SetNextStartNumber((duplicateCharacteristic.CharacteristicNumber ?? 1));
                        databaseCharacteristics.Add(duplicateCharacteristic);
                        break;
                }

                // Any method value other than the two handled cases keeps the numbering copied by
                // CopyContent.
                GenStampAndFillTargetCharacteristic(documentVersion, characteristic, duplicateCharacteristic,
                                                    duplicateCharacteristic.StampNumberFull((int)_settingsManager.Settings.MinimumStampNumberDigits));

                newCharacteristics.Add(duplicateCharacteristic);
            }

            // All copies are written in one database operation, after every CAD object has been
            // created.
            _databaseContextProxy.ExecuteDbOperation(context =>
                                                         context.UpdateCharacteristicClientIds(newCharacteristics));

            UpdateSortNumbersInDatabase(databaseCharacteristics, PresentationMode.TopVisible);

            // The copies are read back so the event carries the stored rows with their includes;
            // copies not found by Id are left out of the event.
            var storedAddedCharacteristics = GetReadonly(newCharacteristics);

            _eventAggregator.PublishEvent(
                new CharacteristicsAddedEvent(storedAddedCharacteristics, documentVersion,
                                              CharacteristicsAddedEventSourceEnum.CharacteristicLogic));
        }

        /// <summary>
        /// When the stamp center lies more than one diameter from its destination, the center is
        /// rotated around the destination by 2r/d radians. The arc is then about one diameter long,
        /// so the clone sits beside the original at the same distance. Example: r = 2, center
        /// (10,0), destination (0,0) gives d = 10 and an angle of 0.4 rad, so the new point is
        /// (9.21, 3.89), about 4 from the old center. Closer stamps are shifted 3r along Y instead.
        /// The radius defaults to 2.0 when the style has none.
        /// </summary>
        private Point3D CalcMovedStampPos(CadStamp cadStamp)
        {
            Point3D destPoint;
            var radius = cadStamp.Style.Radius ?? 2.0;

            if ((cadStamp.Center - cadStamp.Destination).Length() > (radius * 2))
            {
                var angle = 2.0 * radius / (cadStamp.Center - cadStamp.Destination).Length();
                var cos = Math.Cos(angle);
                var sin = Math.Sin(angle);

                var newX = cadStamp.Destination.X + ((cadStamp.Center.X - cadStamp.Destination.X) * cos) -
                           ((cadStamp.Center.Y - cadStamp.Destination.Y) * sin);

                var newY = cadStamp.Destination.Y + ((cadStamp.Center.X - cadStamp.Destination.X) * sin) +
                            ((cadStamp.Center.Y - cadStamp.Destination.Y) * cos);

                // The rotated point always has Z 0; the shifted point in the other branch keeps
                // the center's Z.
                destPoint = new Point3D(newX, newY, 0.0);
            }
            else
            {
                destPoint = cadStamp.Center + new Point3D(0.0, radius * 3.0, 0.0);
            }

            return destPoint;
        }

        private void GenStampAndFillTargetCharacteristic(DocumentVersion documentVersion, Characteristic sourceChar, Characteristic targetChar,
                                                         string stampText)
        {
            // Only the first stamp of the source and its first CAD stamp reference are cloned. All
            // of that stamp's CAD references must belong to this document version; otherwise the
            // copy gets no stamp and only an error is logged.
            var cadCommands = _cadCommandsScoper.Get(documentVersion);

            var sourceStamp = sourceChar.Stamps.FirstOrDefault();

            if (sourceStamp?.ReferencedCadStamps != null && sourceStamp.ReferencedCadStamps.All(r => r.VersionId == documentVersion.Id))
            {
                var sourceRefCadStamp = sourceStamp.ReferencedCadStamps.FirstOrDefault();

                if (sourceRefCadStamp != null)
                {
                    // The CAD characteristic to clone is the source's reference on this version.
                    // Without one, the method returns silently and the copy keeps no stamp or CAD
                    // link.
                    var correspondingRefCadChar = sourceChar.ReferencedCadCharacteristics.FirstOrDefault(x => x.VersionId == documentVersion.Id);

                    if (correspondingRefCadChar != null)
                    {
                            //create new cad char
                            var rawCadChar = cadCommands.GetCadCharacteristic(correspondingRefCadChar.Handle);
                            // Giving the CAD characteristic the copy's Id and a null handle makes
                            // CreateCadCharacteristic produce a new object. The handle it returns
                            // is what the copy's reference and the cloned CAD stamp both point to.
                            rawCadChar.Guid = targetChar.Id;
                            rawCadChar.Handle = null;
                            var newCadChTransHandle = cadCommands.CreateCadCharacteristic(rawCadChar);

                            //create new refCadChar
                            var newRefCadChar = correspondingRefCadChar.ShallowCopy();
                            newRefCadChar.Id = Guid.Empty;
                            newRefCadChar.CharacteristicId = Guid.Empty;
                            newRefCadChar.Handle = newCadChTransHandle;
                            targetChar.ReferencedCadCharacteristics = new List<ReferencedCadCharacteristic> { newRefCadChar };


                        //create new cad stamp
                        var newGuidForStamp = Guid.NewGuid();
                        // The CAD stamp is read by the source handle and cloned. The clone is
                        // re-pointed at the new CAD characteristic, gets the new stamp text, a
                        // null handle so a new CAD stamp is created, a new guid and a moved
                        // center.
                        var rawStamp = cadCommands.GetCadStamp(sourceRefCadStamp.Handle);
                        var rawClonedStamp = rawStamp.ShallowCopy();
                        rawClonedStamp.CharacteristicHandle = newCadChTransHandle;
                        rawClonedStamp.Caption = stampText;
                        rawClonedStamp.Handle = null;
                        rawClonedStamp.Guid = newGuidForStamp;
                        rawClonedStamp.Center = CalcMovedStampPos(rawStamp);

                        // View extents are kept only when they are custom; otherwise both are
                        // cleared.
                        if (!rawClonedStamp.IsCustomViewExtents)
                        {
                            rawClonedStamp.ViewExtentsMax = rawClonedStamp.ViewExtentsMin = null;
                        }

                        var newCadStampTransHandle = cadCommands.CreateCadStamp(rawClonedStamp);

                        //create new refCadStamp
                        var newRefCadStamp = sourceRefCadStamp.ShallowCopy();
                        newRefCadStamp.Id = Guid.Empty;
                        newRefCadStamp.StampId = Guid.Empty;
                        newRefCadStamp.Handle = newCadStampTransHandle;

                        //create new clonedStamp
                        var clonedStamp = sourceStamp.ShallowCopy();
                        clonedStamp.CompareSourceId = null;
                        // The stamp entity reuses the guid given to the CAD stamp, so both share
                        // one id.
                        clonedStamp.Id = newGuidForStamp;
                        clonedStamp.CharacteristicId = Guid.Empty;
                        clonedStamp.Text = stampText;
                        clonedStamp.ReferencedCadStamps = new List<ReferencedCadStamp> { newRefCadStamp };

                        targetChar.Stamps = new List<Stamp> { clonedStamp };

                        //set inspection plan version id of new characteristic
                        var newCharIpv = new CharacteristicInspectionPlanVersion
                                         {
                                             InspectionPlanVersionId = documentVersion.InspectionPlanVersionId
                                         };

                        // Any inspection-plan-version list copied from the source is replaced by
                        // one entry for this document's plan version.
                        targetChar.CharacteristicInspectionPlanVersions = new List<CharacteristicInspectionPlanVersion> { newCharIpv };
                            return;
                        }

                    return;
                    }

                // This branch is reached when the stamp's reference list is empty, because All is
                // true for an empty list but there is nothing to clone.
                _logger.Error("Internal error in GenStampAndFillTargetCharacteristic no RefCadStamps");
                return;
            }

            // This branch covers a missing first stamp, a null reference list, or references that
            // belong to another version.
            _logger.Error("Internal error in GenStampAndFillTargetCharacteristic something wrong with input stamp");
        }

        private static void ModifyLocalizedCharacteristic(Characteristic source, Characteristic target)
        {
            // When the target has no localized properties, the source's own objects are added, not
            // copies. Otherwise only languages present on both sides get the source label and
            // comment. Target languages missing in the source stay unchanged, and source-only
            // languages are not added.
            if (target.LocalizedProperties.IsNullOrEmpty())
            {
                target.LocalizedProperties = new List<LocalizedCharacteristic>();
                foreach (var localizedCharacteristic in source.LocalizedProperties)
                {
                    target.LocalizedProperties.Add(localizedCharacteristic);
                }
            }
            else
            {
                foreach (var targetProperty in target.LocalizedProperties.WhereNotNull())
                {
                    var localizedSourceProps = source.LocalizedProperties.FirstOrDefault(x => x.LanguageCode.Equals(targetProperty.LanguageCode));

                    if (localizedSourceProps != null)
                    {
                        targetProperty.Label = localizedSourceProps.Label;
                        targetProperty.Comment = localizedSourceProps.Comment;
                    }
                }
            }
        }

        /// <summary>
        /// Tolerance, nominal, type, text and numbering fields are overwritten from the source. Id,
        /// stamps, tags and localized properties are left untouched.
        /// </summary>
        private static void CopyCharacteristicProperties(Characteristic sourceCharacteristic, Characteristic targetCharacteristic)
        {
            targetCharacteristic.ToleranceTableId = sourceCharacteristic.ToleranceTableId;
            targetCharacteristic.ToleranceTableColumn = sourceCharacteristic.ToleranceTableColumn;
            targetCharacteristic.CharacteristicType = sourceCharacteristic.CharacteristicType;
            targetCharacteristic.CharacteristicNumber = sourceCharacteristic.CharacteristicNumber;
            targetCharacteristic.Text = sourceCharacteristic.Text;
            targetCharacteristic.NominalValue = sourceCharacteristic.NominalValue;
            targetCharacteristic.UpperTolerance = sourceCharacteristic.UpperTolerance;
            targetCharacteristic.MinMax = sourceCharacteristic.MinMax;
            targetCharacteristic.LowerTolerance = sourceCharacteristic.LowerTolerance;
            targetCharacteristic.Fit = sourceCharacteristic.Fit;
            targetCharacteristic.ReferenceSystem = sourceCharacteristic.ReferenceSystem;
            targetCharacteristic.Reference = sourceCharacteristic.Reference;
            targetCharacteristic.ConditionsString = sourceCharacteristic.ConditionsString;
            targetCharacteristic.Count = sourceCharacteristic.Count;
            targetCharacteristic.UseToleranceTable = sourceCharacteristic.UseToleranceTable;
            targetCharacteristic.NominalUnit = sourceCharacteristic.NominalUnit;
            targetCharacteristic.ToleranceUnit = sourceCharacteristic.ToleranceUnit;
            targetCharacteristic.Prefix = sourceCharacteristic.Prefix;
            targetCharacteristic.Postfix = sourceCharacteristic.Postfix;
        }


        private void RecalculateTolerances(Characteristic characteristic)
        {
            // The tolerance work is delegated entirely to the property filler.
            _characteristicCreatorFillProperties.DetermTolerance(characteristic);
        }


        /// <summary>
        /// Null context or characteristic yields null. Otherwise only the first stamp of the
        /// characteristic found in the passed context gets the padded stamp number. The entity
        /// comes from that context, so the change is kept only if the caller saves it.
        /// </summary>
        private Stamp ModifyDependingStamps(DatabaseContext context, Characteristic characteristic)
        {
            if ((context == null) || (characteristic == null))
            {
                return null;
            }

            var stamp = context.Stamps.FirstOrDefault(x => x.CharacteristicId.Equals(characteristic.Id));

            if (stamp != null)
            {
                stamp.Text = characteristic.StampNumberFull(_settingsManager.Settings.MinimumStampNumberDigits.Value) ??
                             "";
            }

            // A null return also means no stamp exists for the characteristic.
            return stamp;
        }
    }
}
