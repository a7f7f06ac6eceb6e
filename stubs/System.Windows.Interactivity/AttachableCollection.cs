// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): a collection whose items attach to the element it belongs to.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.Windows.Interactivity
{
    public abstract class AttachableCollection<T> : FreezableCollection<T> where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> _attached = new List<T>();

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// In this stub a second element simply replaces the first, while the library's collection
        /// throws when another element already hosts it.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (T item in this)
            {
                AttachItem(item);
            }
        }

        public void Detach()
        {
            foreach (T item in _attached.ToList())
            {
                item.Detach();
            }

            _attached.Clear();
            AssociatedObject = null;
        }

        private void AttachItem(T item)
        {
            // A duplicate item passes silently here, but the library throws on adding it.
            if (AssociatedObject != null && !_attached.Contains(item))
            {
                item.Attach(AssociatedObject);
                _attached.Add(item);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (T item in _attached.Where(a => !Contains(a)).ToList())
            {
                item.Detach();
                _attached.Remove(item);
            }

            foreach (T item in this)
            {
                AttachItem(item);
            }
        }
    }
}
