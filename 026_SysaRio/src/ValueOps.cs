/*
 * Implements the language's value semantics on plain CLR objects: doubles, strings, bools, null
 * and the Script* container types. Formatting and parsing share one fixed culture with a comma
 * decimal separator, so ToText and TryParseNumber agree on how numbers look. Loose equality
 * (AreEqual) builds on TryToNumber, Fold and the wildcard matcher and is reused by Contains.
 * TryCompare drives ordering and feeds CompareForSort, which SortNatural falls back on. All
 * members are static, and the only shared state is the culture and the compiled regex, both
 * created once when the type initialises.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SysaRio
{
    /// <summary>
    /// Числовите, текстовите и сравнителните операции над стойностите на езика.
    /// </summary>
    public static class ValueOps
    {
        /// <summary>
        /// NumbersEqual uses this as an absolute bound for values up to 1 in size and as a relative
        /// factor above that.
        /// </summary>
        public const double Tolerance = 1e-9;

        /// <summary>
        /// Built once; the Culture property hands out this same instance, so every caller shares
        /// it.
        /// </summary>
        private static readonly CultureInfo BulgarianCulture = CreateCulture();
        /// <summary>
        /// Finds the first signed decimal anywhere in a string: an optional hyphen, minus sign or
        /// en dash, at most one whitespace character, digits, and an optional comma or dot
        /// fraction.
        /// </summary>
        private static readonly Regex LeadingNumberPattern =
            new Regex(@"[-+−–]?\s?\d+(?:[.,]\d+)?", RegexOptions.CultureInvariant);

        /// <summary>Фиксираната култура: запетая за дробен и интервал за хилядна разделителна.</summary>
        public static CultureInfo Culture
        {
            get { return BulgarianCulture; }
        }

        /// <summary>
        /// Starts from bg-BG when the platform has it and from the invariant culture otherwise; the
        /// separators below are overwritten in both cases, so numbers format the same either way.
        /// </summary>
        private static CultureInfo CreateCulture()
        {
            CultureInfo c;
            try
            {
                // Клонира се, за да не се пипа споделеният кеширан екземпляр.
                c = (CultureInfo)CultureInfo.GetCultureInfo("bg-BG").Clone();
            }
            catch (CultureNotFoundException)
            {
                // The invariant culture is cloned too, because the shared instance is read-only
                // and the setters below would throw on it.
                c = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            }

            // With these separators FormatNumber emits "1234,5", and because its format has no
            // group placeholder, digits are never grouped.
            c.NumberFormat.NumberDecimalSeparator = ",";
            c.NumberFormat.NumberGroupSeparator = " ";
            c.NumberFormat.PercentDecimalSeparator = ",";
            c.NumberFormat.PercentGroupSeparator = " ";
            c.NumberFormat.NegativeSign = "-";
            return c;
        }

        /// <summary>
        /// Името на вида на стойността.
        /// </summary>
        public static string TypeName(object value)
        {
            // Maps runtime types to the Bulgarian type names that TryCompare puts into its
            // messages. A list reports itself as a table once it has column names, and any
            // unlisted type gets the generic name at the end.
            if (value == null)
            {
                return "нищо";
            }

            if (value is double)
            {
                return "число";
            }

            if (value is string)
            {
                return "текст";
            }

            if (value is bool)
            {
                return "логическа";
            }

            if (value is ScriptDate)
            {
                return "дата";
            }

            if (value is ScriptList)
            {
                return ((ScriptList)value).IsTable ? "таблица" : "списък";
            }

            if (value is ScriptRecord)
            {
                return "запис";
            }

            if (value is ScriptWorkbook)
            {
                return "книга";
            }

            if (value is ScriptSheet)
            {
                return "лист";
            }

            return "стойност";
        }

        /// <summary>Истинна ли е стойността в условие.</summary>
        public static bool IsTruthy(object value)
        {
            // Null, false, zero, and empty text, lists and records are false; every other value is
            // true, including NaN, dates and text that holds only spaces.
            if (value == null)
            {
                return false;
            }

            if (value is bool)
            {
                return (bool)value;
            }

            if (value is double)
            {
                return (double)value != 0;
            }

            if (value is string)
            {
                return ((string)value).Length > 0;
            }

            if (value is ScriptList)
            {
                return ((ScriptList)value).Count > 0;
            }

            if (value is ScriptRecord)
            {
                return ((ScriptRecord)value).Count > 0;
            }

            return true;
        }

        /// <summary>Число като текст — с дробна запетая, без хилядни разделители.</summary>
        public static string FormatNumber(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                // Invariant formatting keeps the NaN and infinity symbols independent of the
                // culture's own symbols.
                return value.ToString(CultureInfo.InvariantCulture);
            }

            // Изваждането/умножаването оставят плаващ шум близо до нулата.
            if (Math.Abs(value) < 5e-11)
            {
                // The threshold is half of the smallest step the ten-decimal format below can
                // show, so anything smaller would print as zero anyway.
                value = 0;
            }

            // Up to ten fraction digits, no trailing zeros and no grouping: 1234.5 gives "1234,5",
            // 2.0 gives "2" and 1/3 gives "0,3333333333".
            string text = value.ToString("0.##########", BulgarianCulture);
            // Normalises a negative zero text to plain "0".
            return text == "-0" ? "0" : text;
        }

        /// <summary>Извежда която и да е стойност като текст.</summary>
        public static string ToText(object value)
        {
            // Null renders as empty text, so a missing value vanishes inside joined text. Lists
            // render as [a; b] and records as {key: value} in key order, each element through this
            // method recursively; other types, dates included, use their own ToString.
            if (value == null)
            {
                return string.Empty;
            }

            if (value is double)
            {
                return FormatNumber((double)value);
            }

            if (value is string)
            {
                return (string)value;
            }

            if (value is bool)
            {
                return (bool)value ? "ИСТИНА" : "ЛЪЖА";
            }

            if (value is ScriptList)
            {
                ScriptList list = (ScriptList)value;
                StringBuilder sb = new StringBuilder("[");
                for (int i = 0; i < list.Items.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append("; ");
                    }

                    sb.Append(ToText(list.Items[i]));
                }

                return sb.Append(']').ToString();
            }

            if (value is ScriptRecord)
            {
                ScriptRecord record = (ScriptRecord)value;
                StringBuilder sb = new StringBuilder("{");
                for (int i = 0; i < record.Keys.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append("; ");
                    }

                    sb.Append(record.Keys[i]).Append(": ").Append(ToText(record.Get(record.Keys[i])));
                }

                return sb.Append('}').ToString();
            }

            return value.ToString();
        }

        /// <summary>
        /// Чете число от текст: интервалите се пропускат, запетаята и точката са дробен разделител,
        /// тиретата се приемат за минус.
        /// </summary>
        public static bool TryParseNumber(string text, out double value)
        {
            // Reset first, so a false result always leaves value at 0.
            value = 0;
            if (text == null)
            {
                return false;
            }

            StringBuilder sb = new StringBuilder(text.Length);
            // Trimming, then skipping regular, no-break, narrow no-break and thin spaces, lets
            // grouped input such as "1 234,5" through. Commas become dots, so the invariant parse
            // below sees "1234.5".
            foreach (char c in text.Trim())
            {
                if (c == ' ' || c == '\u00A0' || c == '\u202F' || c == '\u2009')
                {
                    continue;
                }

                // The minus sign and en dash become the ASCII hyphen that the invariant culture
                // expects.
                if (c == '−' || c == '–')
                {
                    sb.Append('-');
                }
                else if (c == ',')
                {
                    sb.Append('.');
                }
                else
                {
                    sb.Append(c);
                }
            }

            string normalized = sb.ToString();
            if (normalized.Length == 0)
            {
                return false;
            }

            // One leading sign is allowed. After it only digits and at most one dot pass, so
            // "1.234,5" (two dots once normalised) fails. Exponents, currency signs and letters
            // are also rejected, even though NumberStyles.Float alone would accept an exponent.
            int start = normalized[0] == '-' || normalized[0] == '+' ? 1 : 0;
            int dots = 0;
            int digits = 0;
            for (int i = start; i < normalized.Length; i++)
            {
                char c = normalized[i];
                if (c == '.')
                {
                    if (++dots > 1)
                    {
                        return false;
                    }
                }
                else if (c >= '0' && c <= '9')
                {
                    digits++;
                }
                else
                {
                    return false;
                }
            }

            // The digit count rules out a bare sign or dot such as "-" or "."; "-.5" still parses
            // as -0.5.
            return digits > 0 &&
                   double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Число или преобразуемо до число.</summary>
        public static bool TryToNumber(object value, out double number)
        {
            // Only doubles and numeric-looking strings convert. Bools, dates, null and containers
            // fail with number set to 0, so true is never read as 1.
            if (value is double)
            {
                number = (double)value;
                return true;
            }

            string text = value as string;
            if (text != null)
            {
                return TryParseNumber(text, out number);
            }

            number = 0;
            return false;
        }

        /// <summary>
        /// Закръгляне на половина нагоре (от нулата), с допуск за плаващия шум в дробната част.
        /// </summary>
        public static double Round(double value, int digits)
        {
            // Negatives are rounded by magnitude and negated, so halves go away from zero: -2.5
            // gives -3.
            if (value < 0)
            {
                return -Round(-value, digits);
            }

            double factor = Math.Pow(10, digits);
            double scaled = value * factor;
            double floor = Math.Truncate(scaled);
            double result = floor / factor;
            // The fraction is rounded to 5 places so that representation error cannot hide a half.
            // For 2.675 with 2 digits, scaled is 267.49999999999997 and its fraction
            // 0.49999999999997 becomes 0.5, so the result is 268 / 100 = 2.68 rather than 2.67.
            if (Math.Round(scaled - floor, 5) >= 0.5)
            {
                result = Math.Ceiling(scaled) / factor;
            }

            return result;
        }

        /// <summary>Закръгля винаги от нулата, като пренебрегва плаващия шум.</summary>
        public static double RoundUp(double value, int digits)
        {
            if (value < 0)
            {
                return -RoundUp(-value, digits);
            }

            double factor = Math.Pow(10, digits);
            // Rounding the scaled value to 9 places first keeps noise from forcing a step up: 1.1
            // × 100 is 110.00000000000001, which becomes 110, so RoundUp(1.1, 2) stays 1.1 instead
            // of 1.11.
            return Math.Ceiling(Math.Round(value * factor, 9)) / factor;
        }

        /// <summary>Закръгля винаги към нулата.</summary>
        public static double RoundDown(double value, int digits)
        {
            if (value < 0)
            {
                return -RoundDown(-value, digits);
            }

            double factor = Math.Pow(10, digits);
            // Applies the same 9-place cleanup as RoundUp, here against noise just below a whole
            // number: 0.29 × 100 is 28.999999999999996, which becomes 29, so RoundDown(0.29, 2)
            // keeps 0.29.
            return Math.Truncate(Math.Round(value * factor, 9)) / factor;
        }

        /// <summary>Равенство между числа с допуск.</summary>
        private static bool NumbersEqual(double a, double b)
        {
            // The tolerance is absolute up to magnitude 1 and relative beyond it: 0.1 + 0.2 equals
            // 0.3, and for values near 1e6 the allowed gap grows to about 0.001.
            return Math.Abs(a - b) <= Tolerance * Math.Max(1, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        /// <summary>Шаблон ли е текстът (има неекраниран * или ?).</summary>
        public static bool IsPattern(string text)
        {
            if (text == null)
            {
                return false;
            }

            // A backslash escapes only a directly following * or ?, and the escaped pair is
            // skipped as a whole, so a\* is not a pattern while a\b* is.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length && (text[i + 1] == '*' || text[i + 1] == '?'))
                {
                    i++;
                    continue;
                }

                if (c == '*' || c == '?')
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Маха \ пред * и ? — виждат се като буквал.</summary>
        private static string Unescape(string text)
        {
            // Only the pairs \* and \? change; any other backslash stays, which matches how
            // IsPattern and MatchesPattern read escapes.
            return text.IndexOf('\\') < 0
                ? text
                : text.Replace("\\*", "*").Replace("\\?", "?");
        }

        /// <summary>Без значение на крайните интервали и главните букви.</summary>
        private static string Fold(string text)
        {
            // Null folds to empty text. Upper-casing with the fixed culture makes Cyrillic and
            // Latin comparisons ignore case, and callers then compare the folded strings
            // ordinally.
            return (text ?? string.Empty).Trim().ToUpper(BulgarianCulture);
        }

        /// <summary>
        /// Шаблонът покрива целия текст: * е нула или повече знака, ? е точно един.
        /// </summary>
        public static bool MatchesPattern(string text, string pattern)
        {
            // Both sides are folded, so matching ignores case and surrounding spaces.
            string subject = Fold(text);

            // \* и \? са буквали.
            List<char> tokens = new List<char>();
            // This parallel list marks tokens that came from \* or \?, so the loop below treats
            // them as ordinary characters.
            List<bool> escaped = new List<bool>();
            string shape = Fold(pattern);
            for (int i = 0; i < shape.Length; i++)
            {
                char c = shape[i];
                if (c == '\\' && i + 1 < shape.Length && (shape[i + 1] == '*' || shape[i + 1] == '?'))
                {
                    tokens.Add(shape[i + 1]);
                    escaped.Add(true);
                    i++;
                    continue;
                }

                tokens.Add(c);
                escaped.Add(false);
            }

            // Matching is greedy with one backtrack point: star is the index of the last * seen,
            // and mark is where its absorbed run ends in the subject. On a mismatch the star
            // swallows one more character and matching resumes after it. Example: A*C against ABC
            // matches A, records the star at subject 1, fails C against B, retries with the star
            // covering B, then matches C.
            int s = 0;
            int p = 0;
            int star = -1;
            int mark = 0;
            while (s < subject.Length)
            {
                if (p < tokens.Count && !escaped[p] && tokens[p] == '*')
                {
                    star = p++;
                    mark = s;
                }
                else if (p < tokens.Count && (!escaped[p] && tokens[p] == '?' || tokens[p] == subject[s]))
                {
                    p++;
                    s++;
                }
                else if (star >= 0)
                {
                    p = star + 1;
                    s = ++mark;
                }
                else
                {
                    return false;
                }
            }

            // Trailing stars can match nothing, so they are consumed before the check that the
            // whole pattern was used; an empty pattern matches only text that is empty after
            // trimming.
            while (p < tokens.Count && !escaped[p] && tokens[p] == '*')
            {
                p++;
            }

            return p == tokens.Count;
        }

        /// <summary>Равенство с текстови шаблони (*, ?).</summary>
        public static bool AreEqual(object left, object right, bool allowPattern)
        {
            // Null equals only null.
            if (left == null || right == null)
            {
                return left == null && right == null;
            }

            if (left is double && right is double)
            {
                return NumbersEqual((double)left, (double)right);
            }

            string lt = left as string;
            string rt = right as string;
            // With patterns allowed, a right side without wildcards is unescaped, so a\* equals
            // the text a*; with patterns off, the right side is compared as written. Either way,
            // trimming and case are ignored.
            if (lt != null && rt != null)
            {
                // Шаблонът е от дясната страна.
                return allowPattern && IsPattern(rt)
                    ? MatchesPattern(lt, rt)
                    : string.Equals(Fold(lt), Fold(allowPattern ? Unescape(rt) : rt), StringComparison.Ordinal);
            }

            // Число с текст — сравняват се като числа, щом и двете страни се четат като такива.
            if ((left is double && rt != null) || (lt != null && right is double))
            {
                // Mixed number and text compare numerically, so 5 equals "5,0" and " 5 ". Text
                // that does not parse is simply unequal rather than an error.
                double a;
                double b;
                return TryToNumber(left, out a) && TryToNumber(right, out b) && NumbersEqual(a, b);
            }

            if (left is bool && right is bool)
            {
                return (bool)left == (bool)right;
            }

            // A date on the left defers to ScriptDate.Equals, which is false whenever the right
            // side is not a date.
            if (left is ScriptDate)
            {
                return ((ScriptDate)left).Equals(right);
            }

            ScriptList leftList = left as ScriptList;
            ScriptList rightList = right as ScriptList;
            // Lists compare position by position, and records by key set regardless of key order.
            // Nested elements never use patterns, and table columns take no part in the
            // comparison.
            if (leftList != null && rightList != null)
            {
                if (leftList.Count != rightList.Count)
                {
                    return false;
                }

                for (int i = 0; i < leftList.Count; i++)
                {
                    if (!AreEqual(leftList.Items[i], rightList.Items[i], false))
                    {
                        return false;
                    }
                }

                return true;
            }

            ScriptRecord leftRecord = left as ScriptRecord;
            ScriptRecord rightRecord = right as ScriptRecord;
            if (leftRecord != null && rightRecord != null)
            {
                if (leftRecord.Count != rightRecord.Count)
                {
                    return false;
                }

                foreach (string key in leftRecord.Keys)
                {
                    object other;
                    if (!rightRecord.TryGet(key, out other) ||
                        !AreEqual(leftRecord.Get(key), other, false))
                    {
                        return false;
                    }
                }

                return true;
            }

            // Any remaining combination falls back to reference identity.
            return left == right;
        }

        /// <summary>Сравнение за „&lt;“ и „&gt;“.</summary>
        public static bool TryCompare(object left, object right, out int result, out string error)
        {
            // Reports failure through a Bulgarian message instead of throwing; result follows the
            // sign convention of CompareTo.
            result = 0;
            error = null;
            if (left == null || right == null)
            {
                error = "НИЩО не може да се сравнява с „<“ или „>“";
                return false;
            }

            // One numeric side forces a numeric comparison, so 10 > "9" holds, while 10 against
            // "abc", a bool or a date is an error. Values within tolerance compare as 0.
            if (left is double || right is double)
            {
                double a;
                double b;
                if (TryToNumber(left, out a) && TryToNumber(right, out b))
                {
                    result = NumbersEqual(a, b) ? 0 : a.CompareTo(b);
                    return true;
                }

                error = string.Format("не може да се сравнява {0} с {1}", TypeName(left), TypeName(right));
                return false;
            }

            string lt = left as string;
            string rt = right as string;
            if (lt != null && rt != null)
            {
                // Two texts compare by the culture's rules, trimmed and ignoring case, with no
                // numeric reading, so "10" orders before "9".
                result = string.Compare(lt.Trim(), rt.Trim(), BulgarianCulture, CompareOptions.IgnoreCase);
                return true;
            }

            ScriptDate la = left as ScriptDate;
            ScriptDate ra = right as ScriptDate;
            if (la != null && ra != null)
            {
                result = la.CompareTo(ra);
                return true;
            }

            // Bools, lists and records reach this error, so they can be equal but never ordered.
            error = string.Format("не може да се сравнява {0} с {1}", TypeName(left), TypeName(right));
            return false;
        }

        /// <summary>Ред за подреждане — несравнимите по вид: числата, текстовете, датите, логическите, останалото; НИЩО е последно.</summary>
        public static int CompareForSort(object left, object right)
        {
            if (left == null || right == null)
            {
                // Null sorts after every value, and two nulls tie.
                return left != null ? -1 : (right != null ? 1 : 0);
            }

            int result;
            string error;
            if (TryCompare(left, right, out result, out error))
            {
                return result;
            }

            // When TryCompare refuses a pair, type rank decides: numbers, texts, dates, bools,
            // then everything else. Two refused values of the same rank, such as true and false or
            // two lists, tie at 0.
            return RankForSort(left).CompareTo(RankForSort(right));
        }

        private static int RankForSort(object value)
        {
            if (value is double)
            {
                return 0;
            }

            if (value is string)
            {
                return 1;
            }

            if (value is ScriptDate)
            {
                return 2;
            }

            if (value is bool)
            {
                return 3;
            }

            return 4;
        }

        /// <summary>Съдържа ли контейнерът стойността (елемент на списък, ключ на запис, част от текст).</summary>
        public static bool Contains(object container, object item)
        {
            ScriptList list = container as ScriptList;
            if (list != null)
            {
                // The list element is passed as the right side, so elements holding * or ? act as
                // patterns against the item.
                foreach (object element in list.Items)
                {
                    if (AreEqual(item, element, true))
                    {
                        return true;
                    }
                }

                return false;
            }

            ScriptRecord record = container as ScriptRecord;
            if (record != null)
            {
                // Record membership means an exact ordinal key match on the item's text form.
                return record.ContainsKey(ToText(item));
            }

            // Any other container is treated as text: a case-insensitive substring test after both
            // sides are folded, which also trims the item.
            return Fold(ToText(container)).Contains(Fold(ToText(item)));
        }

        /// <summary>Текстът започва ли с префикса (без значение на регистъра).</summary>
        public static bool StartsWith(object text, object prefix)
        {
            return Fold(ToText(text)).StartsWith(Fold(ToText(prefix)), StringComparison.Ordinal);
        }

        /// <summary>
        /// Естествена подредба: числата като числа, текстовете с водещо число — по него и после
        /// по текста, иначе — по общия ред за подреждане.
        /// </summary>
        public static List<object> SortNatural(IEnumerable<object> values)
        {
            // Materialised once, because the input is scanned several times below.
            List<object> source = values.ToList();

            double number;
            // First tier: when every value is a number or numeric text, sort by value, so "10"
            // follows "9". OrderBy is stable, so equal numbers keep their input order.
            if (source.All(v => TryToNumber(v, out number)))
            {
                return source.OrderBy(v =>
                {
                    double n;
                    TryToNumber(v, out n);
                    return n;
                }).ToList();
            }

            // Second tier: when every value has a number somewhere in its text, sort by that
            // number and then by ordinal text, giving 9 g, 9 kg, 10 kg. A single value without
            // one, null included, drops the whole list to the third tier.
            List<double?> leading = source.Select(LeadingNumber).ToList();
            if (leading.All(v => v.HasValue))
            {
                return source
                    .Select((v, i) => new { v, number = leading[i].Value })
                    .OrderBy(x => x.number)
                    .ThenBy(x => ToText(x.v), StringComparer.Ordinal)
                    .Select(x => x.v)
                    .ToList();
            }

            // The third tier sorts a copy with CompareForSort; List.Sort is not stable, so tied
            // values may change order.
            List<object> result = new List<object>(source);
            result.Sort(CompareForSort);
            return result;
        }

        /// <summary>Водещо число в текст — „3,6 лева“=3,6, „№ 71“=71, без число — нищо.</summary>
        public static double? LeadingNumber(object value)
        {
            if (value is double)
            {
                return (double)value;
            }

            // The regex takes the first number anywhere in the text, not only at its start, and a
            // sign followed by one space still counts: "- 5" gives -5.
            Match match = LeadingNumberPattern.Match(ToText(value));
            if (!match.Success)
            {
                return null;
            }

            double number;
            // Returns null for text without a match and for a match that does not parse.
            return TryParseNumber(
                match.Value.Replace(" ", string.Empty).Replace('−', '-').Replace('–', '-'),
                out number)
                ? (double?)number
                : null;
        }
    }
}
