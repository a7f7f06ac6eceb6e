// Stand-in for AvalonDock (docking library, not served by any registry): the element that the manager's LayoutItemContainerStyle styles for each shown content.
using System.Windows;
using AvalonDock.Layout;

namespace AvalonDock.Controls
{
    /// <summary>
    /// Its DataContext and Model are the shown view model; Title, ContentId and IsSelected set on
    /// it (by the container style) go to the layout content.
    /// </summary>
    public class LayoutItem : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutItem),
            new PropertyMetadata(null, (d, e) => ((LayoutItem)d).Push()));

        public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register(nameof(ContentId), typeof(string), typeof(LayoutItem),
            new PropertyMetadata(null, (d, e) => ((LayoutItem)d).Push()));

        private LayoutContent _layoutElement;

        internal LayoutItem(object model)
        {
            Model = model;
            DataContext = model;
        }

        public object Model { get; }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string ContentId
        {
            get => (string)GetValue(ContentIdProperty);
            set => SetValue(ContentIdProperty, value);
        }

        public LayoutContent LayoutElement
        {
            get => _layoutElement;
            internal set
            {
                _layoutElement = value;
                Push();
            }
        }

        private void Push()
        {
            if (_layoutElement == null)
            {
                return;
            }

            if (ContentId != null)
            {
                _layoutElement.ContentId = ContentId;
            }

            if (Title != null)
            {
                _layoutElement.Title = Title;
            }
        }
    }
}
