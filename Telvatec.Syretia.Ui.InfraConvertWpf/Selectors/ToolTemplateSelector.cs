/*
 * Finds a tool's template by naming convention: the tool's Name plus "Template" is looked up as a
 * resource, starting from the container element.
 */
using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.Ui.ViewModels.ToolManager;
using System.Windows;
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Selectors
{
    public class ToolTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;

            var frameworkElement = container as FrameworkElement;
            if (frameworkElement != null)
            {
                var tool = item as ToolBase;
                if (tool != null)
                {
                    // For example, a tool named Grid looks up the key GridTemplate.
                    string resourceKeyName = tool.Name + "Template";
                    template = frameworkElement.TryFindResource(resourceKeyName) as DataTemplate;
                }
            }

            // Returns an empty DataTemplate rather than null when nothing resolves.
            return template ?? new DataTemplate();
        }
    }
}
