/*
 * Manages document versions within inspection plan versions, along with their annotations.
 * Imported pages come in through the descriptor overload of Add, which takes the
 * DocumentVersionDescriptor values that IImportFilter.GetDxf produces and can then run the
 * after-load macro. Annotations are read per document version as a List, edited one at a time,
 * reordered through SortAnnotations and copied between versions by TransferAnnotations.
 */
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.DataClasses;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    public interface IDocumentVersionLogic
    {
        /// <summary>
        /// This is the only Add overload that takes file paths and returns a value.
        /// </summary>
        string Add(
            DocumentVersion documentVersion,
            InspectionPlanVersion planVersion,
            string filePath,
            string baseFilePath,
            bool includeFilesInDirectory);

        /// <summary>
        /// Adds document versions.
        /// </summary>
        /// <param name="documentVersions">The document versions.</param>
        /// <param name="planVersion">The plan version.</param>
        /// <param name="runAfterLoadMacro">If <c>true</c> call MacroService.RunAfterLoadMacro after adding the document version.</param>
        void Add(ICollection<DocumentVersionDescriptor> documentVersions, InspectionPlanVersion planVersion, bool runAfterLoadMacro = true);
        void Add(DocumentVersion documentVersion, InspectionPlanVersion planVersion);
        void Delete(DocumentVersion documentVersion);
        IEnumerable<DocumentVersion> Get(InspectionPlanVersion planVersion);
        IEnumerable<DocumentVersion> Get(Project project);

        string GetTitle(InspectionPlanVersion planVersion, string documentTitle);

        List<DocumentAnnotation> GetAnnotations(DocumentVersion document);
        void AddAnnotation(DocumentAnnotation annotation, string originalImagePath = null);
        void DeleteAnnotation(DocumentAnnotation annotation);
        void DeleteAnnotationImage(DocumentAnnotation annotation);
        void UpdateAnnotationImage(DocumentAnnotation annotation, string filePath);
        void UpdateAnnotation(DocumentAnnotation annotation);
        /// <summary>
        /// It returns nothing, so any order it sets is kept in the passed list or its items.
        /// </summary>
        void SortAnnotations(System.Collections.Generic.IList<DocumentAnnotation> annotations);
        void TransferAnnotations(DocumentVersion sourceDocumentVersion, DocumentVersion targetDocumentVersion);
    }
}
