using Telvatec.Syretia.CrossCutting.DataModel;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Manages inspection plan versions of a project.
    /// </summary>
    public interface IInspectionPlanVersionLogic
    {
        /// <summary>
        /// Adds the specified plan version.
        /// </summary>
        /// <param name="planVersion">The plan version.</param>
        /// <param name="project">The project.</param>
        void Add(InspectionPlanVersion planVersion, Project project);

        /// <summary>
        /// Saves changes to the plan version.
        /// </summary>
        void Update(InspectionPlanVersion planVersion);

        /// <summary>
        /// Deletes the plan version.
        /// </summary>
        void Delete(InspectionPlanVersion planVersion);

        /// <summary>
        /// Gets all inspection plan versions of a project.
        /// </summary>
        /// <param name="project">The project.</param>
        List<InspectionPlanVersion> Get(Project project);

        /// <summary>
        /// Gets all inspection plan versions of a project that has a specific version.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="version">The version.</param>
        List<InspectionPlanVersion> Get(Project project, string version);

        /// <summary>
        /// Plan versions matching both title and version.
        /// </summary>
        ICollection<InspectionPlanVersion> Get(Project project, string title, string version);

        /// <summary>
        /// Gets the next free version from all inspection plans in the project or by given title.
        /// The version is automatically incremented by number 1.
        /// </summary>
        /// <param name="title">If <paramref name="title"/> provided or not null
        /// only this <paramref name="title"/> will be found to make the returned version free.
        /// Otherwise (<paramref name="title"/> is <c>null</c>)
        /// all inspection plans in the project or by given title are searched for a free version.</param>
        /// <returns>the next unused version</returns>
        string GetNextFreeVersion(Project project, string title = null);

        /// <summary>
        /// returns all attributes for an inspectionPlanVersion.
        /// </summary>
        /// <param name="inspectionPlanVersion"></param>
        IEnumerable<InspectionPlanVersionAttribute> GetAttributes(InspectionPlanVersion inspectionPlanVersion);

        /// <summary>
        /// Sets or Updates an PlanVersionAttribute to a given inspectionPlanVersion.
        /// </summary>
        /// <param name="inspectionPlanVersion"></param>
        /// <param name="attribute"></param>
        void SetAttribute(InspectionPlanVersion inspectionPlanVersion, InspectionPlanVersionAttribute attribute);
    }
}
