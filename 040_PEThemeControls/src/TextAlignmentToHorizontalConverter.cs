/*
 * Maps a TextAlignment value to the HorizontalAlignment used for element layout; converting back
 * is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PETheme.Controls
{
    /// <summary>
    /// Converts a <see cref="TextAlignment"/> to the matching <see cref="HorizontalAlignment"/> (anything else maps to Left).
    /// </summary>
    public class TextAlignmentToHorizontalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Right and Center have their own cases. Left, Justify, null and values that are
            // not a TextAlignment all end at Left.
            if (value is TextAlignment)
            {
                switch ((TextAlignment)value)
                {
                    case TextAlignment.Right:
                        return HorizontalAlignment.Right;

                    case TextAlignment.Center:
                        return HorizontalAlignment.Center;
                }
            }

            return HorizontalAlignment.Left;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
