// Stand-in for AvalonDock (docking library, not served by any registry): a tool pane content that can be hidden and shown again.
namespace AvalonDock.Layout
{
    public class LayoutAnchorable : LayoutContent
    {
        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaiseUpdated();
            }
        }
    }
}
