// Stand-in for AvalonDock (docking library, not served by any registry): a document content.
namespace AvalonDock.Layout
{
    public class LayoutDocument : LayoutContent
    {
    }
}
