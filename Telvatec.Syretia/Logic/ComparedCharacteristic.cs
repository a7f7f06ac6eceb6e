using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.DataClasses;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Holds source and target characteristic including comparison information used for synchronizing.
    /// </summary>
    public class ComparedCharacteristic
    {
        /// <summary>
        /// Gets or sets the source characteristic.
        /// </summary>
        /// <value>The source characteristic.</value>
        public Characteristic SourceCharacteristic { get; set; }

        /// <summary>
        /// Gets or sets the target characteristic.
        /// </summary>
        /// <value>The target characteristic.</value>
        public Characteristic TargetCharacteristic { get; set; }

        /// <summary>
        /// Gets or sets the change state.
        /// </summary>
        /// <value>The state of the change.</value>
        public ChangeStateEnum ChangeState { get; set; }

        /// <summary>
        /// Gets or sets the changed properties.
        /// </summary>
        /// <value>The changed properties.</value>
        public ChangedPropertiesFlags ChangedProperties { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is source free characteristic.
        /// </summary>
        /// <value><c>true</c> if this instance is source free characteristic; otherwise, <c>false</c>.</value>
        public bool IsSourceFreeCharacteristic { get; set; }


    }
}
