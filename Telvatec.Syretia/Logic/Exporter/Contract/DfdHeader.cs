namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// All the header information that can be added to an PDF document as DFD
    /// </summary>
    public class DfdHeader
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
        /// The partnumber
        /// </summary>
        public string PartNumberShort { get; set; }

        /// <summary>
        /// The drawing number text. This is a user input and might differ from the part number
        /// </summary>
        public string DrawingNumberText { get; set; }

        /// <summary>
        /// The drawing amendment number.
        /// </summary>
        public string DrawingNumberAmendment { get; set; }

        /// <summary>
        /// The remark text. Can be used to describe the nature of a change to the owner.
        /// </summary>
        public string Remark { get; set; }
    }
}
