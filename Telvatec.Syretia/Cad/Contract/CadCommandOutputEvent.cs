namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// Text a command writes to the command prompt.
    /// </summary>
    public class CadCommandOutputEvent
    {
        public CadCommandOutputEvent(ICadDocument cadDocument, string text, bool addNewLine)
        {
            CadDocument = cadDocument;
            Text = text;
            AddNewLine = addNewLine;
        }

        public ICadDocument CadDocument { get; }

        public string Text { get; }

        /// <summary>
        /// Gets whether the text starts a new line instead of continuing the last one.
        /// </summary>
        public bool AddNewLine { get; }
    }
}
