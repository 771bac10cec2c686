/*
 * Splits a user code on NumerationConfig.CodeParseSymbol into integers, using extension methods on
 * string. The two predicate helpers are exact complements, so exactly one branch of ParseCode
 * fills the result.
 */
using System;
using system = System;
#pragma warning disable 1591

namespace PEModel4
{
    public static class NumerationParseHelper
    {
        #region static methods

        /// <summary>
        /// Each piece must pass PECore.MathHelper.IsInt before int.Parse, otherwise an
        /// ArgumentException is thrown. With the default '.' symbol, "2.10" gives [2, 10] and "7"
        /// gives [7]; null or empty input throws ArgumentNullException.
        /// </summary>
        public static int[] ParseCode(this string codeFromUser)
        {

            if (string.IsNullOrEmpty(codeFromUser))
            {
                throw new ArgumentNullException("Кодът за парсване е празен или с нулева референция.");
            }

            int[] result = new int[] { };
            if (codeFromUser.UserCodeContainsParseSymbol())
            {
                string[] cString = codeFromUser.Split(new char[] { NumerationConfig.CodeParseSymbol });
                int[] cInt = new int[cString.Length];

                int localCounter = 0;
                foreach (string code in cString)
                {
                    if (!PECore.MathHelper.IsInt(code))
                    {
                        throw new ArgumentException("В кодът има символи, които не могат да бъдат конвертирани, като целочислен тип.");
                    }

                    cInt[localCounter] = int.Parse(code);
                    localCounter++;
                }

                result = cInt;
            }

            // A code without the separator is parsed whole into a single-element array, under the
            // same IsInt check.
            if (codeFromUser.UserCodeDontContainsParseSymbol())
            {
                if (!PECore.MathHelper.IsInt(codeFromUser))
                {
                    throw new ArgumentException("Подаденият код не може да бъде парснат.");
                }

                result = new int[] { int.Parse(codeFromUser) };
            }

            return result;
        }

        public static bool UserCodeContainsParseSymbol(this string codeFromUser)
        {
            return codeFromUser.Contains(NumerationConfig.CodeParseSymbol.ToString());
        }

        public static bool UserCodeDontContainsParseSymbol(this string codeFromUser)
        {
            return !UserCodeContainsParseSymbol(codeFromUser);
        }

        #endregion
    }
}
