namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Name of an inspection plan version attribute key in one language. Held in the settings
    /// only, not in the project.
    /// </summary>
    public class LocalizedAttribute : ILocalized
    {
        public LocalizedAttribute(string languageCode, string localizedKey)
        {
            LanguageCode = languageCode;
            LocalizedKey = localizedKey;
        }

        /// <summary>
        /// Two-letter language code
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// Key name in this language
        /// </summary>
        public string LocalizedKey { get; set; }
    }
}
