/*
 * Writes an integer as a Roman numeral by greedy subtraction: each call peels off the largest
 * symbol or subtractive pair that fits and recurses on the rest.
 */
using System;

namespace PEModel5
{
	/// <summary>
	/// Конвертър, за конвертиране на кодове от вид римски тип.
	/// </summary>
	internal static class RomanConverterHelper
	{
		/// <summary>
		/// Конвертира цяло число до типа римски тип.
		/// Пример: M, V, IV.
		/// Кодовете са с обхват между (1 - 3999).
		/// </summary>
		public static string ConvertToRomanType(int number)
		{
			// Zero passes this check and falls through every branch to an empty string; anything
			// above 3999 or below zero throws.
			if (number < 0 || number > 3999)
			{
				throw new ArgumentOutOfRangeException("Метода работи с числа между 1 и 3999");
			}

			if (number >= 1000)
			{
				return "M" + ConvertToRomanType(number - 1000);
			}

			// The subtractive pairs must sit between their neighbours in this descending order.
			// For example, 1994 takes M, then CM for 994, XC for 94 and IV for 4, giving
			// "MCMXCIV".
			if (number >= 900)
			{
				return "CM" + ConvertToRomanType(number - 900);
			}

			if (number >= 500)
			{
				return "D" + ConvertToRomanType(number - 500);
			}

			if (number >= 400)
			{
				return "CD" + ConvertToRomanType(number - 400);
			}

			if (number >= 100)
			{
				return "C" + ConvertToRomanType(number - 100);
			}

			if (number >= 90)
			{
				return "XC" + ConvertToRomanType(number - 90);
			}

			if (number >= 50)
			{
				return "L" + ConvertToRomanType(number - 50);
			}

			if (number >= 40)
			{
				return "XL" + ConvertToRomanType(number - 40);
			}

			if (number >= 10)
			{
				return "X" + ConvertToRomanType(number - 10);
			}

			if (number >= 9)
			{
				return "IX" + ConvertToRomanType(number - 9);
			}

			if (number >= 5)
			{
				return "V" + ConvertToRomanType(number - 5);
			}

			if (number >= 4)
			{
				return "IV" + ConvertToRomanType(number - 4);
			}

			if (number >= 1)
			{
				return "I" + ConvertToRomanType(number - 1);
			}

			return string.Empty;
		}
	}
}
