namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A warning of the kernel about one document.
    /// </summary>
    public class CadDocumentWarningEvent
    {
        public CadDocumentWarningEvent(ICadDocument cadDocument, string message, string groupName)
        {
            CadDocument = cadDocument;
            Message = message;
            GroupName = groupName;
        }

        public ICadDocument CadDocument { get; }

        public string Message { get; }

        public string GroupName { get; }
    }
}
