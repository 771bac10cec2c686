/*
 * Holds the global rounding settings and the rounding extension methods for prices and quantities,
 * plus small numeric and string conversion helpers. Prices round to RoundingIndex decimals and
 * quantities to QuantityRoundingIndex decimals, and both go through one half-up routine. Because
 * the settings are static, changing them affects every later call in the process.
 */
using System;
using System.Linq;
using System.Windows;

namespace PECore
{
    public static class MathHelper
    {
        /// <summary>
        /// Limits applied by ClampRoundingIndex to the price decimal count.
        /// </summary>
        public const int MinRoundingIndex = 2;
        public const int MaxRoundingIndex = 3;

        private static CalculationRoundingLavelType _roundingLavel = CalculationRoundingLavelType.Lavel1;
        /// <summary>
        /// Default price precision of 2 decimals. The RoundingIndex setter keeps it within 2 to 3.
        /// </summary>
        private static int _roundingIndex = 2;
        private static int _quantityRoundingIndex = 2;

        public static CalculationRoundingLavelType RoundingLavel
        {
            get { return _roundingLavel; }
            set { _roundingLavel = value; }
        }

        // Брой знаци след запетаята при закръгляне (допустими 2 или 3);
        // стойности извън [2,3] се ограничават до най-близката граница.
        public static int RoundingIndex
        {
            get { return _roundingIndex; }
            set { _roundingIndex = ClampRoundingIndex(value); }
        }

        /// <summary>
        /// For example, 5 becomes 3 and 0 becomes 2.
        /// </summary>
        public static int ClampRoundingIndex(int value)
        {
            return Math.Max(MinRoundingIndex, Math.Min(MaxRoundingIndex, value));
        }

        // Брой знаци след запетаята при закръгляне на количества.
        // Допустими стойности от 0 до 4; стойности извън този интервал се игнорират
        // и остава запазената стойност. По подразбиране 2.
        public static int QuantityRoundingIndex
        {
            get { return _quantityRoundingIndex; }
            // Out-of-range values are silently dropped, so -1 or 6 leave the previous setting in
            // place.
            set
            {
                if (value >= 0 && value <= 4)
                {
                    _quantityRoundingIndex = value;
                }
            }
        }

        /// <summary>
        /// Rounds with the current RoundingIndex, exactly as the one-argument overload does.
        /// </summary>
        public static double Round(this double value, CalculationRoundingLavelType roundingLavel)
        {
            return Round(value);
        }

        public static double Round(this double value)
        {
            return CustomRound(value, RoundingIndex);
        }

        //Заради libre office
        private static double CustomRound(double value, int digits)
        {
            // Rounds the magnitude and restores the sign, so halves round away from zero: -1.005
            // at 2 digits gives -1.01.
            if (value < 0)
                return -CustomRound(-value, digits); // however you'd expect it to work with negatives

            // Scales the value to an integer part plus a fraction. For example, 1.005 at 2 digits
            // gives n = 100 and lf ≈ 100.49999999999999, because 1.005 has no exact binary form.
            var n = Math.Pow(10, digits);
            var lf = value * n;
            var result = Math.Truncate(lf) / n;
            // The fraction is rounded to 5 places before the comparison, so 0.49999999999999
            // counts as 0.5 and 1.005 becomes 101 / 100 = 1.01 rather than 1.00. For value 0 the
            // sign is 0, so the result stays 0.
            if (Math.Round(Math.Sign(value) * (lf - Math.Truncate(lf)), 5) >= 0.5)
            {
                result = Math.Ceiling(lf) / n;
            }

            return result;
        }

        // Закръгляне до 4 цифри след запетаята
        public static double RoundTo4Digits(this double value)
        {
            return CustomRound(value, 4);
        }

        // Количество: закръгляне до QuantityRoundingIndex знака след запетаята.
        public static double? RoundQuantity(this double value)
        {
            // Always returns a value. The nullable return type lets it share a signature with the
            // nullable overload.
            return CustomRound(value, QuantityRoundingIndex);
        }

        public static double? RoundQuantity(this double? value)
        {
            if (value == null)
            {
                return null;
            }

            return RoundQuantity(value.Value);
        }

        /// <summary>
        /// Returns the decimal digit just past the given precision. For example, 1.234 with 2
        /// digits gives n = 1000 and 1234 % 10 = 4. Math.Round absorbs results like 3.9999999
        /// caused by binary error.
        /// </summary>
        public static double getRemainder(this double value, int digits)
        {
            double n = Math.Pow(10, digits + 1);
            return Math.Round((value * n) % 10d);
        }

        /// <summary>
        /// Reads the scale byte (bits 16 to 23 of the flags word) of the value converted to
        /// decimal, which is the number of stored fractional digits. For example, 1.25 gives 2.
        /// </summary>
        public static int GetLenght(this double value)
        {
            return BitConverter.GetBytes(decimal.GetBits((decimal)value)[3])[2];
        }

        /// <summary>
        /// Parses with the current culture and discards the parsed value.
        /// </summary>
        public static bool IsInt(this string stringForCheck)
        {
            int convertedValue = 0;
            return (int.TryParse(stringForCheck, out convertedValue));
        }

        public static bool IsDouble(this string stringForCheck)
        {
            double convertedValue = 0;
            return (double.TryParse(stringForCheck, out convertedValue));
        }

        /// <summary>
        /// Returns 0 for null or non-numeric text instead of throwing. Both checks use the current
        /// culture, so they agree on the decimal separator.
        /// </summary>
        public static double ToDouble(this string stringForConverting)
        {
            if (!stringForConverting.IsDouble())
            {
                return 0;
            }

            return Convert.ToDouble(stringForConverting);
        }

        /// <summary>
        /// Returns the smallest result for which number &lt; baseNumber^result. For example, (100,
        /// 10) runs 100 ≥ 10, then 100 ≥ 100, then stops at 3. (0, 10) gives 1 because the loop
        /// body runs once.
        /// </summary>
        public static int GetPowerPlusOne(int number, int baseNumber)
        {
            int result = 0;
            do
            {
                result++;
            } while (number >= Math.Pow(baseNumber, result));

            return result;
        }

        public static int ToInt(this bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Returns 0 for null or non-integer text.
        /// </summary>
        public static int ToInt(this string stringForConverting)
        {
            if (!stringForConverting.IsInt())
            {
                return 0;
            }

            return Convert.ToInt32(stringForConverting);
        }
        /// <summary>
        /// Searches the default ToString text, so the decimal separator and the format depend on
        /// the current culture.
        /// </summary>
        public static bool Contains(this double value, string searchString)
        {
            return value.ToString().Contains(searchString);
        }

        public static bool Contains(this Int64 value, string searchString)
        {
            return value.ToString().Contains(searchString);
        }

        public static bool Contains(this int value, string searchString)
        {
            return value.ToString().Contains(searchString);
        }

        public static bool Contains(this float value, string searchString)
        {
            return value.ToString().Contains(searchString);
        }
    }
}
