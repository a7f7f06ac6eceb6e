/*
 * Finds a template by looking up implicit DataTemplate resources keyed first on the item's runtime
 * type and then on each interface it implements. This lets a template declared for an interface
 * apply to every implementing class.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Selectors
{
    public sealed class InterfaceTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return base.SelectTemplate(null, container);

            var containerElement = container as FrameworkElement;

            if (containerElement == null) return base.SelectTemplate(item, container);

            var impType = item.GetType();
            var interfaces = impType.GetInterfaces();

            var dataTemplateKeys = Enumerable.Repeat(impType, 1)
                                             .Concat(interfaces)
                                             .Select(t => new DataTemplateKey(t));

            var resolvedTemplates = dataTemplateKeys.Select(t => containerElement.TryFindResource(t));

            // Lookups run lazily, so the search stops at the first key that resolves to a
            // DataTemplate. A template for the concrete type wins over any interface template.
            var appliableTemplate = resolvedTemplates.OfType<DataTemplate>().FirstOrDefault();

            return appliableTemplate ?? base.SelectTemplate(item, container);
        }
    }
}
