namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// A value to pick from a list: its number, its name and the localized text shown for it.
    /// </summary>
    public class TranslatedItem
    {
        public int Incidence { get; set; }

        public string Name { get; set; }

        public string Localized { get; set; }
    }
}
