/*
 * Declares the creation calls for view models that need values at construction time. The kernel
 * supplies the implementation, so each parameter name here has to match a constructor parameter
 * name of the created type, and renaming either side breaks the match. Every other dependency of
 * the created type is injected by the kernel, including for the methods that take no arguments.
 */
using System;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Makes the view models that need arguments. The kernel implements it (ToFactory); each
    /// argument goes to the constructor parameter of the same name, the rest is injected.
    /// </summary>
    public interface IViewModelFactory
    {
        AnnotationViewModel CreateAnnotationViewModel(DocumentAnnotation annotation, bool readOnly);

        CharacteristicClassViewModel CreateCharacteristicClassViewModel(CharacteristicClass characteristicClass);

        CharacteristicTagViewModel CreateCharacteristicTagViewModel(CharacteristicTag characteristicTag);

        DocumentViewModel CreateDocumentViewModel(DocumentVersion documentVersion);

        EditInspectionPlanVersionViewModel CreateEditInspectionPlanVersionViewModel(InspectionPlanVersion inspectionPlanVersion);

        EditProjectExplorerViewModel CreateEditProjectExplorerViewModel(Project project);

        /// <summary>
        /// Returns the interface, so the kernel's binding for IExportInspectionPlanViewModel
        /// decides the concrete type; both arguments are matched by name.
        /// </summary>
        IExportInspectionPlanViewModel CreateExportInspectionPlanViewModel(InspectionPlanVersion inspectionPlanVersion, TargetParameter targetParameter);

        InspectionPlanVersionAttributeViewModel CreateInspectionPlanVersionAttributeViewModel(InspectionPlanVersionAttribute attribute);

        InspectionPlanViewModel CreateInspectionPlanViewModel(InspectionPlanVersion inspectionPlanVersion);

        /// <summary>
        /// Has no arguments, so everything the licence dialog needs is injected.
        /// </summary>
        LicenseViewModel CreateLicenseViewModel();

        NewCharacteristicViewModel CreateNewCharacteristicViewModel();

        PasswordInputViewModel CreatePasswordInputViewModel();

        PdfExportViewModel CreatePdfExportViewModel(DocumentVersion documentVersion);

        /// <summary>
        /// The same type as the overload above, created from a different argument name, testPlan
        /// instead of documentVersion, so PdfExportViewModel needs a constructor parameter of each
        /// name.
        /// </summary>
        PdfExportViewModel CreatePdfExportViewModel(InspectionPlanVersion testPlan);

        PdfToDxfResultDialogViewModel CreatePdfToDxfResultDialogViewModel();

        /// <summary>
        /// Takes a view model, not a data object; the created type needs a constructor parameter
        /// named targetDocument.
        /// </summary>
        SelectCompareDocumentVersionViewModel CreateSelectCompareDocumentVersion(DocumentViewModel targetDocument);

        SpecialCategoryViewModel CreateSpecialCategoryViewModel(SpecialCategory specialCategory);

        StampTemplateViewModel CreateStampTemplateViewModel(StampTemplate stampTemplate);

        SvgExportViewModel CreateSvgExportViewModel(DocumentVersion documentVersion);

        /// <summary>
        /// The argument is a plain string, matched by the name pattern.
        /// </summary>
        TitlePatternViewModel CreateTitlePatternViewModel(string pattern);

        ToleranceTableViewModel CreateToleranceTableViewModel();

        UseCharacteristicFilterViewModel CreateUseCharacteristicFilterViewModel(DocumentVersion documentVersion);

        /// <summary>
        /// The same overload pattern as for PdfExportViewModel: documentVersion and
        /// inspectionPlanVersion pick different constructor parameters.
        /// </summary>
        UseCharacteristicFilterViewModel CreateUseCharacteristicFilterViewModel(InspectionPlanVersion inspectionPlanVersion);

        /// <summary>
        /// Matches the constructor ErrorDialogViewModel(Exception exception), whose Localizer is
        /// then injected.
        /// </summary>
        ErrorDialogViewModel CreateErrorDialogViewModel(Exception exception);
    }
}
