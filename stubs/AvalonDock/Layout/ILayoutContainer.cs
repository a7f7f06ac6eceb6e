// Stand-in for AvalonDock (docking library, not served by any registry): a layout part that holds others.
using System.Collections.Generic;

namespace AvalonDock.Layout
{
    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
    }
}
