// Stand-in for AvalonDock (docking library, not served by any registry): the top of a layout tree.
using System;
using System.Collections.Generic;

namespace AvalonDock.Layout
{
    public class LayoutRoot : LayoutElement, ILayoutContainer
    {
        private LayoutPanel _rootPanel;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel(new LayoutDocumentPane());
        }

        public LayoutPanel RootPanel
        {
            get => _rootPanel;
            set
            {
                if (_rootPanel != null)
                {
                    _rootPanel.Parent = null;
                }

                _rootPanel = value;
                if (_rootPanel != null)
                {
                    _rootPanel.Parent = this;
                }

                RaiseUpdated();
            }
        }

        public IEnumerable<ILayoutElement> Children
        {
            get
            {
                if (RootPanel != null)
                {
                    yield return RootPanel;
                }
            }
        }

        /// <summary>
        /// Raised on every change of the tree or of a shown value.
        /// </summary>
        public event EventHandler Updated;

        internal new void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
