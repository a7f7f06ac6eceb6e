/*
 * Top-level record that gathers the project, drawings, characteristics, categories, tags and
 * measurement data of one export into a single object.
 */
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// The top-level object of the version 1 JSON export.
    /// </summary>
    public class JsonExportRoot
    {
        /// <summary>
        /// Named by its full namespace, as no using directive brings that namespace in.
        /// </summary>
        public Telvatec.Syretia.Logic.Exporter.FormatVersion ExportFormatVersion { get; set; }
        public string InfraConvertVersion { get; set; }
        public JsonExportProject Project { get; set; }
        public string Language { get; set; }
        public bool ComparisonMode { get; set; }
        public JsonExportReferenceFrame ReferenceFrame { get; set; }
        public ICollection<JsonExportPlan> Measureplan { get; set; }
        /// <summary>
        /// Declared as IEnumerable, unlike the other collections, so a sequence that is not yet
        /// materialized can be assigned.
        /// </summary>
        public IEnumerable<JsonExportCharacteristic> Characteristics { get; set; }
        public ICollection<JsonExportCategory> SpecialCategories { get; set; }
        public ICollection<JsonExportCharacteristicTag> CharacteristicTags { get; set; }
        /// <summary>
        /// Defaults to CMM, the enum's only member and its zero value.
        /// </summary>
        public MeasurementDataType MeasurementDataType { get; set; }
        public ICollection<JsonExportDataRow> DataRows { get; set; }
        public string TableVersion { get; set; }
    }
}
