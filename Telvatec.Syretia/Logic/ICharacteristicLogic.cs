using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.DataClasses;
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Operations on characteristics: lifecycle, view definition, numbering, sorting and the
    /// used-number registry that keeps characteristic numbers unique.
    /// </summary>
    public interface ICharacteristicLogic
    {
        /// <summary>
        /// Adds the characteristic to the given inspection plan version.
        /// </summary>
        void Add(InspectionPlanVersion inspectionPlanVersion, Characteristic characteristic);

        /// <summary>
        /// Deletes the characteristics from the document version; publishEventsAndConfirm controls
        /// both event publishing and the confirmation step.
        /// </summary>
        void Delete(ICollection<Characteristic> characteristics, DocumentVersion documentVersion, bool publishEventsAndConfirm);

        /// <summary>
        /// Defines the view.
        /// </summary>
        /// <param name="selectedCharacteristics">The selected characteristics.</param>
        /// <param name="documentVersion">The document version.</param>
        /// <param name="publishEvents">if set to <c>true</c> [publish events].</param>
        void DefineView(ICollection<Characteristic> selectedCharacteristics, DocumentVersion documentVersion, bool publishEvents);

        /// <summary>
        /// Resets the view.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        /// <param name="documentVersion">The document version.</param>
        /// <param name="publishEvents">if set to <c>true</c> [publish events].</param>
        void ResetView(ICollection<Characteristic> characteristics, DocumentVersion documentVersion, bool publishEvents);

        /// <summary>
        /// Gets the specified document version.
        /// </summary>
        /// <param name="documentVersion">The document version.</param>
        List<Characteristic> Get(DocumentVersion documentVersion);

        /// <summary>
        /// Read-only counterpart of Get(DocumentVersion); the returned list is not meant to be
        /// changed.
        /// </summary>
        List<Characteristic> GetReadonly(DocumentVersion documentVersion);

        /// <summary>
        /// Gets the specified project.
        /// </summary>
        /// <param name="project">The project.</param>
        List<Characteristic> Get(Project project);

        /// <summary>
        /// Gets characteristics in document version filtered by stamp handles.
        /// </summary>
        /// <param name="documentVersion">The document version.</param>
        /// <param name="stampHandles">The stamp handles.</param>
        /// <returns>Characteristics</returns>
        List<Characteristic> Get(DocumentVersion documentVersion, IEnumerable<string> stampHandles);

        /// <summary>
        /// Looks up a single characteristic by its id.
        /// </summary>
        Characteristic Get(Guid characteristicId);

        /// <summary>
        /// Gets characteristics filtered by a list of characteristics.
        /// In contrast to GetList(), the returned list may not be changed (readonly).
        /// This avoids attaching ChangeTrackerProxy to the characteristics again.
        /// The Source property is initialized.
        /// The count of the result can be less than list of input because the character maybe has been deleted.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        /// <returns>Readonly characteristics</returns>
        List<Characteristic> GetReadonly(ICollection<Characteristic> characteristics);

        /// <summary>
        /// Updates the specified characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="publishEvents">if set to <c>true</c> [publish events].</param>
        /// <returns>The updated characteristic.</returns>
        Characteristic Update(Characteristic characteristic, bool publishEvents);

        /// <summary>
        /// Updates Tags of Characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="characteristicTags">The characteristic tags.</param>
        /// <param name="publishEvents">if set to <c>true</c> [publish events].</param>
        /// <param name="considerCompareSource">true, if also the sourceTags should be considered when updating Tags </param>
        void UpdateTags(Characteristic characteristic, ICollection<CharacteristicTag> characteristicTags, bool publishEvents, bool considerCompareSource = false);

        /// <summary>
        /// Updates the class.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="characteristicClass">The characteristic class.</param>
        /// <param name="publishEvents">if set to <c>true</c> [publish events].</param>
        void UpdateClass(Characteristic characteristic, CharacteristicClass characteristicClass, bool publishEvents);

        /// <summary>
        /// Updates the special category.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="publishEvent"> Should an event be published after the update.</param>
        /// <param name="considerCompareSource">true, if also the compare source should be considered with the SpecialCategory </param>
        void UpdateSpecialCategory(Characteristic characteristic, bool publishEvent, bool considerCompareSource = false);

        /// <summary>
        /// Duplicates the specified characteristics.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        /// <param name="method">The method.</param>
        /// <param name="documentVersion"> The DocumentVersion of the original Characteristic into which the Characteristic should be duplicated.</param>
        void Duplicate(ICollection<Characteristic> characteristics, DocumentVersion documentVersion, DuplicateMethod method);

        /// <summary>
        /// Renumber the specified characteristics.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        /// <param name="docver">The document version.</param>
        /// <param name="publishEvents">if set to <c>true</c> [publish events].</param>
        void Renumber(ICollection<Characteristic> characteristics, DocumentVersion docver, bool publishEvents);

        /// <summary>
        /// Renumbers the by position.
        /// </summary>
        /// <param name="documentVersion">The document version.</param>
        /// <param name="characteristics">The characteristics.</param>
        void RenumberByPosition(DocumentVersion documentVersion, ICollection<Characteristic> characteristics);

        /// <summary>
        /// Characteristics in clockwise direction starting from characteristic before specified point
        /// </summary>
        /// <param name="documentVersion">The document version of the characteristics to reorder.</param>
        /// <param name="point">Point to use as reference for first characteristic.</param>
        void RenumberClockwise(DocumentVersion documentVersion, CrossCutting.DataClasses.Point3D point);

        /// <summary>
        /// Renumber characteristics by click order, characteristics of stamp to handled as first.
        /// </summary>
        /// <param name="documentVersion">The document version.</param>
        /// <param name="stampHandle">The stamp handle.</param>
        void RenumberClickOrder(DocumentVersion documentVersion, string stampHandle);

        /// <summary>
        /// Moves the specified characteristics.
        /// </summary>
        /// <param name="before">The before.</param>
        /// <param name="selection">The selection.</param>
        /// <param name="after">The after.</param>
        /// <param name="publishEvents"></param>
        void Move(List<Characteristic> before, List<Characteristic> selection, List<Characteristic> after, bool publishEvents);

        /// <summary>
        /// Sorts up.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        void SortUp(List<Characteristic> characteristics, List<Characteristic> selections);

        /// <summary>
        /// Sorts down.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        void SortDown(List<Characteristic> characteristics, List<Characteristic> selections);

        /// <summary>
        /// Sorts the by stamp number.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        void SortByStampNumber(List<Characteristic> characteristics, bool descending);

        /// <summary>
        /// Sorts the by title.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        void SortByTitle(List<Characteristic> characteristics, bool descending);

        /// <summary>
        /// Stamp number exists
        /// </summary>
        /// <param name="documentVersion">The document version.</param>
        /// <param name="stampNumber">The stamp number.</param>
        /// <returns>
        ///   <c>true</c> if in the specified document version the stamp number exists; otherwise, <c>false</c>.
        /// </returns>
        bool StampNumberExists(DocumentVersion documentVersion, string stampNumber, List<Guid> exceptGuids);

        /// <summary>
        /// Checks the full stamp number across the whole project, ignoring characteristics whose
        /// ids are in exceptGuids.
        /// </summary>
        bool StampNumberFullExists(Project project, string stampNumberFull, List<Guid> exceptGuids);
        /// <summary>
        /// Checks the used-number registry; charIdsToIgnore lets a characteristic's own entry be
        /// skipped when it is renumbered.
        /// </summary>
        bool UsedNumberExists(DataClasses.UsedNumberEntry number, bool allowSameNumberInDifferentInspectionPlan = false, ICollection<Guid> charIdsToIgnore = null);

        /// <summary>
        /// Gets the stamps from a characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="documentVersion">The document version.</param>
        /// <returns>Stamps</returns>
        ICollection<Stamp> GetStamps(Characteristic characteristic, DocumentVersion documentVersion);

        /// <summary>
        /// Sets the next start number from the largest number already in use.
        /// </summary>
        void SetNextStartNumber(int largestOld);

        /// <summary>
        /// Sorts by POS.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        /// <returns>Sorted Characteristics</returns>
        ICollection<Characteristic> SortByPos(DocumentVersion documentVersion, ICollection<Characteristic> characteristics);

        /// <summary>
        /// Adds new entries into the list of used numbers
        /// </summary>
        /// <param name="startNumber"></param>
        /// <param name="increment"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <param name="docVerId"></param>
        /// <param name="CharIds"></param>
        List<UniqueNumber> UsedNumbersReserveNewEntries(int startNumber, int increment, string prefix, string postfix, Guid docVerId, Guid planVerId, List<Guid> CharIds, bool allowSameNumberInDifferentDocVersion = false);
        /// <summary>
        /// Reserves numbers for the given characteristics; dependent characteristics are passed as
        /// one inner list per characteristic.
        /// </summary>
        List<UniqueNumber> UsedNumbersReserveNewEntries(Guid docVerId, Guid planVerId, List<Characteristic> chars, List<List<Characteristic>> dependentChars = null);
        /// <summary>
        /// Writes numbers changed in memory back to the stored characteristics.
        /// </summary>
        void PutModifiedCharNumToDBChars(ICollection<Characteristic> characteristics);
        /// <summary>
        /// Removes a characteristic's entry from the used-number registry so its number can be
        /// reused.
        /// </summary>
        void UsedNumbersRemoveCharEntry(Guid charId);
        /// <summary>
        /// Batch form of UsedNumbersRemoveCharEntry by id.
        /// </summary>
        void UsedNumbersRemoveCharEntries(ICollection<Guid> chars);
        /// <summary>
        /// Batch form of UsedNumbersRemoveCharEntry taking characteristics.
        /// </summary>
        void UsedNumbersRemoveCharEntries(ICollection<Characteristic> chars);
        /// <summary>
        /// Returns the independent entries plus one list of dependent entries per characteristic;
        /// dontReserveJustPeek computes the numbers without reserving them, and startWithCharNum
        /// begins the search at the characteristic's current number.
        /// </summary>
        Tuple<List<DataClasses.UsedNumberEntry>, List<List<DataClasses.UsedNumberEntry>>> UsedNumbersReserveNextFreeNumber(Guid docVerId, Guid planVerId, List<Characteristic> chars, List<List<Characteristic>> dependentChars, List<bool> inDepAlreadyAdded = null, bool startWithCharNum = true, bool dontReserveJustPeek = false);
        /// <summary>
        /// Updates existing registry entries or adds missing ones, including dependent entries when
        /// given.
        /// </summary>
        List<DataClasses.UsedNumberEntry> UsedNumbersModifyOrAdd(List<DataClasses.UsedNumberEntry> toModifyEntries, List<List<DataClasses.UsedNumberEntry>> dependentEntries = null);

        /// <summary>
        /// Returns the numbers used in a document version or inspection plan version; the id may be
        /// of either kind.
        /// </summary>
        ICollection<UniqueNumber> UsedNumbersGetUsedNumbers(Guid docOrInspectionPlanVersionId);
        /// <summary>
        /// Returns the last number used for the given prefix and postfix combination.
        /// </summary>
        int GetLastUsedNumber(string prefix, string postfix);

        /// <summary>
        /// Groups dependent characteristics, one inner list per input characteristic.
        /// </summary>
        List<List<Characteristic>> GetDependentCharacteristics(ICollection<Characteristic> characteristics);

        /// <summary>
        /// Reserves the next free postfix for the characteristics instead of a new number.
        /// </summary>
        List<DataClasses.UsedNumberEntry> UsedNumbersReserveNextFreePostFix(Guid docVerId, Guid planVerId, List<Characteristic> chars);

        /// <summary>
        /// This function loads the db charnum list again and sets the charnums to the commited ones.
        /// Also the out parameters are set with the new numbers and the new dependent numbers.
        ///
        /// !!!! Make sure that the UsedNumbersReserveNextFreeNumber is already called !!!!!
        /// </summary>
        /// <param name="newNumbers"></param>
        /// <param name="newDepNumbers"></param>
        /// <param name="indepChars"></param>
        /// <param name="depChars"></param>
        List<Characteristic> CharacteristicNumberSetterHelper(List<DataClasses.UsedNumberEntry> newNumbers, List<List<DataClasses.UsedNumberEntry>> newDepNumbers, ref List<Characteristic> indepChars, ref List<List<Characteristic>> depChars);

        /// <summary>
        /// Keeps existing numbers where they are still free and reserves new ones only where
        /// needed; the tuple has the same shape as UsedNumbersReserveNextFreeNumber.
        /// </summary>
        Tuple<List<DataClasses.UsedNumberEntry>, List<List<DataClasses.UsedNumberEntry>>> UsedNumbersAddUnchangedIfPossible(Guid docVerId, Guid planverId, bool dontUseStartNumberForChangedEntries, List<Characteristic> chars, List<List<Characteristic>> depChars = null, List<bool> indepCharAlreadyAdded = null);

        /// <summary>
        /// Repairs characteristic source links within the given project.
        /// </summary>
        void RepairCharSource(Project actProject);

        /// <summary>
        /// Realigns the stamp compare source with its characteristic.
        /// </summary>
        void RepairAdjustStampCompareSourceToChar();

        /// <summary>
        /// Splits characteristics into independent ones and their dependent groups, in the same
        /// shape as GetDependentCharacteristics.
        /// </summary>
        Tuple<List<Characteristic>, List<List<Characteristic>>> PartitionDepCharacteristicsDeps(ICollection<Characteristic> characteristics);

        /// <summary>
        /// Clears the used-number registry of the project.
        /// </summary>
        void ResetUsedNumbersForProject(Project activeProject);

        /// <summary>
        /// Rewrites the stamp text from the characteristic's current data.
        /// </summary>
        void ReplaceStampText(Characteristic characteristic);
    }
}
