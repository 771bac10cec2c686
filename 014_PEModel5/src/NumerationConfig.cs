/*
 * Holds process-wide numeration settings. These are fixed alphabet lengths and first character
 * codes for the letter converters, plus mutable statics for the code separator, the number offset
 * and the default mask type, width and suffix. The mutable values are plain static fields with no
 * validation or locking, so a change is seen at once by every parser and converter in the process.
 */
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Конфигурация за конвертиране на кодове по дефault.
	/// </summary>
	public static class NumerationConfig
	{
		#region Заключени стойности, неподлежащи на промяна

		/// <summary>
		/// Дължина на азбуката.
		/// </summary>
		public const int LatinUppercaseLenght = 26;

		/// <summary>
		/// Стартова позиция в ASCII таблицата.
		/// </summary>
		public const int LatinUppercaseStart = 65;

		/// <summary>
		/// Дължина на азбуката.
		/// </summary>
		public const int LatinLowercaseLenght = 26;

		/// <summary>
		/// Стартова позиция в ASCII таблицата.
		/// </summary>
		public const int LatinLowercaseStart = 97;

		/// <summary>
		/// Дължина на азбуката.
		/// </summary>
		public const int CyrillicUppercaseLenght = 32;

		/// <summary>
		/// Стартова позиция в Unicode таблицата.
		/// </summary>
		public const int CyrillicUppercaseStart = 1040;

		/// <summary>
		/// Дължина на азбуката.
		/// </summary>
		public const int CyrillicLowercaseLenght = 32;

		/// <summary>
		/// Стартова позиция в Unicode таблицата.
		/// </summary>
		public const int CyrillicLowercaseStart = 1072;

		#endregion

		#region Заключени за промяна стойности

		/// <summary>
		/// Символ за парсване кода.
		/// Първото разделение е "."
		/// След разделението всеки един символ се преобразува до цяло число.
		/// Това число влиза в маска за съответното геометрично ниво.
		/// </summary>
		private static char _codeParseSymbol = '.';

		/// <summary>
		/// Кодът се конвертира по Allplan е с отместване в полза на Allplan кодове.
		/// За да има отместване от 1 е необходимо да бъде AddCodeIndex = 0.
		/// Тази настройка не бива да се променя, а се променя индекса на последната група.
		/// Ако настройката се промени трябва да се промени и IndexEditType от ResultGroupLastCodeUpDown.
		/// </summary>
		private static int _addCodeIndex = 0;

		/// <summary>
		/// Дефault тип на конвертиране.
		/// </summary>
		private static NumerationType _numerationType = NumerationType.Number;

		/// <summary>
		/// Дефault дължина на кода.
		/// В случая ако кода е "1" a TypeOfOutputCode е в тип номер, резултата ще бъде: "001".
		/// </summary>
		private static int _defaultLenght = 1;

		/// <summary>
		/// Стандартен суфикс за кодовете.
		/// </summary>
		private static string _defaultSufix = ".";
		#endregion
		#region Заключени стойности, свързани с динамично зареждане на кодове

		/// <summary>
		/// Символ за парсване кода.
		/// Първото разделение е "."
		/// След разделението всеки един символ се преобразува до цяло число.
		/// Това число влиза в маска за съответното геометрично ниво.
		/// </summary>
		public static char CodeParseSymbol
		{
			get
			{
				return _codeParseSymbol;
			}
			// Changing the separator affects NumerationParseHelper on its next call;
			// NumerationHelper's cached results, keyed by the raw user code, are not cleared by
			// this.
			set
			{
				_codeParseSymbol = value;
			}
		}

		/// <summary>
		/// Кодът се конвертира по Allplan е с отместване в полза на Allplan кодове.
		/// За да има отместване от 1 е необходимо да бъде AddCodeIndex = 0.
		/// Тази настройка не бива да се променя, а се променя индекса на последната група.
		/// Ако настройката се промени трябва да се промени и IndexEditType от ResultGroupLastCodeUpDown.
		/// </summary>
		public static int AddCodeIndex
		{
			get
			{
				return _addCodeIndex;
			}
			// Added to every level rendered as a number and to nothing else, since letter and
			// Roman levels ignore it; for example, level 1 with an offset of 1 renders as "2".
			set
			{
				_addCodeIndex = value;
			}
		}

		/// <summary>
		/// Дефault тип на конвертиране.
		/// </summary>
		public static NumerationType DefaultMaskType
		{
			get
			{
				return _numerationType;
			}
			// Stored unchecked; a value outside the switch in NumerationHelper makes conversion
			// throw NotImplementedException.
			set
			{
				_numerationType = value;
			}
		}

		/// <summary>
		/// Дефault дължина на кода.
		/// В случая ако кода е "1" a TypeOfOutputCode е в тип номер, резултата ще бъде: "001".
		/// </summary>
		public static int DefaultLenght
		{
			get
			{
				return _defaultLenght;
			}
			// Any integer is stored; a width of zero or less is widened to 1 once it reaches the
			// number formatter.
			set
			{
				_defaultLenght = value;
			}
		}

		/// <summary>
		/// Стандартен суфикс за кодовете.
		/// </summary>
		public static string DefaultSufix
		{
			get
			{
				return _defaultSufix;
			}
			// No check is made; the value is stored as given, including null.
			set
			{
				_defaultSufix = value;
			}
		}
		#endregion
	}
}
