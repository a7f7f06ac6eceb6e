using Telvatec.Syretia.CrossCutting.DataModel;
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Management of characteristic tags at project and characteristic level.
    /// </summary>
    public interface ICharacteristicTagLogic
    {
        /// <summary>
        /// Looks up a tag by id.
        /// </summary>
        CharacteristicTag Get(Guid id);

        /// <summary>
        /// Returns all tags of the project.
        /// </summary>
        ICollection<CharacteristicTag> Get(Project project);

        /// <summary>
        /// Returns only the tags of the project that are assigned to characteristics.
        /// </summary>
        ICollection<CharacteristicTag> GetUsed(Project project);

        /// <summary>
        /// Deletes the the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="publishEvent">True to enable
        /// the requirement fo confirmation by event EventCharacteristicTagLogic.DeleteRequiresConfirmation</param>
        void Delete(CharacteristicTag tag, bool publishEvent);

        /// <summary>
        /// Deletes all tags.
        /// </summary>
        /// <param name="project">The project.</param>
        void DeleteAll(Project project);

        /// <summary>
        /// Add the specified tag into the specified project.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="project">The project.</param>
        /// <param name="publishEvent">True, if the events EventCharacteristicTagLogic.CreationRequiresUniqueNumberCheck
        /// and EventCharacteristicTagLogic.CreationRequiresLowerCaseCheck should be published otherwise False</param>
        void Add(CharacteristicTag tag, Project project, bool publishEvent);

        /// <summary>
        /// Adds the specified tag into the specified characteristics.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="characteristics">The characteristics.</param>
        void Add(CharacteristicTag tag, ICollection<Characteristic> characteristics);

        /// <summary>
        /// Adds the specified tag into the specified characteristic.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="publishEvent">True, if the events EventCharacteristicTagLogic.CreationRequiresUniqueNumberCheck
        /// and EventCharacteristicTagLogic.CreationRequiresLowerCaseCheck should be published otherwise False</param>
        void Add(CharacteristicTag tag, Characteristic characteristic, bool publishEvent);

        /// <summary>
        /// Updates the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="publishEvent">True to enable
        /// the requirement fo confirmation by event EventCharacteristicTagLogic.UpdateRequiresConfirmation</param>
        /// <returns>Update changed anything</returns>
        bool Update(CharacteristicTag tag, bool publishEvent);

        /// <summary>
        /// Toggle tag to characteristics.
        /// </summary>
        /// <param name="characteristics">The characteristics.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="newValue">true means include tag in characteristic else false means exclude tag.</param>
        void ToggleCharacteristicsTag(ICollection<Characteristic> characteristics, CharacteristicTag tag, bool newValue);

        /// <summary>
        /// Removes every tag from each given characteristic.
        /// </summary>
        void RemoveAllTags(ICollection<Characteristic> characteristics);
    }
}
