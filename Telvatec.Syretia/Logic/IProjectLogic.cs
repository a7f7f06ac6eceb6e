using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Lifecycle of the active project: create, open, save, close and backup.
    /// </summary>
    public interface IProjectLogic
    {
        /// <summary>
        /// Gets the active project.
        /// </summary>
        /// <value>
        /// The active project.
        /// </value>
        Project ActiveProject { get; }

        /// <summary>
        /// Create a database and project data object.
        /// </summary>
        /// <param name="projectDescriptor">The project description.</param>
        /// <returns>true if inspection plan could be created</returns>
        bool Create(ProjectDescriptor projectDescriptor, bool autoCreateInspectionPlanVersion);

        /// <summary>
        /// Creates the project as a data object (no database will be created).
        /// </summary>
        /// <param name="projectDescriptor">The project description.</param>
        /// <returns>true if inspection plan could be created</returns>
        bool CreateDataObject(ProjectDescriptor projectDescriptor, bool autoCreateInspectionPlanVersion);

        /// <summary>
        /// Opens the specified project.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>The open Project or null in case of an error like an exception of File Not found or other.</returns>
        Project Open(string filePath);

        /// <summary>
        /// Closes the active project.
        /// </summary>
        void Close();

        /// <summary>
        /// Updates the specified project.
        /// </summary>
        /// <param name="project">The project.</param>
        void Update(Project project);

        /// <summary>
        /// Gets the ActiveProject.
        /// </summary>
        Project GetActive();

        /// <summary>
        /// Saves the specified project.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="publishEvents">Events will be published after storing project and before updating it.</param>
        void Save(Project project, string filePath, bool publishEvents = true);

        /// <summary>
        /// Saves the specified project as template.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="filePath">The file path.</param>
        void SaveAsTemplate(Project project, string filePath);

        /// <summary>
        /// Backs up the named project.
        /// </summary>
        void CreateBackup(string projectName);
    }
}
