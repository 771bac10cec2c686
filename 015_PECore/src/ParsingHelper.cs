/*
 * Turns user-typed or imported text into numbers and levels, and holds small string, path and
 * file-name helpers. TryParseNumber works out the decimal separator from the text itself and
 * parses with the invariant culture. SafeDoubleParse and SafeIntParse use the current culture and
 * return 0 instead of failing.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Shapes;

namespace PECore
{
    public static class ParsingHelper
    {
        private static string errorMessage = "Грешка при парсването на число от метод {0}";

        /// <summary>
        /// Returns false, with value 0, for blank text, for more than one decimal point after
        /// normalisation, or for anything double.TryParse rejects.
        /// </summary>
        public static bool TryParseNumber(string text, out double value)
        {
            value = 0;

            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Plain, non-breaking and narrow non-breaking spaces are removed, so grouped input
            // such as "1 500,33" is accepted.
            text = text.Replace(" ", "")
                       .Replace("\u00A0", "")
                       .Replace("\u202F", "")
                       .Trim();

            int lastComma = text.LastIndexOf(',');
            int lastDot = text.LastIndexOf('.');

            // For example, "1.500,33" has its last comma after its last dot, so the dots are
            // dropped and the comma becomes the point.
            if (lastComma >= 0 && lastDot >= 0)
            {
                // и двата разделителя: десетичният е онзи, който е по-късно
                // "1.500,33" и "1,500.33" -> 1500.33
                text = lastComma > lastDot
                    ? text.Replace(".", "").Replace(',', '.')
                    : text.Replace(",", "");
            }
            else if (lastComma >= 0)
            {
                // A lone comma is always read as decimal, so "2,5" gives 2.5 and "1,500" gives
                // 1.5. "1,500,000" becomes "1.500.000" and is then rejected.
                text = text.Replace(',', '.');
            }

            // "12.34.56" - не е валидно число
            if (text.IndexOf('.') != text.LastIndexOf('.'))
                return false;

            // Thousands separators and exponents are not allowed, so "1e5" fails while "-3.5"
            // parses.
            return double.TryParse(text,
                                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                    CultureInfo.InvariantCulture,
                                    out value);
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable text. Only ordinary spaces are removed.
        /// </summary>
        public static double SafeDoubleParse(this string valueForParsing, [CallerMemberName] string memberName = "")
        {
            double returnValue = 0;

            if (string.IsNullOrEmpty(valueForParsing))
            {
                return returnValue;
            }

            valueForParsing = valueForParsing.Replace(" ", "");
            // If the current culture rejects the text, it retries with every dot turned into a
            // comma. If that also fails, TryParse leaves 0.
            if (!double.TryParse(valueForParsing, out returnValue))
            {
                double.TryParse(valueForParsing.Replace(".", ","), out returnValue); // Germany
            }

            return returnValue;
        }

        /// <summary>
        /// Removes every occurrence of the unit text before parsing, so "12.5 m" with "m" becomes
        /// "12.5 " and then 12.5 once spaces are dropped.
        /// </summary>
        public static double SafeDoubleParse(this string valueForParsing, string dimension, [CallerMemberName] string memberName = "")
        {
            if (!string.IsNullOrEmpty(dimension))
            {
                return (valueForParsing.Replace(dimension, "").SafeDoubleParse("SafeDoubleParse"));
            }
            else
            {
                return valueForParsing.SafeDoubleParse("SafeDoubleParse");
            }
        }

        /// <summary>
        /// Returns 0 for null or non-integer text, using the current culture.
        /// </summary>
        public static int SafeIntParse(this string valueForParsing, [CallerMemberName] string memberName = "")
        {
            int returnValue = 0;
            Int32.TryParse(valueForParsing, out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Counts the parts of a dotted numeric path: "1.2.3" gives 3 and "5" gives 1. Any empty or
        /// non-integer part gives 0, so "1..2" and "1.a" both give 0.
        /// </summary>
        public static int ToLavel(this string path)
        {
            if (string.IsNullOrEmpty(path)) { return 0; }

            var numbers = path.Split('.');

            foreach (var no in numbers)
            {
                if (string.IsNullOrEmpty(no) || !no.IsInt())
                {
                    return 0;
                }
            }

            return numbers.Length;
        }

        /// <summary>
        /// Uses == (exact, case-sensitive equality). A null stringValue matches a null element.
        /// </summary>
        public static bool IsSomeOfThisStrings(this string stringValue, params string[] values)
        {
            if(values == null) { return false; }

            foreach (var value in values)
            {
                if (stringValue == value)
                {
                    return true;
                }                    
            }

            return false;            
        }

        /// <summary>
        /// A null array counts as true, while an empty array gives false.
        /// </summary>
        public static bool IsAnyOfThisStringsIsNullOrEmpty(params string[] values)
        {
            if (values == null) { return true; }

            foreach (var value in values)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The extension is passed without a dot. For example, ("a.PDF", "pdf") is true.
        /// </summary>
        public static bool IsFileContinsThsiExtension(this string filePath, string extension)
        {
            return string.Equals(System.IO.Path.GetExtension(filePath), "." + extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shortens a path for display. The directory climbs to its parent at least once and keeps
        /// climbing until it fits dirLenght, and the name keeps its last fileLenght characters. For
        /// example, "C:\a\bb\ccc\file.txt" with (6, 5) gives "C:\a ... e.txt".
        /// </summary>
        public static string GetShortFilePath(this string fullPath, int dirLenght, int fileLenght)
        {
            var path = string.Empty; 
            try
            {
                path = System.IO.Path.GetDirectoryName(fullPath);
            }
            catch
            {
                // If the directory part cannot be taken, the full path is shown as it is.
                return fullPath;
            }

            var name = System.IO.Path.GetFileName(fullPath);

            do
            {
                // At a root, GetParent returns null and the path stays as it is.
                var parent = string.IsNullOrEmpty(path) ? null : System.IO.Directory.GetParent(path);
                if (parent == null) { break; }
                path = parent.FullName;
            }
            while (path.Length > dirLenght);

            if (name.Length > fileLenght)
            {
                name = name.Substring((name.Length - fileLenght));
            }

            return string.Format("{0} ... {1}", path, name);
        }


        /// <summary>
        /// Removes carriage returns first so that both CRLF and LF text split into the same rows.
        /// </summary>
        public static string[] ParsToRows(this string contentToParse, bool removeEmptyRows = false)
        {
            var lines = contentToParse.Replace("\r", "").Split('\n').ToList();

            if (removeEmptyRows)
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    // Only truly empty rows are removed. Rows holding spaces are kept.
                    if (string.IsNullOrEmpty(lines[i]))
                    {
                        lines.RemoveAt(i);
                        // Steps the index back after a removal so that the row shifted into slot i
                        // is checked too.
                        i--;
                    }
                }
            }

            return lines.ToArray();
        }
    }
}
