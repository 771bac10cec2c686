/*
 * Turns a non-negative integer into a letter code in bijective base N, where N is the alphabet
 * length and the digits 1..N map onto consecutive characters from a start code. The four public
 * methods differ only in the length and start they take from NumerationConfig, and all of them go
 * through ConvertToCharNumber.
 */
using System;
using PECore;

namespace PEModel
{
	/// <summary>
	/// Конвертър за конвертиране на N - ти код до символ.
	/// </summary>
	internal static class CharConverterHelper
	{
		/// <summary>
		/// Конвертира цяло число до типа главни Latin букви.
		/// Пример 1 = "A".
		/// </summary>
		public static string ConvertToLatinUppercaseType(int code)
		{
			return ConvertToCharNumber(code, NumerationConfig.LatinUppercaseLenght,
					NumerationConfig.LatinUppercaseStart);
		}

		/// <summary>
		/// Конвертира цяло число до типа малки Latin букви.
		/// Пример 1 = "a".
		/// </summary>
		public static string ConvertToLatinLowercaseType(int code)
		{
			return ConvertToCharNumber(code, NumerationConfig.LatinLowercaseLenght,
					NumerationConfig.LatinLowercaseStart);
		}

		/// <summary>
		/// Конвертира цяло число до типа главни кирилски букви.
		/// Пример 1 = "А".
		/// </summary>
		public static string ConvertToCyrillicUppercaseType(int code)
		{
			return ConvertToCharNumber(code, NumerationConfig.CyrillicUppercaseLenght,
					NumerationConfig.CyrillicUppercaseStart);
		}

		/// <summary>
		/// Конвертира цяло число до типа малки кирилски букви.
		/// Пример 1 = "а".
		/// </summary>
		public static string ConvertToCyrillicLowercaseType(int code)
		{
			return ConvertToCharNumber(code, NumerationConfig.CyrillicLowercaseLenght,
					NumerationConfig.CyrillicLowercaseStart);
		}

		/// <summary>
		/// Конвертира N - тия код, спрямо дължината на броя букви в азбуката и първата позиция в таблицата със символи.
		/// </summary>
		private static string ConvertToCharNumber(int code, int caseLenght, int caseStart)
		{
			// Zero is allowed and yields an empty string, because every digit then comes out as
			// zero and nothing is appended.
			if (code < 0)
			{
				throw new ArgumentOutOfRangeException("Има код по - малък от 0.");
			}

			string charNumber = string.Empty;

			int leftNumber = code;

			for (int numeric = MathHelper.GetPowerPlusOne(code, caseLenght); numeric >= 1; numeric--)
			{
				int divider = (int)Math.Pow(caseLenght, numeric - 1);
				// Subtracting the smallest value the lower positions can hold (1 + N + ... +
				// N^(numeric - 2)) on every position but the last makes digits run 1..N instead of
				// 0..N-1. For example, with N = 26, code 27 over two positions gives (27-1)/26 =
				// 1, leaving 1, then 1, so "AA". Code 26 gives (26-1)/26 = 0, which is skipped,
				// then 26, the last letter.
				int digit = divider != 1 ? (leftNumber - (divider - 1) / (caseLenght - 1)) / divider : leftNumber / divider;

				if (digit != 0)
				{
					charNumber += ((char)(digit + (caseStart - 1))).ToString();
				}

				leftNumber = leftNumber - (divider * digit);
			}

			return charNumber;
		}
	}
}
