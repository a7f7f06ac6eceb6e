// Stand-in for AvalonDock (docking library, not served by any registry): a tabbed pane of tools.
namespace AvalonDock.Layout
{
    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>, ILayoutPanelElement
    {
        public LayoutAnchorablePane()
        {
        }

        public LayoutAnchorablePane(LayoutAnchorable anchorable)
        {
            Children.Add(anchorable);
        }
    }
}
