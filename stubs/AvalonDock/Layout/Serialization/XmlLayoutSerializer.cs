// Stand-in for AvalonDock (docking library, not served by any registry): writes a manager's layout as XML and reads it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private static readonly GridLengthConverter GridLengthConverter = new GridLengthConverter();

        private readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            _manager = manager;
        }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(TextWriter writer)
        {
            new XDocument(Write(_manager.Layout)).Save(writer);
        }

        public void Deserialize(TextReader reader)
        {
            Apply(XDocument.Load(reader));
        }

        public void Deserialize(string filepath)
        {
            using (var reader = new StreamReader(filepath))
            {
                Deserialize(reader);
            }
        }

        private void Apply(XDocument document)
        {
            var previous = _manager.Layout.Descendents().OfType<LayoutContent>().Where(c => c.ContentId != null).ToList();
            var root = (LayoutRoot)Read(document.Root);

            foreach (LayoutContent content in root.Descendents().OfType<LayoutContent>().ToList())
            {
                var args = new LayoutSerializationCallbackEventArgs(content, previous.FirstOrDefault(p => p.ContentId == content.ContentId)?.Content);
                LayoutSerializationCallback?.Invoke(this, args);

                if (args.Cancel || args.Content == null)
                {
                    ((ILayoutGroup)content.Parent).RemoveChildElement(content);
                }
                else
                {
                    content.Content = args.Content;
                }
            }

            _manager.Layout = root;
        }

        private static XElement Write(ILayoutElement element)
        {
            // This stub names each element after its layout class and writes its own XML shape.
            // AvalonDock's serializer is built on XmlSerializer and writes elements such as
            // RootPanel, so files from one cannot be read by the other.
            var node = new XElement(element.GetType().Name);
            switch (element)
            {
                case LayoutPanel panel:
                    node.SetAttributeValue(nameof(LayoutPanel.Orientation), panel.Orientation);
                    break;
                case LayoutAnchorablePaneGroup group:
                    node.SetAttributeValue(nameof(LayoutAnchorablePaneGroup.Orientation), group.Orientation);
                    break;
                case LayoutDocumentPaneGroup group:
                    node.SetAttributeValue(nameof(LayoutDocumentPaneGroup.Orientation), group.Orientation);
                    break;
                case LayoutContent content:
                    node.SetAttributeValue(nameof(LayoutContent.ContentId), content.ContentId);
                    node.SetAttributeValue(nameof(LayoutContent.Title), content.Title);
                    node.SetAttributeValue(nameof(LayoutContent.IsSelected), content.IsSelected);
                    if (content is LayoutAnchorable anchorable)
                    {
                        node.SetAttributeValue(nameof(LayoutAnchorable.IsVisible), anchorable.IsVisible);
                    }

                    break;
            }

            var size = element.GetType().GetProperty("DockWidth");
            if (size != null)
            {
                node.SetAttributeValue("DockWidth", GridLengthConverter.ConvertToInvariantString(size.GetValue(element)));
                node.SetAttributeValue("DockHeight", GridLengthConverter.ConvertToInvariantString(element.GetType().GetProperty("DockHeight").GetValue(element)));
            }

            if (element is ILayoutContainer container)
            {
                node.Add(container.Children.Select(Write));
            }

            return node;
        }

        private static ILayoutElement Read(XElement node)
        {
            var type = typeof(LayoutRoot).Assembly.GetType(typeof(LayoutRoot).Namespace + "." + node.Name.LocalName, true);
            var element = (ILayoutElement)Activator.CreateInstance(type);
            var children = node.Elements().Select(Read).ToList();

            foreach (XAttribute attribute in node.Attributes())
            {
                var property = type.GetProperty(attribute.Name.LocalName);
                object value;
                if (property.PropertyType == typeof(Orientation))
                {
                    value = Enum.Parse(typeof(Orientation), attribute.Value);
                }
                else if (property.PropertyType == typeof(GridLength))
                {
                    value = GridLengthConverter.ConvertFromInvariantString(attribute.Value);
                }
                else if (property.PropertyType == typeof(bool))
                {
                    value = bool.Parse(attribute.Value);
                }
                else
                {
                    value = attribute.Value;
                }

                property.SetValue(element, value);
            }

            if (element is LayoutRoot root)
            {
                root.RootPanel = (LayoutPanel)children.Single();
                return root;
            }

            // The group's Children collection takes each child of its own element type.
            var collection = (System.Collections.IList)type.GetProperty("Children").GetValue(element);
            collection.Clear();
            foreach (ILayoutElement child in children)
            {
                collection.Add(child);
            }

            return element;
        }
    }
}
