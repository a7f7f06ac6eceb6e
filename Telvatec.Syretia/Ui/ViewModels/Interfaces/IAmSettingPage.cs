namespace Telvatec.Syretia.Ui.ViewModels.Interfaces
{
    /// <summary>
    /// A page of the application settings; the menu saves each page when the settings are applied.
    /// </summary>
    public interface IAmSettingPage
    {
        void SaveSettings();
    }
}
