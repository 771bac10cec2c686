/*
 * A single glyph of the Windows icon font, chosen by name through IconGlyphs.Map and drawn at Size
 * in the element's Foreground. An unknown or empty name draws nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PETheme.Controls
{
    /// <summary>
    /// Икона по име (ключ от <see cref="IconGlyphs.Map"/>) с размер <see cref="Size"/>.
    /// </summary>
    public class Icon : TextBlock
    {
        /// <summary>Segoe Fluent Icons on Windows 11, Segoe MDL2 Assets on Windows 10.</summary>
        private static readonly FontFamily IconFont = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets");

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(string), typeof(Icon), new FrameworkPropertyMetadata(null, OnKindChanged));

        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            "Size", typeof(double), typeof(Icon), new FrameworkPropertyMetadata(16d, OnSizeChanged));

        public Icon()
        {
            FontFamily = IconFont;
            FontSize = Size;
            TextAlignment = TextAlignment.Center;
        }

        public string Kind
        {
            get { return (string)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string glyph;
            string kind = e.NewValue as string;
            ((Icon)d).Text = kind != null && IconGlyphs.Map.TryGetValue(kind, out glyph) ? glyph : string.Empty;
        }

        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Icon)d).FontSize = (double)e.NewValue;
        }
    }
}
