namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// A CAD element a characteristic refers to.
    /// </summary>
    public class CadElementInfos
    {
        public string ObjectId { get; set; }

        public int Color { get; set; }

        public int Linewidth { get; set; }
    }
}
