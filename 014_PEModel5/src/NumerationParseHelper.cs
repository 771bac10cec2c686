/*
 * Splits a user code on NumerationConfig.CodeParseSymbol and turns every part into an integer. For
 * example, "3.12.1" becomes {3, 12, 1} and "7" becomes {7}; any part that MathHelper.IsInt rejects
 * throws ArgumentException.
 */
using System;
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Парсър за поминаване на кодове от символи записани като стринг към цели числа.
	/// </summary>
	public static class NumerationParseHelper
	{
		/// <summary>
		/// Конвертира кодът на потребителя до поредица от цели числа.
		/// </summary>
		public static int[] ParseCode(this string codeFromUser)
		{
			if (string.IsNullOrEmpty(codeFromUser))
			{
				throw new ArgumentNullException("Кодът за парсване е празен или с нулева референция.");
			}

			// Резултактът е празно цяло число.
			int[] numberCode = new int[0];

			// Ако кодът е на няколко нива, парснат и разделен с листен символ, парсва до цяло число.
			if (UserCodeContainsParseSymbol(codeFromUser))
			{
				// Exactly one of the two branches runs because their conditions are opposite, so
				// the initial empty array is always replaced or an exception is thrown.
				string[] stringCodes = codeFromUser.Split(NumerationConfig.CodeParseSymbol);
				int[] integerCodes = new int[stringCodes.Length];

				// Конвертира всеки символ до цяло число.
				int i = 0;

				foreach (var stringCode in stringCodes)
				{
					if (!MathHelper.IsInt(stringCode))
					{
						throw new ArgumentException(
							"В кодът има символи, които не могат да бъдат конвертирани, като целочислен тип.");
					}

					// Leading zeros are lost here, so "03.1" and "3.1" parse to the same array,
					// while NumerationHelper caches them under different keys.
					integerCodes[i] = int.Parse(stringCode);
					i++;
				}

				numberCode = integerCodes;
			}

			// Ако кодът не съдържа символ за разделяне.
			if (UserCodeDontContainsParseSymbol(codeFromUser))
			{
				if (!MathHelper.IsInt(codeFromUser))
				{
					throw new ArgumentException("Подаденият код не може да бъде парснат.");
				}

				numberCode = new[] { int.Parse(codeFromUser) };
			}

			return numberCode;
		}

		/// <summary>
		/// Проверява дали кодът от потребителя съдържа символ за парсване или не.
		/// </summary>
		public static bool UserCodeContainsParseSymbol(this string codeFromUser)
		{
			// The separator is read on every call, so a change to CodeParseSymbol takes effect on
			// the next parse.
			return codeFromUser.Contains(NumerationConfig.CodeParseSymbol.ToString());
		}

		/// <summary>
		/// Проверява дали кодът от потребителя не съдържа символ за парсване или не.
		/// </summary>
		public static bool UserCodeDontContainsParseSymbol(this string codeFromUser)
		{
			return !UserCodeContainsParseSymbol(codeFromUser);
		}
	}
}
