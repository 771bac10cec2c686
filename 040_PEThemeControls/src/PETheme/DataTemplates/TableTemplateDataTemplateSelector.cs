/*
 * Picks one of two DataTemplates found from the container's resources: the separator template for
 * a null item and the row template for any other item.
 */
using System.Windows;
using System.Windows.Controls;

namespace PETheme.DataTemplates
{
    /// <summary>
    /// Избира готовия DataTemplate: разделител (null) или ред от таблицата.
    /// </summary>
    public class TableTemplateDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement control = container as FrameworkElement;
            // A container that is not a FrameworkElement gets no template.
            if (control == null) return null;

            // FindResource throws if a key cannot be found, and both lookups run on every call
            // even though only one result is used.
            DataTemplate separatorTemplate = control.FindResource("TableTemplateSeparatorDataTemplate") as DataTemplate;
            DataTemplate templateTemplate = control.FindResource("TableTemplateDataTemplate") as DataTemplate;

            return item == null ? separatorTemplate : templateTemplate;
        }
    }
}
