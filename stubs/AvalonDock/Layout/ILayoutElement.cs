// Stand-in for AvalonDock (docking library, not served by any registry): a part of the layout tree.
namespace AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }

        LayoutRoot Root { get; }
    }
}
