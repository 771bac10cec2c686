/*
 * Number formats and the values behind them: the built-in format codes by id, whether a code shows
 * a date, serial day numbers to dates (1900 or 1904 date system), any value that stands for a
 * number as a double, and a value rendered as text through a format code the way a cell shows it.
 * A code's sections are split on ';' outside quotes: the first for positive numbers, the second
 * for negative ones (shown without the sign), the third for zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QualeTo
{
    internal static class XlsxText
    {
        /// <summary>Вградените числови формати по номер - те не се записват в numFmts</summary>
        internal static readonly Dictionary<int, string> BuiltIn = new Dictionary<int, string>
        {
            { 0, "General" }, { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" },
            { 9, "0%" }, { 10, "0.00%" }, { 11, "0.00E+00" }, { 12, "# ?/?" }, { 13, "# ??/??" },
            { 14, "mm-dd-yy" }, { 15, "d-mmm-yy" }, { 16, "d-mmm" }, { 17, "mmm-yy" },
            { 18, "h:mm AM/PM" }, { 19, "h:mm:ss AM/PM" }, { 20, "h:mm" }, { 21, "h:mm:ss" }, { 22, "m/d/yy h:mm" },
            { 37, "#,##0 ;(#,##0)" }, { 38, "#,##0 ;[Red](#,##0)" }, { 39, "#,##0.00;(#,##0.00)" }, { 40, "#,##0.00;[Red](#,##0.00)" },
            { 45, "mm:ss" }, { 46, "[h]:mm:ss" }, { 47, "mmss.0" }, { 48, "##0.0E+0" }, { 49, "@" }
        };

        /// <summary>Номерът на вграден формат или -1</summary>
        internal static int BuiltInId(string format)
        {
            foreach (KeyValuePair<int, string> item in BuiltIn)
                if (string.Equals(item.Value, format, StringComparison.Ordinal)) return item.Key;
            return -1;
        }

        /// <summary>Дали форматът показва дата или час - d, m, y, h или s извън кавички, цветове и escape-и</summary>
        internal static bool IsDateFormat(string format)
        {
            if (string.IsNullOrEmpty(format)) return false;
            string code = Plain(Sections(format)[0]);
            foreach (char ch in code.ToLowerInvariant())
                if (ch == 'd' || ch == 'm' || ch == 'y' || ch == 'h' || ch == 's') return true;
            return false;
        }

        /// <summary>Пореден ден към дата - в системата от 1904 г. денят 0 е 1 януари 1904</summary>
        internal static DateTime FromOADate(double number, bool date1904)
        {
            return DateTime.FromOADate(date1904 ? number + 1462 : number);
        }

        /// <summary>Числото зад стойността - числа, дати (пореден ден), продължителности (дни) и числов текст</summary>
        internal static bool TryNumber(object value, out double number)
        {
            number = 0;
            if (value == null) return false;
            if (value is DateTime) { number = ((DateTime)value).ToOADate(); return true; }
            if (value is TimeSpan) { number = ((TimeSpan)value).TotalDays; return true; }
            string text = value as string;
            if (text != null) return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            IConvertible convertible = value as IConvertible;
            if (convertible == null) return false;
            try
            {
                number = convertible.ToDouble(CultureInfo.InvariantCulture);
                return true;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>Стойността като текст - така, както клетката я показва с този формат</summary>
        internal static string Format(object value, string numberFormat, CultureInfo culture, bool date1904)
        {
            if (value == null) return string.Empty;
            if (value is bool) return (bool)value ? "TRUE" : "FALSE";
            double number;
            if (value is string || value is char || !TryNumber(value, out number))
                return Convert.ToString(value, culture) ?? string.Empty;
            if (string.IsNullOrEmpty(numberFormat) || string.Equals(numberFormat, "General", StringComparison.OrdinalIgnoreCase))
                return value is DateTime ? ((DateTime)value).ToString(culture) : number.ToString("G10", culture);

            if (IsDateFormat(numberFormat))
            {
                DateTime date = value is DateTime ? (DateTime)value : FromOADate(number, date1904);
                return date.ToString(DateCode(Sections(numberFormat)[0]), culture);
            }

            List<string> sections = Sections(numberFormat);
            string section = sections[0];
            if (number < 0 && sections.Count > 1) { section = sections[1]; number = -number; }
            else if (number == 0 && sections.Count > 2) section = sections[2];
            // Дробите (# ?/?) и текстовият формат нямат съответствие - показват се като General.
            if (section.IndexOf('/') >= 0 || section.Trim() == "@") return number.ToString("G10", culture);
            return number.ToString(NumberCode(section), culture);
        }

        /// <summary>Частите на формата, разделени с ';' извън кавички</summary>
        private static List<string> Sections(string format)
        {
            List<string> sections = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < format.Length; i++)
            {
                char ch = format[i];
                if (ch == '"') quoted = !quoted;
                else if (ch == '\\' && !quoted && i + 1 < format.Length) { current.Append(ch).Append(format[++i]); continue; }
                else if (ch == ';' && !quoted) { sections.Add(current.ToString()); current.Length = 0; continue; }
                current.Append(ch);
            }
            sections.Add(current.ToString());
            return sections;
        }

        /// <summary>Кодът без текст в кавички, escape-нати знаци, [цветове] и знаците след _ и *</summary>
        private static string Plain(string code)
        {
            StringBuilder plain = new StringBuilder();
            for (int i = 0; i < code.Length; i++)
            {
                char ch = code[i];
                if (ch == '"') { int end = code.IndexOf('"', i + 1); i = end < 0 ? code.Length : end; }
                else if (ch == '\\' || ch == '_' || ch == '*') i++;
                else if (ch == '[') { int end = code.IndexOf(']', i + 1); i = end < 0 ? code.Length : end; }
                else plain.Append(ch);
            }
            return plain.ToString();
        }

        /// <summary>Числов код на Excel като потребителски формат на .NET</summary>
        private static string NumberCode(string code)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < code.Length; i++)
            {
                char ch = code[i];
                if (ch == '"')
                {
                    int end = code.IndexOf('"', i + 1);
                    if (end < 0) end = code.Length;
                    result.Append('"').Append(code, i + 1, end - i - 1).Append('"');
                    i = end;
                }
                else if (ch == '[') { int end = code.IndexOf(']', i + 1); i = end < 0 ? code.Length : end; }
                else if (ch == '\\' && i + 1 < code.Length) result.Append('\\').Append(code[++i]);
                else if (ch == '_' && i + 1 < code.Length) { result.Append(' '); i++; }
                else if (ch == '*' && i + 1 < code.Length) i++;
                else if (ch == '?') result.Append('#');
                else if (ch == '0' || ch == '#' || ch == '.' || ch == ',' || ch == '%' || ch == 'E' || ch == 'e' || ch == '+' || ch == '-') result.Append(ch);
                else result.Append('\\').Append(ch);
            }
            return result.ToString();
        }

        /// <summary>Код за дата и час на Excel като потребителски формат на .NET - m след h или пред s е минута</summary>
        private static string DateCode(string code)
        {
            StringBuilder result = new StringBuilder();
            bool afterHour = false;
            bool ampm = code.IndexOf("AM/PM", StringComparison.OrdinalIgnoreCase) >= 0;
            for (int i = 0; i < code.Length; i++)
            {
                char ch = code[i];
                char lower = char.ToLowerInvariant(ch);
                int run = 1;
                while (i + run < code.Length && char.ToLowerInvariant(code[i + run]) == lower) run++;
                if (ch == '"')
                {
                    int end = code.IndexOf('"', i + 1);
                    if (end < 0) end = code.Length;
                    result.Append('\'').Append(code, i + 1, end - i - 1).Append('\'');
                    i = end;
                    continue;
                }
                if (ch == '[')
                {
                    // Изтеклото време [h], [m], [s] се показва като обикновен час.
                    int end = code.IndexOf(']', i + 1);
                    string inner = end < 0 ? string.Empty : code.Substring(i + 1, end - i - 1).ToLowerInvariant();
                    if (inner.Length > 0 && inner.Trim('h', 'm', 's').Length == 0) result.Append(inner[0] == 'h' ? "%H" : inner[0] == 'm' ? "mm" : "ss");
                    afterHour = inner.Length > 0 && inner[0] == 'h';
                    i = end < 0 ? code.Length : end;
                    continue;
                }
                if (string.Compare(code, i, "AM/PM", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) { result.Append("tt"); i += 4; continue; }
                if (ch == '\\' || ch == '_' || ch == '*')
                {
                    if (i + 1 < code.Length && ch == '\\') result.Append('\\').Append(code[i + 1]);
                    else if (i + 1 < code.Length && ch == '_') result.Append(' ');
                    i++;
                    continue;
                }
                switch (lower)
                {
                    case 'y': result.Append(run <= 2 ? "yy" : "yyyy"); afterHour = false; break;
                    case 'd': result.Append(run == 1 ? "%d" : new string('d', Math.Min(run, 4))); afterHour = false; break;
                    case 'h': result.Append(ampm ? (run == 1 ? "%h" : "hh") : (run == 1 ? "%H" : "HH")); afterHour = true; break;
                    case 's': result.Append(run == 1 ? "%s" : "ss"); afterHour = false; break;
                    case 'm':
                        bool minute = afterHour || NextIsSecond(code, i + run);
                        if (minute) result.Append(run == 1 ? "%m" : "mm");
                        else result.Append(run == 1 ? "%M" : run == 5 ? "MMM" : new string('M', Math.Min(run, 4)));
                        afterHour = false;
                        break;
                    case '0': result.Append(new string('f', run)); break;
                    default:
                        for (int k = 0; k < run; k++) result.Append(char.IsLetter(ch) || ch == '%' || ch == '/' || ch == ':' || ch == '\'' ? "\\" + ch : ch.ToString());
                        break;
                }
                i += run - 1;
            }
            return result.ToString();
        }

        /// <summary>Дали след позицията, през разделители, следва s - тогава m е минута</summary>
        private static bool NextIsSecond(string code, int index)
        {
            for (int i = index; i < code.Length; i++)
            {
                char ch = char.ToLowerInvariant(code[i]);
                if (ch == 's') return true;
                if (char.IsLetter(ch) || ch == '"' || ch == '[') return false;
            }
            return false;
        }
    }
}
