using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Characteristic class (veralteter EDV-Begriff: "Merkmalsklasse"). The class group decides
    /// how the texts of its characteristics are parsed and assembled.
    /// </summary>
    [Table("CharacteristicClasses")]
    public class CharacteristicClass : ILocalizable<LocalizedCharacteristicClass>
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// Class friendly name
        /// </summary>
        [Required]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Friendly name of the parent class
        /// </summary>
        public string ParentClass { get; set; }

        /// <summary>
        /// Group of the class
        /// </summary>
        public ClassGroup ClassGroup { get; set; }

        /// <summary>
        /// Type of the characteristics of this class
        /// </summary>
        public CharacteristicTypesEnum CharacteristicType { get; set; }

        /// <summary>
        /// Physical unit of the nominal value.
        /// </summary>
        public UnitEnum NominalUnit { get; set; }

        /// <summary>
        /// Physical unit of the tolerance values.
        /// </summary>
        public UnitEnum ToleranceUnit { get; set; }

        /// <summary>
        /// Whether the class can be chosen
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Class number of older project files (ICP); negative when there is none
        /// </summary>
        public int OldTelvatecId { get; set; }

        /// <summary>
        /// Q-DAS class number
        /// </summary>
        public int QdasClass { get; set; }

        /// <summary>
        /// Characteristics of this class
        /// </summary>
        [JsonIgnore]
        public ICollection<Characteristic> Characteristics { get; set; }

        public ICollection<LocalizedCharacteristicClass> LocalizedProperties { get; set; }

        [JsonIgnore]
        public Guid ProjectId { get; set; }

        [JsonIgnore]
        public Project Project { get; set; }
    }
}
