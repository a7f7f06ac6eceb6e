using System;
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Which elements of the user interface are accessible, as defined in the UI access file.
    /// </summary>
    public interface IUiAccessLogic
    {
        /// <summary>
        /// The access definition in use; setting it applies the new definition.
        /// </summary>
        ICollection<UiAccessInfo> UiAccessInfos { get; set; }

        /// <summary>
        /// The access status of every known element when no definition restricts it.
        /// </summary>
        ICollection<UiAccessInfo> DefaultAccessInfos { get; }

        /// <summary>
        /// True once a definition has been loaded.
        /// </summary>
        bool IsDefinitionAvailable { get; }

        /// <summary>
        /// Raised when a definition has been loaded.
        /// </summary>
        event Action DefinitionLoaded;

        /// <summary>
        /// Writes the definition in use to the file.
        /// </summary>
        void SaveCurrentUiAccess(string filePath);

        /// <summary>
        /// Writes the definition in use to the file as a template for other installations.
        /// </summary>
        void SaveUiAccessTemplate(string filePath);

        /// <summary>
        /// The status that applies to the element before a definition is available; null when the
        /// element has none.
        /// </summary>
        AccessStatus? DefaultAccessStatus(string elementName);

        /// <summary>
        /// The status the definition gives the element.
        /// </summary>
        AccessStatus GetVisualStatusFor(string elementName);
    }
}
