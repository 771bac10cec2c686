/*
 * Picks a DataTemplate from the container's resources: the separator for a null item, the comparer
 * template for a PEComparersService.ResourceComparer, and no template for anything else.
 */
using System.Windows;
using System.Windows.Controls;

namespace PETheme.DataTemplates
{
    /// <summary>
    /// Избира готовия DataTemplate: разделител (null) или регистър.
    /// </summary>
    public class ComparerDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement control = container as FrameworkElement;
            if (control == null) return null;

            // FindResource throws on a missing key, and the as cast gives null if the resource is
            // not a DataTemplate.
            DataTemplate separatorTemplate = control.FindResource("SeparatorStyle") as DataTemplate;
            DataTemplate comparerStyle = control.FindResource("ComparerStyle") as DataTemplate;

            if (item == null) return separatorTemplate;

            if (item is PEComparersService.ResourceComparer) return comparerStyle;

            return null;
        }
    }
}
