/*
 * Immutable record of a finished command: the document it ran on, its name and the complete
 * command text, all fixed in the constructor.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A command has finished on the document.
    /// </summary>
    public class CadCommandFinishedEvent
    {
        public CadCommandFinishedEvent(ICadDocument cadDocument, string name, string completeCommand)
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
