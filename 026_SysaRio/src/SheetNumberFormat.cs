/*
 * Turns a number or date format into the English format string that Excel files use. TryConvert
 * tries the named formats and General or @ first. It then decides whether the format is numeric (a
 * 0, # or ? outside quotes) and whether its separators are already English. A single pass copies
 * quoted text, [..] sections and one-character marks, converts separators and hands each run of
 * one repeated letter to AppendLetters. AppendLetters and AppendQuoted write into the same
 * builder, and AppendQuoted looks at its last character to merge adjacent literals.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SysaRio {
    /// <summary>
    /// Number formats of SysaRio's sheet.
    /// Excel's file formats are English - #,##0.00 - while Bulgarian pupils write # ##0,00.
    /// The digit placeholders (# 0 ?), quoted text and [..] sections stay as they are. In a
    /// number format written with a decimal comma the comma becomes a point, a point becomes
    /// a literal point and a space between placeholders becomes the thousands separator.
    /// The Bulgarian letters of date and time parts (Д М Г Ч С) become d m y h s, the E of
    /// a scientific exponent is kept and other letters are quoted as literal text.
    /// A few names (общ, число, процент, дата...) stand for whole formats.
    /// </summary>
    public static class SheetNumberFormat {
        /// <summary>
        /// The comparer ignores case under the current culture, so "Число" matches the key число.
        /// </summary>
        static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) {
            { "общ", "General" }, { "цяло", "#,##0" }, { "число", "#,##0.00" }, { "процент", "0.00%" },
            { "дата", "dd.mm.yyyy" }, { "дата и час", "dd.mm.yyyy hh:mm" }, { "текст", "@" },
        };

        // the format the file is written with; false for a format SysaRio cannot read
        public static bool TryConvert(string format, out string fileFormat, out string error) {
            fileFormat = null;
            error = null;
            // Null is treated as empty. The blanks around a format are trimmed before any name is
            // looked up.
            string text = (format ?? String.Empty).Trim();
            if (text.Length == 0) { error = "форматът е празен - напр. „# ##0,00“ или „число“"; return false; }
            if (text.Length > 200) { error = "форматът е по-дълъг от 200 знака"; return false; }
            string named;
            if (Names.TryGetValue(text, out named)) { fileFormat = named; return true; }
            // General matches in any case and is kept as typed.
            if (String.Equals(text, "General", StringComparison.OrdinalIgnoreCase) || text == "@") { fileFormat = text; return true; }
            // a format with a digit placeholder is a number format, otherwise a date or time
            bool numeric = HasOutsideLiterals(text, "0#?");
            int lastComma = LastSeparator(text, ',');
            int lastPoint = LastSeparator(text, '.');
            // Only separators next to a placeholder count. "#,##0.00" has its last point after its
            // last comma, so it is English and copied as it is. "# ##0,00" has a comma and no
            // point, so it is converted.
            bool englishNumbers = lastComma < 0 || lastPoint > lastComma;
            StringBuilder result = new StringBuilder(text.Length + 8);
            int index = 0;
            while (index < text.Length) {
                char c = text[index];
                if (c == '"') {
                    // Quoted text is copied whole, quotes included, with no conversion.
                    int close = text.IndexOf('"', index + 1);
                    if (close < 0) { error = "текстът във формата няма затваряща кавичка \""; return false; }
                    result.Append(text, index, close - index + 1);
                    index = close + 1;
                } else if (c == '[') {
                    // [Red], [$BGN]... pass on; an unclosed one is a mistake
                    int close = text.IndexOf(']', index + 1);
                    if (close < 0) { error = "„[“ във формата няма затваряща „]“"; return false; }
                    result.Append(text, index, close - index + 1);
                    index = close + 1;
                } else if (c == '\\' || c == '_' || c == '*') {
                    // one-character marks: \x shows x as it is, _x leaves room for x, *x fills up
                    if (index + 1 < text.Length) { result.Append(text, index, 2); index += 2; }
                    else { result.Append(c); index++; }
                } else if (Char.IsLetter(c)) {
                    // A run holds only one repeated letter, so ДД.ММ.ГГГГ splits into ДД, ММ and
                    // ГГГГ and becomes dd.mm.yyyy.
                    int start = index;
                    while (index < text.Length && Char.IsLetter(text[index]) && text[index] == c) index++;
                    string run = text.Substring(start, index - start);
                    AppendLetters(result, run, numeric, text, start, index);
                } else {
                    // Separators are converted only in Bulgarian-style number formats; date
                    // formats and English ones copy them as they are.
                    if (numeric && !englishNumbers) {
                        if (c == ',') { result.Append('.'); index++; continue; }
                        // A point in a decimal-comma format is written as the literal \. so that
                        // it is not read as the decimal mark.
                        if (c == '.') { result.Append("\\."); index++; continue; }
                        // SysaRio writes the thousands separator as a space
                        if (c == ' ' || c == '\u00A0') {
                            // A space is a thousands separator only with a placeholder on both
                            // sides. In "# ##0,00 лв" the first space becomes ',', and the space
                            // before л is copied.
                            if (index > 0 && index + 1 < text.Length && "#0?".IndexOf(text[index - 1]) >= 0 && "#0?".IndexOf(text[index + 1]) >= 0) {
                                result.Append(',');
                                index++;
                                continue;
                            }
                        }
                    }
                    result.Append(c);
                    index++;
                }
            }
            fileFormat = result.ToString();
            return true;
        }

        static void AppendLetters(StringBuilder result, string run, bool numeric, string text, int start, int end) {
            char letter = run[0];
            // An E stays only when it is alone and directly followed by + or -, as in 0.00E+00.
            if (numeric) {
                // scientific notation keeps its E (1E+02); any other letters in a
                // number format are quoted as literal text
                if ((letter == 'E' || letter == 'e') && run.Length == 1 && end < text.Length &&
                    (text[end] == '+' || text[end] == '-')) { result.Append(run); return; }
                AppendQuoted(result, run);
                return;
            }
            // Char.ToUpper lets lower-case Bulgarian letters map too. A single Г falls through
            // and, not being ASCII, is quoted; ГГ or more becomes y.
            switch (Char.ToUpper(letter)) {
                case 'Д': result.Append('d', run.Length); return;
                case 'М': result.Append('m', run.Length); return;
                case 'Г': if (run.Length >= 2) { result.Append('y', run.Length); return; } break;
                case 'Ч': result.Append('h', run.Length); return;
                case 'С': result.Append('s', run.Length); return;
            }
            // Latin letters (Excel's own d m y h s, AM/PM) are left as they are;
            // other letters are quoted
            if (letter < 128) result.Append(run);
            else AppendQuoted(result, run);
        }

        // letters in quotation marks are literal text in the file; a run that follows
        // a closing quote joins the text before it
        static void AppendQuoted(StringBuilder result, string run) {
            // In "лв" the run л is written as "л", and then в is put inside the same quotes,
            // giving "лв".
            if (result.Length > 0 && result[result.Length - 1] == '"') {
                result.Length--;
                result.Append(run).Append('"');
            } else result.Append('"').Append(run).Append('"');
        }

        static bool HasOutsideLiterals(string text, string characters) {
            // Each '"' toggles the quoted state, and the first listed character outside quotes
            // and [..] sections returns true.
            bool quoted = false;
            bool bracketed = false;
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];
                if (bracketed) { if (c == ']') bracketed = false; continue; }
                if (c == '"') { quoted = !quoted; continue; }
                if (!quoted && c == '[') { bracketed = true; continue; }
                if (!quoted && characters.IndexOf(c) >= 0) return true;
            }
            return false;
        }

        // the position of the last such character outside quotes that stands beside
        // a digit placeholder; -1 when there is none
        static int LastSeparator(string text, char character) {
            bool quoted = false;
            int result = -1;
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];
                if (c == '"') { quoted = !quoted; continue; }
                if (quoted || c != character) continue;
                // Example: in "# ##0,00" the comma at position 5 follows a 0, so LastSeparator
                // returns 5 for ','.
                if (i > 0 && "#0?".IndexOf(text[i - 1]) >= 0 || i + 1 < text.Length && "#0?".IndexOf(text[i + 1]) >= 0) result = i;
            }
            return result;
        }
    }
}
