/*
 * Converts a dotted user code such as "1.2" into display numbering. The code is parsed into one
 * integer per level, and each level is rendered by the CodeModel at the same index of the
 * template, or by a factory default past the end of the list. Levels are joined by their own
 * suffixes and wrapped in the template's prefix and suffix. Results are kept in a static
 * dictionary keyed by the raw user code and valid for one template only; the template last seen is
 * stored as a clone, and a different template drops the whole cache.
 */
using System;
using System.Collections.Concurrent;
using PECore;

namespace PEModel
{
	/// <summary>
	/// Хелпър, за конвертиране на едни кодове към други съобразно маска за конвертиране.
	/// </summary>
	public static class NumerationHelper
	{
		#region Кеширане на конвертираният код

		/// <summary>
		/// Кеш за кодове, които вече са конвертирани.
		/// </summary>
		private static ConcurrentDictionary<string, string> _codeCach;

		/// <summary>
		/// Конфигурация за маска, която е била използвана.
		/// </summary>
		private static NumerationModel _codeDefinitionCash;
		private static readonly object _codeCachLock = new object();
		#endregion

		/// <summary>
		/// Конвертира въведен код от потребителя.
		/// Итаково е възможно да гръмне метода.
		/// </summary>
		public static string ConvertCode(string userCode, NumerationModel codeTemplate)
		{
			if (string.IsNullOrEmpty(userCode))
			{
				throw new ArgumentNullException("Кода за конвертиране е празен или с нулева референция.");
			}

			if (codeTemplate == null)
			{
				throw new ArgumentNullException("Маската за конвертиране е с нулева референция.");
			}

			#region Валидация на кеш-а за кодове

			// The template is compared with != against the stored clone; whenever they differ, a
			// fresh clone is stored and the old results are discarded, since strings cached for
			// another template would not match it.
			ConcurrentDictionary<string, string> cache;
			lock (_codeCachLock)
			{
				if (_codeDefinitionCash != codeTemplate)
				{
					_codeDefinitionCash = (NumerationModel)codeTemplate.Clone();
					_codeCach = null;
				}

				if (_codeCach == null)
				{
					_codeCach = new ConcurrentDictionary<string, string>();
				}

				// The key holds only the user code, so results cached before a change to
				// NumerationConfig stay as they were.
				if (_codeCach.ContainsKey(userCode))
				{
					return _codeCach[userCode];
				}
				cache = _codeCach;
			}

			#endregion

			int[] intsOfCode = NumerationParseHelper.ParseCode(userCode);

			string resultCode = string.Empty;

			CodeModel currentCode = new CodeModel();

			resultCode = codeTemplate.Prefix;

			#region Обработка на последният код

			for (int currentCodeIndex = 0; currentCodeIndex < intsOfCode.Length; currentCodeIndex++)
			{
				// Ако има зададен код с маска от код в позицията, се използва той.
				// Ако няма зададен код, тогава се използва поради дефault-на маска.
				if (codeTemplate.Codes.Count > currentCodeIndex)
				{
					currentCode = codeTemplate.Codes[currentCodeIndex];
				}
				else
				{
					currentCode = NumerationFactory.CreateDefaultCode();
				}

				// Едни кодове имат суфикс, суфикса се слага и не се слага след последният код в редицата.
				if (currentCodeIndex < intsOfCode.Length - 1)
				{
					// Inner levels carry their own suffix as a separator; the last level does not.
					// For example, "1.2" with masks Number length 2 suffix "." and LatinUppercase,
					// an empty prefix and template suffix ")" gives "01." + "B" + ")" = "01.B)".
					resultCode += ConvertNumberByCode(intsOfCode[currentCodeIndex], currentCode);
				}
				else
				{
					resultCode += ConvertLastNumberByCode(intsOfCode[currentCodeIndex], currentCode);
				}
			}

			#endregion

			// The template suffix is added only when something was produced. For example, all
			// levels of type Zero with an empty prefix and empty suffixes give an empty string
			// with no suffix.
			if (!string.IsNullOrEmpty(resultCode))
			{
				resultCode += codeTemplate.Sufix;
			}

			#region Вмятане на конвертиран код в кеш-а

			cache[userCode] = resultCode;

			#endregion

			return resultCode;
		}

		/// <summary>
		/// Конвертира въведен код от потребителя.
		/// Безопасно изпълнение.
		/// </summary>
		public static string SafeConvertCode(string userCode, NumerationModel codeTemplate)
		{
			if (string.IsNullOrEmpty(userCode) || codeTemplate == null)
			{
				return string.Empty;
			}

			string newCode = string.Empty;

			// newCode starts empty, so that is what is returned if the action does not complete
			// the assignment.
			TryExecute.ThisCode(
				action: () =>
				{
					newCode = ConvertCode(userCode, codeTemplate);
				});

			return newCode;
		}

		/// <summary>
		/// По-зададен код и маска конвертира кода до новата форма.
		/// </summary>
		private static string ConvertNumberByCode(int intCode, CodeModel currentCode)
		{
			if (currentCode == null)
			{
				throw new ArgumentNullException("Маската за конвертиране е с нулева референция.");
			}

			return ConvertLastNumberByCode(intCode, currentCode) + currentCode.Sufix;
		}

		/// <summary>
		/// Конвертира подаденото цяло число в зададеният вид в маската.
		/// </summary>
		private static string ConvertLastNumberByCode(int intCode, CodeModel currentMask)
		{
			if (currentMask == null)
			{
				throw new ArgumentNullException("Маската за конвертиране е с нулева референция.");
			}

			// Zero renders nothing, so such a level contributes only its suffix. Lenght is read
			// only for the Number type, and an enum value not listed here throws.
			switch (currentMask.Type)
			{
				case NumerationType.Skip:
					return string.Empty;
				case NumerationType.Number:
					return NumberConverterHelper.ConvertToNumberType(intCode, currentMask.Lenght);
				case NumerationType.LatinUppercase:
					return CharConverterHelper.ConvertToLatinUppercaseType(intCode);
				case NumerationType.LatinLowercase:
					return CharConverterHelper.ConvertToLatinLowercaseType(intCode);
				case NumerationType.CyrillicUppercase:
					return CharConverterHelper.ConvertToCyrillicUppercaseType(intCode);
				case NumerationType.CyrillicLowercase:
					return CharConverterHelper.ConvertToCyrillicLowercaseType(intCode);
				case NumerationType.Roman:
					return RomanConverterHelper.ConvertToRomanType(intCode);
				default:
					throw new NotImplementedException("Зададен е тип, който не се поддържа.");
			}
		}
	}
}
