namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// Files the cad kernel asks for while it reads a drawing.
    /// </summary>
    public interface ICadResources
    {
        /// <summary>
        /// Gets the full path of the SHX font file with the given name, or null when the program
        /// has no such file.
        /// </summary>
        string GetShxFontFileName(string fontName);
    }
}
