using Telvatec.Syretia.CrossCutting.DataModel;
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Manages stamp templates of a project; the bool results report success.
    /// </summary>
    public interface IStampTemplateLogic
    {
        /// <summary>
        /// Gets the list.
        /// </summary>
        ICollection<StampTemplate> Get(Guid projectId);

        /// <summary>
        /// Whether any special category of the project uses the template.
        /// </summary>
        bool IsAssignedToAnyCategory(StampTemplate template, Project project);
        /// <summary>
        /// Special categories of the project that use the template.
        /// </summary>
        List<SpecialCategory> GetAssignedCategories(StampTemplate template, Project project);

        /// <summary>
        /// Adds the specified template.
        /// </summary>
        /// <param name="stampTemplate">The template.</param>
        /// <param name="projectId">The projectId.</param>
        bool Add(StampTemplate stampTemplate, Guid projectId, bool publishEvent = true);

        /// <summary>
        /// Updates the specified template.
        /// </summary>
        /// <param name="stampTemplate">The template.</param>
        bool Update(StampTemplate stampTemplate, bool publishEvent = true);

        /// <summary>
        /// Updates the specified templates.
        /// </summary>
        /// <param name="stampTemplates">The templates.</param>
        void Update(ICollection<StampTemplate> stampTemplates, bool publishEvent = true);

        /// <summary>
        /// deletes a StampTemplate
        /// </summary>
        /// <param name="stampTemplate">StampTemplate</param>
        /// <param name="publishEvent">Allows the event publisher to participate if required, otherwise False</param>
        bool Delete(StampTemplate stampTemplate, bool publishEvent = true);
    }
}
