/*
 * Tooltip content with an image, a bold title and a wrapped description; its look is the
 * BasicTooltip style of the theme.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PETheme.Controls
{
    /// <summary>
    /// Holds the three parts of a tooltip as dependency properties and adds no logic of its own.
    /// All three default to null and have no change callbacks, so each value reaches the screen
    /// only through the theme template's bindings to Title, Description and Image. Any part left
    /// unset stays null, and the template decides how that part looks when empty.
    /// </summary>
    public class BasicTooltip : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(BasicTooltip), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Typed as string, so only plain text fits here; richer content would need a template
        /// change.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            "Description", typeof(string), typeof(BasicTooltip), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            "Image", typeof(ImageSource), typeof(BasicTooltip), new FrameworkPropertyMetadata(null));

        static BasicTooltip()
        {
            // Points the default style key at this type, so WPF applies the theme style keyed by
            // BasicTooltip instead of falling back to the style for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BasicTooltip), new FrameworkPropertyMetadata(typeof(BasicTooltip)));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
