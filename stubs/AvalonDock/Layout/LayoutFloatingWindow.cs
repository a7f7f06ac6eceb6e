// Stand-in for AvalonDock (docking library, not served by any registry): a floating window of panes. The stand-in shows everything docked, so no layout holds one.
using System.Collections.Generic;

namespace AvalonDock.Layout
{
    public abstract class LayoutFloatingWindow : LayoutElement, ILayoutContainer
    {
        public abstract IEnumerable<ILayoutElement> Children { get; }
    }
}
