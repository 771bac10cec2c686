/*
 * Turns a non-negative integer into a letter label in bijective base N, where N is the alphabet
 * size and each letter is a character code counted from a fixed start. The four public methods
 * differ only in the alphabet constants they take from NumerationConfig. ConvertToCharNumber walks
 * the powers of N downward, starting from the one PECore.MathHelper.GetPowerPlusOne picks, and
 * writes one letter for each non-zero quotient.
 */
using System;
#pragma warning disable 1591

namespace PEModel4
{
    internal static class CharConverterHelper
    {

        public static string ConvertToLatinUppercaseType(int code)
        {
            return ConvertToCharNumber(code, NumerationConfig.LatinUppercaseLenght, NumerationConfig.LatinUppercaseStart);
        }

        public static string ConvertToLatinLowercaseType(int code)
        {
            return ConvertToCharNumber(code, NumerationConfig.LatinLowercaseLenght, NumerationConfig.LatinLowercaseStart);
        }

        public static string ConvertToCyrillicUppercaseType(int code)
        {
            return ConvertToCharNumber(code, NumerationConfig.CyrillicUppercaseLenght, NumerationConfig.CyrillicUppercaseStart);
        }

        public static string ConvertToCyrillicLowercaseType(int code)
        {
            return ConvertToCharNumber(code, NumerationConfig.CyrillicLowercaseLenght, NumerationConfig.CyrillicLowercaseStart);
        }
        
        #region methods
        private static string ConvertToCharNumber(int code, int caseLenght, int caseStart)
        {
            if (code < 0)
            {
                throw new ArgumentOutOfRangeException("Има код по - малък от 0.");
            }

            string result = string.Empty;
            int localCode = code;
            for (int curPower = PECore.MathHelper.GetPowerPlusOne(code, caseLenght); curPower >= 1; curPower--)
            {
                // Above the lowest power, the smallest value the lower positions can hold
                // (1 + N + ... + N^(power - 2)) is subtracted before dividing, so digits run 1..N and
                // there is no zero letter. With N = 26 and the loop starting at power 2, 27 gives
                // (27 - 1) / 26 = 1, letter A, and leaves 1, so the last step gives A again: "AA".
                // For 26, the quotient at power 2 is 0 and is skipped, so the result is Z.
                int divider = (int)Math.Pow(caseLenght, curPower - 1);
                int localQuont = divider != 1 ? (localCode - (divider - 1) / (caseLenght - 1)) / divider : localCode / divider;

                // A zero quotient writes nothing, so a code of 0 returns an empty string.
                if (localQuont != 0)
                {
                    result += ((char)(localQuont + (caseStart - 1))).ToString();
                }

                localCode -= divider * localQuont;
            }
            return result;
        }

        #endregion

    }
}
