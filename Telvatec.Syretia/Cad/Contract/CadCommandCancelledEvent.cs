/*
 * Immutable record of a cancelled command: the document it ran on, its name and the complete
 * command text, all fixed in the constructor.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A command on the document was cancelled.
    /// </summary>
    public class CadCommandCancelledEvent
    {
        public CadCommandCancelledEvent(ICadDocument cadDocument, string name, string completeCommand)
        {
            CadDocument = cadDocument;
            Name = name;
            CompleteCommand = completeCommand;
        }

        public ICadDocument CadDocument { get; }

        public string Name { get; }

        public string CompleteCommand { get; }
    }
}
