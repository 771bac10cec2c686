/*
 * Turns a whole script, or a slice of it, into a flat token list that always ends with one
 * EndOfFile token, and appends errors to a diagnostics list instead of throwing. Run walks the
 * text once and dispatches on the current character to line breaks, blank space, '#' comments,
 * numbers, words, quoted text or symbols. Each helper advances _pos and then calls Add, which
 * records the token from its start offset to _pos along with its line and column. Quoted text is
 * split into literal parts and the offsets of its '{...}' expressions, which the range overload of
 * Tokenize lexes later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SysaRio
{
    /// <summary>Лексикален анализатор.</summary>
    public sealed class Lexer
    {
        private readonly SourceText _source;
        private readonly string _text;
        /// <summary>
        /// Every scan stops at _end, so a range lex never reads past the slice it was given.
        /// </summary>
        private readonly int _end;
        private readonly List<Token> _tokens = new List<Token>();
        private readonly List<ScriptDiagnostic> _diagnostics;
        /// <summary>
        /// The only moving cursor; each helper must leave it past what it consumed, or Run would
        /// loop forever.
        /// </summary>
        private int _pos;

        private Lexer(SourceText source, int start, int end, List<ScriptDiagnostic> diagnostics) {
            _source = source;
            _text = source.Text;
            _pos = start;
            _end = end;
            _diagnostics = diagnostics;
        }

        /// <summary>Лексира целия текст.</summary>
        public static List<Token> Tokenize(SourceText source, List<ScriptDiagnostic> diagnostics) {
            return Tokenize(source, 0, source.Length, diagnostics);
        }

        /// <summary>
        /// Лексира участък - нужно е за текста на „{...}" интерполация,
        /// където изразът се маркира като отделен изходен текст.
        /// </summary>
        public static List<Token> Tokenize(SourceText source, int start, int end,
            List<ScriptDiagnostic> diagnostics) {
            // With null diagnostics, errors go to a fresh list that is never handed back to the
            // caller.
            var lexer = new Lexer(source, start, end, diagnostics ?? new List<ScriptDiagnostic>());
            lexer.Run();
            // Offsets, lines and columns stay relative to the whole source even for a slice,
            // because _text is the full text and only _pos and _end are narrowed.
            return lexer._tokens;
        }

        private static bool IsDigit(char c) { return c >= '0' && c <= '9'; }

        /// <summary>
        /// Line breaks are excluded because Run turns them into NewLine tokens; U+FEFF is listed
        /// explicitly because Char.IsWhiteSpace does not treat it as white space.
        /// </summary>
        private static bool IsSpace(char c) {
            return c == ' ' || c == '\t' || c == '\u00a0' || c == '\ufeff'
                || c == '\u2007' || c == '\u202f'
                || (c != '\r' && c != '\n' && Char.IsWhiteSpace(c));
        }

        /// <summary>Затварящите кавички за отворена.</summary>
        private static string ClosersFor(char opener) {
            // A straight double quote is closed only by another straight one, while any curly
            // opener is closed by either curly double quote, so „abc“ and “abc” both close.
            return opener == '"' ? "\"" : "\u201c\u201d";
        }

        private static bool IsOpeningQuote(char c) {
            return c == '\u201e' || c == '\u201c' || c == '"';
        }

        private void Run() {
            while (_pos < _end) {
                char c = _text[_pos];
                if (c == '\r' || c == '\n') {
                    int eol = _pos;
                    // A CR LF pair yields a single NewLine token; a lone CR or LF yields one each.
                    _pos += (c == '\r' && _pos + 1 < _end && _text[_pos + 1] == '\n') ? 2 : 1;
                    Add(TokenKind.NewLine, eol);
                } else if (IsSpace(c)) {
                    _pos++;
                } else if (c == '#') {
                    int commentStart = _pos;
                    while (_pos < _end && _text[_pos] != '\r' && _text[_pos] != '\n') { _pos++; }
                    // The comment token stops before the line break, so that break still produces
                    // its own NewLine token.
                    Add(TokenKind.Comment, commentStart);
                } else if (IsDigit(c)) {
                    LexNumber();
                } else if (Char.IsLetter(c)) {
                    LexWord();
                } else if (IsOpeningQuote(c)) {
                    LexText();
                } else {
                    LexSymbol(c);
                }
            }
            // At this point _pos equals _end, so the EndOfFile token has zero length and empty
            // text.
            Add(TokenKind.EndOfFile, _end);
        }

        /// <summary>
        /// Length and Text both span start to _pos, so callers must move _pos past the token before
        /// calling this.
        /// </summary>
        private Token Add(TokenKind kind, int start) {
            int line, column;
            _source.GetPosition(start, out line, out column);
            var token = new Token {
                Kind = kind, Offset = start,
                Length = _pos - start, Text = _text.Substring(start, _pos - start),
                Line = line, Column = column,
            };
            _tokens.Add(token);
            return token;
        }

        private void Error(int start, int length, string message) {
            int line, column;
            _source.GetPosition(start, out line, out column);
            _diagnostics.Add(new ScriptDiagnostic(DiagnosticSeverity.Error, message, line, column, start, length));
        }

        private void LexWord() {
            int start = _pos;
            _pos++;
            while (_pos < _end && (Char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_')) { _pos++; }
            // НАЙ-МАЛКО / НАЙ-МНОГО като едно име.
            if (_pos - start == 3 && _text.Substring(start, 3) == "НАЙ"
                && _pos < _end && _text[_pos] == '-') {
                int suffixEnd = _pos + 1;
                while (suffixEnd < _end && Char.IsLetter(_text[suffixEnd])) { suffixEnd++; }
                string suffix = _text.Substring(_pos + 1, suffixEnd - _pos - 1);
                if (suffix == "МАЛКО" || suffix == "МНОГО") { _pos = suffixEnd; }
            }
            var token = Add(TokenKind.Word, start);
            // Главната е резултат от думата, а не отделен вид.
            bool hasUpper = false;
            bool hasLower = false;
            // hasUpper is set for every letter, and hasLower for any letter that is not upper
            // case; digits and '_' are ignored, so "ЗАПИС2" is marked upper while "Запис" is not.
            foreach (char letter in token.Text) {
                if (Char.IsLetter(letter)) {
                    hasUpper = true;
                    if (!Char.IsUpper(letter)) { hasLower = true; }
                }
            }
            token.IsUpper = hasUpper && !hasLower;
        }

        private void LexNumber() {
            int start = _pos;
            int groups = 0;
            while (_pos < _end && IsDigit(_text[_pos])) { _pos++; }
            // A ',' or '.' continues the number only when a digit follows it, so "3, 5" stops at
            // the comma, which is then lexed as a symbol.
            while (_pos + 1 < _end && (_text[_pos] == ',' || _text[_pos] == '.') && IsDigit(_text[_pos + 1])) {
                _pos++;
                while (_pos < _end && IsDigit(_text[_pos])) { _pos++; }
                groups++;
            }
            // More than one separator makes a code token rather than a number: "1.2.3" has two
            // groups and becomes Code, while "3,5" has one and becomes a Number.
            if (groups > 1) { Add(TokenKind.Code, start); return; }
            var token = Add(TokenKind.Number, start);
            // A comma is read as a decimal point and parsed with the invariant culture, so "3,5"
            // and "3.5" both give 3.5.
            token.Number = Double.Parse(token.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private void LexText() {
            int start = _pos;
            string closers = ClosersFor(_text[_pos]);
            var parts = new List<TextPart>();
            var literal = new StringBuilder();
            bool closed = false;
            _pos++;   // отварящата кавичка
            while (_pos < _end) {
                char c = _text[_pos];
                // A line break ends the text without being consumed, so it still becomes a NewLine
                // token and the text is reported as unclosed.
                if (c == '\r' || c == '\n') { break; }         // текстът не е многоредов
                if (closers.IndexOf(c) >= 0) { _pos++; closed = true; break; }
                if (c == '{') {
                    // "{{" gives a literal '{', and "{}" is kept literally as both braces rather
                    // than being treated as an empty expression.
                    if (_pos + 1 < _end && _text[_pos + 1] == '{') { literal.Append('{'); _pos += 2; continue; }
                    if (_pos + 1 < _end && _text[_pos + 1] == '}') { literal.Append("{}"); _pos += 2; continue; }
                    int close = FindInterpolationEnd(_pos + 1);     // баланс на { } и низове
                    // An unmatched '{' is reported, kept as a literal character, and scanning
                    // carries on with the rest of the text.
                    if (close < 0) {
                        Error(_pos, 1, "„{“ в текста няма затваряща „}“ (за самата скоба пишете „{{“)");
                        literal.Append(c); _pos++;
                        continue;
                    }
                    if (literal.Length > 0) { parts.Add(new TextPart { Literal = literal.ToString() }); literal.Length = 0; }
                    // Start is the offset just after '{' and End is the offset of the closing '}',
                    // so the expression text excludes both braces.
                    parts.Add(new TextPart { IsExpression = true, Start = _pos + 1, End = close });
                    _pos = close + 1;
                    continue;
                }
                // "}}" gives one literal '}', and a single '}' falls through and is kept as is.
                if (c == '}' && _pos + 1 < _end && _text[_pos + 1] == '}') { literal.Append('}'); _pos += 2; continue; }
                literal.Append(c);
                _pos++;
            }
            // Text with no content, such as an empty pair of quotes, still gets one empty literal
            // part, so Parts is never empty.
            if (literal.Length > 0 || parts.Count == 0) { parts.Add(new TextPart { Literal = literal.ToString() }); }
            Add(TokenKind.Text, start).Parts = parts;
            // The token is added before the error, so the parser still receives the partial text.
            if (!closed) { Error(start, _pos - start, "текстът не е затворен - липсва затварящата кавичка на същия ред"); }
        }

        /// <summary>
        /// Крайната скоба на {...}, като внимава за вложените скоби
        /// и за низовете в { }.
        /// Връща -1, ако такава няма на същия ред.
        /// </summary>
        private int FindInterpolationEnd(int position) {
            // For the text after the '{' in „a{f(„}“)}b“, the quoted '}' is skipped, the '(' and
            // ')' leave depth alone, and the final '}' drops depth from 1 to 0, so its offset is
            // returned.
            int depth = 1;
            while (position < _end) {
                char c = _text[position];
                if (c == '\r' || c == '\n') { return -1; }
                if (IsOpeningQuote(c)) {
                    string closers = ClosersFor(c);
                    position++;
                    while (position < _end && closers.IndexOf(_text[position]) < 0
                        && _text[position] != '\r' && _text[position] != '\n') { position++; }
                    position++;
                    continue;
                }
                if (c == '{') { depth++; }
                else if (c == '}') { depth--; if (depth == 0) { return position; } }
                position++;
            }
            return -1;
        }

        private void LexSymbol(char c) {
            int start = _pos;
            char next = _pos + 1 < _end ? _text[_pos + 1] : '\0';
            switch (c) {
                case '+': _pos += next == '=' ? 2 : 1; Add(next == '=' ? TokenKind.PlusAssign : TokenKind.Plus, start); break;
                // The en dash and the minus sign are lexed the same as '-', including their "-="
                // form.
                case '-': case '–': case '−':
                    _pos += next == '=' ? 2 : 1; Add(next == '=' ? TokenKind.MinusAssign : TokenKind.Minus, start); break;
                case '*': case '×': _pos++; Add(TokenKind.Star, start); break;
                case '/': case '÷': _pos++; Add(TokenKind.Slash, start); break;
                case '%': _pos++; Add(TokenKind.Percent, start); break;
                case '^': _pos++; Add(TokenKind.Caret, start); break;
                case '&': _pos++; Add(TokenKind.Ampersand, start); break;
                case '=': _pos++; Add(TokenKind.Equal, start); break;
                case '≠': _pos++; Add(TokenKind.NotEqual, start); break;
                case '<':
                    // Both "<>" and '≠' produce NotEqual, and "<=" and '≤' both produce LessEqual.
                    if (next == '>') { _pos += 2; Add(TokenKind.NotEqual, start); break; }
                    if (next == '=') { _pos += 2; Add(TokenKind.LessEqual, start); break; }
                    _pos++; Add(TokenKind.Less, start); break;
                case '≤': _pos++; Add(TokenKind.LessEqual, start); break;
                case '>':
                    _pos += next == '=' ? 2 : 1;
                    Add(next == '=' ? TokenKind.GreaterEqual : TokenKind.Greater, start); break;
                case '≥': _pos++; Add(TokenKind.GreaterEqual, start); break;
                case '(': _pos++; Add(TokenKind.LeftParen, start); break;
                case ')': _pos++; Add(TokenKind.RightParen, start); break;
                case '[': _pos++; Add(TokenKind.LeftBracket, start); break;
                case ']': _pos++; Add(TokenKind.RightBracket, start); break;
                case '{': _pos++; Add(TokenKind.LeftBrace, start); break;
                case '}': _pos++; Add(TokenKind.RightBrace, start); break;
                case '.': _pos++; Add(TokenKind.Dot, start); break;
                case ':': _pos++; Add(TokenKind.Colon, start); break;
                case ';': _pos++; Add(TokenKind.Semicolon, start); break;
                case ',':
                    _pos++;
                    // For example, "a,b" gives a TightComma, while "a, b" or a comma at the end of
                    // a line gives a Semicolon token.
                    if (_pos >= _end || IsSpace(_text[_pos]) || _text[_pos] == '\r' || _text[_pos] == '\n') {
                        // Запетая, последвана от интервал или край на реда, е знак за край.
                        Add(TokenKind.Semicolon, start);
                    } else {
                        Add(TokenKind.TightComma, start);
                    }
                    break;
                default:
                    // A high surrogate followed by another character is consumed as a pair, so a
                    // character outside the basic plane becomes one Unknown token rather than two.
                    _pos += Char.IsHighSurrogate(c) && _pos + 1 < _end ? 2 : 1;
                    Add(TokenKind.Unknown, start);
                    break;
            }
        }
    }
}
