// Test-side filler for Mono (no PresentationCore there): System.Windows.Media.Colors, the named colours the code uses.
namespace System.Windows.Media
{
    public static class Colors
    {
        public static Color Black => Color.FromRgb(0, 0, 0);

        public static Color Green => Color.FromRgb(0, 128, 0);

        public static Color Red => Color.FromRgb(255, 0, 0);

        public static Color White => Color.FromRgb(255, 255, 255);
    }
}
