/*
 * Attached properties that the theme's templates read: the icon name a button shows before its
 * content, the hint a text box shows while it is empty, and the corner radius of a button's or a
 * grid's frame.
 */
using System.Windows;

namespace PETheme.Controls
{
    /// <summary>
    /// Икона, подсказка и заобляне за бутони, полета и таблици (четат ги шаблоните на темата).
    /// </summary>
    public static class Ui
    {
        /// <summary>Icon name, a key of <see cref="IconGlyphs.Map"/>.</summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached(
            "Icon", typeof(string), typeof(Ui), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(Ui), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius", typeof(CornerRadius), typeof(Ui), new FrameworkPropertyMetadata(new CornerRadius(0)));

        public static string GetIcon(DependencyObject element) { return (string)element.GetValue(IconProperty); }
        public static void SetIcon(DependencyObject element, string value) { element.SetValue(IconProperty, value); }

        public static string GetPlaceholder(DependencyObject element) { return (string)element.GetValue(PlaceholderProperty); }
        public static void SetPlaceholder(DependencyObject element, string value) { element.SetValue(PlaceholderProperty, value); }

        public static CornerRadius GetCornerRadius(DependencyObject element) { return (CornerRadius)element.GetValue(CornerRadiusProperty); }
        public static void SetCornerRadius(DependencyObject element, CornerRadius value) { element.SetValue(CornerRadiusProperty, value); }
    }
}
