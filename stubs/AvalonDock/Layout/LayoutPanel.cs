// Stand-in for AvalonDock (docking library, not served by any registry): a row or column of panes.
using System.Windows.Controls;

namespace AvalonDock.Layout
{
    public class LayoutPanel : LayoutGroup<ILayoutPanelElement>, ILayoutPanelElement
    {
        private Orientation _orientation;

        public LayoutPanel()
        {
        }

        public LayoutPanel(ILayoutPanelElement firstChild)
        {
            Children.Add(firstChild);
        }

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
