/*
 * Turns hex colour strings into WPF Color values and brushes. It also keeps one shared
 * HexColorPalette that caches each parsed string, so repeated lookups skip parsing.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media;

namespace PECommon.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Strips every '#', then reads eight hex digits as alpha, red, green and blue; otherwise
        /// it reads the first six as red, green and blue, with alpha left at 255. For example,
        /// "#80ff0000" gives A=128, R=255, G=0, B=0. Fewer than six digits make Substring throw,
        /// and non-hex digits make byte.Parse throw FormatException.
        /// </summary>
        public static Color ConvertStringToColor(this string hex)
        {
            hex = hex.Replace("#", "");
            byte a = 255;
            byte r = 255;
            byte g = 255;
            byte b = 255;

            int start = 0;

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

        public static SolidColorBrush ToSolidColorBrush(this string htmlColor)
        {
            return new SolidColorBrush(ConvertStringToColor(htmlColor));
        }

        public static SolidColorBrush ToSolidColorBrush(this Color color)
        {
            return new SolidColorBrush(color);
        }

        public static HexColorPalette Palette = new HexColorPalette();
    }

    public class HexColorPalette
    {
        /// <summary>
        /// Keyed by the exact string passed in, so "#FFFFFF" and "#ffffff" are parsed and stored as
        /// separate entries.
        /// </summary>
        private ConcurrentDictionary<string, Color> HexColorCach;

        public Color Red { get => this["#ffe6e6"]; }
        public Color Yellow { get => this["#ffffe6"]; }
        public Color White { get => this["#ffffff"]; }

        public HexColorPalette()
        {
            HexColorCach = new ConcurrentDictionary<string, Color>();
        }

        public Color this[string value]
        {
            get
            {
                // On a miss the string is parsed and TryAdd keeps whichever entry arrives first,
                // so two threads missing at once still end up with equal Colors.
                if (HexColorCach.ContainsKey(value))
                {
                    return HexColorCach[value];
                }

                var color = ColorHelper.ConvertStringToColor(value);
                HexColorCach.TryAdd(value,color);
                return color;
            }
        }
    }
}
