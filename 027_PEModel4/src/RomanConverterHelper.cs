/*
 * Converts an integer to Roman numerals by recursion: each call writes the largest symbol or
 * subtractive pair that fits and recurses on the remainder. So 1994 becomes M, CM, XC and IV,
 * giving "MCMXCIV".
 */
using System;
#pragma warning disable 1591

namespace PEModel4
{
    internal static class RomanConverterHelper
    {
        public static string ConvertToRomanType(int number)
        {
            // Values above 3999 or below 0 throw. A value of 0 passes the check and falls through
            // to the empty string, which is also what ends every recursion.
            if (number < 0 || number > 3999)
            {
                throw new ArgumentOutOfRangeException("Метода работи с числа между 1 и 3999");
            }

            if (number >= 1000) return "M" + ConvertToRomanType(number - 1000);
            if (number >= 900) return "CM" + ConvertToRomanType(number - 900);
            if (number >= 500) return "D" + ConvertToRomanType(number - 500);
            if (number >= 400) return "CD" + ConvertToRomanType(number - 400);
            if (number >= 100) return "C" + ConvertToRomanType(number - 100);
            if (number >= 90) return "XC" + ConvertToRomanType(number - 90);
            if (number >= 50) return "L" + ConvertToRomanType(number - 50);
            if (number >= 40) return "XL" + ConvertToRomanType(number - 40);
            if (number >= 10) return "X" + ConvertToRomanType(number - 10);
            if (number >= 9) return "IX" + ConvertToRomanType(number - 9);
            if (number >= 5) return "V" + ConvertToRomanType(number - 5);
            if (number >= 4) return "IV" + ConvertToRomanType(number - 4);
            if (number >= 1) return "I" + ConvertToRomanType(number - 1);

            return string.Empty;
        }
    }
}
