/*
 * Immutable record of a failed command: its document, name, complete command text and failure
 * message, all set once in the constructor and read-only afterwards.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A command on the document failed.
    /// </summary>
    public class CadCommandFailedEvent
    {
        public CadCommandFailedEvent(ICadDocument cadDocument, string name, string completeCommand, string message)
        {
            CadDocument = cadDocument;
            Name = name;
            CompleteCommand = completeCommand;
            Message = message;
        }

        public ICadDocument CadDocument { get; }

        public string Name { get; }

        public string CompleteCommand { get; }

        public string Message { get; }
    }
}
