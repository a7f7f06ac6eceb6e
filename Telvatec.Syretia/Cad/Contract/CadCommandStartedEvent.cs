/*
 * Immutable record of a started command: the document it runs on, its name and the complete
 * command text, all fixed in the constructor.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A command has started on the document.
    /// </summary>
    public class CadCommandStartedEvent
    {
        public CadCommandStartedEvent(ICadDocument cadDocument, string name, string completeCommand)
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
