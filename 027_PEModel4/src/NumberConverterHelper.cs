/*
 * Formats an index as a zero-padded decimal string after adding NumerationConfig.AddCodeIndex; a
 * length of 0 or less counts as 1, so 7 with length 3 gives "007".
 */
#pragma warning disable 1591

namespace PEModel4
{
    internal static class NumberConverterHelper
    {
        public static string ConvertToNumberType(int code, int lenght)
        {
            if (lenght <= 0)
            {
                lenght = 1;
            }

            int localCode = code + NumerationConfig.AddCodeIndex;
            string maskLenght = string.Format("D{0}", lenght);
            return localCode.ToString(maskLenght);
        }
    }
}
