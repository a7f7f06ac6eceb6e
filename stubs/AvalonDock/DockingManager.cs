// Stand-in for AvalonDock (docking library, not served by any registry): the docking host. It keeps the layout, puts the
// items of AnchorablesSource and DocumentsSource into it (asking the LayoutUpdateStrategy first) and
// shows the layout plainly: panels as grids, panes as tab controls; nothing floats or auto-hides.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock
{
    /// <summary>
    /// A ContentControl in this stub that puts a freshly built tree of grids and tab controls into
    /// Content on each render, whereas AvalonDock's DockingManager derives from Control and draws
    /// the layout through its control template.
    /// </summary>
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register(nameof(Layout), typeof(LayoutRoot), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnLayoutChanged((LayoutRoot)e.OldValue)));

        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DockingManager)d).OnActiveContentChanged()));

        public static readonly DependencyProperty LayoutItemTemplateSelectorProperty = DependencyProperty.Register(nameof(LayoutItemTemplateSelector), typeof(DataTemplateSelector), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).Render()));

        public static readonly DependencyProperty LayoutItemContainerStyleProperty = DependencyProperty.Register(nameof(LayoutItemContainerStyle), typeof(Style), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnLayoutItemContainerStyleChanged()));

        private readonly Dictionary<object, LayoutItem> _items = new Dictionary<object, LayoutItem>();
        private bool _rendering;

        public DockingManager()
        {
            Layout = new LayoutRoot();
        }

        public LayoutRoot Layout
        {
            get => (LayoutRoot)GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        public IEnumerable AnchorablesSource
        {
            get => (IEnumerable)GetValue(AnchorablesSourceProperty);
            set => SetValue(AnchorablesSourceProperty, value);
        }

        public IEnumerable DocumentsSource
        {
            get => (IEnumerable)GetValue(DocumentsSourceProperty);
            set => SetValue(DocumentsSourceProperty, value);
        }

        /// <summary>
        /// The view model of the selected document.
        /// </summary>
        public object ActiveContent
        {
            get => GetValue(ActiveContentProperty);
            set => SetValue(ActiveContentProperty, value);
        }

        public DataTemplateSelector LayoutItemTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(LayoutItemTemplateSelectorProperty);
            set => SetValue(LayoutItemTemplateSelectorProperty, value);
        }

        /// <summary>
        /// Style for the LayoutItem of each shown content, e.g. binding Title and ContentId to the
        /// view model.
        /// </summary>
        public Style LayoutItemContainerStyle
        {
            get => (Style)GetValue(LayoutItemContainerStyleProperty);
            set => SetValue(LayoutItemContainerStyleProperty, value);
        }

        /// <summary>
        /// A plain property in this stub, so XAML bindings and styles cannot set it, unlike
        /// AvalonDock, where it is a dependency property.
        /// </summary>
        public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }

        private void OnLayoutChanged(LayoutRoot oldLayout)
        {
            if (oldLayout != null)
            {
                oldLayout.Updated -= OnLayoutUpdated;
            }

            if (Layout != null)
            {
                Layout.Updated += OnLayoutUpdated;

                // The items of the sources stay shown in a new layout: contents it holds are tied
                // to their items again, the rest are inserted.
                foreach (LayoutContent content in Layout.Descendents().OfType<LayoutContent>())
                {
                    if (content.Content != null && _items.TryGetValue(content.Content, out var item))
                    {
                        item.LayoutElement = content;
                    }
                }

                InsertMissing(AnchorablesSource, true);
                InsertMissing(DocumentsSource, false);
            }

            Render();
        }

        private void OnSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify)
            {
                oldNotify.CollectionChanged -= OnSourceCollectionChanged;
            }

            if (newSource is INotifyCollectionChanged newNotify)
            {
                newNotify.CollectionChanged += OnSourceCollectionChanged;
            }

            if (oldSource != null)
            {
                Remove(oldSource.Cast<object>().ToList());
            }

            InsertMissing(newSource, newSource == AnchorablesSource);
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var still = ((IEnumerable)sender).Cast<object>().ToList();
            Remove(_items.Keys.Where(k => !still.Contains(k) && !IsInOtherSource(k, sender)).ToList());
            InsertMissing((IEnumerable)sender, sender == AnchorablesSource);
        }

        private bool IsInOtherSource(object item, object source)
        {
            var other = source == AnchorablesSource ? DocumentsSource : AnchorablesSource;
            return other != null && other.Cast<object>().Contains(item);
        }

        private void Remove(IList<object> items)
        {
            foreach (object item in items)
            {
                _items.Remove(item);
                foreach (LayoutContent content in Layout.Descendents().OfType<LayoutContent>().Where(c => c.Content == item).ToList())
                {
                    ((ILayoutGroup)content.Parent).RemoveChildElement(content);
                }
            }
        }

        private void InsertMissing(IEnumerable source, bool anchorables)
        {
            if (source == null || Layout == null)
            {
                return;
            }

            var shown = Layout.Descendents().OfType<LayoutContent>().Select(c => c.Content).ToList();
            foreach (object item in source.Cast<object>().Where(i => !shown.Contains(i)).ToList())
            {
                LayoutContent content = anchorables ? new LayoutAnchorable() : (LayoutContent)new LayoutDocument();
                content.Content = item;
                if (!_items.TryGetValue(item, out var layoutItem))
                {
                    layoutItem = new LayoutItem(item) { Style = LayoutItemContainerStyle };
                    _items[item] = layoutItem;
                }

                layoutItem.LayoutElement = content;

                if (content is LayoutAnchorable anchorable)
                {
                    if (LayoutUpdateStrategy?.BeforeInsertAnchorable(Layout, anchorable, null) != true)
                    {
                        DefaultAnchorablePane().Children.Add(anchorable);
                    }

                    LayoutUpdateStrategy?.AfterInsertAnchorable(Layout, anchorable);
                }
                else
                {
                    var document = (LayoutDocument)content;
                    if (LayoutUpdateStrategy?.BeforeInsertDocument(Layout, document, null) != true)
                    {
                        DefaultDocumentPane().Children.Add(document);
                    }

                    LayoutUpdateStrategy?.AfterInsertDocument(Layout, document);
                    document.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The first tool pane of the layout, or a new one at the right of the root panel.
        /// </summary>
        private LayoutAnchorablePane DefaultAnchorablePane()
        {
            var pane = Layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutAnchorablePane();
                Layout.RootPanel.Children.Add(pane);
            }

            return pane;
        }

        private LayoutDocumentPane DefaultDocumentPane()
        {
            var pane = Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutDocumentPane();
                Layout.RootPanel.Children.Insert(0, pane);
            }

            return pane;
        }

        private void OnLayoutItemContainerStyleChanged()
        {
            foreach (LayoutItem item in _items.Values)
            {
                item.Style = LayoutItemContainerStyle;
            }
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            if (!_rendering)
            {
                Dispatcher.BeginInvoke(new Action(Render));
                _rendering = true;
            }
        }

        private void OnActiveContentChanged()
        {
            var content = Layout?.Descendents().OfType<LayoutContent>().FirstOrDefault(c => c.Content != null && c.Content == ActiveContent);
            if (content != null)
            {
                content.IsSelected = true;
            }
        }

        private void Render()
        {
            _rendering = false;
            Content = Layout?.RootPanel == null ? null : Build(Layout.RootPanel);
        }

        private static bool IsShown(ILayoutElement element)
        {
            switch (element)
            {
                case LayoutDocumentPane _:
                    return true;
                case LayoutAnchorable anchorable:
                    return anchorable.IsVisible;
                case LayoutContent _:
                    return true;
                case ILayoutContainer container:
                    return container.Children.Any(IsShown);
                default:
                    return false;
            }
        }

        private UIElement Build(ILayoutElement element)
        {
            if (element is ILayoutGroup group && !(element is LayoutDocumentPane) && !(element is LayoutAnchorablePane))
            {
                var horizontal = (Orientation)(element.GetType().GetProperty(nameof(LayoutPanel.Orientation))?.GetValue(element) ?? Orientation.Horizontal) == Orientation.Horizontal;
                var grid = new Grid();
                foreach (ILayoutElement child in group.Children.Where(IsShown))
                {
                    var size = (GridLength)child.GetType().GetProperty(horizontal ? "DockWidth" : "DockHeight").GetValue(child);
                    var part = Build(child);
                    if (horizontal)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                        Grid.SetColumn(part, grid.ColumnDefinitions.Count - 1);
                    }
                    else
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = size });
                        Grid.SetRow(part, grid.RowDefinitions.Count - 1);
                    }

                    grid.Children.Add(part);
                }

                return grid;
            }

            var tabs = new TabControl();
            foreach (LayoutContent content in ((ILayoutContainer)element).Children.Where(IsShown).Cast<LayoutContent>())
            {
                // Each tab here shows the Title as its header and has no close button or context
                // menu, so the user cannot close or float a document or tool as in AvalonDock;
                // contents go away here when their item leaves a source or a read layout drops
                // them.
                var tab = new TabItem
                {
                    Header = content.Title,
                    Tag = content,
                    Content = new ContentPresenter { Content = content.Content, ContentTemplateSelector = LayoutItemTemplateSelector },
                };
                tabs.Items.Add(tab);
                if (content.IsSelected)
                {
                    tabs.SelectedItem = tab;
                }
            }

            tabs.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == tabs && tabs.SelectedItem is TabItem { Tag: LayoutContent selected })
                {
                    SelectQuietly(selected);
                }
            };
            return tabs;
        }

        /// <summary>
        /// A tab picked by the user selects its content without showing the layout anew.
        /// </summary>
        private void SelectQuietly(LayoutContent content)
        {
            Layout.Updated -= OnLayoutUpdated;
            content.IsSelected = true;
            Layout.Updated += OnLayoutUpdated;

            // Only a document pick sets ActiveContent here, and picking a tool leaves it
            // unchanged; in AvalonDock, activating an anchorable makes it the active content as
            // well.
            if (content is LayoutDocument)
            {
                ActiveContent = content.Content;
            }
        }
    }
}
