// Stand-in for AvalonDock (docking library, not served by any registry): a row or column of tool panes.
using System.Windows.Controls;

namespace AvalonDock.Layout
{
    public class LayoutAnchorablePaneGroup : LayoutGroup<LayoutAnchorablePane>, ILayoutPanelElement
    {
        private Orientation _orientation;

        public Orientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                RaiseUpdated();
            }
        }
    }
}
