// Test-side filler for Mono (no PresentationCore there): System.Windows.Media.ImageSource, the type of the viewer's
// rendered drawing, which its documents hold.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
