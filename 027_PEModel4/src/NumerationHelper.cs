/*
 * Formats a dotted user code such as "3.5" through a NumerationModel template. The code is split
 * into integers, and each part is rendered with the CodeModel at the same position, or with a
 * factory default when the template has fewer entries. Every part except the last gets its own
 * suffix, and the whole is wrapped in the template's prefix and suffix. Results are stored in
 * static state shared by all callers, keyed only by the user code, and dropped whenever the given
 * template compares unequal to the stored copy.
 */
using System;
using System.Collections.Concurrent;
#pragma warning disable 1591

namespace PEModel4
{
    public static class NumerationHelper
    {
        #region static methods

        /// <summary>
        /// Static map from user code to formatted result; it holds only results built with the
        /// template copy in CodeDefinitionCash.
        /// </summary>
        private static ConcurrentDictionary<string, string> CodeCach;
        private static NumerationModel CodeDefinitionCash;
        private static readonly object CodeCachLock = new object();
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

            // The != comparison decides whether the cached strings still belong to this template.
            // On a mismatch a clone is stored and the cache is discarded, so results built with
            // another template are not returned.
            ConcurrentDictionary<string, string> cache;
            lock (CodeCachLock)
            {
                if (CodeDefinitionCash != codeTemplate)
                {
                    CodeDefinitionCash = codeTemplate.Clone() as NumerationModel;
                    CodeCach = null;
                }


                if (CodeCach == null)
                {
                    CodeCach = new ConcurrentDictionary<string, string>();
                }
                else
                {
                    if (CodeCach.ContainsKey(userCode))
                    {
                        return CodeCach[userCode];
                    }
                }
                cache = CodeCach;
            }

            int[] uCodes = userCode.ParseCode();
            string result = string.Empty;
            CodeModel curCode = new CodeModel();

            // Example: Prefix "", codes [Roman with suffix ".", Number of length 2] and Sufix ")".
            // The input "3.5" parses to [3, 5] and builds "III." then "05", then ")", giving
            // "III.05)" when AddCodeIndex is 0.
            result = codeTemplate.Prefix;
            for (int indexCode = 0; indexCode < uCodes.Length; indexCode++)
            {
                if (codeTemplate.Codes.Count > indexCode)
                {
                    curCode = codeTemplate.Codes[indexCode];
                }
                else
                {
                    curCode = NumerationFactory.CreateDefaultCode();
                }

                if (indexCode < uCodes.Length - 1)
                {
                    result += ConvertNumberByCode(uCodes[indexCode], curCode);
                }
                else
                {
                    result += ConvertLastNumberByCode(uCodes[indexCode], curCode);
                }
            }

            // The template suffix is added only when something was produced, so an empty prefix
            // with every part of type None yields an empty string.
            if (!string.IsNullOrEmpty(result))
            {
                result += codeTemplate.Sufix;
            }

            cache[userCode] = result;
            return result;
        }

        /// <summary>
        /// Returns "" straight away for a null or empty code or a null template. If ConvertCode
        /// throws inside PECore.TryExecute.ThisCode, the assignment never runs, so newCode is still
        /// empty when the method returns.
        /// </summary>
        public static string SafeConvertCode(string userCode, NumerationModel codeTemplate)
        {
            if (string.IsNullOrEmpty(userCode) || codeTemplate == null)
            {
                return string.Empty;
            }

            string newCode = string.Empty;
            PECore.TryExecute.ThisCode(() => newCode = ConvertCode(userCode, codeTemplate));
            return newCode;
        }
        #endregion


        #region private
        /// <summary>
        /// Renders a part that is not the last one and appends that part's own suffix as the
        /// separator before the next part.
        /// </summary>
        private static string ConvertNumberByCode(int intCode, CodeModel currentCode)
        {
            if (currentCode == null)
            {
                throw new ArgumentNullException("Маската за конвертиране е с нулева референция.");
            }

            return ConvertLastNumberByCode(intCode, currentCode) + currentCode.Sufix;
        }

        private static string ConvertLastNumberByCode(int intCode, CodeModel currentMask)
        {
            if (currentMask == null)
            {
                throw new ArgumentNullException("Маската за конвертиране е с нулева референция.");
            }

            // The part's type picks the converter; None produces nothing for this part, and an
            // unhandled type throws NotImplementedException.
            switch (currentMask.Type)
            {
                case PECore.NumerationType.Skip:
                    return string.Empty;

                case PECore.NumerationType.Number:
                    return NumberConverterHelper.ConvertToNumberType(intCode, currentMask.Lenght);

                case PECore.NumerationType.LatinUppercase:
                    return CharConverterHelper.ConvertToLatinUppercaseType(intCode);

                case PECore.NumerationType.LatinLowercase:
                    return CharConverterHelper.ConvertToLatinLowercaseType(intCode);

                case PECore.NumerationType.CyrillicUppercase:
                    return CharConverterHelper.ConvertToCyrillicUppercaseType(intCode);

                case PECore.NumerationType.CyrillicLowercase:
                    return CharConverterHelper.ConvertToCyrillicLowercaseType(intCode);

                case PECore.NumerationType.Roman:
                    return RomanConverterHelper.ConvertToRomanType(intCode);

                default:
                    throw new NotImplementedException("Зададен е тип, който не се поддържа.");
            }
        }

        #endregion
    }
}
