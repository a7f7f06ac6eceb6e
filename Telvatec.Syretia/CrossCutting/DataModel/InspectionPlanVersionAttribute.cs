using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Key and value of an inspection plan version (part number, drawing number, ...). The key is
    /// unique within a version. Priority and the localized key names come from the settings and
    /// are not stored in the project.
    /// </summary>
    [Table("InspectionPlanVersionAttributes")]
    public class InspectionPlanVersionAttribute : ILocalizable<LocalizedAttribute>
    {
        /// <summary>
        /// ID of inspection plan version
        /// </summary>
        public Guid InspectionPlanVersionId { get; set; }

        /// <summary>
        /// Inspection plan version
        /// </summary>
        [JsonIgnore]
        public InspectionPlanVersion InspectionPlanVersion { get; set; }

        /// <summary>
        /// Name of the attribute
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Value of the attribute
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Order of the attributes; the highest comes first
        /// </summary>
        [NotMapped]
        public int Priority { get; set; }

        /// <summary>
        /// Key names shown per language
        /// </summary>
        [NotMapped]
        public ICollection<LocalizedAttribute> LocalizedProperties { get; set; }

        /// <summary>
        /// Copy of all values. The localized key names are copied too, so editing the copy leaves
        /// this attribute unchanged. The inspection plan version object is not copied, only its id.
        /// </summary>
        public InspectionPlanVersionAttribute Clone() =>
            new InspectionPlanVersionAttribute
            {
                InspectionPlanVersionId = InspectionPlanVersionId,
                Key = Key,
                Value = Value,
                Priority = Priority,
                LocalizedProperties = LocalizedProperties?.Select(localizedAttribute => new LocalizedAttribute(localizedAttribute.LanguageCode, localizedAttribute.LocalizedKey)).ToList()
            };
    }
}
