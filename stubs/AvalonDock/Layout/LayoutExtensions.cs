// Stand-in for AvalonDock (docking library, not served by any registry): walking the layout tree.
using System.Collections.Generic;

namespace AvalonDock.Layout
{
    public static class LayoutExtensions
    {
        /// <summary>
        /// All parts below the element, depth first in child order.
        /// </summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            if (element is ILayoutContainer container)
            {
                foreach (ILayoutElement child in container.Children)
                {
                    yield return child;
                    foreach (ILayoutElement descendent in child.Descendents())
                    {
                        yield return descendent;
                    }
                }
            }
        }

        /// <summary>
        /// The nearest part of type T above the element, or null.
        /// </summary>
        public static T FindParent<T>(this ILayoutElement element)
        {
            ILayoutContainer parent = element.Parent;
            while (parent != null && !(parent is T))
            {
                parent = parent.Parent;
            }

            return parent is T found ? found : default;
        }
    }
}
