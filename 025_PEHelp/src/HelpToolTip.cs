/*
 * Adds an attached IsEnabled property that gives any FrameworkElement a help tooltip looked up by
 * the element's Name. Turning it on subscribes to ToolTipOpening. When the tooltip is about to
 * open, the handler fetches the page declaration from HelpService and replaces the tooltip with a
 * screen tip built from its title and description.
 */
using PETheme.Controls;
using System.Windows;
using System.Windows.Controls;

namespace PEHelp
{
    public static class HelpToolTip
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty
            .RegisterAttached("IsEnabled", typeof(bool), typeof(HelpToolTip)
            , new FrameworkPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

        public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Remove the handler if it exists to avoid subscribing twice.
                element.ToolTipOpening -= Element_ToolTipOpening;

                if ((bool)e.NewValue)
                {
                    if (element.ToolTip == null)
                    {
                        // WPF raises ToolTipOpening only when ToolTip is non-null, so an empty
                        // placeholder is needed for the handler to ever run.
                        element.ToolTip = string.Empty;
                    }
                    element.ToolTipOpening += Element_ToolTipOpening;
                }
            }
        }

        private static void Element_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;

            PageDeclarationViewModel pageConfig = string.IsNullOrEmpty(element.Name) ?
                null :
                HelpService.GetPageDeclaration(element.Name);

            //If there is no configuration
            if (pageConfig is null || (string.IsNullOrEmpty(pageConfig.Title) && string.IsNullOrEmpty(pageConfig.Description)))
            {
                // Only the empty placeholder is kept from appearing; the element's own tooltip shows.
                e.Handled = Equals(element.ToolTip, string.Empty);
                return;
            }

            // The element keeps this ScreenTipContent as its tooltip after it closes, and later
            // openings replace it again.
            element.ToolTip = new ScreenTipContent(pageConfig.Title, pageConfig.Description);
        }
    }
}
