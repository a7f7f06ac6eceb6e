/*
 * A per-language entry, identified by the language code it holds.
 */
namespace Telvatec.Syretia.CrossCutting.DataModel
{
    public interface ILocalized
    {
        string LanguageCode { get; set; }
    }
}
