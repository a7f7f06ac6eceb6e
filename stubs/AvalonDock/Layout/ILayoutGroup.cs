// Stand-in for AvalonDock (docking library, not served by any registry): a container whose children can be taken out.
namespace AvalonDock.Layout
{
    public interface ILayoutGroup : ILayoutContainer
    {
        void RemoveChildElement(ILayoutElement element);
    }
}
