/*
 * String extensions that cycle the case of a word, search text case-insensitively for a set of
 * terms, check plain substrings against several values, shorten text for display and trim trailing
 * line breaks. ChangeCharCase asks FindCaseString to classify the text by its first two
 * characters, then switches to the next case in the cycle. ContainsSomeOfThisTexts splits its
 * criteria on the shared separators array. In every method, null or empty input is either returned
 * unchanged or treated as no match.
 */
using System;

namespace PECore.Helpers
{
    public static class StringHelper
    {
        public static string ChangeCharCase(this string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return inputString;
            }

            if (inputString.Length < 2)
            {
                return inputString;
            }

            // Each call moves the text one step through a cycle: "abc" becomes "Abc", "Abc"
            // becomes "ABC", and "ABC" becomes "abc". Text that does not start with a letter, such
            // as "1st", is classed as Undefined and upper-cased.
            switch (FindCaseString(inputString))
            {
                case StringCaseType.Sentensecase:
                    return inputString.ToUpper();
                case StringCaseType.Lowercase:
                    // Only the first character changes and the rest keeps its case, so "aBC"
                    // becomes "ABC".
                    return $"{char.ToUpper(inputString[0])}{inputString.Substring(1)}";
                case StringCaseType.Uppercase:
                    return inputString.ToLower();
                case StringCaseType.Undefined:
                    return inputString.ToUpper();
                default:
                    return inputString;
            }
        }

        /// <summary>
        /// Търси дали има отговарящ текст (критерия) в текста
        /// </summary>
        public static bool ContainsSomeOfThisTexts(this string textValue, SearchType searchType,
                                                   string searchCriteria)
        {
            if (string.IsNullOrEmpty(textValue) || string.IsNullOrEmpty(searchCriteria))
            {
                return false;
            }
            // Привеждаме двата текста в малки букви, за да не зависи търсенето от регистъра
            textValue = textValue.ToLower();
            searchCriteria = searchCriteria.ToLower();

            switch (searchType)
            {
                // AllText treats the whole criteria, spaces included, as one substring: "big wall"
                // matches "a big wall" but not "wall big".
                case SearchType.AllText:
                    if (textValue.Contains(searchCriteria))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case SearchType.And:
                    bool andResult = true;
                    // Every term must occur somewhere in the text, in any order. Adjacent
                    // separators produce empty terms, and an empty string is always contained, so
                    // "wall,,brick" behaves like "wall brick". Criteria made only of separators
                    // therefore yield true.
                    string[] searchValues = searchCriteria.Split(separators);

                    foreach (string searchCriteriaItem in searchValues)
                    {
                        andResult = andResult && textValue.Contains(searchCriteriaItem);
                    }
                    return andResult;

                case SearchType.Or:
                    // One matching term is enough. Empty terms from adjacent separators are
                    // skipped, so criteria made only of separators never match.
                    string[] separatedSearchCriterias = searchCriteria.Split(separators);
                    foreach (string searchCriteriaItem in separatedSearchCriterias)
                    {
                        if (string.IsNullOrEmpty(searchCriteriaItem))
                        {
                            continue;
                        }
                        if (textValue.Contains(searchCriteriaItem))
                        {
                            return true;
                        }
                    }
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Separators to split search text into criterias
        /// </summary>
        private static char[] separators = new char[] { ' ', ',', ';' };

        /// <summary>
        /// Looks only at the first two characters. A lower-case first letter means Lowercase. An
        /// upper-case letter followed by another upper-case letter means Uppercase, so "ABc" counts
        /// as Uppercase. An upper-case letter followed by anything else, including a digit or a
        /// space, means Sentensecase. Everything else, including text shorter than two characters,
        /// is Undefined.
        /// </summary>
        private static StringCaseType FindCaseString(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return StringCaseType.Undefined;
            }

            if (inputString.Length < 2)
            {
                return StringCaseType.Undefined;
            }

            if (char.IsLetter(inputString[0]) && char.IsLower(inputString[0]))
            {
                return StringCaseType.Lowercase;
            }
            if (char.IsLetter(inputString[0]) && char.IsUpper(inputString[0]))
            {
                if (char.IsLetter(inputString[1]) && char.IsUpper(inputString[1]))
                {
                    return StringCaseType.Uppercase;
                }
                else
                {
                    return StringCaseType.Sentensecase;
                }
            }
            return StringCaseType.Undefined;
        }

        /// <summary>
        /// Проверка
        /// дали текста съдържа някой от списъка параметри, ако съдържа един, returns true
        /// </summary>
        /// <param name="values">списък с параметри за проверка</param>
        public static bool Contains(this string input, params string[] values)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            if (values == null)
            {
                return false;
            }
            foreach (string str in values)
            {
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }
                // This call binds to the instance method string.Contains(string), not to this
                // extension, so there is no recursion.
                if (input.Contains(str))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary> Връща съкратен низ от 40 символа </summary>
        public static string GetShort(this string value, int lenght = 40, string sufix = "...")
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Only values shorter than lenght pass unchanged. With the defaults, a 45-character
            // value becomes its first 40 characters, a space and "...", 44 characters in all.
            if (value.Length < lenght)
            {
                return value;
            }
            else
            {
                return $"{value.Substring(0, lenght)} {sufix}";
            }
        }

        /// <summary> Връща низ без знаците за нов ред в края - Removes the trailing NewLine and CarriageReturn characters</summary>
        public static string RemoveLastRow(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Strips every trailing CR and LF, however many there are, but keeps trailing spaces
            // and any breaks inside the text. Null also comes back as string.Empty.
            return value.TrimEnd(new[] { '\r', '\n' });
        }
    }
}
