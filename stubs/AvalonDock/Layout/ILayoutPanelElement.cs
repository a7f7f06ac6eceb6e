// Stand-in for AvalonDock (docking library, not served by any registry): a layout part that may sit in a LayoutPanel.
namespace AvalonDock.Layout
{
    public interface ILayoutPanelElement : ILayoutElement
    {
    }
}
