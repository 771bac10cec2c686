/*
 * Formats one level's number as zero-padded decimal after adding NumerationConfig.AddCodeIndex;
 * for example, code 1 with length 3 and offset 0 gives "001".
 */
namespace PEModel5
{
	/// <summary>
	/// Конвертър, за конвертиране на кодове от вид число.
	/// </summary>
	internal static class NumberConverterHelper
	{
		/// <summary>
		/// Конвертира цяло число до тип число.
		/// Кодовете се допълват с нуливи символи, съобразено с дължината на кода.
		/// Пример: При стойност подадена за конвертиране - 1 и дължина 3 ще се получи - 001.
		/// </summary>
		public static string ConvertToNumberType(int code, int lenght)
		{
			// A zero or negative length is raised to 1, so the D format always gets a positive
			// width.
			if (lenght <= 0)
			{
				lenght = 1;
			}

			string result = string.Empty;

			int newCode = code + NumerationConfig.AddCodeIndex;

			string formatString = string.Format("D{0}", lenght);

			result = newCode.ToString(formatString);

			return result;
		}
	}
}
