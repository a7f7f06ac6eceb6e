namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Title-block fields for a csv target, like DfdHeader but without a short part number. Equals
    /// is not overridden, so TargetParameter compares these by reference.
    /// </summary>
    public class CsvHeader
    {
        /// <summary>
        /// The partnumber shown on the title block
        /// </summary>
        public string PartNumber { get; set; }
        /// <summary>
        /// The part description information. Used for title blocks
        /// </summary>
        public string PartDescription { get; set; }
        /// <summary>
        /// The amendment status.
        /// </summary>
        public string PartAmendmentStatus { get; set; }
        /// <summary>
        /// The drawing number text. This is a user input and might differ from the part number
        /// </summary>
        public string DrawingNumber { get; set; }

        /// <summary>
        /// The drawing amendment number.
        /// </summary>
        public string DrawingChange { get; set; }

        /// <summary>
        /// The remark text. Can be used to describe the nature of a change to the owner.
        /// </summary>
        public string Remark { get; set; }
    }
}
