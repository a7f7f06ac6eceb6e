using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Compares two drawing versions and transfers or merges characteristics between them.
    /// </summary>
    public interface ICompareLogic
    {
        /// <summary>
        /// Pairs characteristics of the source and target versions for comparison.
        /// </summary>
        ICollection<ComparedCharacteristic> CompareDocuments(DocumentVersion sourceDocumentVersion, DocumentVersion targetDocumentVersion);

        /// <summary>
        /// Places a copy of the source characteristic in the target version at clickPos.
        /// </summary>
        void TransferCharacteristic(Characteristic sourceCharacteristic, DocumentVersion sourceVersion, DocumentVersion targetVersion, Point3D clickPos);

        /// <summary>
        /// Merges the source into an existing target characteristic; forceKeepNumber and
        /// dontTouchNumbers control whether numbering is touched.
        /// </summary>
        void MergeCharacteristic(
            Characteristic sourceCharacteristic,
            DocumentVersion sourceVersion,
            Characteristic targetCharacteristic,
            DocumentVersion targetVersion,
            bool forceKeepNumber,
            bool actualView,
            bool keepStampAtInsertPosition = false,
            bool dontTouchNumbers = false);

        /// <summary>
        /// Transfers all Characteristics from one version to another
        /// Characteristics in target view is moved if they are exists in source view
        /// Characteristics in target view is taken over if they are not exists in source view
        /// Characteristics in target view is deleted if they are not at source view
        /// </summary>
        /// <param name="sourceVersion">DocumentVersion with the source Characteristics</param>
        /// <param name="targetVersion">DocumentVersion where the source Characteristics should be transfered</param>
        /// <param name="actualView"><c>true</c> to update only visible Characteristics, otherwise <c>false</c> to update all Characteristics</param>
        /// <param name="includeFreeCharacteristics"><c>true</c> to include free characteristics</param>
        void Transfer(DocumentVersion sourceVersion, DocumentVersion targetVersion, bool actualView, bool includeFreeCharacteristics);

        /// <summary>
        /// Transfers onto a CAD element that is unchanged between the versions.
        /// </summary>
        void TransferToUnchangedCadElement(DocumentVersion sourceVersion, DocumentVersion targetVersion, Characteristic sourceCharacteristic, CadElementInfo cadElement);
        /// <summary>
        /// Transfers onto a CAD element that was edited between the versions.
        /// </summary>
        void TransferToEditedCadElement(DocumentVersion sourceVersion, DocumentVersion targetVersion, Characteristic sourceCharacteristic, CadElementInfo cadElement);
        /// <summary>
        /// Builds the comparison record for one source and target pair.
        /// </summary>
        ComparedCharacteristic CreateComparedCharacteristic(Characteristic sourceCharacteristic, Characteristic targetCharacteristic);
    }
}
