/*
 * Turns PE-Script text into a syntax tree by recursive descent. Parse, ParseEstimateQuery and
 * ParseExpression each tokenize the text and pass the tokens through Prepare, which drops comments
 * and joins continued lines. They then hand the tokens to a private parser instance whose cursor
 * _index every Parse method advances. A failure is thrown as ParseException and caught by the
 * program, block, header or template loop, which records the diagnostic and skips to the next
 * line, so one pass reports every error. Expressions are gathered as flat operand and operator
 * lists that МЕЖДУ and ОТ rewrite at their tail and Build folds by precedence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SysaRio {
    /// <summary>
    /// Рекурсивен парсър на PE-Script: текст → програма. Едно подаване: всички грешки, които има.
    /// </summary>
    public sealed class ScriptParser {
        // Правата на скрипта, както се пишат след ПРАВА.
        public const string RightRead = "ЧЕТЕНЕ";
        /// <summary>
        /// These exact strings are what ParseHeader stores in header.Rights. The write rights are
        /// built from the separate words ЗАПИС, В and СМЕТКА or ГРАФИК rather than matched as one
        /// token, and RightRead is inserted first when the script omits it.
        /// </summary>
        public const string RightWriteEstimate = "ЗАПИС В СМЕТКА";
        public const string RightFiles = "ФАЙЛОВЕ";
        public const string RightWriteSchedule = "ЗАПИС В ГРАФИК";
        // ЛИМИТ: от 3 до 600 секунди.
        public const int MinTimeLimit = 3;
        /// <summary>
        /// ParseHeader accepts only whole seconds within these inclusive bounds: ЛИМИТ 3 and ЛИМИТ
        /// 600 pass, while ЛИМИТ 2, ЛИМИТ 601 or ЛИМИТ 60,5 are reported.
        /// </summary>
        public const int MaxTimeLimit = 600;

        /// <summary>
        /// Kept so raw text can be sliced by offset: the written query text of a template row,
        /// column names between brackets and the nested tokenizing of {…} parts in text literals
        /// all read from it.
        /// </summary>
        readonly SourceText _source;
        /// <summary>
        /// Token list after Prepare, holding no comments and only the newlines that end statements.
        /// Next never moves past its last token, so reading at the end keeps returning that same
        /// token, and the loops here check it for EndOfFile.
        /// </summary>
        readonly List<Token> _tokens;
        /// <summary>
        /// Shared with the caller and with the nested parsers made for {…}. ParseListOrColumn and
        /// ParseAggregate cut it back to a remembered count when they abandon a speculative parse.
        /// </summary>
        readonly List<ScriptDiagnostic> _diagnostics;
        /// <summary>
        /// Cursor into _tokens. Next advances it, and the speculative paths (list versus column,
        /// aggregate query versus built-in call, bracket column names) assign it directly to rewind
        /// or to jump past a closer.
        /// </summary>
        int _index;
        // Дали сега се чете заявка от количествената сметка: тогава е позволена препратката РЕД „код“.
        bool _estimateMode;

        /// <summary>
        /// Levels as Precedence returns them, where a lower number binds more loosely; ^ sits above
        /// them at 6 and is parsed separately by ParsePower.
        /// </summary>
        const int PrecedenceOr = 1;
        const int PrecedenceAnd = 2;
        const int PrecedenceComparison = 3;
        const int PrecedenceAdditive = 4;
        const int PrecedenceMultiplicative = 5;

        /// <summary>
        /// Private, so instances come only from the static entry points and from ParseTextToken,
        /// which builds one per {…} part sharing the source and diagnostics. estimateMode seeds
        /// _estimateMode, which decides whether РЕД is accepted as a row reference.
        /// </summary>
        ScriptParser(SourceText source, List<Token> tokens, List<ScriptDiagnostic> diagnostics, bool estimateMode) {
            _source = source;
            _tokens = tokens;
            _diagnostics = diagnostics;
            _estimateMode = estimateMode;
        }

        /// <summary>Парсва цял файл; грешките са в диагностиките на програмата.</summary>
        public static ScriptProgram Parse(string text) {
            // Always returns a program, even with errors, and callers check program.Diagnostics.
            // Lexer.Tokenize receives the same list, so lexical diagnostics come before the parse
            // diagnostics that ParseProgram appends.
            var program = new ScriptProgram();
            var source = new SourceText(text);
            program.Source = source;
            var parser = new ScriptParser(source, Prepare(Lexer.Tokenize(source, program.Diagnostics)), program.Diagnostics, false);
            // ParseProgram records each ParseException itself, so the program comes back with
            // everything that did parse.
            parser.ParseProgram(program);
            return program;
        }

        /// <summary>
        /// Парсва заявка на количествената сметка (ПО ВП, РЪЧНО число или израз с ПО и ЗАКРЪГЛИ).
        /// При грешка връща null.
        /// </summary>
        public static EstimateQuery ParseEstimateQuery(string text, List<ScriptDiagnostic> diagnostics) {
            // A null list is replaced by a private one so parsing still works. The caller then
            // sees only the null result, not the messages.
            if (diagnostics == null) {
                diagnostics = new List<ScriptDiagnostic>();
            }
            var source = new SourceText(text);
            // Index of the first diagnostic that belongs to this query. HasError and
            // QueryEndWording look only at entries added from here on and leave earlier ones in a
            // reused list alone.
            int from = diagnostics.Count;
            // With estimateMode true, РЕД „код“ may appear anywhere in this query, even inside {…}
            // texts, because nested parsers inherit the flag.
            var parser = new ScriptParser(source, Prepare(Lexer.Tokenize(source, diagnostics)), diagnostics, true);
            try {
                parser.SkipNewLines();
                // Input that is empty or holds only blank lines is an error rather than an empty
                // query.
                if (parser.Peek().Kind == TokenKind.EndOfFile) {
                    throw parser.ErrorAt(parser.Peek(), "заявката е празна");
                }
                var result = parser.ParseEstimateQueryCore();
                parser.SkipNewLines();
                // After a complete query only newlines may follow. In „ПО ВП 5“ the stray 5 is
                // reported, with the end-of-query wording.
                if (parser.Peek().Kind != TokenKind.EndOfFile) {
                    throw parser.ErrorAt(parser.Peek(), "неочаквано " + Describe(parser.Peek()) + " - заявката свърши");
                }
                // Errors recorded without a throw, for example by Lexer.Tokenize, also make the
                // result null; warnings do not.
                return HasError(diagnostics, from) ? null : result;
            } catch (ParseException exception) {
                diagnostics.Add(exception.Diagnostic);
                return null;
            } finally {
                // Runs on the normal, null and exception paths alike, after the thrown diagnostic
                // has been added, so every message of this query gets reworded.
                QueryEndWording(diagnostics, from);
            }
        }

        /// <summary>Заявката е редът/формулата, не файлът: „краят на файла" в нейните диагностики е „краят на заявката".</summary>
        static void QueryEndWording(List<ScriptDiagnostic> diagnostics, int from) {
            // Starts at from so only this query's messages change. Each diagnostic is rebuilt with
            // the same severity and position and only the text replaced: „очаква се „)“ (краят на
            // файла)“ becomes „очаква се „)“ (краят на заявката)“.
            for (int i = from; i < diagnostics.Count; i++) {
                var diagnostic = diagnostics[i];
                if (diagnostic.Message.Contains("краят на файла")) {
                    diagnostics[i] = new ScriptDiagnostic(diagnostic.Severity,
                        diagnostic.Message.Replace("краят на файла", "краят на заявката"),
                        diagnostic.Line, diagnostic.Column, diagnostic.Offset, diagnostic.Length);
                }
            }
        }

        /// <summary>Парсва един самостоятелен израз. При грешка връща null.</summary>
        public static Expr ParseExpression(string text, List<ScriptDiagnostic> diagnostics) {
            // Same null handling as ParseEstimateQuery, but not in estimate mode, so РЕД is an
            // error, and without the end-of-query rewording.
            if (diagnostics == null) {
                diagnostics = new List<ScriptDiagnostic>();
            }
            var source = new SourceText(text);
            var parser = new ScriptParser(source, Prepare(Lexer.Tokenize(source, diagnostics)), diagnostics, false);
            try {
                parser.SkipNewLines();
                // Empty input reaches ParsePrimary, which throws „очаква се стойност“, so no
                // separate empty check is needed here.
                var result = parser.ParseExpression(ExprOptions.Default);
                parser.SkipNewLines();
                // Trailing tokens after a complete expression, such as the second name in „a b“,
                // are reported rather than ignored.
                if (parser.Peek().Kind != TokenKind.EndOfFile) {
                    throw parser.ErrorAt(parser.Peek(), "неочаквано " + Describe(parser.Peek()) + " - изразът свърши");
                }
                // Returned whenever no ParseException was thrown; messages added without a throw
                // stay only in diagnostics.
                return result;
            } catch (ParseException exception) {
                diagnostics.Add(exception.Diagnostic);
                return null;
            }
        }

        /// <summary>
        /// Counts only Error severity and only from index from onward; an empty tail returns false.
        /// </summary>
        static bool HasError(List<ScriptDiagnostic> diagnostics, int from) {
            for (int i = from; i < diagnostics.Count; i++) {
                if (diagnostics[i].Severity == DiagnosticSeverity.Error) {
                    return true;
                }
            }
            return false;
        }

        // Преди парсването: коментарите изчезват, а новият ред след оператор („;“, „+“, „И“…) продължава оператора.
        internal static List<Token> Prepare(List<Token> raw) {
            // Comments are removed first so that a comment between an operator and the next line
            // does not block the continuation checks below.
            var withoutComments = new List<Token>();
            foreach (var token in raw) {
                if (token.Kind != TokenKind.Comment) {
                    withoutComments.Add(token);
                }
            }
            var tokens = new List<Token>();
            // Nesting depth of (, [ and {. While it is above zero every newline is dropped, so
            // lists, calls and records may span lines freely.
            int depth = 0;
            for (int index = 0; index < withoutComments.Count; index++) {
                var token = withoutComments[index];
                if (token.Kind == TokenKind.NewLine) {
                    // A newline seen before any kept token is dropped, so leading blank lines
                    // vanish.
                    if (depth <= 0 && tokens.Count != 0) {
                        var previous = tokens[tokens.Count - 1];
                        // Collapses a run of blank lines into one newline. It also drops a newline
                        // after a continuing token, so a line ending in „x = a +“ joins with „b“
                        // on the next line.
                        if (previous.Kind == TokenKind.NewLine || EndsWithContinuation(previous)) {
                            continue;
                        }
                        // Looks past blank lines to the first real token of the next line. If that
                        // token opens a query clause or is И/ИЛИ, the newline is dropped, so
                        // „ВЗЕМИ ПЛОЩ“ on one line and „ОТ МАРКИРОВКИ“ two lines below form one
                        // expression.
                        int next = index + 1;
                        while (next < withoutComments.Count && withoutComments[next].Kind == TokenKind.NewLine) {
                            next++;
                        }
                        if (next < withoutComments.Count && StartsContinuation(withoutComments[next])) {
                            continue;
                        }
                        tokens.Add(token);
                    }
                } else {
                    if (token.Kind == TokenKind.LeftParen || token.Kind == TokenKind.LeftBracket || token.Kind == TokenKind.LeftBrace) {
                        depth++;
                    } else if (token.Kind == TokenKind.RightParen || token.Kind == TokenKind.RightBracket || token.Kind == TokenKind.RightBrace) {
                        // Clamped at zero so an unmatched closer does not offset the count: a
                        // later „(“ still brings the depth to 1 and its inner newlines are still
                        // dropped.
                        depth = Math.Max(0, depth - 1);
                    }
                    // Every token that is not a newline is kept, in its order.
                    tokens.Add(token);
                }
            }
            return tokens;
        }

        /// <summary>
        /// Tokens after which a statement cannot end: binary and assignment operators, the three
        /// openers, „:“, „;“ and the words И and ИЛИ. Prepare drops a newline that comes right
        /// after one of them.
        /// </summary>
        static bool EndsWithContinuation(Token token) {
            switch (token.Kind) {
                case TokenKind.Plus: case TokenKind.Minus: case TokenKind.Star: case TokenKind.Slash: case TokenKind.Percent:
                case TokenKind.Caret: case TokenKind.Ampersand:
                case TokenKind.Equal: case TokenKind.NotEqual: case TokenKind.Less: case TokenKind.LessEqual:
                case TokenKind.Greater: case TokenKind.GreaterEqual: case TokenKind.PlusAssign: case TokenKind.MinusAssign:
                case TokenKind.LeftParen: case TokenKind.LeftBracket: case TokenKind.LeftBrace:
                case TokenKind.Colon: case TokenKind.Semicolon:
                    return true;
                default:
                    return token.IsWord("И") || token.IsWord("ИЛИ");
            }
        }

        /// <summary>
        /// Words that may open a following line as a continuation of the previous one. The first
        /// five are query clauses and И/ИЛИ continue a condition, so a КЪДЕТО clause written on the
        /// next line stays in the same ВЗЕМИ.
        /// </summary>
        static bool StartsContinuation(Token token) {
            return token.IsWord("ОТ") || token.IsWord("КЪДЕТО") || token.IsWord("ГРУПИРАЙ") || token.IsWord("ПОДРЕДИ")
                || token.IsWord("ПЪРВИТЕ") || token.IsWord("И") || token.IsWord("ИЛИ");
        }

        // == Ориентиране ==

        Token Peek() { return _tokens[_index]; }
        /// <summary>
        /// Clamps to the last token, so looking ahead past the end returns that token instead of
        /// failing.
        /// </summary>
        Token PeekAt(int offset) { return _tokens[Math.Min(_index + offset, _tokens.Count - 1)]; }

        /// <summary>
        /// Returns the current token and advances, but stays on the last token once it is reached;
        /// the callers that loop until EndOfFile rely on that.
        /// </summary>
        Token Next() {
            var token = _tokens[_index];
            if (_index < _tokens.Count - 1) {
                _index++;
            }
            return token;
        }

        /// <summary>
        /// The most recently consumed token, used for the ends of spans. Because Next does not
        /// advance at the end, while the cursor is on the last token this is the token before it.
        /// </summary>
        Token Previous { get { return _tokens[Math.Max(0, _index - 1)]; } }

        /// <summary>
        /// Every keyword test in this parser goes through Token.IsWord via this method, AcceptWord
        /// or ExpectWord.
        /// </summary>
        bool AtWord(string word) { return Peek().IsWord(word); }

        /// <summary>
        /// Consumes the word only when it is present; the bool lets optional keywords such as
        /// НАДОЛУ or ОТВОРЕН be read in one step.
        /// </summary>
        bool AcceptWord(string word) {
            if (!AtWord(word)) {
                return false;
            }
            Next();
            return true;
        }

        /// <summary>
        /// Loops use it as „while (Accept(Semicolon))“ to read „;“-separated lists.
        /// </summary>
        bool Accept(TokenKind kind) {
            if (Peek().Kind != kind) {
                return false;
            }
            Next();
            return true;
        }

        /// <summary>
        /// Returns the consumed token so callers can read its Number or position, as ЛИМИТ and
        /// ЗАКРЪГЛИ do. On a mismatch it throws the message built by Expected.
        /// </summary>
        Token Expect(TokenKind kind, string what) {
            if (Peek().Kind != kind) {
                throw Expected(what);
            }
            return Next();
        }

        /// <summary>
        /// On a mismatch the message names the wanted word and the token found, or gives the
        /// special message for an unknown character or a tight comma.
        /// </summary>
        Token ExpectWord(string word) {
            if (!AtWord(word)) {
                throw Expected(word);
            }
            return Next();
        }

        // Име на потребителски идентификатор: НИКОГА с главни букви.
        string ExpectName(string what) {
            // Lowercase words are accepted as names. An uppercase word gets its own message
            // because uppercase is kept for keywords and fields, and any other token gets the
            // generic Expected message.
            var token = Peek();
            if (token.Kind == TokenKind.Word && !token.IsUpper) {
                return Next().Text;
            }
            if (token.Kind == TokenKind.Word) {
                throw ErrorAt(token, "„" + token.Text + "“ е с главни букви - " + what + " се пише с малки (главните са за ключовите думи и полетата)");
            }
            throw Expected(what);
        }

        // Текстов литерал без заместване {…}.
        string ExpectConstantText(string what) {
            // The text token is consumed before the check, so the error points at it and parsing
            // does not stay on it.
            var token = Peek();
            if (token.Kind != TokenKind.Text) {
                throw Expected(what + " в кавички");
            }
            Next();
            // ParseTextToken still parses any {…} part, so a malformed substitution throws its own
            // error first. A text that has a substitution gives a null ConstantValue here.
            var text = ParseTextToken(token).ConstantValue;
            if (text == null) {
                throw ErrorAt(token, what + " е текст без заместване {…}");
            }
            return text;
        }

        /// <summary>
        /// Used before reading a statement, between switch and tab clauses, and at the ends of the
        /// single-query and single-expression entry points.
        /// </summary>
        void SkipNewLines() { while (Peek().Kind == TokenKind.NewLine) { Next(); } }

        // След грешка парсването продължава от следващия ред.
        void SkipToNextLine() {
            // Error recovery: drops tokens up to and including the next newline, or stops at
            // EndOfFile without consuming it. Because Prepare has already joined continuation
            // lines, this skips one whole logical statement.
            while (Peek().Kind != TokenKind.NewLine && Peek().Kind != TokenKind.EndOfFile) {
                Next();
            }
            if (Peek().Kind == TokenKind.NewLine) {
                Next();
            }
        }

        // == Ядрото на изречението ==

        // След всеки завършен оператор е задължителен край на ред (или край на файл).
        void ExpectEndOfStatement() {
            // EndOfFile is accepted but not consumed, so the caller's loop sees it next and stops.
            var token = Peek();
            if (token.Kind == TokenKind.NewLine) {
                Next();
            } else if (token.Kind == TokenKind.EndOfFile) {
                // в края няма какво да се затвори
            } else {
                // An unknown character or a tight comma gets its specific message instead of the
                // generic „command ended“ one.
                var special = SpecialTokenError(token);
                if (special != null) {
                    throw special;
                }
                throw ErrorAt(token, "неочаквано " + Describe(token) + " - командата свърши (новата команда е на нов ред)");
            }
        }

        // Заглавният ред на блоков оператор завършва с край на ред; тялото е на следващите редове.
        void ExpectBlockHeaderEnd(string owner) {
            // EndOfFile is left in place so ParseBlock reports the unclosed block, naming its
            // owner and opening line.
            var token = Peek();
            if (token.Kind == TokenKind.NewLine) {
                Next();
            } else if (token.Kind == TokenKind.EndOfFile) {
                // Липсващият КРАЙ се съобщава при парсването на тялото.
            } else {
                throw ErrorAt(token, "неочаквано " + Describe(token) + " - тялото на " + owner + " е на следващите редове и завършва с КРАЙ");
            }
        }

        // Разделителят се показва без интервалите около него.
        static string Describe(Token token) {
            // Turns a token into the wording used in messages; the „краят на файла“ phrase made
            // here is what QueryEndWording later rewrites for queries.
            switch (token.Kind) {
                // The separator token's text includes the spaces around it, so it is trimmed: a „;
                // “ token shows as „;“.
                case TokenKind.Semicolon: return "„" + token.Text.Trim() + "“";
                case TokenKind.NewLine: return "краят на реда";
                case TokenKind.EndOfFile: return "краят на файла";
                case TokenKind.Text: return "текст " + token.Text;
                default: return "„" + token.Text + "“";
            }
        }

        ParseException ErrorAt(Token token, string message) {
            // The length is at least 1 so that a zero-length token, such as the end of input,
            // still marks one character.
            return new ParseException(new ScriptDiagnostic(DiagnosticSeverity.Error, message, token.Line, token.Column, token.Offset, Math.Max(1, token.Length)));
        }
        ParseException ErrorAt(Node node, string message) {
            return new ParseException(new ScriptDiagnostic(DiagnosticSeverity.Error, message, node.Line, node.Column, node.Offset, Math.Max(1, node.Length)));
        }

        // Непознат знак и запетая без интервал имат свое съобщение.
        ParseException SpecialTokenError(Token token) {
            // Returns null for every other token, so callers fall through to their own message.
            if (token.Kind == TokenKind.Unknown) {
                return ErrorAt(token, "непознат знак „" + token.Text + "“");
            }
            if (token.Kind == TokenKind.TightComma) {
                return ErrorAt(token, "запетая без интервал - разделителят е „; “ или „, “ (с интервал), а десетичната запетая е между цифри");
            }
            return null;
        }

        /// <summary>
        /// Builds the exception without throwing it, so callers write „throw Expected(…)“. For a
        /// newline or the end, the found token goes in parentheses, as in „очаква се „)“ (краят на
        /// реда)“; otherwise it follows as „, а е „x““.
        /// </summary>
        ParseException Expected(string what) {
            var token = Peek();
            var special = SpecialTokenError(token);
            if (special != null) {
                return special;
            }
            string found = token.Kind == TokenKind.NewLine || token.Kind == TokenKind.EndOfFile
                ? " (" + Describe(token) + ")"
                : ", а е " + Describe(token);
            return ErrorAt(token, "очаква се " + what + found);
        }

        // Дума, която затваря или продължава блок, написана без отворен такъв блок.
        static string UnexpectedBlockWord(Token token) {
            // Called only for uppercase words in Keywords.BlockWords found where a statement
            // should start. Closing and continuing words get a pointed hint, and any other block
            // word falls back to „неочаквано …“.
            switch (token.Text) {
                case "КРАЙ": return "КРАЙ без отворен блок";
                case "ИНАЧЕ": return "ИНАЧЕ без АКО или ИЗБЕРИ";
                case "СЛУЧАЙ": return "СЛУЧАЙ се пише само в ИЗБЕРИ";
                case "ТАБ": return "ТАБ се пише само в ТАБОВЕ";
                case "ПРИ": return "ПРИ ГРЕШКА се пише само в ОПИТАЙ";
                default: return "неочаквано " + token.Text;
            }
        }

        // == Програма, глава и тела ==

        void ParseProgram(ScriptProgram program) {
            // The header must come first: ParseHeader stops at the first line that is not a header
            // line, and any header word met later is rejected by ParseStatement.
            SkipNewLines();
            ParseHeader(program.Header);
            while (true) {
                SkipNewLines();
                var token = Peek();
                if (token.Kind == TokenKind.EndOfFile) {
                    break;
                }
                try {
                    // Top level is the only place where ФУНКЦИЯ and a template СМЕТКА are
                    // accepted; ParseBlock rejects both.
                    if (token.IsWord("ФУНКЦИЯ")) {
                        program.Functions.Add(ParseFunction());
                        ExpectEndOfStatement();
                    } else if (token.IsWord("СМЕТКА") && PeekAt(1).Kind == TokenKind.Text) {
                        program.Templates.Add(ParseTemplate());
                        ExpectEndOfStatement();
                    } else {
                        // A stray КРАЙ, ИНАЧЕ and the like at top level gets a targeted message
                        // rather than a confusing one from the expression parser.
                        if (token.Kind == TokenKind.Word && token.IsUpper && Keywords.BlockWords.Contains(token.Text)) {
                            throw ErrorAt(token, UnexpectedBlockWord(token));
                        }
                        var statement = ParseStatement();
                        if (statement != null) {
                            program.Body.Statements.Add(statement);
                        }
                        // Each top-level item must end its line, so a second command on the same
                        // line is reported here.
                        ExpectEndOfStatement();
                    }
                } catch (ParseException exception) {
                    _diagnostics.Add(exception.Diagnostic);
                    SkipToNextLine();
                }
            }
            // Runs after all items are parsed, so a duplicate is found wherever the second
            // definition stands.
            CheckFunctions(program);
        }

        // Функция с едно и също име се дефинира само веднъж.
        void CheckFunctions(ScriptProgram program) {
            // Ordinal comparison, so names that differ only in letter case count as different
            // functions. The first definition passes, each later one with the same name is
            // reported at its own span, and all of them stay in program.Functions.
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (var function in program.Functions) {
                if (!names.Add(function.Name)) {
                    _diagnostics.Add(new ScriptDiagnostic(DiagnosticSeverity.Error, "функцията „" + function.Name + "“ е дефинирана повече от веднъж", function.Line, function.Column, function.Offset, function.Length));
                }
            }
        }

        void ParseHeader(PluginHeader header) {
            while (true) {
                SkipNewLines();
                var token = Peek();
                // The header ends at the first token that is not an uppercase word listed in
                // Keywords.Header; that token is not consumed.
                if (token.Kind != TokenKind.Word || !token.IsUpper || !Keywords.Header.Contains(token.Text)) {
                    break;
                }
                try {
                    // The keyword is consumed first, and its token, still held in token, is where
                    // a duplicate-name error points.
                    Next();
                    switch (token.Text) {
                        // СКРИПТ and ПЛЪГИН both set the name, and a second occurrence of either
                        // is an error. The other header entries may repeat, and the last one wins.
                        case "СКРИПТ":
                        case "ПЛЪГИН":
                            if (header.Name != null) {
                                throw ErrorAt(token, "СКРИПТ е повече от веднъж");
                            }
                            header.Name = ExpectConstantText("името на скрипта");
                            break;
                        case "ВЕРСИЯ":
                            header.Version = ExpectConstantText("версията");
                            break;
                        case "АВТОР":
                            header.Author = ExpectConstantText("авторът");
                            break;
                        case "ОПИСАНИЕ":
                            header.Description = ExpectConstantText("описанието");
                            break;
                        case "КАТЕГОРИЯ":
                            // The category is trimmed, and text that is only whitespace leaves
                            // Category null rather than blank.
                            var category = ExpectConstantText("името на категорията").Trim();
                            header.Category = category.Length > 0 ? category : null;
                            break;
                        case "ЛИМИТ": {
                            var seconds = Expect(TokenKind.Number, "секундите на изпълнението (ЛИМИТ 60)");
                            // Checks the bounds and wholeness together. The 1e-9 tolerance accepts
                            // a value that is whole up to floating-point error, which Math.Round
                            // then turns into an exact int: 60 passes, while 60,5 and 2 fail.
                            if (seconds.Number < MinTimeLimit || seconds.Number > MaxTimeLimit || Math.Abs(seconds.Number - Math.Round(seconds.Number)) > 1e-9) {
                                throw ErrorAt(seconds, string.Format(CultureInfo.InvariantCulture, "ЛИМИТ е цяло число секунди от {0} до {1}", MinTimeLimit, MaxTimeLimit));
                            }
                            header.TimeLimit = (int)Math.Round(seconds.Number);
                            break;
                        }
                        // КЪДЕ takes one or more places separated by „;“; a repeated place is kept
                        // once, in first-seen order.
                        case "КЪДЕ":
                            do {
                                var place = Peek();
                                if (place.Kind != TokenKind.Word || !place.IsUpper || !Keywords.Places.Contains(place.Text)) {
                                    throw Expected("СТАРТ, СМЕТКА, ГРАФИК, КОЛИЧЕСТВА, БАЗА или ВСЯКЪДЕ");
                                }
                                Next();
                                if (!header.Where.Contains(place.Text)) {
                                    header.Where.Add(place.Text);
                                }
                            } while (Accept(TokenKind.Semicolon));
                            break;
                        // Rights are read as words: ЧЕТЕНЕ, ФАЙЛОВЕ, or ЗАПИС В followed by ГРАФИК
                        // or else the required СМЕТКА. A repeated right is kept once.
                        case "ПРАВА":
                            do {
                                var right = Peek();
                                if (right.IsWord(RightRead)) {
                                    Next();
                                    if (!header.Rights.Contains(RightRead)) {
                                        header.Rights.Add(RightRead);
                                    }
                                } else if (right.IsWord("ЗАПИС")) {
                                    Next();
                                    ExpectWord("В");
                                    if (Peek().IsWord("ГРАФИК")) {
                                        Next();
                                        if (!header.Rights.Contains(RightWriteSchedule)) {
                                            header.Rights.Add(RightWriteSchedule);
                                        }
                                    } else {
                                        ExpectWord("СМЕТКА");
                                        if (!header.Rights.Contains(RightWriteEstimate)) {
                                            header.Rights.Add(RightWriteEstimate);
                                        }
                                    }
                                } else if (right.IsWord(RightFiles)) {
                                    Next();
                                    if (!header.Rights.Contains(RightFiles)) {
                                        header.Rights.Add(RightFiles);
                                    }
                                } else {
                                    throw Expected("ЧЕТЕНЕ, ЗАПИС В СМЕТКА, ЗАПИС В ГРАФИК или ФАЙЛОВЕ");
                                }
                            } while (Accept(TokenKind.Semicolon));
                            break;
                    }
                    // Every header entry must end its line, so „ВЕРСИЯ „1“ АВТОР „x““ on one line
                    // is an error.
                    ExpectEndOfStatement();
                } catch (ParseException exception) {
                    _diagnostics.Add(exception.Diagnostic);
                    SkipToNextLine();
                }
            }
            // Reading is always granted. When ЧЕТЕНЕ was not written it is inserted at the front;
            // when it was written it keeps its written position.
            if (!header.Rights.Contains(RightRead)) {
                header.Rights.Insert(0, RightRead);
            }
        }

        /// <summary>
        /// Reads statements until one of terminators starts a line, and returns without consuming
        /// it so the caller decides what ИНАЧЕ, СЛУЧАЙ, ТАБ, ПРИ or КРАЙ means. A failing statement
        /// is recorded here and the block goes on; only reaching EndOfFile throws, naming owner and
        /// the line of ownerToken.
        /// </summary>
        Block ParseBlock(string owner, Token ownerToken, params string[] terminators) {
            var block = new Block();
            while (true) {
                SkipNewLines();
                var token = Peek();
                if (token.Kind == TokenKind.EndOfFile) {
                    throw ErrorAt(token, "очаква се КРАЙ (блокът " + owner + " от ред " + ownerToken.Line + " не е затворен)");
                }
                // Terminators are checked before the block-word check, so ИНАЧЕ ends an АКО body
                // but is reported as misplaced inside a ЗА body.
                foreach (var terminator in terminators) {
                    if (token.IsWord(terminator)) {
                        return block;
                    }
                }
                try {
                    // Functions and templates exist only at top level; these checks give a clear
                    // message instead of letting the words be read as expressions.
                    if (token.IsWord("ФУНКЦИЯ")) {
                        throw ErrorAt(token, "ФУНКЦИЯ се дефинира само на най-горно ниво, не вътре в блок");
                    }
                    if (token.IsWord("СМЕТКА") && PeekAt(1).Kind == TokenKind.Text) {
                        throw ErrorAt(token, "шаблонът СМЕТКА се пише само на най-горно ниво");
                    }
                    if (token.Kind == TokenKind.Word && token.IsUpper && Keywords.BlockWords.Contains(token.Text)) {
                        throw ErrorAt(token, UnexpectedBlockWord(token));
                    }
                    var statement = ParseStatement();
                    if (statement != null) {
                        block.Statements.Add(statement);
                    }
                    ExpectEndOfStatement();
                } catch (ParseException exception) {
                    _diagnostics.Add(exception.Diagnostic);
                    SkipToNextLine();
                }
            }
        }

        // == Оператори ==

        Stmt ParseStatement() {
            // Dispatches on an uppercase first word. Anything not matched, including lowercase
            // words and uppercase field names, falls through to ParseAssignmentOrCall.
            var token = Peek();
            if (token.Kind == TokenKind.Word && token.IsUpper) {
                switch (token.Text) {
                    case "АКО": return ParseIf();
                    case "ЗА": return ParseFor();
                    case "ДОКАТО": return ParseWhile();
                    case "ПРЕКЪСНИ": Next(); return Spanned(new BreakStmt(), token);
                    case "ПРОДЪЛЖИ": Next(); return Spanned(new ContinueStmt(), token);
                    case "ИЗБЕРИ": return ParseSwitch();
                    case "ВЪРНИ": return ParseReturn();
                    case "ГЛОБАЛНА": return ParseGlobal();
                    case "ОПИТАЙ": return ParseTry();
                    // СПРИ, ЗАГЛАВИЕ, ПОДЗАГЛАВИЕ, ПИШИ, ТАБЛИЦА, SVG and ПОКАЖИ each take exactly
                    // one required expression. The keyword is consumed first so the span starts at
                    // it.
                    case "СПРИ": Next(); return Spanned(new StopStmt { Message = ParseExpression(ExprOptions.Default) }, token);
                    case "ЛОГ": return ParseLog();
                    case "ЗАГЛАВИЕ": Next(); return Spanned(new TextElementStmt { Kind = TextElementKind.Title, Value = ParseExpression(ExprOptions.Default) }, token);
                    case "ПОДЗАГЛАВИЕ": Next(); return Spanned(new TextElementStmt { Kind = TextElementKind.Subtitle, Value = ParseExpression(ExprOptions.Default) }, token);
                    case "ПИШИ": Next(); return Spanned(new TextElementStmt { Kind = TextElementKind.Write, Value = ParseExpression(ExprOptions.Default) }, token);
                    case "ПОКАЗАТЕЛ": return ParseMetric();
                    case "ТАБЛИЦА": Next(); return Spanned(new TableStmt { Value = ParseExpression(ExprOptions.Default) }, token);
                    case "ГРАФИКА": return ParseChart();
                    case "SVG": Next(); return Spanned(new SvgStmt { Value = ParseExpression(ExprOptions.Default) }, token);
                    case "ИНФО": return ParseMessage(MessageKind.Info);
                    case "УСПЕХ": return ParseMessage(MessageKind.Success);
                    case "ПРЕДУПРЕЖДЕНИЕ": return ParseMessage(MessageKind.Warning);
                    case "ГРЕШКА": return ParseMessage(MessageKind.Error);
                    case "РАЗДЕЛИТЕЛ": Next(); return Spanned(new DividerStmt(), token);
                    case "КОЛОНИ": return ParseColumns();
                    case "РАЗДЕЛ": return ParseSection();
                    case "ТАБОВЕ": return ParseTabs();
                    case "ПОКАЖИ": Next(); return Spanned(new ShowStmt { Value = ParseExpression(ExprOptions.Default) }, token);
                    // ДОБАВИ is a statement only in the form ДОБАВИ РЕД …; otherwise the switch
                    // breaks and the word goes on as an assignment or a call.
                    case "ДОБАВИ":
                        if (PeekAt(1).IsWord("РЕД")) {
                            return ParseAddEstimateRow();
                        }
                        break;
                    case "ИЗНЕСИ": return ParseExport();
                    case "ПРЕОБРАЗУВАЙ": return ParseConvert();
                    // НАПРЕДЪК takes a percent and, after „;“, an optional text; without „;“ Text
                    // stays null.
                    case "НАПРЕДЪК": {
                        Next();
                        var message = new ProgressStmt { Percent = ParseExpression(ExprOptions.Default) };
                        if (Accept(TokenKind.Semicolon)) {
                            message.Text = ParseExpression(ExprOptions.Default);
                        }
                        return Spanned(message, token);
                    }
                    case "ПРЕМЕСТИ": return ParseMoveTask();
                    case "ПРОМЕНИ": return ParseChange();
                }
                // Header keywords met after the header get a message saying where they belong.
                if (Keywords.Header.Contains(token.Text)) {
                    throw ErrorAt(token, token.Text + " се пише в главата на скрипта, в началото на файла");
                }
            }
            return ParseAssignmentOrCall();
        }

        /// <summary>
        /// Sets the span from the first token to the end of the last consumed token, so it must be
        /// called after all parts of the node have been read.
        /// </summary>
        T Spanned<T>(T node, Token first) where T : Node {
            node.SetSpan(first, Previous.End);
            return node;
        }

        // Присвояване (име = …, име.поле = …, име[…] = …) или самостоятелно извикване на функция: име(аргументи).
        Stmt ParseAssignmentOrCall() {
            var token = Peek();
            // A statement that starts with a number, a text or a symbol cannot be an assignment or
            // a call.
            if (token.Kind != TokenKind.Word) {
                throw ErrorAt(token, "очаква се команда, а е " + Describe(token));
            }
            if (!token.IsUpper) {
                // Ключова дума, написана с малки букви, без присвояване или извикване след нея.
                var upper = token.Text.ToUpper(CultureInfo.InvariantCulture);
                switch (PeekAt(1).Kind) {
                    case TokenKind.Equal: case TokenKind.PlusAssign: case TokenKind.MinusAssign:
                    case TokenKind.Dot: case TokenKind.LeftBracket: case TokenKind.LeftParen:
                        break;
                    default:
                        if (Keywords.Statements.Contains(upper) || Keywords.BlockWords.Contains(upper) || upper == "ФУНКЦИЯ") {
                            var exception = ErrorAt(token, "„" + token.Text + "“ - с малки е име; ключовата дума е " + upper);
                            exception.Diagnostic.Fix = upper;
                            throw exception;
                        }
                        break;
                }
            }
            // Reads only a postfix chain, not a full expression, so „a + b = c“ stops after a and
            // is then rejected as a bare expression that is not a call.
            var expression = ParsePostfix(ExprOptions.Default);
            var operatorToken = Peek();
            if (operatorToken.Kind == TokenKind.Equal || operatorToken.Kind == TokenKind.PlusAssign || operatorToken.Kind == TokenKind.MinusAssign) {
                var member = expression as MemberExpr;
                // Valid targets are a plain name, a field (x.поле) or an element (x[i]); calls and
                // literals are not.
                if (!(expression is NameExpr) && member == null && !(expression is IndexExpr)) {
                    throw ErrorAt(expression, "отляво на „" + operatorToken.Text + "“ трябва да е име, поле на запис или елемент на списък");
                }
                // IsColumn marks the x.[колона] form built by ParsePostfix; such members are
                // read-only.
                if (member != null && member.IsColumn) {
                    throw ErrorAt(expression, "колоните на таблиците не се променят - таблиците са само за четене");
                }
                Next();
                // += maps to Add and -= to Subtract, and the value is a full expression.
                var assignment = new AssignStmt {
                    Target = expression,
                    Operator = operatorToken.Kind == TokenKind.PlusAssign ? AssignOperator.Add
                        : operatorToken.Kind == TokenKind.MinusAssign ? AssignOperator.Subtract : AssignOperator.Set,
                    Value = ParseExpression(ExprOptions.Default)
                };
                return Spanned(assignment, token);
            }
            // A lone call such as „отчет(1)“ is the only bare expression accepted as a statement.
            if (expression is CallExpr) {
                return Spanned(new ExprStmt { Expression = expression }, token);
            }
            throw ErrorAt(expression, "очаква се команда - самостоятелен израз е позволен само като извикване на функция");
        }

        /// <summary>
        /// Conditions and Blocks stay parallel, one condition per block: the first from АКО and one
        /// per ИНАЧЕ АКО, while a plain ИНАЧЕ fills Else and ends the chain. Every branch body gets
        /// the owner АКО and the opening token, so an unclosed-block error names the line of the
        /// first АКО.
        /// </summary>
        IfStmt ParseIf() {
            var start = Next();
            var result = new IfStmt();
            result.Conditions.Add(ParseExpression(ExprOptions.Default));
            ExpectBlockHeaderEnd("АКО");
            result.Blocks.Add(ParseBlock("АКО", start, "ИНАЧЕ", "КРАЙ"));
            while (AtWord("ИНАЧЕ")) {
                Next();
                if (AcceptWord("АКО")) {
                    result.Conditions.Add(ParseExpression(ExprOptions.Default));
                    ExpectBlockHeaderEnd("ИНАЧЕ АКО");
                    result.Blocks.Add(ParseBlock("АКО", start, "ИНАЧЕ", "КРАЙ"));
                } else {
                    ExpectBlockHeaderEnd("ИНАЧЕ");
                    // The else body ends only at КРАЙ, so another ИНАЧЕ after it is reported by
                    // ParseBlock as a misplaced block word.
                    result.Else = ParseBlock("АКО", start, "КРАЙ");
                    break;
                }
            }
            // Consumes the closing КРАЙ; the caller's ExpectEndOfStatement then requires the line
            // to end after it.
            ExpectWord("КРАЙ");
            return Spanned(result, start);
        }

        /// <summary>
        /// Two forms share ЗА: „ЗА ВСЕКИ x В списък“ and „ЗА i ОТ a ДО b [СТЪПКА s]“. The bounds
        /// use NoOt so that ОТ cannot turn a bound into the shortcut sum „израз ОТ източник“, and
        /// Step stays null when omitted.
        /// </summary>
        Stmt ParseFor() {
            var start = Next();
            if (AcceptWord("ВСЕКИ")) {
                // ExpectName requires a lowercase variable. The В after it is matched as a
                // keyword, and the source expression is parsed with default options.
                var each = new ForEachStmt { Variable = ExpectName("името на променливата") };
                ExpectWord("В");
                each.Source = ParseExpression(ExprOptions.Default);
                ExpectBlockHeaderEnd("ЗА ВСЕКИ");
                each.Body = ParseBlock("ЗА ВСЕКИ", start, "КРАЙ");
                ExpectWord("КРАЙ");
                return Spanned(each, start);
            }
            var range = new ForRangeStmt { Variable = ExpectName("името на променливата (ЗА i ОТ 1 ДО 10 или ЗА ВСЕКИ x В …)") };
            ExpectWord("ОТ");
            range.From = ParseExpression(ExprOptions.NoOt);
            ExpectWord("ДО");
            range.To = ParseExpression(ExprOptions.NoOt);
            if (AcceptWord("СТЪПКА")) {
                range.Step = ParseExpression(ExprOptions.NoOt);
            }
            ExpectBlockHeaderEnd("ЗА");
            range.Body = ParseBlock("ЗА", start, "КРАЙ");
            ExpectWord("КРАЙ");
            return Spanned(range, start);
        }

        /// <summary>
        /// Condition, end of the header line, body up to КРАЙ, then КРАЙ itself.
        /// </summary>
        WhileStmt ParseWhile() {
            var start = Next();
            var result = new WhileStmt { Condition = ParseExpression(ExprOptions.Default) };
            ExpectBlockHeaderEnd("ДОКАТО");
            result.Body = ParseBlock("ДОКАТО", start, "КРАЙ");
            ExpectWord("КРАЙ");
            return Spanned(result, start);
        }

        /// <summary>
        /// Reads any number of СЛУЧАЙ clauses, zero included, then an optional ИНАЧЕ and the
        /// required КРАЙ. Each case body stops at the next СЛУЧАЙ, ИНАЧЕ or КРАЙ without consuming
        /// it, so closing holds the token that ended the loop.
        /// </summary>
        SwitchStmt ParseSwitch() {
            var start = Next();
            var result = new SwitchStmt { Value = ParseExpression(ExprOptions.Default) };
            ExpectBlockHeaderEnd("ИЗБЕРИ");
            Token closing;
            while (true) {
                SkipNewLines();
                closing = Peek();
                if (!closing.IsWord("СЛУЧАЙ")) {
                    break;
                }
                Next();
                var clause = ParseCaseClause(closing);
                ExpectBlockHeaderEnd("СЛУЧАЙ");
                clause.Body = ParseBlock("ИЗБЕРИ", start, "СЛУЧАЙ", "ИНАЧЕ", "КРАЙ");
                result.Cases.Add(clause);
            }
            if (closing.IsWord("ИНАЧЕ")) {
                Next();
                ExpectBlockHeaderEnd("ИНАЧЕ");
                result.Else = ParseBlock("ИЗБЕРИ", start, "КРАЙ");
            } else if (closing.Kind == TokenKind.EndOfFile) {
                throw ErrorAt(closing, "очаква се КРАЙ (блокът ИЗБЕРИ от ред " + start.Line + " не е затворен)");
            } else if (!closing.IsWord("КРАЙ")) {
                throw Expected("СЛУЧАЙ, ИНАЧЕ или КРАЙ");
            }
            ExpectWord("КРАЙ");
            return Spanned(result, start);
        }

        /// <summary>
        /// Three clause shapes: a comparison with one value („СЛУЧАЙ &gt; 10“), a range („СЛУЧАЙ
        /// МЕЖДУ 1 И 5“) or a „;“-separated value list („СЛУЧАЙ 1; 2; 3“). The span starts at the
        /// СЛУЧАЙ token passed in.
        /// </summary>
        CaseClause ParseCaseClause(Token start) {
            var clause = new CaseClause();
            BinaryOperator comparison;
            if (TryGetComparison(Peek(), out comparison)) {
                Next();
                clause.Kind = CaseKind.Compare;
                clause.Operator = comparison;
                clause.Values.Add(ParseExpression(ExprOptions.Default));
            } else if (AcceptWord("МЕЖДУ")) {
                clause.Kind = CaseKind.Between;
                // Range bounds use ParseArithmetic so that the И between them is not read as
                // logical AND.
                clause.Low = ParseArithmetic(ExprOptions.Default);
                ExpectWord("И");
                clause.High = ParseArithmetic(ExprOptions.Default);
            } else {
                clause.Kind = CaseKind.Values;
                do {
                    clause.Values.Add(ParseExpression(ExprOptions.Default));
                } while (Accept(TokenKind.Semicolon));
            }
            clause.SetSpan(start, Previous.End);
            return clause;
        }

        /// <summary>
        /// Maps the six comparison tokens; when it returns false, op is only a placeholder.
        /// </summary>
        static bool TryGetComparison(Token token, out BinaryOperator op) {
            switch (token.Kind) {
                case TokenKind.Equal: op = BinaryOperator.Equal; return true;
                case TokenKind.NotEqual: op = BinaryOperator.NotEqual; return true;
                case TokenKind.Less: op = BinaryOperator.Less; return true;
                case TokenKind.LessEqual: op = BinaryOperator.LessOrEqual; return true;
                case TokenKind.Greater: op = BinaryOperator.Greater; return true;
                case TokenKind.GreaterEqual: op = BinaryOperator.GreaterOrEqual; return true;
                default: op = BinaryOperator.Equal; return false;
            }
        }

        /// <summary>
        /// The name must be lowercase (ExpectName). Parameters are separated by „;“ and must be
        /// unique by ordinal comparison, and once one has a default every later one needs one too:
        /// „(a; b = 1; c)“ fails at c.
        /// </summary>
        FunctionDecl ParseFunction() {
            var start = Next();
            var result = new FunctionDecl();
            var nameToken = Peek();
            result.Name = ExpectName("името на функцията");
            // Also rejects a name that equals its own uppercase form and appears in
            // Keywords.Functions.
            if (Keywords.Functions.Contains(result.Name.ToUpper(CultureInfo.InvariantCulture)) && result.Name.ToUpper(CultureInfo.InvariantCulture) == result.Name) {
                throw ErrorAt(nameToken, "функцията на потребителя не може да носи име на вградена функция");
            }
            Expect(TokenKind.LeftParen, "„(“ след името на функцията");
            var names = new HashSet<string>(StringComparer.Ordinal);
            bool defaultSeen = false;
            if (Peek().Kind != TokenKind.RightParen) {
                do {
                    var parameterToken = Peek();
                    var parameter = new Parameter { Name = ExpectName("името на параметъра") };
                    if (!names.Add(parameter.Name)) {
                        throw ErrorAt(parameterToken, "параметърът „" + parameter.Name + "“ е повече от веднъж");
                    }
                    if (Accept(TokenKind.Equal)) {
                        // Default values are parsed with NoOt.
                        parameter.Default = ParseExpression(ExprOptions.NoOt);
                        defaultSeen = true;
                    } else if (defaultSeen) {
                        throw ErrorAt(parameterToken, "параметрите с подразбиране са накрая");
                    }
                    result.Parameters.Add(parameter);
                } while (Accept(TokenKind.Semicolon));
            }
            Expect(TokenKind.RightParen, "„)“");
            ExpectBlockHeaderEnd("ФУНКЦИЯ");
            // The owner text includes the function name, so an unclosed body is reported as
            // „ФУНКЦИЯ име“ with the line where it starts.
            result.Body = ParseBlock("ФУНКЦИЯ " + result.Name, start, "КРАЙ");
            ExpectWord("КРАЙ");
            result.SetSpan(start, Previous.End);
            return result;
        }

        ReturnStmt ParseReturn() {
            var start = Next();
            var result = new ReturnStmt();
            // The value is optional: ВЪРНИ alone at the end of a line leaves Value null.
            if (Peek().Kind != TokenKind.NewLine && Peek().Kind != TokenKind.EndOfFile) {
                result.Value = ParseExpression(ExprOptions.Default);
            }
            return Spanned(result, start);
        }

        /// <summary>
        /// One or more lowercase names, separated by „;“.
        /// </summary>
        GlobalStmt ParseGlobal() {
            var start = Next();
            var result = new GlobalStmt();
            do {
                result.Names.Add(ExpectName("името на глобалната променлива"));
            } while (Accept(TokenKind.Semicolon));
            return Spanned(result, start);
        }

        /// <summary>
        /// The body ends at ПРИ, which must be followed by ГРЕШКА. A name for the error variable is
        /// taken next when Peek reports IsName, and the handler runs to КРАЙ.
        /// </summary>
        TryStmt ParseTry() {
            var start = Next();
            var result = new TryStmt();
            ExpectBlockHeaderEnd("ОПИТАЙ");
            result.Body = ParseBlock("ОПИТАЙ", start, "ПРИ");
            ExpectWord("ПРИ");
            ExpectWord("ГРЕШКА");
            if (Peek().IsName) {
                result.ErrorVariable = Next().Text;
            }
            ExpectBlockHeaderEnd("ПРИ ГРЕШКА");
            result.Handler = ParseBlock("ОПИТАЙ", start, "КРАЙ");
            ExpectWord("КРАЙ");
            return Spanned(result, start);
        }

        /// <summary>
        /// One or more values, separated by „;“.
        /// </summary>
        LogStmt ParseLog() {
            var start = Next();
            var result = new LogStmt();
            do {
                result.Values.Add(ParseExpression(ExprOptions.Default));
            } while (Accept(TokenKind.Semicolon));
            return Spanned(result, start);
        }

        /// <summary>
        /// Label and value are required and separated by „;“; the unit is optional after a second
        /// „;“.
        /// </summary>
        MetricStmt ParseMetric() {
            var start = Next();
            var result = new MetricStmt { Label = ParseExpression(ExprOptions.Default) };
            Expect(TokenKind.Semicolon, "„;“ и стойността (ПОКАЗАТЕЛ „етикет“; стойност [; „мярка“])");
            result.Value = ParseExpression(ExprOptions.Default);
            if (Accept(TokenKind.Semicolon)) {
                result.Unit = ParseExpression(ExprOptions.Default);
            }
            return Spanned(result, start);
        }

        /// <summary>
        /// The chart kind word comes first and is required. Then come the table, the axis column
        /// and the value column, in that order and separated by „;“.
        /// </summary>
        ChartStmt ParseChart() {
            var start = Next();
            var result = new ChartStmt();
            if (AcceptWord("СТЪЛБОВЕ")) {
                result.Kind = ChartKind.Bars;
            } else if (AcceptWord("ЛИНИЯ")) {
                result.Kind = ChartKind.Line;
            } else if (AcceptWord("КРЪГ")) {
                result.Kind = ChartKind.Pie;
            } else {
                throw Expected("СТЪЛБОВЕ, ЛИНИЯ или КРЪГ");
            }
            result.Table = ParseExpression(ExprOptions.Default);
            Expect(TokenKind.Semicolon, "„;“ и колоната на оста");
            result.Axis = ParseExpression(ExprOptions.Default);
            Expect(TokenKind.Semicolon, "„;“ и колоната на стойността");
            result.Value = ParseExpression(ExprOptions.Default);
            return Spanned(result, start);
        }

        /// <summary>
        /// All four message keywords share this shape and differ only in kind.
        /// </summary>
        MessageStmt ParseMessage(MessageKind kind) {
            var start = Next();
            return Spanned(new MessageStmt { Kind = kind, Text = ParseExpression(ExprOptions.Default) }, start);
        }

        /// <summary>
        /// The count is parsed with NoOt and followed by a body up to КРАЙ.
        /// </summary>
        ColumnsStmt ParseColumns() {
            var start = Next();
            var result = new ColumnsStmt { Count = ParseExpression(ExprOptions.NoOt) };
            ExpectBlockHeaderEnd("КОЛОНИ");
            result.Body = ParseBlock("КОЛОНИ", start, "КРАЙ");
            ExpectWord("КРАЙ");
            return Spanned(result, start);
        }

        SectionStmt ParseSection() {
            var start = Next();
            var result = new SectionStmt { Title = ParseExpression(ExprOptions.NoOt) };
            // ОТВОРЕН may stand after the title on the header line; without it IsOpen is false.
            result.IsOpen = AcceptWord("ОТВОРЕН");
            ExpectBlockHeaderEnd("РАЗДЕЛ");
            result.Body = ParseBlock("РАЗДЕЛ", start, "КРАЙ");
            ExpectWord("КРАЙ");
            return Spanned(result, start);
        }

        /// <summary>
        /// Titles and Bodies stay parallel, one entry per ТАБ; each tab body ends at the next ТАБ
        /// or at КРАЙ without consuming it.
        /// </summary>
        TabsStmt ParseTabs() {
            var start = Next();
            var result = new TabsStmt();
            ExpectBlockHeaderEnd("ТАБОВЕ");
            Token closing;
            while (true) {
                SkipNewLines();
                closing = Peek();
                if (!closing.IsWord("ТАБ")) {
                    break;
                }
                Next();
                result.Titles.Add(ParseExpression(ExprOptions.NoOt));
                ExpectBlockHeaderEnd("ТАБ");
                result.Bodies.Add(ParseBlock("ТАБОВЕ", start, "ТАБ", "КРАЙ"));
            }
            if (closing.Kind == TokenKind.EndOfFile) {
                throw ErrorAt(closing, "очаква се КРАЙ (блокът ТАБОВЕ от ред " + start.Line + " не е затворен)");
            }
            if (!closing.IsWord("КРАЙ")) {
                throw Expected("ТАБ „име“ или КРАЙ");
            }
            // Checked once the closing token is known, so a ТАБОВЕ holding only КРАЙ is reported
            // at the ТАБОВЕ keyword.
            if (result.Titles.Count == 0) {
                throw ErrorAt(start, "ТАБОВЕ иска поне един ТАБ „име“");
            }
            ExpectWord("КРАЙ");
            return Spanned(result, start);
        }

        /// <summary>
        /// Reached only when ДОБАВИ is followed by РЕД (see ParseStatement). Code, name, unit and
        /// quantity are required and „;“-separated; a fifth part, the note, is optional.
        /// </summary>
        AddEstimateRowStmt ParseAddEstimateRow() {
            var start = Next(); // ДОБАВИ
            ExpectWord("РЕД");
            ExpectWord("В");
            ExpectWord("СМЕТКА");
            var result = new AddEstimateRowStmt { Code = ParseExpression(ExprOptions.Default) };
            Expect(TokenKind.Semicolon, "„;“ и наименованието (ДОБАВИ РЕД В СМЕТКА код; „наименование“; „мярка“; количество)");
            result.Name = ParseExpression(ExprOptions.Default);
            Expect(TokenKind.Semicolon, "„;“ и мярката");
            result.Unit = ParseExpression(ExprOptions.Default);
            Expect(TokenKind.Semicolon, "„;“ и количеството");
            result.Quantity = ParseExpression(ExprOptions.Default);
            if (Accept(TokenKind.Semicolon)) {
                result.Note = ParseExpression(ExprOptions.Default);
            }
            return Spanned(result, start);
        }

        ExportStmt ParseExport() {
            var start = Next(); // ИЗНЕСИ
            // StopAtIn keeps В from being read as the membership operator, so in „ИЗНЕСИ т В EXCEL
            // „файл““ the table ends at т.
            var result = new ExportStmt { Table = ParseExpression(ExprOptions.StopAtIn) };
            ExpectWord("В");
            ExpectWord("EXCEL");
            result.FileName = ParseExpression(ExprOptions.Default);
            return Spanned(result, start);
        }

        MoveTaskStmt ParseMoveTask() {
            var start = Next(); // ПРЕМЕСТИ
            // НА is not an operator, so the task expression stops before it, and then НА ДЕН is
            // required.
            var result = new MoveTaskStmt { Task = ParseExpression(ExprOptions.Default) };
            if (!Peek().IsWord("НА")) {
                throw Expected("НА ДЕН и денят (ПРЕМЕСТИ задача НА ДЕН 12)");
            }
            Next();
            ExpectWord("ДЕН");
            result.Day = ParseExpression(ExprOptions.Default);
            return Spanned(result, start);
        }

        // ПРОМЕНИ сменя поле (с главни букви) на ред: ПРОМЕНИ р.ПОЛЕ = стойност.
        ChangeStmt ParseChange() {
            // The target must be a member with an uppercase name that is not a bracket column:
            // „ПРОМЕНИ р.ЦЕНА = р.ЦЕНА * 1,1“ gives Row р and Field ЦЕНА. Only a plain = is
            // accepted here.
            var start = Next(); // ПРОМЕНИ
            var expression = ParsePostfix(ExprOptions.Default);
            var member = expression as MemberExpr;
            if (member == null || member.IsColumn || !IsUpperWord(member.Name)) {
                throw ErrorAt(expression, "ПРОМЕНИ иска поле на ред: ПРОМЕНИ р.ЦЕНА = р.ЦЕНА * 1,1 (ЦЕНА, НОРМА и К на ресурс, КОЛИЧЕСТВО на позиция)");
            }
            if (Peek().Kind != TokenKind.Equal) {
                throw Expected("„=“ и новата стойност (ПРОМЕНИ р." + member.Name + " = …)");
            }
            Next();
            // Target keeps the whole member expression next to the split Row and Field.
            var result = new ChangeStmt { Row = member.Target, Field = member.Name, Target = expression, Value = ParseExpression(ExprOptions.Default) };
            return Spanned(result, start);
        }

        /// <summary>
        /// Null or empty text gives false; text without letters equals its uppercase form and
        /// counts as uppercase.
        /// </summary>
        static bool IsUpperWord(string text) {
            return !string.IsNullOrEmpty(text) && text == text.ToUpper(CultureInfo.InvariantCulture);
        }

        // ПРЕОБРАЗУВАЙ източник В цел [КАТО вид].
        ConvertFileStmt ParseConvert() {
            var start = Next(); // ПРЕОБРАЗУВАЙ
            // Source uses StopAtIn for the same reason as ИЗНЕСИ; КАТО and its kind are optional.
            var result = new ConvertFileStmt { Source = ParseExpression(ExprOptions.StopAtIn) };
            if (!Peek().IsWord("В")) {
                throw Expected("В и целта (ПРЕОБРАЗУВАЙ файл В „…\\Обект.pe7“ [КАТО „КСС“])");
            }
            Next();
            result.Target = ParseExpression(ExprOptions.Default);
            if (Peek().IsWord("КАТО")) {
                Next();
                result.Kind = ParseExpression(ExprOptions.Default);
            }
            return Spanned(result, start);
        }

        // Шаблон СМЕТКА „име“: РАЗДЕЛ-и и РЕД-ове до КРАЙ; грешен ред се съобщава и се прескача.
        EstimateTemplate ParseTemplate() {
            // A template has its own loop instead of ParseBlock because only РАЗДЕЛ and РЕД lines
            // are allowed. A bad line is recorded and skipped, and only the end of input throws.
            var start = Next(); // СМЕТКА
            var result = new EstimateTemplate { Name = ExpectConstantText("името на шаблона") };
            EstimateTemplateSection section = null;
            ExpectBlockHeaderEnd("СМЕТКА");
            while (true) {
                SkipNewLines();
                var token = Peek();
                if (token.Kind == TokenKind.EndOfFile) {
                    throw ErrorAt(token, "очаква се КРАЙ (шаблонът СМЕТКА от ред " + start.Line + " не е затворен)");
                }
                // Unlike ParseBlock's callers, this loop consumes КРАЙ itself; ParseProgram then
                // checks that the line ends.
                if (token.IsWord("КРАЙ")) {
                    Next();
                    break;
                }
                try {
                    if (token.IsWord("РАЗДЕЛ")) {
                        Next();
                        section = new EstimateTemplateSection { Name = ExpectConstantText("името на раздела") };
                        result.Sections.Add(section);
                        ExpectEndOfStatement();
                    } else if (token.IsWord("РЕД")) {
                        Next();
                        // The row is parsed before any section is created, so a failing row leaves
                        // no empty section behind.
                        var row = ParseTemplateRow(token);
                        // Rows written before any РАЗДЕЛ go into one section with an empty name,
                        // created when first needed and reused by the following rows.
                        if (section == null) {
                            section = new EstimateTemplateSection { Name = "" };
                            result.Sections.Add(section);
                        }
                        section.Rows.Add(row);
                        ExpectEndOfStatement();
                    } else {
                        throw ErrorAt(token, "в шаблона СМЕТКА се пишат РАЗДЕЛ „име“ и РЕД „код“; „наименование“; „мярка“; заявка");
                    }
                } catch (ParseException exception) {
                    _diagnostics.Add(exception.Diagnostic);
                    SkipToNextLine();
                }
            }
            result.SetSpan(start, Previous.End);
            return result;
        }

        EstimateTemplateRow ParseTemplateRow(Token start) {
            // Row layout: код; „наименование“; „мярка“; заявка [; БЕЛЕЖКА „текст“]. Name, unit and
            // note must be constant texts.
            var result = new EstimateTemplateRow { Code = ExpectRowCode() };
            Expect(TokenKind.Semicolon, "„;“ и наименованието");
            result.Name = ExpectConstantText("наименованието");
            Expect(TokenKind.Semicolon, "„;“ и мярката");
            result.Unit = ExpectConstantText("мярката");
            Expect(TokenKind.Semicolon, "„;“ и заявката");
            var formulaToken = Peek();
            // For the expression form ParseEstimateQueryCore switches estimate mode on, so РЕД
            // references work in template rows too.
            result.Query = ParseEstimateQueryCore();
            // Текстът на заявката, както е написан.
            result.QueryText = _source.Substring(formulaToken.Offset, Previous.End - formulaToken.Offset).Trim();
            // A „;“ after the query must introduce БЕЛЕЖКА.
            if (Accept(TokenKind.Semicolon)) {
                ExpectWord("БЕЛЕЖКА");
                result.Note = ExpectConstantText("бележката");
            }
            result.SetSpan(start, Previous.End);
            return result;
        }

        // Кодът на реда е дума, число или текст; десетичната запетая става точка.
        string ExpectRowCode() {
            // Word, number and code tokens keep their written text with commas turned into points,
            // so 1,2 becomes „1.2“. A quoted code is returned as written, without that
            // replacement.
            var token = Peek();
            switch (token.Kind) {
                case TokenKind.Word:
                case TokenKind.Number:
                case TokenKind.Code:
                    Next();
                    return token.Text.Replace(',', '.');
                case TokenKind.Text:
                    return ExpectConstantText("кодът");
            }
            throw Expected("кодът на реда");
        }

        // Заявка: ПО ВП, РЪЧНО число [„бележка“] или израз [ПО поле] [ЗАКРЪГЛИ n [НАГОРЕ]].
        EstimateQuery ParseEstimateQueryCore() {
            // Decimals -1 means no ЗАКРЪГЛИ was given. The forms are ПО ВП, checked with lookahead
            // so that ПО alone falls through; РЪЧНО with an optional minus and note, where
            // ManualValue is the number token's value, negated after a minus; or an expression
            // with trailing clauses.
            var result = new EstimateQuery { Decimals = -1 };
            if (AtWord("ПО") && PeekAt(1).IsWord("ВП")) {
                Next();
                Next();
                result.Kind = EstimateQueryKind.ByExecution;
                return result;
            }
            // Ръчно въведена стойност
            if (AcceptWord("РЪЧНО")) {
                bool negative = Accept(TokenKind.Minus);
                var number = Expect(TokenKind.Number, "число (РЪЧНО 12,5)");
                result.Kind = EstimateQueryKind.Manual;
                result.ManualValue = negative ? -number.Number : number.Number;
                if (Peek().Kind == TokenKind.Text) {
                    result.ManualNote = ExpectConstantText("бележката");
                }
                return result;
            }
            // phasesOutside saves the current mode. The mode is forced on while the expression is
            // read so that РЕД references work, and the finally restores it even when parsing
            // throws.
            bool phasesOutside = _estimateMode;
            _estimateMode = true;
            try {
                result.Kind = EstimateQueryKind.Expression;
                result.Expression = ParseExpression(ExprOptions.Default);
                // ПО and ЗАКРЪГЛИ may follow in either order. ПО is allowed only once, while a
                // repeated ЗАКРЪГЛИ overwrites the earlier one.
                while (true) {
                    var word = Peek();
                    if (word.IsWord("ПО")) {
                        Next();
                        if (result.GroupField != null) {
                            throw ErrorAt(word, "ПО е повече от веднъж");
                        }
                        // The group field is a postfix chain read with NoOt and is marked as row
                        // context like the other per-row parts.
                        result.GroupField = ParsePostfix(ExprOptions.NoOt);
                        MarkRowContext(result.GroupField);
                        continue;
                    }
                    if (word.IsWord("ЗАКРЪГЛИ") && PeekAt(1).Kind != TokenKind.LeftParen) { // „ЗАКРЪГЛИ(x; y)“ е вградената функция; ключовата дума идва след израза, затова е без скоби
                        Next();
                        var decimals = Expect(TokenKind.Number, "броят знаци (ЗАКРЪГЛИ 2)");
                        // Only whole numbers from 0 to 6: ЗАКРЪГЛИ 2 passes, while ЗАКРЪГЛИ 7 or
                        // ЗАКРЪГЛИ 2,5 is reported.
                        if (decimals.Number < 0 || decimals.Number > 6 || decimals.Number != Math.Floor(decimals.Number)) {
                            throw ErrorAt(decimals, "знаците са цяло число от 0 до 6");
                        }
                        result.Decimals = (int)decimals.Number;
                        // An optional НАГОРЕ right after the count sets RoundUp.
                        result.RoundUp = AcceptWord("НАГОРЕ");
                        continue;
                    }
                    break;
                }
            } finally {
                _estimateMode = phasesOutside;
            }
            return result;
        }

        // == Изрази ==

        static int Precedence(BinaryOperator op) {
            // Every operator not listed, that is the comparisons, В, СЪДЪРЖА and ЗАПОЧВА С, shares
            // level 3. Power never reaches Build because ^ is handled in ParsePower.
            switch (op) {
                case BinaryOperator.Or: return 1;
                case BinaryOperator.And: return 2;
                case BinaryOperator.Add: case BinaryOperator.Subtract: case BinaryOperator.Concat: return 4;
                case BinaryOperator.Multiply: case BinaryOperator.Divide: case BinaryOperator.Modulo: return 5;
                case BinaryOperator.Power: return 6;
                default: return 3;
            }
        }

        /// <summary>
        /// width is how many tokens the operator spans: 1, or 2 for ЗАПОЧВА С. В means membership
        /// unless options set StopAtInWord. On false the caller ignores op and width.
        /// </summary>
        bool TryPeekBinaryOperator(ExprOptions options, out BinaryOperator op, out int width) {
            var token = Peek();
            width = 1;
            switch (token.Kind) {
                case TokenKind.Plus: op = BinaryOperator.Add; return true;
                case TokenKind.Minus: op = BinaryOperator.Subtract; return true;
                case TokenKind.Star: op = BinaryOperator.Multiply; return true;
                case TokenKind.Slash: op = BinaryOperator.Divide; return true;
                case TokenKind.Percent: op = BinaryOperator.Modulo; return true;
                case TokenKind.Ampersand: op = BinaryOperator.Concat; return true;
                default:
                    if (TryGetComparison(token, out op)) {
                        return true;
                    }
                    if (token.IsWord("И")) {
                        op = BinaryOperator.And;
                        return true;
                    }
                    if (token.IsWord("ИЛИ")) {
                        op = BinaryOperator.Or;
                        return true;
                    }
                    if (token.IsWord("В") && !options.StopAtInWord) {
                        op = BinaryOperator.In;
                        return true;
                    }
                    if (token.IsWord("СЪДЪРЖА")) {
                        op = BinaryOperator.Contains;
                        return true;
                    }
                    if (token.IsWord("ЗАПОЧВА") && PeekAt(1).IsWord("С")) {
                        op = BinaryOperator.StartsWith;
                        width = 2;
                        return true;
                    }
                    op = BinaryOperator.Add;
                    return false;
            }
        }

        // Събиране, изваждане, слепване, умножение, деление и остатък.
        static bool IsArithmetic(BinaryOperator op) {
            // True only for levels 4 and 5; ParseArithmetic and ParseBetweenInto use it to keep
            // comparisons and logic out.
            int precedence = Precedence(op);
            return precedence == 4 || precedence == 5;
        }

        /// <summary>
        /// Folds operands[from..to] with operators[from..to-1] into a tree by splitting at the
        /// loosest operator. Ties pick the rightmost, which makes chains left-associative: a - b -
        /// c splits at the second minus and gives (a - b) - c, while a + b * c splits at + and
        /// gives a + (b * c).
        /// </summary>
        Expr Build(List<Expr> operands, List<BinaryOperator> operators, List<Token> tokens, int from, int to) {
            if (from == to) {
                return operands[from];
            }
            int split = -1;
            int best = int.MaxValue;
            // Counts comparisons at the current loosest level and resets when a looser operator is
            // found. „a < b И c < d“ therefore splits at И with a count of zero, and each side
            // then holds one comparison.
            int comparisons = 0;
            for (int i = from; i < to; i++) {
                int precedence = Precedence(operators[i]);
                if (precedence <= best) {
                    if (precedence < best) {
                        comparisons = 0;
                    }
                    best = precedence;
                    split = i;
                }
                if (precedence == best && precedence == 3) {
                    comparisons++;
                }
            }
            // Two or more comparisons at the split level, as in „1 < x < 5“, are rejected at the
            // rightmost one.
            if (best == 3 && comparisons > 1) {
                throw ErrorAt(tokens[split], "сравненията не се верижат - пишете x МЕЖДУ a И b или a < x И x < b");
            }
            var left = Build(operands, operators, tokens, from, split);
            var right = Build(operands, operators, tokens, split + 1, to);
            var binary = new BinaryExpr { Operator = operators[split], Left = left, Right = right };
            // The span runs from the start of the left operand to the end of the right one.
            binary.SetSpan(left, right.End);
            return binary;
        }

        /// <summary>
        /// Collects flat lists of operands, operators and operator tokens, where tokens[i] is the
        /// token of operators[i] and serves for error positions. МЕЖДУ and the ОТ shortcut replace
        /// the tail of the lists with a single node, and Build folds what remains at the end.
        /// </summary>
        Expr ParseExpression(ExprOptions options) {
            var operands = new List<Expr>();
            var operators = new List<BinaryOperator>();
            var tokens = new List<Token>();
            operands.Add(ParseUnary(options));
            while (true) {
                if (AtWord("МЕЖДУ")) {
                    ParseBetweenInto(operands, operators, tokens, options);
                    continue;
                }
                BinaryOperator op;
                int width;
                if (TryPeekBinaryOperator(options, out op, out width)) {
                    var operatorToken = Peek();
                    // Consumes both words of ЗАПОЧВА С; tokens records only the first one for
                    // error positions.
                    for (int i = 0; i < width; i++) {
                        Next();
                    }
                    operators.Add(op);
                    tokens.Add(operatorToken);
                    operands.Add(ParseUnary(options));
                    continue;
                }
                // With AllowOt, „израз ОТ източник“ becomes a sum over the source. HeadStart
                // decides how much of what was read is the summed head; in „ОБЕМ ОТ „Бетон““ the
                // head is ОБЕМ.
                if (options.AllowOt && AtWord("ОТ")) {
                    int start = HeadStart(operands, operators);
                    var head = Build(operands, operators, tokens, start, operands.Count - 1);
                    Replace(operands, operators, tokens, start, ParseShortcutAggregate(head));
                    continue;
                }
                break;
            }
            return Build(operands, operators, tokens, 0, operands.Count - 1);
        }

        static void Replace(List<Expr> operands, List<BinaryOperator> operators, List<Token> tokens, int start, Expr expr) {
            // Keeps the operands before start and the operators between them, so operators[start -
            // 1] survives to join the kept part with the new node. With operands [a, b, c],
            // operators [+, *] and start 1 the lists become [a, E] and [+].
            operands.RemoveRange(start, operands.Count - start);
            operands.Add(expr);
            // When start is the last operand there are no operators to drop, because
            // operators.Count equals start.
            if (operators.Count > start) {
                operators.RemoveRange(start, operators.Count - start);
                tokens.RemoveRange(start, tokens.Count - start);
            }
        }

        // Началото на събирания израз от ред „… ОТ …“.
        static int HeadStart(List<Expr> operands, List<BinaryOperator> operators) {
            // Scans cut points from right to left and returns the rightmost one that follows a +,
            // -, & or looser operator and has a query somewhere to its left, so an earlier query
            // is not swallowed into the new sum. For „СУМА x ОТ t + y ОТ u“ the cut falls after +
            // and the new head is y; without such a cut the whole run, such as „2 * ОБЕМ“, is the
            // head.
            for (int boundary = operands.Count - 1; boundary >= 1; boundary--) {
                if (Precedence(operators[boundary - 1]) <= 4) {
                    for (int i = 0; i < boundary; i++) {
                        if (ContainsQuery(operands[i])) {
                            return boundary;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The tested value is the trailing run of arithmetic, found by walking back to the last
        /// operator that is not arithmetic. For „a И x + 1 МЕЖДУ 2 И 5“ the value is x + 1 and „a
        /// И“ stays outside. The bounds are arithmetic only, so the И between them is the keyword,
        /// not logical AND.
        /// </summary>
        void ParseBetweenInto(List<Expr> operands, List<BinaryOperator> operators, List<Token> tokens, ExprOptions options) {
            Next();
            int start = 0;
            for (int boundary = operands.Count - 1; boundary >= 1; boundary--) {
                if (!IsArithmetic(operators[boundary - 1])) {
                    start = boundary;
                    break;
                }
            }
            var value = Build(operands, operators, tokens, start, operands.Count - 1);
            var between = new BetweenExpr { Value = value };
            between.Low = ParseArithmetic(options);
            ExpectWord("И");
            between.High = ParseArithmetic(options);
            between.SetSpan(value, between.High.End);
            // The new node replaces the value's operands, so parsing may continue with further
            // operators such as „… И y > 0“.
            Replace(operands, operators, tokens, start, between);
        }

        /// <summary>
        /// Collects like ParseExpression but stops at the first operator that is not arithmetic and
        /// never handles МЕЖДУ or ОТ. Every accepted operator is one token, so a single Next is
        /// enough.
        /// </summary>
        Expr ParseArithmetic(ExprOptions options) {
            var operands = new List<Expr>();
            var operators = new List<BinaryOperator>();
            var tokens = new List<Token>();
            operands.Add(ParseUnary(options));
            while (true) {
                BinaryOperator op;
                int width;
                var operatorToken = Peek();
                if (!TryPeekBinaryOperator(options, out op, out width) || !IsArithmetic(op)) {
                    break;
                }
                Next();
                operators.Add(op);
                tokens.Add(operatorToken);
                operands.Add(ParseUnary(options));
            }
            return Build(operands, operators, tokens, 0, operands.Count - 1);
        }

        /// <summary>
        /// Prefix - and НЕ nest and bind tighter than any binary operator, so „НЕ a И b“ is (НЕ a)
        /// И b. The operand goes through ParsePower, which makes „-2 ^ 2“ equal -(2 ^ 2).
        /// </summary>
        Expr ParseUnary(ExprOptions options) {
            var token = Peek();
            if (token.Kind == TokenKind.Minus || token.IsWord("НЕ")) {
                Next();
                var operand = ParseUnary(options);
                var result = new UnaryExpr { Operator = token.Kind == TokenKind.Minus ? UnaryOperator.Negate : UnaryOperator.Not, Operand = operand };
                result.SetSpan(token, operand.End);
                return result;
            }
            return ParsePower(options);
        }

        /// <summary>
        /// The right side goes back through ParseUnary, so „2 ^ 3 ^ 2“ is 2 ^ (3 ^ 2) and „2 ^ -1“
        /// is accepted.
        /// </summary>
        Expr ParsePower(ExprOptions options) {
            var left = ParsePostfix(options);
            if (Peek().Kind != TokenKind.Caret) {
                return left;
            }
            Next();
            var right = ParseUnary(options);
            var result = new BinaryExpr { Operator = BinaryOperator.Power, Left = left, Right = right };
            result.SetSpan(left, right.End);
            return result;
        }

        /// <summary>
        /// Chains „.име“, „.[колона]“ and „[индекс]“ left to right onto the primary. Any word may
        /// follow the dot, uppercase field names included, and the index is a full expression
        /// parsed with default options whatever the outer ones are.
        /// </summary>
        Expr ParsePostfix(ExprOptions options) {
            var result = ParsePrimary(options);
            while (true) {
                var token = Peek();
                if (token.Kind == TokenKind.Dot) {
                    Next();
                    var field = Peek();
                    if (field.Kind == TokenKind.Word) {
                        Next();
                        var member = new MemberExpr { Target = result, Name = field.Text };
                        member.SetSpan(result, field.End);
                        result = member;
                    } else if (field.Kind == TokenKind.LeftBracket) {
                        var memberName = ParseBracketName();
                        var member = new MemberExpr { Target = result, Name = memberName, IsColumn = true };
                        member.SetSpan(result, Previous.End);
                        result = member;
                    } else {
                        throw Expected("име на поле след „.“");
                    }
                    continue;
                }
                if (token.Kind == TokenKind.LeftBracket) {
                    Next();
                    var index = new IndexExpr { Target = result, Index = ParseExpression(ExprOptions.Default) };
                    Expect(TokenKind.RightBracket, "„]“");
                    index.SetSpan(result, Previous.End);
                    result = index;
                    continue;
                }
                break;
            }
            return result;
        }

        Expr ParsePrimary(ExprOptions options) {
            var token = Peek();
            switch (token.Kind) {
                case TokenKind.Number:
                    Next();
                    // Raw keeps the written number text next to the parsed value.
                    return Spanned(new LiteralExpr { Value = token.Number, Raw = token.Text }, token);
                case TokenKind.Code:
                    // Code tokens are valid only as row codes, after РЕД or in a template row,
                    // never as values.
                    throw ErrorAt(token, "„" + token.Text + "“ не е число - код на ред се пише след РЕД или в кавички");
                case TokenKind.Text:
                    Next();
                    return ParseTextToken(token);
                case TokenKind.LeftParen:
                    Next();
                    // Parentheses are parsed with options.Nested and only flag the inner node
                    // IsParenthesized; no separate node is created.
                    var parenthesized = ParseExpression(options.Nested);
                    Expect(TokenKind.RightParen, "„)“");
                    parenthesized.IsParenthesized = true;
                    return parenthesized;
                case TokenKind.LeftBracket:
                    return ParseListOrColumn();
                case TokenKind.LeftBrace:
                    return ParseRecord();
                case TokenKind.Word:
                    // Case picks the route: lowercase words are variables or user calls, and
                    // uppercase ones are keywords, tables, built-ins or fields.
                    if (!token.IsUpper) {
                        return ParseNameOrCall(options);
                    }
                    return ParseUpperWord(options);
                case TokenKind.TightComma:
                    throw ErrorAt(token, "запетая без интервал - разделителят е „; “ или „, “ (с интервал), а десетичната запетая е между цифри");
                case TokenKind.Unknown:
                    throw ErrorAt(token, "непознат знак „" + token.Text + "“");
                default:
                    throw Expected("стойност");
            }
        }

        Expr ParseNameOrCall(ExprOptions options) {
            // A „(“ right after the name makes it a user function call; anything else leaves a
            // plain name.
            var token = Next();
            if (Peek().Kind != TokenKind.LeftParen) {
                return Spanned(new NameExpr { Name = token.Text }, token);
            }
            var call = new CallExpr { Name = token.Text, IsBuiltin = false };
            ParseArguments(call.Arguments, options.Nested);
            return Spanned(call, token);
        }

        /// <summary>
        /// Empty parentheses give no arguments. Arguments are „;“-separated, and a trailing „;“
        /// before „)“ fails because another expression is then required.
        /// </summary>
        void ParseArguments(List<Expr> arguments, ExprOptions options) {
            Expect(TokenKind.LeftParen, "„(“");
            if (Accept(TokenKind.RightParen)) {
                return;
            }
            do {
                arguments.Add(ParseExpression(options));
            } while (Accept(TokenKind.Semicolon));
            Expect(TokenKind.RightParen, "„)“ или „;“");
        }

        /// <summary>
        /// The order of checks matters: fixed keywords first, then table names, then any uppercase
        /// word followed by „(“ as a built-in call, then field names that are also keywords.
        /// Reserved clause, block, statement and header words cannot be values, and a function name
        /// without „(“ is reported unless it is also a field. Any other uppercase word, such as
        /// ПЛОЩ, becomes a field.
        /// </summary>
        Expr ParseUpperWord(ExprOptions options) {
            var token = Peek();
            switch (token.Text) {
                case "ИСТИНА": Next(); return Spanned(new LiteralExpr { Value = true }, token);
                case "ЛЪЖА": Next(); return Spanned(new LiteralExpr { Value = false }, token);
                case "НИЩО": Next(); return Spanned(new LiteralExpr { Value = null }, token);
                case "НАДОЛУ":
                case "НАГОРЕ":
                    Next();
                    return Spanned(new KeywordExpr { Word = token.Text }, token);
                case "ПАМЕТ":
                    Next();
                    return Spanned(new MemoryExpr(), token);
                case "СУМА": return ParseAggregate(AggregateKind.Sum, options);
                case "СРЕДНО": return ParseAggregate(AggregateKind.Average, options);
                case "НАЙ-МАЛКО": return ParseAggregate(AggregateKind.Min, options);
                case "НАЙ-МНОГО": return ParseAggregate(AggregateKind.Max, options);
                case "БРОЙ": return ParseCount(options);
                case "ВЗЕМИ": return ParseSelect();
                case "СТОЙНОСТИТЕ": return ParseDistinct();
                // НЕТО needs a text subject right after it; the subject is parsed like any text,
                // substitutions included.
                case "НЕТО":
                    Next();
                    if (Peek().Kind != TokenKind.Text) {
                        throw Expected("предметът в кавички (НЕТО „Зидария 25 см“)");
                    }
                    var subject = ParseTextToken(Next());
                    return Spanned(new NetExpr { Subject = subject }, token);
                case "ИЗБОР": return ParseChoice();
                case "ЧИСЛОВО": return ParseNumberField();
                case "ТЕКСТОВО": return ParseTextField();
                case "ПЛЪЗГАЧ": return ParseSlider();
                case "ОТМЕТКА": return ParseCheckBox();
                case "БУТОН": return ParseButton();
                case "ФАЙЛ":
                case "ПАПКА":
                    // Поле за избор е само с етикет или „(“ след думата; иначе думата е поле.
                    if (PeekAt(1).Kind == TokenKind.Text || PeekAt(1).Kind == TokenKind.LeftParen) {
                        return ParseFileWidget(token.Text == "ПАПКА");
                    }
                    break;
                case "РЕД":
                    // РЕД is a row reference only in estimate mode; elsewhere it is an error
                    // rather than a field.
                    if (!_estimateMode) {
                        throw ErrorAt(token, "РЕД (препратка към ред) се пише само в заявка от количествената сметка");
                    }
                    return ParseRowReference();
            }
            // Table names are checked before the call check, so a table name followed by „(“ still
            // becomes a TableExpr.
            if (Keywords.Tables.Contains(token.Text)) {
                Next();
                return Spanned(new TableExpr { Name = token.Text }, token);
            }
            // Вградена функция: ДУМА(…).
            if (PeekAt(1).Kind == TokenKind.LeftParen) {
                Next();
                var call = new CallExpr { Name = token.Text, IsBuiltin = true };
                ParseArguments(call.Arguments, options.Nested);
                return Spanned(call, token);
            }
            if (Keywords.FieldsThatAreKeywords.Contains(token.Text)) {
                Next();
                return Spanned(new FieldExpr { Name = token.Text }, token);
            }
            if (Keywords.Clauses.Contains(token.Text) || Keywords.BlockWords.Contains(token.Text)
                || Keywords.Statements.Contains(token.Text) || Keywords.Header.Contains(token.Text)) {
                throw Expected("стойност");
            }
            if (Keywords.Functions.Contains(token.Text) && !Keywords.FunctionsThatAreFields.Contains(token.Text)) {
                throw ErrorAt(token, token.Text + " е функция - пишете " + token.Text + "(…)");
            }
            Next();
            return Spanned(new FieldExpr { Name = token.Text }, token);
        }

        // Текст в кавички: изразите в {…} се парсват от същия източник, за да сочат грешките точното място.
        TextExpr ParseTextToken(Token token) {
            // Literal parts become text segments. Each {…} part is tokenized from the same source
            // over its own start and end offsets, so error positions point into the original text.
            // The nested parser shares diagnostics and inherits _estimateMode, and any
            // ParseException it throws reaches this parser's caller.
            var result = new TextExpr();
            result.SetSpan(token);
            foreach (var part in token.Parts) {
                if (!part.IsExpression) {
                    result.Segments.Add(new TextSegment { Literal = part.Literal });
                    continue;
                }
                var innerTokens = Prepare(Lexer.Tokenize(_source, part.Start, part.End, _diagnostics));
                var inner = new ScriptParser(_source, innerTokens, _diagnostics, _estimateMode);
                inner.SkipNewLines();
                if (inner.Peek().Kind == TokenKind.EndOfFile) {
                    // An empty {} is reported at the whole text token, since the inner parser has
                    // nothing of its own to point at.
                    throw ErrorAt(token, "празно {} в текста - вътре се пише израз: „Бетон {клас}“");
                }
                var expr = inner.ParseExpression(ExprOptions.Default);
                inner.SkipNewLines();
                if (inner.Peek().Kind != TokenKind.EndOfFile) {
                    throw inner.ErrorAt(inner.Peek(), "неочаквано " + Describe(inner.Peek()) + " в {…}");
                }
                result.Segments.Add(new TextSegment { Expression = expr });
            }
            return result;
        }

        // […] е списък; ако не се парсва като списък и съдържанието започва с буква, е име на колона.
        Expr ParseListOrColumn() {
            // Tries a list first. If that fails and the text between the brackets sits on one
            // line, starts with a letter and contains no quotes, brackets, braces, „;“ or line
            // breaks, the brackets are taken as a column name: „[Обем бетон]“ fails as a list and
            // becomes ColumnExpr „Обем бетон“.
            var token = Peek();
            int close = FindClosingBracket(_index);
            string rest = null;
            if (close >= 0 && _tokens[close].Line == token.Line) {
                // rest is the raw source between the brackets, trimmed; it stays null when the
                // closer is missing or on another line, or when the text holds one of the listed
                // characters.
                rest = _source.Substring(token.End, _tokens[close].Offset - token.End).Trim();
                if (rest.IndexOfAny(new[] { '„', '“', '”', '"', '[', ']', '{', '}', ';', '\r', '\n' }) >= 0) {
                    rest = null;
                }
            }
            int errorCount = _diagnostics.Count;
            try {
                var list = ParseList();
                if (rest != null && rest.Length > 0) {
                    // A list whose content could also be read as a column name keeps that raw text
                    // in RawInner.
                    list.RawInner = rest;
                }
                return list;
            } catch (ParseException) {
                // Rethrows when the content cannot be a column name, so the list error stands.
                if (rest == null || rest.Length == 0 || !char.IsLetter(rest[0])) {
                    throw;
                }
                // Jumps past the closing bracket and drops the diagnostics that the failed list
                // attempt recorded, so only the column result remains.
                _index = close + 1;
                if (_diagnostics.Count > errorCount) {
                    _diagnostics.RemoveRange(errorCount, _diagnostics.Count - errorCount);
                }
                var column = new ColumnExpr { Name = rest };
                column.SetSpan(token, _tokens[close].End);
                return column;
            }
        }

        /// <summary>
        /// Items are „;“-separated. „[]“ is empty and a trailing „;“ is tolerated, so „[1; 2;]“ has
        /// two items.
        /// </summary>
        ListExpr ParseList() {
            var open = Next();
            var result = new ListExpr();
            if (Peek().Kind != TokenKind.RightBracket) {
                do {
                    if (Peek().Kind == TokenKind.RightBracket) {
                        break; // останала „;“
                    }
                    result.Items.Add(ParseExpression(ExprOptions.Default));
                } while (Accept(TokenKind.Semicolon));
            }
            Expect(TokenKind.RightBracket, "„]“ или „;“");
            result.SetSpan(open, Previous.End);
            return result;
        }

        /// <summary>
        /// Counts only square brackets, starting at index, which must be the opening one. Returns
        /// the matching closer, or -1 when EndOfFile or the list end comes first.
        /// </summary>
        int FindClosingBracket(int index) {
            int depth = 0;
            for (int i = index; i < _tokens.Count; i++) {
                var kind = _tokens[i].Kind;
                if (kind == TokenKind.LeftBracket) {
                    depth++;
                } else if (kind == TokenKind.RightBracket) {
                    if (--depth == 0) {
                        return i;
                    }
                } else if (kind == TokenKind.EndOfFile) {
                    break;
                }
            }
            return -1;
        }

        // Името на колона след „.“: всичко между „[“ и „]“ на същия ред.
        string ParseBracketName() {
            // Takes the raw source text between the brackets, trimmed, so spaces and punctuation
            // are allowed: „т.[Ед. цена]“ gives „Ед. цена“. The closer must be on the same line
            // and the name must not be empty; the cursor then jumps past the closer.
            var token = Peek();
            int close = FindClosingBracket(_index);
            if (close < 0 || _tokens[close].Line != token.Line) {
                throw ErrorAt(token, "„[“ без „]“ на същия ред");
            }
            var literal = _source.Substring(token.End, _tokens[close].Offset - token.End).Trim();
            if (literal.Length == 0) {
                throw ErrorAt(token, "празно име на колона []");
            }
            _index = close + 1;
            return literal;
        }

        /// <summary>
        /// Keys are words of any case or constant texts, each followed by „:“ and a value. „;“
        /// separates the pairs and may also trail before „}“, and „{}“ gives an empty record.
        /// </summary>
        RecordExpr ParseRecord() {
            var open = Next();
            var result = new RecordExpr();
            while (Peek().Kind != TokenKind.RightBrace) {
                var keyToken = Peek();
                string key;
                if (keyToken.Kind == TokenKind.Word) {
                    Next();
                    key = keyToken.Text;
                } else if (keyToken.Kind == TokenKind.Text) {
                    key = ExpectConstantText("името на полето");
                } else {
                    throw Expected("име на поле (име: стойност)");
                }
                // Keys is checked before the new key is added, so the first occurrence is kept and
                // the second is reported.
                if (result.Keys.Contains(key)) {
                    throw ErrorAt(keyToken, "полето „" + key + "“ е повече от веднъж");
                }
                Expect(TokenKind.Colon, "„:“ след името на полето");
                result.Keys.Add(key);
                result.Values.Add(ParseExpression(ExprOptions.Default));
                if (!Accept(TokenKind.Semicolon)) {
                    break;
                }
            }
            Expect(TokenKind.RightBrace, "„}“ или „;“");
            result.SetSpan(open, Previous.End);
            return result;
        }

        // == Заявки ==

        Expr ParseAggregate(AggregateKind kind, ExprOptions options) {
            // СУМА(…) and СРЕДНО(…) outside a projection are ambiguous, so they are first parsed
            // as a query. If no ОТ follows or parsing throws, the cursor and diagnostics are
            // rewound and the word is parsed as a built-in call: „СУМА(а; б)“ becomes a call,
            // while „СУМА(ПЛОЩ) ОТ МАРКИРОВКИ“ becomes a query.
            var keyword = Peek();
            // СУМА(…) и СРЕДНО(…) са заявка, ако след аргумента има ОТ; иначе са извикване на вградената функция.
            if ((kind == AggregateKind.Sum || kind == AggregateKind.Average)
                && PeekAt(1).Kind == TokenKind.LeftParen && !options.InProjection) {
                int start = _index;
                int errorCount = _diagnostics.Count;
                try {
                    var query = ParseAggregateBody(kind, options);
                    if (query != null) {
                        return query;
                    }
                } catch (ParseException) {
                    // не е заявка - тогава е извикване на функцията
                }
                _index = start;
                if (_diagnostics.Count > errorCount) {
                    _diagnostics.RemoveRange(errorCount, _diagnostics.Count - errorCount);
                }
                Next();
                var call = new CallExpr { Name = keyword.Text, IsBuiltin = true };
                ParseArguments(call.Arguments, options.Nested);
                return Spanned(call, keyword);
            }
            // The other forms must be queries, and a missing ОТ is reported with an example.
            var result = ParseAggregateBody(kind, options);
            if (result == null) {
                throw Expected("ОТ (" + keyword.Text + " ПЛОЩ ОТ МАРКИРОВКИ)");
            }
            return result;
        }

        /// <summary>
        /// Consumes the keyword and reads the head with AggregateHead options. Inside ВЗЕМИ, when
        /// ОТ is not allowed or absent, the aggregate has no source and works over the current
        /// group. Otherwise ОТ is required, and its absence returns null instead of throwing, so
        /// ParseAggregate can choose a built-in call or its own message.
        /// </summary>
        AggregateExpr ParseAggregateBody(AggregateKind kind, ExprOptions options) {
            var keyword = Next();
            var head = ParseExpression(ExprOptions.AggregateHead);
            MarkRowContext(head);
            if (options.InProjection && !(options.AggregateMayHaveOt && AtWord("ОТ"))) {
                // В ВЗЕМИ без ОТ обобщението е върху групата.
                var bare = new AggregateExpr { Kind = kind, Head = head };
                bare.SetSpan(keyword, head.End);
                return bare;
            }
            if (!AcceptWord("ОТ")) {
                return null;
            }
            var result = new AggregateExpr { Kind = kind, Head = head, Source = ParseSource() };
            if (AcceptWord("КЪДЕТО")) {
                result.Where = ParseCondition();
            }
            result.SetSpan(keyword, Previous.End);
            return result;
        }

        /// <summary>
        /// БРОЙ ОТ източник is a counting query unless options say БРОЙ is a field or the
        /// projection forbids ОТ. Inside ВЗЕМИ a bare БРОЙ counts the group with IsBareCount set,
        /// and elsewhere БРОЙ alone is a field.
        /// </summary>
        Expr ParseCount(ExprOptions options) {
            var keyword = Peek();
            // БРОЙ ОТ източник е заявка; самото БРОЙ в ВЗЕМИ брои групата, а иначе е поле.
            if (PeekAt(1).IsWord("ОТ") && !options.CountIsField
                && !(options.InProjection && !options.AggregateMayHaveOt)) {
                Next();
                Next();
                var result = new AggregateExpr { Kind = AggregateKind.Count, Source = ParseSource() };
                if (AcceptWord("КЪДЕТО")) {
                    result.Where = ParseCondition();
                }
                result.SetSpan(keyword, Previous.End);
                return result;
            }
            Next();
            if (options.InProjection) {
                return Spanned(new AggregateExpr { Kind = AggregateKind.Count, IsBareCount = true }, keyword);
            }
            return Spanned(new FieldExpr { Name = keyword.Text }, keyword);
        }

        // Съкратена заявка „израз ОТ източник [КЪДЕТО условие]“ - сума.
        AggregateExpr ParseShortcutAggregate(Expr head) {
            // Builds a Sum marked IsShortcut whose head is the expression ParseExpression has
            // already folded, so the span starts at that head.
            Next(); // ОТ
            MarkRowContext(head);
            var result = new AggregateExpr { Kind = AggregateKind.Sum, Head = head, Source = ParseSource(), IsShortcut = true };
            if (AcceptWord("КЪДЕТО")) {
                result.Where = ParseCondition();
            }
            result.SetSpan(head, Previous.End);
            return result;
        }

        /// <summary>
        /// The source is either one or more quoted subjects joined by И, where „„Бетон“ И „Кофраж““
        /// gives two subjects, or a single postfix chain such as a table, variable, field or
        /// element. И joins only when a text follows it, so a later logical И is left to the
        /// caller.
        /// </summary>
        QuerySource ParseSource() {
            var start = Peek();
            var source = new QuerySource();
            if (start.Kind == TokenKind.Text) {
                source.Subjects.Add(ParseTextToken(Next()));
                while (AtWord("И") && PeekAt(1).Kind == TokenKind.Text) {
                    Next();
                    source.Subjects.Add(ParseTextToken(Next()));
                }
            } else {
                // иначе източникът е таблица, име, поле или елемент
                source.Table = ParsePostfix(ExprOptions.NoOt);
            }
            source.SetSpan(start, Previous.End);
            return source;
        }

        /// <summary>
        /// NoOt keeps a КЪДЕТО condition from starting a nested shortcut sum, and the condition's
        /// lists are marked for evaluation per row.
        /// </summary>
        Expr ParseCondition() {
            var result = ParseExpression(ExprOptions.NoOt);
            MarkRowContext(result);
            return result;
        }

        /// <summary>
        /// Clauses come in a fixed order: projections, ОТ and the source, then the optional КЪДЕТО,
        /// ГРУПИРАЙ ПО, ПОДРЕДИ ПО and ПЪРВИТЕ. Projections use Projection options so that bare
        /// aggregates refer to the group. Sort keys are ascending by default, and НАГОРЕ is
        /// accepted without changing anything.
        /// </summary>
        SelectExpr ParseSelect() {
            var keyword = Next(); // ВЗЕМИ
            var result = new SelectExpr();
            do {
                var projection = new Projection { Expression = ParseExpression(ExprOptions.Projection) };
                MarkRowContext(projection.Expression);
                if (AcceptWord("КАТО")) {
                    projection.Alias = ExpectAlias();
                }
                result.Projections.Add(projection);
            } while (Accept(TokenKind.Semicolon));
            ExpectWord("ОТ");
            result.Source = ParseSource();
            if (AcceptWord("КЪДЕТО")) {
                result.Where = ParseCondition();
            }
            if (AcceptWord("ГРУПИРАЙ")) {
                ExpectWord("ПО");
                do {
                    var grouping = ParseExpression(ExprOptions.NoOt);
                    MarkRowContext(grouping);
                    result.GroupBy.Add(grouping);
                } while (Accept(TokenKind.Semicolon));
            }
            if (AcceptWord("ПОДРЕДИ")) {
                ExpectWord("ПО");
                do {
                    var key = new OrderKey { Expression = ParseExpression(ExprOptions.NoOt) };
                    MarkRowContext(key.Expression);
                    if (AcceptWord("НАДОЛУ")) {
                        key.Descending = true;
                    } else {
                        AcceptWord("НАГОРЕ");
                    }
                    result.OrderBy.Add(key);
                } while (Accept(TokenKind.Semicolon));
            }
            // Take is an expression read with NoOt.
            if (AcceptWord("ПЪРВИТЕ")) {
                result.Take = ParseExpression(ExprOptions.NoOt);
            }
            result.SetSpan(keyword, Previous.End);
            return result;
        }

        /// <summary>
        /// The alias may be any word or a constant text.
        /// </summary>
        string ExpectAlias() {
            var token = Peek();
            if (token.Kind == TokenKind.Word) {
                return Next().Text;
            }
            if (token.Kind == TokenKind.Text) {
                return ExpectConstantText("името на колоната");
            }
            throw Expected("име на колоната след КАТО");
        }

        /// <summary>
        /// Form: СТОЙНОСТИТЕ НА поле В източник [КЪДЕТО условие]. The field is a postfix chain, so
        /// the В after it is not read as membership.
        /// </summary>
        DistinctExpr ParseDistinct() {
            var keyword = Next(); // СТОЙНОСТИТЕ
            ExpectWord("НА");
            var field = ParsePostfix(ExprOptions.NoOt);
            MarkRowContext(field);
            ExpectWord("В");
            var source = ParseSource();
            Expr where = null;
            if (AcceptWord("КЪДЕТО")) {
                where = ParseCondition();
            }
            var result = new DistinctExpr { Field = field, Source = source, Where = where };
            result.SetSpan(keyword, Previous.End);
            return result;
        }

        /// <summary>
        /// Same code rules as ExpectRowCode: „РЕД 1,2“ refers to „1.2“, and a quoted code is taken
        /// as written.
        /// </summary>
        RowRefExpr ParseRowReference() {
            var keyword = Next(); // РЕД
            var token = Peek();
            string code;
            switch (token.Kind) {
                case TokenKind.Word:
                case TokenKind.Number:
                case TokenKind.Code:
                    Next();
                    code = token.Text.Replace(',', '.');
                    break;
                case TokenKind.Text:
                    code = ExpectConstantText("кодът на реда");
                    break;
                default:
                    throw Expected("кодът на реда (РЕД 17)");
            }
            return Spanned(new RowRefExpr { Code = code }, keyword);
        }

        // Отбелязва списъците, които се изчисляват за всеки ред на източника.
        static void MarkRowContext(Expr expr) {
            // Marks every list in the expression as evaluated per source row. It descends through
            // children but not into a nested ВЗЕМИ, СТОЙНОСТИТЕ or an aggregate not flagged
            // IsGroupAggregate, because their lists belong to their own source.
            if (expr == null) {
                return;
            }
            var list = expr as ListExpr;
            if (list != null) {
                list.InRowContext = true;
            }
            // Вложените заявки имат свой източник.
            if (expr is SelectExpr || expr is DistinctExpr) {
                return;
            }
            var aggregate = expr as AggregateExpr;
            if (aggregate != null && !aggregate.IsGroupAggregate) {
                return;
            }
            foreach (var child in expr.GetChildren()) {
                MarkRowContext(child);
            }
        }

        // Има ли в израза заявка (обобщение, ВЗЕМИ, СТОЙНОСТИТЕ, НЕТО или РЕД).
        static bool ContainsQuery(Expr expr) {
            // True when a non-group aggregate, ВЗЕМИ, СТОЙНОСТИТЕ, НЕТО or РЕД appears anywhere in
            // the tree; HeadStart uses it to keep earlier queries out of a new shortcut sum.
            if (expr == null) {
                return false;
            }
            var aggregate = expr as AggregateExpr;
            if ((aggregate != null && !aggregate.IsGroupAggregate)
                || expr is SelectExpr || expr is DistinctExpr || expr is NetExpr || expr is RowRefExpr) {
                return true;
            }
            foreach (var child in expr.GetChildren()) {
                if (ContainsQuery(child)) {
                    return true;
                }
            }
            return false;
        }

        // == Графични елементи ==

        Expr ParseLabel(string widget) {
            // A label is a text literal or a parenthesized expression, and the „(“ case goes
            // through ParsePrimary.
            var token = Peek();
            if (token.Kind == TokenKind.Text) {
                return ParseTextToken(Next());
            }
            if (token.Kind == TokenKind.LeftParen) {
                return ParsePrimary(ExprOptions.Default);
            }
            throw ErrorAt(token, "етикетът се пише в кавички: " + widget + " „Етикет“ …");
        }

        // Опциите на поле: ОТ a ДО b, СТЪПКА, ПЪРВОНАЧАЛНО и КЛЮЧ, в произволен ред.
        void ParseWidgetOptions(WidgetExpr widget, bool allowRange, bool allowInitial) {
            // Options may come in any order until a word that is not an option. ОТ a ДО b is
            // allowed once, while СТЪПКА, ПЪРВОНАЧАЛНО and КЛЮЧ may repeat and the last one wins.
            // Values use NoOt, so in „ПЛЪЗГАЧ „Брой“ ПЪРВОНАЧАЛНО 5 ОТ 1 ДО 50“ the 5 stands alone
            // and ОТ starts the range instead of a shortcut sum.
            while (true) {
                var token = Peek();
                if (allowRange && token.IsWord("ОТ")) {
                    if (widget.Minimum != null) {
                        throw ErrorAt(token, "ОТ е повече от веднъж");
                    }
                    Next();
                    widget.Minimum = ParseExpression(ExprOptions.NoOt);
                    ExpectWord("ДО");
                    widget.Maximum = ParseExpression(ExprOptions.NoOt);
                } else if (allowRange && token.IsWord("СТЪПКА")) {
                    Next();
                    widget.Step = ParseExpression(ExprOptions.NoOt);
                } else if (allowInitial && token.IsWord("ПЪРВОНАЧАЛНО")) {
                    Next();
                    widget.Initial = ParseExpression(ExprOptions.NoOt);
                } else if (token.IsWord("КЛЮЧ")) {
                    Next();
                    widget.Key = ParseExpression(ExprOptions.NoOt);
                } else {
                    break;
                }
            }
        }

        WidgetExpr ParseChoice() {
            var keyword = Next(); // ИЗБОР
            // ИЗБОР needs ОТ and the options expression right after the label; range and step are
            // not allowed.
            var result = new WidgetExpr { Kind = WidgetKind.Choice, Label = ParseLabel("ИЗБОР") };
            ExpectWord("ОТ");
            result.Options = ParseExpression(ExprOptions.NoOt);
            ParseWidgetOptions(result, false, true);
            return Spanned(result, keyword);
        }

        WidgetExpr ParseNumberField() {
            var keyword = Next(); // ЧИСЛОВО
            // Only the number field and the slider accept a range and a step.
            ExpectWord("ПОЛЕ");
            var result = new WidgetExpr { Kind = WidgetKind.NumberField, Label = ParseLabel("ЧИСЛОВО ПОЛЕ") };
            ParseWidgetOptions(result, true, true);
            return Spanned(result, keyword);
        }

        WidgetExpr ParseTextField() {
            var keyword = Next(); // ТЕКСТОВО
            ExpectWord("ПОЛЕ");
            var result = new WidgetExpr { Kind = WidgetKind.TextField, Label = ParseLabel("ТЕКСТОВО ПОЛЕ") };
            ParseWidgetOptions(result, false, true);
            return Spanned(result, keyword);
        }

        WidgetExpr ParseSlider() {
            var keyword = Next(); // ПЛЪЗГАЧ
            var result = new WidgetExpr { Kind = WidgetKind.Slider, Label = ParseLabel("ПЛЪЗГАЧ") };
            ParseWidgetOptions(result, true, true);
            // A slider must have a range; Maximum is always read together with Minimum, so
            // checking Minimum is enough.
            if (result.Minimum == null) {
                throw ErrorAt(keyword, "ПЛЪЗГАЧ иска ОТ a ДО b: ПЛЪЗГАЧ „Брой“ ОТ 1 ДО 50");
            }
            return Spanned(result, keyword);
        }

        WidgetExpr ParseCheckBox() {
            var keyword = Next(); // ОТМЕТКА
            var result = new WidgetExpr { Kind = WidgetKind.CheckBox, Label = ParseLabel("ОТМЕТКА") };
            ParseWidgetOptions(result, false, true);
            return Spanned(result, keyword);
        }

        WidgetExpr ParseButton() {
            var keyword = Next(); // БУТОН
            var result = new WidgetExpr { Kind = WidgetKind.Button, Label = ParseLabel("БУТОН") };
            // A button takes only КЛЮЧ.
            ParseWidgetOptions(result, false, false);
            return Spanned(result, keyword);
        }

        WidgetExpr ParseFileWidget(bool folder) {
            var keyword = Next(); // ФАЙЛ или ПАПКА
            var result = new WidgetExpr { Kind = folder ? WidgetKind.Folder : WidgetKind.File, Label = ParseLabel(keyword.Text) };
            // Alternates the common options with ТИП and НЯКОЛКО so they can be mixed in any
            // order. ТИП is allowed once and НЯКОЛКО may repeat; for ПАПКА both words are errors
            // rather than the end of the widget.
            while (true) {
                ParseWidgetOptions(result, false, true);
                var token = Peek();
                if (!folder && token.IsWord("ТИП")) {
                    if (result.FileTypes != null) {
                        throw ErrorAt(token, "ТИП е повече от веднъж");
                    }
                    Next();
                    result.FileTypes = ParseExpression(ExprOptions.NoOt);
                } else if (!folder && token.IsWord("НЯКОЛКО")) {
                    Next();
                    result.Multiple = true;
                } else {
                    if (folder && (token.IsWord("ТИП") || token.IsWord("НЯКОЛКО"))) {
                        throw ErrorAt(token, token.Text + " е за ФАЙЛ; ПАПКА избира една папка");
                    }
                    return Spanned(result, keyword);
                }
            }
        }

        /// <summary>
        /// Carries one ScriptDiagnostic up the stack to the nearest catch. The diagnostic enters
        /// the list only at those catch sites, and the speculative paths catch it to try another
        /// reading.
        /// </summary>
        sealed class ParseException : Exception {
            public ParseException(ScriptDiagnostic diagnostic) : base(diagnostic.Message) {
                Diagnostic = diagnostic;
            }
            public ScriptDiagnostic Diagnostic { get; private set; }
        }
    }
}
