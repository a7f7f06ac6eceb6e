using System;
using System.IO;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// Looks up the SHX fonts shipped in the Fonts folder beside the program.
    /// </summary>
    public class CadResources : ICadResources
    {
        private readonly string _fontDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts");

        public string GetShxFontFileName(string fontName)
        {
            if (string.IsNullOrEmpty(fontName))
            {
                return null;
            }

            // The drawing may name the font with or without its extension.
            var fileName = Path.HasExtension(fontName) ? Path.GetFileName(fontName) : fontName + ".shx";
            var path = Path.Combine(_fontDirectory, fileName);
            return File.Exists(path) ? path : null;
        }
    }
}
