/*
 * Reads numbers leniently and writes them in fixed forms: norms with four decimals, money with
 * two, percents without trailing zeros. IsCanonical ties the two sides by checking that text
 * equals the canonical form of the number it parses to.
 */
using System;
using System.Globalization;

namespace VelsaVo
{
    /// <summary>
    /// Числата във формата XDB се пишат с десетична точка.
    /// </summary>
    public static class XdbNumber
    {
        public static bool TryParse(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text)) return false;

            // Чете се и десетичната запетая.
            string canonical = text.Replace(" ", string.Empty).Replace(NonBreakingSpace, string.Empty);
            if (canonical.Length == 0) return false;

            // A comma alongside a dot is taken as a thousands separator and removed; a comma alone
            // becomes the decimal point. So "1 234,50" gives 1234.50, "1,234.5" gives 1234.5 and
            // "1,234" gives 1.234.
            if (canonical.IndexOf(',') >= 0)
                canonical = canonical.IndexOf('.') >= 0 ? canonical.Replace(",", string.Empty) : canonical.Replace(',', '.');

            // Only a leading sign and a decimal point are accepted, so exponents, parentheses and
            // currency symbols make parsing fail.
            return double.TryParse(canonical, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

        public static double ParseOrZero(string text)
        {
            double value;
            return TryParse(text, out value) ? value : 0;
        }

        /// <summary>Каноничен запис на норма - с четири знака след точката.</summary>
        public static string FormatNorm(double value) { return Format(value, 4); }

        /// <summary>Каноничен запис на сума - с два знака след точката.</summary>
        public static string FormatMoney(double value) { return Format(value, 2); }

        /// <summary>Каноничен запис: "% доп" - 80 дава „80“, 8.5 дава „8.5“.</summary>
        public static string FormatPercent(double value)
        {
            double rounded = Math.Round(value, 8);
            if (rounded == Math.Floor(rounded)) return rounded.ToString("0", CultureInfo.InvariantCulture);
            return rounded.ToString("0.########", CultureInfo.InvariantCulture);
        }

        /// <summary>Съответства ли числото на каноничния си запис?</summary>
        public static bool IsCanonical(string text, int decimals)
        {
            double value;
            // The text must match exactly: "1.5" is not canonical money, because it formats back
            // as "1.50".
            return TryParse(text, out value) && Format(value, decimals) == text;
        }

        private static string Format(double value, int decimals)
        {
            double rounded = Math.Round(value, decimals);
            if (rounded == 0) rounded = 0; // Без "-0" от отрицателен нулев остатък.
            return rounded.ToString("F" + decimals.ToString(), CultureInfo.InvariantCulture);
        }

        private static readonly string NonBreakingSpace = '\u00A0'.ToString();
    }
}
