// Stand-in for AvalonDock (docking library, not served by any registry): a tabbed pane of documents.
namespace AvalonDock.Layout
{
    public class LayoutDocumentPane : LayoutGroup<LayoutContent>, ILayoutPanelElement
    {
        public LayoutDocumentPane()
        {
        }

        public LayoutDocumentPane(LayoutContent firstChild)
        {
            Children.Add(firstChild);
        }
    }
}
