// Stand-in for AvalonDock (docking library, not served by any registry): a layout part with an ordered list of children.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace AvalonDock.Layout
{
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer, ILayoutGroup where T : class, ILayoutElement
    {
        private GridLength _dockWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _dockHeight = new GridLength(1, GridUnitType.Star);

        protected LayoutGroup()
        {
            Children = new ObservableCollection<T>();
            Children.CollectionChanged += OnChildrenCollectionChanged;
        }

        public ObservableCollection<T> Children { get; }

        IEnumerable<ILayoutElement> ILayoutContainer.Children => Children.Cast<ILayoutElement>();

        public GridLength DockWidth
        {
            get => _dockWidth;
            set
            {
                _dockWidth = value;
                RaiseUpdated();
            }
        }

        public GridLength DockHeight
        {
            get => _dockHeight;
            set
            {
                _dockHeight = value;
                RaiseUpdated();
            }
        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutElement child in e.OldItems.OfType<LayoutElement>().Where(c => c.Parent == this))
                {
                    child.Parent = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (LayoutElement child in e.NewItems.OfType<LayoutElement>())
                {
                    // A part lives in one place only: it leaves its former group first.
                    if (child.Parent != null && child.Parent != this)
                    {
                        (child.Parent as ILayoutGroup)?.RemoveChildElement(child);
                    }

                    child.Parent = this;
                }
            }

            // Adding or removing children reaches the DockingManager only through the root's
            // Updated event; AvalonDock's layout groups also raise ChildrenCollectionChanged and
            // PropertyChanged, which this stub does not.
            RaiseUpdated();
        }

        public void RemoveChildElement(ILayoutElement element)
        {
            if (element is T child)
            {
                Children.Remove(child);
            }
        }
    }
}
