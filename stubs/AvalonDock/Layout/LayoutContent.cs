// Stand-in for AvalonDock (docking library, not served by any registry): a document or tool shown in a pane.
namespace AvalonDock.Layout
{
    public abstract class LayoutContent : LayoutElement
    {
        private string _title;
        private object _content;
        private bool _isSelected;

        public string ContentId { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaiseUpdated();
            }
        }

        public object Content
        {
            get => _content;
            set
            {
                _content = value;
                RaiseUpdated();
            }
        }

        /// <summary>
        /// Selecting a content unselects the others of its pane.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                if (value && Parent != null)
                {
                    foreach (LayoutContent other in Parent.Children)
                    {
                        if (other != this)
                        {
                            other._isSelected = false;
                        }
                    }
                }

                RaiseUpdated();
            }
        }
    }
}
