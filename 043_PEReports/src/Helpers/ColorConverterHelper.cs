/*
 * Extension method that parses a hex colour string, with or without '#', into a WPF Color.
 */
using System;
using System.Windows.Media;

namespace PEReports.Helpers
{
    public static class ColorConverterHelper
    {
        public static Color ConvertStringToColor(this string hex)
        {
            hex = hex.Replace("#", "");
            byte a = 255;
            byte r = 255;
            byte g = 255;
            byte b = 255;
            int start = 0;

            // Eight digits read alpha first; any other length reads the first six as RGB with
            // alpha 255, e.g. "FF8000" gives 255, 128, 0. Fewer than six digits or non-hex text
            // throws.
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                start = 2;
            }

            r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
            g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
            b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);
            return Color.FromArgb(a, r, g, b);
        }
    }
}
