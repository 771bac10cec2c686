/*
 * Two attached string properties, Title and Description, build an element's tooltip. Each change
 * replaces the tooltip with a new ScreenTipContent panel holding a semibold title and a dimmer
 * wrapped description, or clears it when both strings are empty. A tooltip set by other code is
 * never touched.
 */
using System.Windows;
using System.Windows.Controls;

namespace PETheme.Controls
{
    /// <summary>
    /// Attached properties that give an element a tooltip with a bold title
    /// and a secondary description.
    /// </summary>
    public static class ScreenTip
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
            "Title", typeof(string), typeof(ScreenTip), new FrameworkPropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.RegisterAttached(
            "Description", typeof(string), typeof(ScreenTip), new FrameworkPropertyMetadata(null, OnChanged));

        public static string GetTitle(DependencyObject element) { return (string)element.GetValue(TitleProperty); }
        public static void SetTitle(DependencyObject element, string value) { element.SetValue(TitleProperty, value); }
        public static string GetDescription(DependencyObject element) { return (string)element.GetValue(DescriptionProperty); }
        public static void SetDescription(DependencyObject element, string value) { element.SetValue(DescriptionProperty, value); }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On an object that is not a FrameworkElement, the values are stored but no tooltip is
            // built.
            var element = d as FrameworkElement;
            if (element == null)
                return;

            // Do not overwrite a tooltip explicitly set by hand.
            var existing = element.ReadLocalValue(FrameworkElement.ToolTipProperty);
            if (existing != DependencyProperty.UnsetValue && !(existing is ScreenTipContent))
                return;

            // Both values are read afresh because only one of them changed. Setting Title and then
            // Description rebuilds the panel twice, and the second build contains both lines.
            var title = GetTitle(element);
            var description = GetDescription(element);
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(description))
            {
                // Only a tooltip this class created is cleared here, since a tooltip set by other
                // code already caused an early return above.
                element.ClearValue(FrameworkElement.ToolTipProperty);
                return;
            }
            element.ToolTip = new ScreenTipContent(title, description);
        }
    }

    /// <summary>Tooltip content used by <see cref="ScreenTip"/>.</summary>
    public class ScreenTipContent : StackPanel
    {
        /// <summary>
        /// The width is capped at 340 so long text wraps instead of widening the tooltip. Each line
        /// is added only when its text is non-empty.
        /// </summary>
        public ScreenTipContent(string title, string description)
        {
            MaxWidth = 340;
            if (!string.IsNullOrEmpty(title))
            {
                Children.Add(new TextBlock
                {
                    Text = title,
                    FontWeight = FontWeights.SemiBold,
                    TextWrapping = TextWrapping.Wrap
                });
            }
            if (!string.IsNullOrEmpty(description))
            {
                // The description is shown at 85% opacity and gets a 4-pixel gap above it only
                // when a title precedes it.
                Children.Add(new TextBlock
                {
                    Text = description,
                    TextWrapping = TextWrapping.Wrap,
                    Opacity = 0.85,
                    Margin = new Thickness(0, string.IsNullOrEmpty(title) ? 0 : 4, 0, 0)
                });
            }
        }
    }
}
