/*
 * Splits a cell formula into tokens: quoted text, quoted sheet names, [..] parts, names, numbers,
 * runs of whitespace and one-character symbols. Normalize, Shift and ToFile each tokenize the text
 * after the leading '=' and change only the texts of some tokens. Join then puts the tokens back
 * together. Normalize translates Bulgarian names and rejects Cyrillic ones it cannot translate,
 * Shift moves relative references for a copied cell, and ToFile turns decimal commas and
 * semicolons into Excel's file notation. The only shared state is the read-only Functions table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SysaRio {
    /// <summary>
    /// The cell formulas of SysaRio's sheet.
    /// The pupil writes a formula the Bulgarian way: decimal commas, semicolons between the
    /// arguments, and the Bulgarian names of the common functions (СУМА, СРЕДНО, АКО, ИЛИ...):
    /// =АКО(A1>5; СУМА(B1:B3); 0,5). Normalize checks the formula and puts the English function
    /// names in place of the Bulgarian ones; ToFile writes it the way Excel keeps it in its files,
    /// with decimal points and commas between the arguments. Shift moves the references of a
    /// copied formula.
    /// </summary>
    public static class SheetFormula {
        // The English name behind every Bulgarian function name the sheet translates.
        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.Ordinal) {
            { "СУМА", "SUM" }, { "СРЕДНО", "AVERAGE" }, { "МИН", "MIN" }, { "МАКС", "MAX" },
            { "БРОЙ", "COUNT" }, { "АКО", "IF" }, { "И", "AND" }, { "ИЛИ", "OR" }, { "НЕ", "NOT" },
            { "ЗАКРЪГЛИ", "ROUND" }, { "ЗАКРЪГЛИ_НАГОРЕ", "ROUNDUP" }, { "ЗАКРЪГЛИ_НАДОЛУ", "ROUNDDOWN" },
            { "АБС", "ABS" }, { "КОРЕН", "SQRT" }, { "ДНЕС", "TODAY" }, { "ДАТА", "DATE" }, { "ДЪЛЖИНА", "LEN" },
        };

        // A formula may be at most this many characters long.
        public const int MaxLength = 8192;

        public static bool IsFormula(string text) {
            // A lone "=" is not a formula, because the text must be longer than one character;
            // "=1" is.
            return text != null && text.Length > 1 && text[0] == '=';
        }

        // What the pupil writes in a cell, checked before it is stored: the Bulgarian function
        // names become English, TRUE/FALSE are written in English and cell addresses in capitals.
        public static string Normalize(string formula, out string error) {
            error = null;
            // Null, empty and plain text are all rejected here, before anything is tokenized.
            if (!IsFormula(formula)) {
                error = "формулата започва с „=“";
                return null;
            }
            if (formula.Length > MaxLength) {
                error = "формулата е по-дълга от " + MaxLength.ToString("N0", ValueOps.Culture) + " знака";
                return null;
            }
            // An unclosed quote, apostrophe or '[' makes Tokenize return null, and its error
            // message is passed out as it is.
            List<Token> tokens = Tokenize(formula.Substring(1), out error);
            if (tokens == null) return null;
            for (int i = 0; i < tokens.Count; i++) {
                Token token = tokens[i];
                if (token.Kind != Kind.Name) continue;
                // NextSignificant skips whitespace, so "СУМА (A1)" still counts as a call.
                Token after = NextSignificant(tokens, i);
                bool call = after != null && after.Kind == Kind.Symbol && after.Text == "(";
                // SheetName!A1 is a reference to another sheet - the sheet keeps its name.
                if (after != null && after.Kind == Kind.Symbol && after.Text == "!") continue;
                // The upper-cased copy is used only for the lookups, because the Ordinal table
                // keys are capitals: "сума(" becomes СУМА and maps to SUM. A name with an
                // underscore, such as ЗАКРЪГЛИ_НАГОРЕ, is a single token.
                string name = token.Text.ToUpper(ValueOps.Culture);
                if (call) {
                    string english;
                    if (Functions.TryGetValue(name, out english)) token.Text = english;
                    else if (HasCyrillic(name)) {
                        // A call to a Cyrillic name that the table does not know is refused. A
                        // Latin name that the table does not know is accepted and only
                        // upper-cased, so vlookup( becomes VLOOKUP(.
                        error = "„" + token.Text + "(“ - в Excel няма такава функция; имената са английските " +
                            "(SUM, IF, ROUND, VLOOKUP…), а от езика се превеждат " +
                            "СУМА, СРЕДНО, МИН, МАКС, БРОЙ, АКО, И, ИЛИ, НЕ, ЗАКРЪГЛИ, АБС, КОРЕН, ДНЕС, ДАТА, ДЪЛЖИНА";
                        return null;
                    } else token.Text = token.Text.ToUpperInvariant();
                } else if (name == "ИСТИНА") token.Text = "TRUE";
                else if (name == "ЛЪЖА") token.Text = "FALSE";
                else if (HasCyrillic(name)) {
                    // For a Cyrillic name that is not a call, something shaped like an address (a
                    // Cyrillic А1, say) gets the hint from SheetAddress.CyrillicHint. Any other
                    // such name gets the general unknown-name message.
                    string hint = SheetAddress.CyrillicHint(token.Text);
                    error = LooksLikeAddress(token.Text) ? hint
                        : "„" + token.Text + "“ - непознато име във формулата " +
                          "(адресите са с латински букви: A1, G6:G20; текстът е в кавички: \"да\")";
                    return null;
                } else if (SheetAddress.TryParseCell(token.Text, out int normalRow, out int normalColumn))
                    // a2 -> A2
                    token.Text = token.Text.ToUpperInvariant();
            }
            // Join is called without file conversion, so the pupil's commas, semicolons and
            // spacing stay: "=сума(a1; 0,5)" becomes "=SUM(A1; 0,5)".
            return "=" + Join(tokens, false);
        }

        // The formula moved by rows/columns, the way Excel moves a copied formula: relative
        // references shift, a $ keeps its part in place, whole columns and whole rows shift
        // only as the ends of a range.
        public static string Shift(string formula, int rows, int columns) {
            // Zero offsets and non-formulas come back as the same string, untouched.
            if (!IsFormula(formula) || (rows == 0 && columns == 0)) return formula;
            string error;
            List<Token> tokens = Tokenize(formula.Substring(1), out error);
            if (tokens == null) return formula;
            // Only names and range-end numbers change. A number containing a comma is a decimal,
            // not a row, so 0,5 never moves, while the 3 in 1:3 becomes 5 when rows is 2.
            for (int i = 0; i < tokens.Count; i++) {
                Token token = tokens[i];
                // In Sheet1!A1 only the name before '!' is skipped; the A1 after it is shifted
                // like any other reference.
                if (token.Kind == Kind.Name) {
                    Token after = NextSignificant(tokens, i);
                    // a function name or the name of another sheet stays as it is
                    if (after != null && after.Kind == Kind.Symbol && (after.Text == "(" || after.Text == "!")) continue;
                    // Names that are not references, such as TRUE, reach ShiftReference too and
                    // come back unchanged, because it returns the text whenever its parse fails.
                    token.Text = ShiftReference(token.Text, rows, columns, InRange(tokens, i));
                } else if (token.Kind == Kind.Number && InRange(tokens, i) && token.Text.IndexOf(',') < 0) {
                    // a whole-row range, 1:3 - its row numbers shift with the rows
                    token.Text = ShiftRowNumber(token.Text, rows);
                }
            }
            // Everything except the shifted tokens keeps its original spelling and spacing.
            return "=" + Join(tokens, false);
        }

        // The reference itself: A1, $A$1, A$1, $A1 — a $ keeps a part in place, a reference
        // shifted off the grid stops being a reference (#REF!).
        static string ShiftReference(string text, int rows, int columns, bool partOfRange) {
            // The text is read as an optional $, ASCII letters, an optional $ and digits. Example:
            // B$3 shifted by 2 rows and 1 column gives C$3, because only the column moves (2 to
            // 3).
            int index = 0;
            bool lockedColumn = false;
            if (index < text.Length && text[index] == '$') { lockedColumn = true; index++; }
            int columnStart = index;
            while (index < text.Length && Char.IsLetter(text[index]) && text[index] < 128) index++;
            // Only letters below 128 count, so a Cyrillic letter ends the column part. When
            // ColumnNumber yields 0, the text is left as written.
            int column = SheetAddress.ColumnNumber(text.Substring(columnStart, index - columnStart));
            if (column == 0) return text;
            // Letters only, as in A:C. Shifted by one column as the ends of a range, this becomes
            // B:D; the row offset does not matter here.
            if (index == text.Length) {
                // a whole column: in a range it shifts, on its own it stays as written
                if (!partOfRange || lockedColumn) return text;
                return ShiftedColumn(column, columns);
            }
            bool lockedRow = false;
            // Any other character after the letters stays in digits, so a text like A1B fails the
            // parse below and is returned unchanged.
            if (text[index] == '$') { lockedRow = true; index++; }
            string digits = text.Substring(index);
            int row;
            // At most 7 digits keeps the parse inside int. NumberStyles.None rejects signs and
            // blanks.
            if (digits.Length == 0 || digits.Length > 7 ||
                !Int32.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out row)) return text;
            int newColumn = lockedColumn ? column : column + columns;
            int newRow = lockedRow ? row : row + rows;
            // These are Excel's grid limits. A1 moved up one row gives row 0, and the whole
            // reference, $ marks included, becomes #REF!.
            if (newColumn < 1 || newColumn > SheetAddress.MaxColumn || newRow < 1 || newRow > SheetAddress.MaxRow) return "#REF!";
            return (lockedColumn ? "$" : "") + SheetAddress.ColumnName(newColumn) +
                   (lockedRow ? "$" : "") + newRow.ToString(CultureInfo.InvariantCulture);
        }

        static string ShiftedColumn(int column, int columns) {
            // A whole column moved past column 1 or 16384 becomes #REF!, the same as a single
            // cell.
            int moved = column + columns;
            return moved >= 1 && moved <= SheetAddress.MaxColumn ? SheetAddress.ColumnName(moved) : "#REF!";
        }

        static string ShiftRowNumber(string text, int rows) {
            int row;
            // A number with a decimal point fails this parse and stays as written. Row 1 moved up
            // one row gives 0, which becomes #REF!.
            if (!Int32.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out row)) return text;
            int moved = row + rows;
            return moved >= 1 && moved <= SheetAddress.MaxRow ? moved.ToString(CultureInfo.InvariantCulture) : "#REF!";
        }

        // What SHEET writes into the spreadsheet file: the file keeps the formula in English,
        // the way Excel keeps it for every country.
        public static string ToFile(string formula) {
            // Null gives an empty string and plain text comes back unchanged. The result for a
            // formula has no leading '='. If the formula fails to tokenize, the text after '=' is
            // returned unconverted.
            if (!IsFormula(formula)) return formula == null ? string.Empty : formula;
            string normalError;
            List<Token> tokens = Tokenize(formula.Substring(1), out normalError);
            return tokens == null ? formula.Substring(1) : Join(tokens, true);
        }

        // whether the token stands at either end of a ref:ref range
        static bool InRange(List<Token> tokens, int index) {
            // Whitespace is skipped, so both ends of "A1 : B2" count as range ends.
            Token after = NextSignificant(tokens, index);
            if (after != null && after.Kind == Kind.Symbol && after.Text == ":") return true;
            Token before = PreviousSignificant(tokens, index);
            return before != null && before.Kind == Kind.Symbol && before.Text == ":";
        }

        // for the file, blanks beside separators and parentheses are dropped, decimal commas
        // become points and semicolons become commas; otherwise the text stays as written
        static string Join(List<Token> tokens, bool forFile) {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++) {
                Token token = tokens[i];
                // Whitespace next to ';', ',', a parenthesis, or the start or end of the formula
                // is dropped, so "SUM(A1; 0,5)" is written as "SUM(A1,0.5)". The blank in "A1 +
                // B1" stays, because neither neighbour is a separator.
                if (forFile && token.Kind == Kind.Space && (IsSeparator(PreviousSignificant(tokens, i)) || IsSeparator(NextSignificant(tokens, i)))) continue;
                // Only Number tokens are converted, so commas inside quoted text stay as they are.
                if (forFile && token.Kind == Kind.Number) {
                    // SysaRio writes the decimal point as a comma; in the file it would
                    // be read as a list separator
                    result.Append(token.Text.Replace(',', '.'));
                    continue;
                }
                // A ',' that stood between non-digits is already a Symbol and passes on unchanged.
                if (forFile && token.Kind == Kind.Symbol && token.Text == ";") { result.Append(','); continue; }
                result.Append(token.Text);
            }
            return result.ToString();
        }

        static bool IsSeparator(Token token) {
            // Null counts as a separator, which means the very start and end of the formula.
            return token == null || (token.Kind == Kind.Symbol && (token.Text == ";" || token.Text == "(" || token.Text == ")" || token.Text == ","));
        }

        // A name with a Cyrillic letter is a Bulgarian function name or a mistake - cell
        // addresses are Latin (a Latin 'A' is not Cyrillic 'А').
        static bool HasCyrillic(string text) {
            // This is the Unicode Cyrillic block, U+0400 to U+04FF.
            foreach (char c in text)
                if (c >= '\u0400' && c <= '\u04FF') return true;
            return false;
        }

        // letters (or $) followed by digits, with at most 4 letters: an address,
        // possibly typed with Cyrillic letters
        static bool LooksLikeAddress(string text) {
            // '$' counts with the letters. Cyrillic А1 and $A$1 are both accepted. СУМА is refused
            // because it has no digits, and ABCDE1 is refused because it has more than 4 letters.
            int letters = 0;
            while (letters < text.Length && (Char.IsLetter(text[letters]) || text[letters] == '$')) letters++;
            if (letters == 0 || letters == text.Length || letters > 4) return false;
            for (int i = letters; i < text.Length; i++)
                if (!Char.IsDigit(text[i]) && text[i] != '$') return false;
            return true;
        }

        static bool IsNameChar(char c) {
            // '$' belongs to names, so $A$1 is one token. ':' and '!' do not, so A1:B2 splits into
            // three tokens.
            return Char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '$' || c == '\\';
        }

        /// <summary>
        /// Sheet is text in apostrophes, Bracket is a [..] part, and Space is a run of whitespace.
        /// </summary>
        enum Kind { Text, Sheet, Bracket, Name, Number, Space, Symbol }

        /// <summary>
        /// Text can be written, so the passes of Normalize and Shift rewrite tokens in place before
        /// Join.
        /// </summary>
        sealed class Token {
            public Kind Kind;
            public string Text;
        }

        static Token NextSignificant(List<Token> tokens, int index) {
            for (int i = index + 1; i < tokens.Count; i++) if (tokens[i].Kind != Kind.Space) return tokens[i];
            return null;
        }

        static Token PreviousSignificant(List<Token> tokens, int index) {
            for (int i = index - 1; i >= 0; i--) if (tokens[i].Kind != Kind.Space) return tokens[i];
            return null;
        }

        /// <summary>
        /// Every character ends up in exactly one token, in order, so joining unchanged tokens
        /// reproduces the input exactly.
        /// </summary>
        static List<Token> Tokenize(string text, out string error) {
            error = null;
            List<Token> tokens = new List<Token>();
            int index = 0;
            while (index < text.Length) {
                char c = text[index];
                int start = index;
                if (c == '"' || c == '\'') {
                    index++;
                    bool closed = false;
                    while (index < text.Length) {
                        if (text[index] == c) {
                            // A doubled quote inside the text is an escaped quote, so "a""b" is a
                            // single token.
                            if (index + 1 < text.Length && text[index + 1] == c) { index += 2; continue; }
                            index++;
                            closed = true;
                            break;
                        }
                        index++;
                    }
                    if (!closed) {
                        error = (c == '"' ? "текстът във формулата няма затваряща кавичка \""
                                          : "името на листа във формулата няма затварящ апостроф '");
                        return null;
                    }
                    tokens.Add(new Token { Kind = c == '"' ? Kind.Text : Kind.Sheet, Text = text.Substring(start, index - start) });
                } else if (c == '[') {
                    // Brackets do not nest: the first ']' closes the part.
                    int close = text.IndexOf(']', index);
                    if (close < 0) { error = "„[“ във формулата няма затваряща „]“"; return null; }
                    index = close + 1;
                    tokens.Add(new Token { Kind = Kind.Bracket, Text = text.Substring(start, index - start) });
                } else if (Char.IsDigit(c)) {
                    while (index < text.Length && Char.IsDigit(text[index])) index++;
                    // A comma or point counts as a decimal mark only when a digit follows it, so
                    // 1,5 is one number while in "1, 2" the comma is a Symbol.
                    if (index + 1 < text.Length && (text[index] == ',' || text[index] == '.') && Char.IsDigit(text[index + 1])) {
                        index++;
                        while (index < text.Length && Char.IsDigit(text[index])) index++;
                    }
                    // When letters follow the digits, the whole run becomes one Name token instead
                    // of a number.
                    if (index < text.Length && (Char.IsLetter(text[index]) || text[index] == '_')) {
                        while (index < text.Length && IsNameChar(text[index])) index++;
                        tokens.Add(new Token { Kind = Kind.Name, Text = text.Substring(start, index - start) });
                        continue;
                    }
                    tokens.Add(new Token { Kind = Kind.Number, Text = text.Substring(start, index - start) });
                } else if (Char.IsLetter(c) || c == '_' || c == '$' || c == '\\') {
                    while (index < text.Length && IsNameChar(text[index])) index++;
                    tokens.Add(new Token { Kind = Kind.Name, Text = text.Substring(start, index - start) });
                } else if (Char.IsWhiteSpace(c)) {
                    while (index < text.Length && Char.IsWhiteSpace(text[index])) index++;
                    // A whitespace run is kept as one token, so that Join can keep it or drop it.
                    tokens.Add(new Token { Kind = Kind.Space, Text = text.Substring(start, index - start) });
                } else {
                    index++;
                    // Operators, parentheses, ';', ':', '!' and commas that are not between digits
                    // each become a one-character Symbol.
                    tokens.Add(new Token { Kind = Kind.Symbol, Text = c.ToString() });
                }
            }
            return tokens;
        }
    }
}
