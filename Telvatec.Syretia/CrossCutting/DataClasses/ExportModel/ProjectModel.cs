using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// The project of the version 2 JSON export. The viewer reads the same model from a project file.
    /// </summary>
    public class ProjectModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public InspectionPlanVersionModel[] InspectionPlanVersions { get; set; }
        public List<ClassModel> Classes { get; set; }
        public List<CategoryModel> Categories { get; set; }
        public List<TagModel> CharacteristicTags { get; set; }
        public List<StampTemplateModel> StampTemplates { get; set; }
    }
}
