namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// Part and drawing data of an *.icp file.
    /// </summary>
    public class FileHeader
    {
        public bool IsEdited { get; set; }

        public string PartNo { get; set; }

        public string PartLabel { get; set; }

        public string PartRevision { get; set; }

        public string DrawingNo { get; set; }

        public string DrawingRevision { get; set; }

        public string Comment { get; set; }
    }
}
