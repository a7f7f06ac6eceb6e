using Telvatec.Syretia.CrossCutting.DataModel;
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Manages special categories of a project.
    /// </summary>
    public interface ISpecialCategoryLogic
    {
        /// <summary>
        /// Gets the list.
        /// </summary>
        ICollection<SpecialCategory> GetList(Guid projectId);

        /// <summary>
        /// Gets the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        SpecialCategory Get(Guid id);

        /// <summary>
        /// Adds the specified special category.
        /// </summary>
        /// <param name="specialCategory">The special category.</param>
        /// <param name="projectId">The project id.</param>
        void Add(SpecialCategory specialCategory, Guid projectId);

        /// <summary>
        /// Updates the specified special category.
        /// </summary>
        /// <param name="specialCategory">The special category.</param>
        void Update(SpecialCategory specialCategory);

        /// <summary>
        /// Updates the specified special categories.
        /// </summary>
        /// <param name="specialCategories">special categories.</param>
        void Update(IEnumerable<SpecialCategory> specialCategories);
    }
}
