/*
 * Colours of sketch and detail shapes are kept as "#RRGGBB" text. Normalize brings any spelling
 * the user or a file gives ("c0392b", " #C0392B ") to that one form, and ToRgb reads the three
 * bytes back for the PDF and the screen brushes.
 */
using System;
using System.Globalization;

namespace PEActs
{
    public static class SketchColors
    {
        /// <summary>
        /// Six hexadecimal digits, with or without a leading "#", give "#RRGGBB" in upper case;
        /// anything else gives <paramref name="fallback"/>.
        /// </summary>
        public static string Normalize(string color, string fallback)
        {
            string text = (color ?? String.Empty).Trim();
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }

            if (text.Length != 6)
            {
                return fallback;
            }

            foreach (char c in text)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return fallback;
                }
            }

            return "#" + text.ToUpperInvariant();
        }

        /// <summary>
        /// An unreadable colour reads as black.
        /// </summary>
        public static void ToRgb(string color, out byte red, out byte green, out byte blue)
        {
            string text = Normalize(color, "#000000");
            red = Byte.Parse(text.Substring(1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            green = Byte.Parse(text.Substring(3, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            blue = Byte.Parse(text.Substring(5, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
