/*
 * Lets the user pick a colour as a hex string, either from a fixed set of preset swatches or by
 * typing a hex value. SelectedColorHex binds two-way by default, and its value also paints the
 * swatch button. Clicking that button copies the current value into the hex box and opens the
 * palette popup. A successful pick writes the property and closes the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EldaDorView
{
    public partial class ColorSwatchPicker : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The default matches the first preset.
        /// </summary>
        public static readonly DependencyProperty SelectedColorHexProperty =
            DependencyProperty.Register(nameof(SelectedColorHex), typeof(string), typeof(ColorSwatchPicker),
                new FrameworkPropertyMetadata("#FF0F6CBD", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly string[] PresetColors =
        {
            "#FF0F6CBD", "#FF137333", "#FF0B7285", "#FFD9480F", "#FFC92A2A",
            "#FFF59E0B", "#FF7048E8", "#FFD6336C", "#FF2B8A3E", "#FF1864AB",
            "#FFE8590C", "#FF5F3DC4", "#FF212529", "#FF495057", "#FF868E96",
            "#FF0CA678", "#FF74B816", "#FFFCC419"
        };

        public ColorSwatchPicker()
        {
            InitializeComponent();
            SwatchList.ItemsSource = PresetColors;
        }

        public string SelectedColorHex
        {
            get { return (string)GetValue(SelectedColorHexProperty); }
            set { SetValue(SelectedColorHexProperty, value); }
        }

        private void SwatchButton_Click(object sender, RoutedEventArgs e)
        {
            HexInput.Text = SelectedColorHex ?? string.Empty;
            PalettePopup.IsOpen = true;
        }

        private void PaletteSwatch_Click(object sender, RoutedEventArgs e)
        {
            var border = sender as FrameworkElement;
            // The sender is the swatch Button from the item template, whose Tag is bound to its
            // preset string; anything without a string Tag is ignored.
            var tag = border != null ? border.Tag as string : null;
            if (tag == null)
            {
                return;
            }

            SelectedColorHex = tag;
            PalettePopup.IsOpen = false;
        }

        private void HexApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyHexInput();
        }

        private void HexInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return applies the input, and other keys reach the text box as usual.
            if (e.Key != Key.Return)
            {
                return;
            }

            ApplyHexInput();
            e.Handled = true;
        }

        private void ApplyHexInput()
        {
            // Empty or whitespace-only input is ignored.
            string text = (HexInput.Text ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return;
            }

            // A missing leading # is added, so 0F6CBD becomes #0F6CBD, which the converter parses
            // and color.ToString stores as #FF0F6CBD.
            if (!text.StartsWith("#", StringComparison.Ordinal))
            {
                text = "#" + text;
            }

            try
            {
                var color = (Color)ColorConverter.ConvertFromString(text);
                SelectedColorHex = color.ToString();
                PalettePopup.IsOpen = false;
            }
            catch (FormatException)
            {
                // Text that does not parse leaves the value and the popup unchanged, and the input
                // is selected so it can be retyped.
                HexInput.SelectAll();
            }
        }
    }
}
