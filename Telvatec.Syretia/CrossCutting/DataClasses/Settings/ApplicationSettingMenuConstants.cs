using System.Windows.Media;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Settings
{
    /// <summary>
    /// Fixed values of the application settings.
    /// </summary>
    public static class ApplicationSettingMenuConstants
    {
        /// <summary>
        /// Compare colours: added characteristics green, removed ones red.
        /// </summary>
        public static Color[] ColorPaletteRedGreen { get; } = { Colors.Green, Colors.Red };
    }
}
