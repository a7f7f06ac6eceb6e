// Stand-in for AvalonDock (docking library, not served by any registry): the base of all layout parts.
namespace AvalonDock.Layout
{
    public abstract class LayoutElement : ILayoutElement
    {
        public ILayoutContainer Parent { get; internal set; }

        /// <summary>
        /// The root above this part, null while the part is not in a tree.
        /// </summary>
        public LayoutRoot Root
        {
            get
            {
                ILayoutElement element = this;
                while (element.Parent != null)
                {
                    element = element.Parent;
                }

                return element as LayoutRoot;
            }
        }

        /// <summary>
        /// Tells the root that the tree or a shown value changed, so the manager shows it anew.
        /// </summary>
        protected void RaiseUpdated()
        {
            Root?.RaiseUpdated();
        }
    }
}
