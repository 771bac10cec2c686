/*
 * Builds the completion list for the script editor from the raw text and the caret position,
 * without running the script. Complete is the single entry point. It clamps its inputs and cuts
 * out the caret's line, then picks one outcome in a fixed order: nothing (inside a # comment or
 * after a digit), a quoted subject, a bracketed column, or a mix of keywords, tables, fields,
 * functions and names. That mix is chosen from the line's first word, the word before the caret
 * and the statement joined across continuation lines. Text-scanning helpers find line bounds,
 * continuation lines and the statement's table, and CollectNames runs Lexer over the whole script
 * to gather names defined above the caret. Replace positions are worked out within the line and
 * shifted into whole-text offsets before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    /// <summary>
    /// Предлага с какво може да се допълни скриптът на това място - ключова дума, таблица,
    /// поле, функция, колона или името на променлива. В коментар не се предлага нищо.
    /// </summary>
    public static class ScriptCompletion
    {
        /// <summary>
        /// Offered at the start of a line. Entries with several words, such as "ЗА ВСЕКИ", are
        /// inserted whole, and Describe falls back to their first word for the detail text.
        /// </summary>
        private static readonly string[] StatementWords =
        {
            // управление и команди
            "АКО", "ИНАЧЕ", "ИНАЧЕ АКО", "КРАЙ", "ЗА ВСЕКИ", "ЗА", "ДОКАТО", "ПРЕКЪСНИ",
            "ПРОДЪЛЖИ", "ИЗБЕРИ", "СЛУЧАЙ", "ФУНКЦИЯ", "ВЪРНИ", "ГЛОБАЛНА", "ОПИТАЙ",
            "ПРИ ГРЕШКА", "СПРИ", "ЛОГ", "ЗАГЛАВИЕ", "ПОДЗАГЛАВИЕ", "ПИШИ", "ПОКАЗАТЕЛ",
            "ТАБЛИЦА", "ГРАФИКА", "SVG", "ИНФО", "УСПЕХ", "ПРЕДУПРЕЖДЕНИЕ", "ГРЕШКА",
            "РАЗДЕЛИТЕЛ", "КОЛОНИ", "РАЗДЕЛ", "ТАБОВЕ", "ТАБ", "ПОКАЖИ",
            "ДОБАВИ РЕД В СМЕТКА", "ИЗНЕСИ", "ПРЕОБРАЗУВАЙ", "ПРЕМЕСТИ", "ПРОМЕНИ",
            "НАПРЕДЪК", "АКО БУТОН"
        };

        /// <summary>
        /// Offered only while every non-blank, non-comment line above the caret line starts with
        /// one of these words; IsHeaderArea uses the same list for that test.
        /// </summary>
        private static readonly string[] HeaderWords =
        {
            "СКРИПТ", "ВЕРСИЯ", "АВТОР", "ОПИСАНИЕ", "КАТЕГОРИЯ", "КЪДЕ", "ПРАВА", "ЛИМИТ"
        };

        /// <summary>
        /// Words that can appear inside an expression; the fallback branch of Complete adds them
        /// after any word that is not at the start of the line.
        /// </summary>
        private static readonly string[] ExpressionWords =
        {
            "ИЗБОР", "ЧИСЛОВО ПОЛЕ", "ТЕКСТОВО ПОЛЕ", "ПЛЪЗГАЧ", "ОТМЕТКА", "ФАЙЛ", "ПАПКА",
            "ВЗЕМИ", "СУМА", "БРОЙ", "СРЕДНО", "НАЙ-МАЛКО", "НАЙ-МНОГО", "СТОЙНОСТИТЕ НА",
            "НЕТО", "ИСТИНА", "ЛЪЖА", "НИЩО", "НЕ", "ПАМЕТ"
        };

        /// <summary>
        /// Added only when the word is not at the start of the line and the nearest non-space
        /// character before it is not '=', '(' or ';'.
        /// </summary>
        private static readonly string[] OperatorWords =
        {
            "И", "ИЛИ", "В", "СЪДЪРЖА", "ЗАПОЧВА С", "МЕЖДУ"
        };

        /// <summary>
        /// Added only when IsQuery finds a query marker in the joined statement.
        /// </summary>
        private static readonly string[] QueryWords =
        {
            "ОТ", "КЪДЕТО", "ГРУПИРАЙ ПО", "ПОДРЕДИ ПО", "ПЪРВИТЕ", "КАТО", "НАДОЛУ"
        };

        /// <summary>
        /// When the word before the caret is one of these, fields are added and the list opens
        /// automatically even with an empty prefix. The comparison is ordinal, so only exact
        /// matches count.
        /// </summary>
        private static readonly HashSet<string> FieldTriggers = new HashSet<string>(StringComparer.Ordinal)
        {
            "КЪДЕТО", "СУМА", "СРЕДНО", "НАЙ-МАЛКО", "НАЙ-МНОГО", "ВЗЕМИ", "ПО"
        };

        /// <summary>
        /// Any of these, found as a whole word anywhere in the joined statement, makes IsQuery
        /// true. ContainsWord checks word boundaries, so "СТОЙНОСТИТЕ" matches only as a separate
        /// word.
        /// </summary>
        private static readonly string[] QueryMarkers =
        {
            "ОТ", "КЪДЕТО", "ВЗЕМИ", "СУМА", "СРЕДНО", "НАЙ-МАЛКО", "НАЙ-МНОГО",
            "СТОЙНОСТИТЕ", "ГРУПИРАЙ", "ПОДРЕДИ"
        };

        /// <summary>
        /// A line whose first word is one of these counts as continuing the line above.
        /// StatementText uses this to glue lines backward and forward, so a condition started with
        /// И or ИЛИ can span several lines.
        /// </summary>
        private static readonly string[] ContinuationWords =
            { "ОТ", "КЪДЕТО", "ГРУПИРАЙ", "ПОДРЕДИ", "ПЪРВИТЕ", "И", "ИЛИ" };

        /// <summary>
        /// When explicitRequest is false and nothing has been typed yet, a result is returned only
        /// from branches that set automatic.
        /// </summary>
        public static CompletionResult Complete(string text, int caret,
            ScriptCompletionData data, bool explicitRequest)
        {
            // Null text becomes empty and the caret is clamped to [0, text.Length]: a caret of 50
            // on 10 characters becomes 10, and -3 becomes 0. A null data is replaced, so data is
            // never null below.
            text = text ?? string.Empty;
            caret = Math.Max(0, Math.Min(caret, text.Length));
            data = data ?? new ScriptCompletionData();

            // LineEnd excludes a trailing '\r'. column is the caret's offset within the line, and
            // lineBefore holds only the text up to the caret, so text after the caret never
            // affects the checks that use it.
            int lineStart = LineStart(text, caret);
            int lineEnd = LineEnd(text, caret);
            string line = text.Substring(lineStart, lineEnd - lineStart);
            int column = caret - lineStart;
            string lineBefore = line.Substring(0, column);

            // The comment check runs first; InComment itself ignores a '#' that sits inside an
            // open string.
            if (InComment(lineBefore))
            {
                return Empty(caret);
            }

            // отворен низ в реда - предмет (маркировка) след ОТ, И, НЕТО или ПРЕДМЕТ =;
            // отворена [ - колона на таблицата от израза
            int literalStart;
            char openQuote;
            // Any other open string gives an empty result rather than falling through to keyword
            // completion.
            if (QueryCompletion.TryFindOpenLiteral(lineBefore, column,
                out literalStart, out openQuote))
            {
                if (data.Subjects.Count == 0 || !IsSubjectPlace(lineBefore, literalStart))
                {
                    return Empty(caret);
                }
                // The context holds only subjects. QueryCompletion works on the single line, so
                // its replace start is shifted by lineStart into a whole-text offset.
                CompletionContext subjectContext = new CompletionContext();
                subjectContext.Subjects.AddRange(data.Subjects);
                return Shift(QueryCompletion.CompleteSubject(line, column, literalStart,
                    openQuote, subjectContext), lineStart);
            }

            // The joined statement lets a table named on a continuation line above, for example
            // after ОТ, decide the fields and columns offered on this line.
            string statement = StatementText(text, lineStart, lineEnd);
            string statementTable = StatementTable(statement);
            // With a null statementTable, ColumnsFor returns the columns of every table, so an
            // open bracket still gets suggestions.
            int openBracket = QueryCompletion.FindOpenBracket(lineBefore, column);
            if (openBracket >= 0)
            {
                CompletionContext columnContext = new CompletionContext();
                columnContext.Columns.AddRange(ColumnsFor(statementTable, data));
                return Shift(QueryCompletion.CompleteColumn(line, column, openBracket,
                    columnContext), lineStart);
            }

            // wordStart..replaceEnd spans the whole word around the caret, so accepting an item
            // also replaces the part after the caret; prefix holds only the part before it.
            int wordStart = QueryCompletion.WordStart(line, column);
            int replaceEnd = QueryCompletion.WordEnd(line, column);
            string prefix = line.Substring(wordStart, column - wordStart);
            // Nothing is offered while a number is being typed.
            if (prefix.Length > 0 && char.IsDigit(prefix[0]))
            {
                return Empty(caret);
            }

            // before is '\0' when only whitespace precedes the word. firstWord allows hyphens.
            // atStart is true when only whitespace precedes the word being typed. Names are
            // collected again from the whole text on every call.
            string previous = QueryCompletion.PreviousWord(line, wordStart);
            char before = PreviousChar(line, wordStart);
            string firstWord = FirstWord(line.TrimStart());
            bool atStart = line.Substring(0, wordStart).Trim().Length == 0;
            bool query = IsQuery(statement);
            List<ScriptName> names = CollectNames(text, caret);

            List<CompletionItem> items = new List<CompletionItem>();
            bool automatic = false;
            // The КЪДЕ and ПРАВА header lines take precedence over every other branch, but only
            // once the caret is past their first word.
            if (firstWord == "КЪДЕ" && !atStart)
            {
                AddWords(items, Keywords.Places, CompletionKind.Keyword);
                automatic = true;
            }
            else if (firstWord == "ПРАВА" && !atStart)
            {
                items.Add(Keyword("ЧЕТЕНЕ", "само четене (по подразбиране)"));
                items.Add(Keyword("ЗАПИС В СМЕТКА",
                    "ДОБАВИ РЕД и ПРОМЕНИ в сметката - потребителят го разрешава при първото пускане"));
                items.Add(Keyword("ЗАПИС В ГРАФИК",
                    "ПРЕМЕСТИ задачи в графика - потребителят го разрешава при първото пускане"));
                items.Add(Keyword("ФАЙЛОВЕ",
                    "четене и преобразуване на файлове - потребителят го разрешава при първото пускане"));
                automatic = true;
            }
            else if (atStart)
            {
                // Header words disappear as soon as any line above starts with a non-header word,
                // for example an АКО line.
                if (IsHeaderArea(text, lineStart))
                {
                    AddWords(items, HeaderWords, CompletionKind.Keyword);
                }
                AddWords(items, StatementWords, CompletionKind.Keyword);
                // Passing false leaves script functions out at the start of a line, while
                // variables are still offered.
                AddNames(items, names, false);
            }
            else if (!TryFollowUp(previous, firstWord, statement, items, out automatic))
            {
                // After ОТ, except in a ЗА line or in an ИЗБОР, ПЛЪЗГАЧ or ЧИСЛОВО ПОЛЕ statement,
                // tables, quoted subjects and script names are offered and the list opens by
                // itself.
                if (previous == "ОТ" && firstWord != "ЗА" && !IsFieldStatement(lineBefore))
                {
                    AddTables(items);
                    AddQuotedSubjects(items, data);
                    AddNames(items, names, true);
                    automatic = true;
                }
                else if (previous == "В" && (firstWord == "ЗА" || lineBefore.Contains("СТОЙНОСТИТЕ НА")))
                {
                    AddTables(items);
                    AddNames(items, names, true);
                    if (firstWord == "ЗА")
                    {
                        items.Add(Keyword("ВЗЕМИ"));
                    }
                    automatic = true;
                }
                else
                {
                    // Fields are added when the statement is a query, right after '=', or after a
                    // field-trigger word; with no table found, AddFields uses all fields.
                    if (query || before == '=' || (previous != null && FieldTriggers.Contains(previous)))
                    {
                        AddFields(items, statementTable, data);
                    }
                    AddWords(items, ExpressionWords, CompletionKind.Keyword);
                    // БУТОН is offered only in lines that begin with АКО or ДОКАТО.
                    if (firstWord == "АКО" || firstWord == "ДОКАТО")
                    {
                        items.Add(Keyword("БУТОН"));
                    }
                    AddFunctions(items);
                    AddNames(items, names, true);
                    if (!atStart && before != '=' && before != '(' && before != ';')
                    {
                        AddWords(items, OperatorWords, CompletionKind.Keyword);
                    }
                    if (query)
                    {
                        AddWords(items, QueryWords, CompletionKind.Keyword);
                    }
                    // Opens automatically after a field trigger, or after ';' in a statement
                    // containing ВЗЕМИ. That test is a plain substring match, not a whole-word
                    // one.
                    automatic = (previous != null && FieldTriggers.Contains(previous))
                                || (before == ';' && statement.Contains("ВЗЕМИ"));
                }
            }

            // With no prefix, no explicit request and no automatic branch, nothing is shown; for
            // example, a space typed after "АКО" opens no list.
            if (prefix.Length == 0 && !explicitRequest && !automatic)
            {
                return Empty(caret);
            }
            // The replace start is turned from a line offset into a text offset, and the replaced
            // length covers the whole word around the caret.
            return QueryCompletion.Result(lineStart + wordStart, replaceEnd - wordStart,
                prefix, items, true);
        }

        /// <summary>
        /// Думата, която следва вече написаната: ПОЛЕ след ЧИСЛОВО, ПО след ПОДРЕДИ,
        /// ГРЕШКА след ПРИ, ВСЕКИ след ЗА и др.
        /// </summary>
        private static bool TryFollowUp(string previous, string firstWord, string statement,
            List<CompletionItem> items, out bool automatic)
        {
            // Set to true up front and cleared only when no case returns, so every matched
            // follow-up opens the list automatically.
            automatic = true;
            switch (previous)
            {
                case "ГРАФИКА":
                    items.Add(Keyword("СТЪЛБОВЕ", "стълбове по колоната на оста"));
                    items.Add(Keyword("ЛИНИЯ", "линия по колоната на оста"));
                    items.Add(Keyword("КРЪГ", "кръгова диаграма с легенда"));
                    return true;
                case "ЧИСЛОВО":
                case "ТЕКСТОВО":
                    items.Add(Keyword("ПОЛЕ"));
                    return true;
                case "СТОЙНОСТИТЕ":
                    items.Add(Keyword("НА"));
                    return true;
                case "ПОДРЕДИ":
                case "ГРУПИРАЙ":
                    items.Add(Keyword("ПО"));
                    return true;
                case "ЗАПОЧВА":
                    items.Add(Keyword("С"));
                    return true;
                case "ИНАЧЕ":
                    items.Add(Keyword("АКО", "още едно условие"));
                    return true;
                case "ПРИ":
                    items.Add(Keyword("ГРЕШКА", "името след нея получава текста на грешката"));
                    return true;
                // ДОБАВИ, ЗА and В lead to a follow-up only when the line begins with the matching
                // word. Otherwise break reaches the reset, and the general branches in Complete
                // handle the word, such as В in a ЗА line going on to tables.
                case "ДОБАВИ":
                    if (firstWord == "ДОБАВИ")
                    {
                        items.Add(Keyword("РЕД В СМЕТКА"));
                        return true;
                    }
                    break;
                case "ЗА":
                    if (firstWord == "ЗА")
                    {
                        items.Add(Keyword("ВСЕКИ",
                            "цикъл по елементите на списък или по редовете на таблица"));
                        return true;
                    }
                    break;
                // ИЗНЕСИ … В leads to EXCEL and ДОБАВИ … В leads to СМЕТКА; any other В falls
                // through.
                case "В":
                    if (firstWord == "ИЗНЕСИ")
                    {
                        items.Add(Keyword("EXCEL"));
                        return true;
                    }
                    if (firstWord == "ДОБАВИ")
                    {
                        items.Add(Keyword("СМЕТКА"));
                        return true;
                    }
                    break;
            }
            automatic = false;
            return false;
        }

        /// <summary>
        /// Label and inserted text are the same word; the detail comes from Describe, which is
        /// called again for each word on each request.
        /// </summary>
        private static void AddWords(List<CompletionItem> items, IEnumerable<string> words,
            CompletionKind kind)
        {
            foreach (string word in words)
            {
                items.Add(new CompletionItem(kind, word, word, Describe(word)));
            }
        }

        /// <summary>
        /// Uses the reference entry as the detail; the two-argument overload takes a custom
        /// explanation instead.
        /// </summary>
        private static CompletionItem Keyword(string word)
        {
            return Keyword(word, Describe(word));
        }

        private static CompletionItem Keyword(string word, string detail)
        {
            string insert = word;
            return new CompletionItem(CompletionKind.Keyword, word, insert, detail);
        }

        /// <summary>Кратко описание на думата според справката - за детайл в списъка.</summary>
        public static string Describe(string word)
        {
            // Looks up the whole word first, then only its first space-separated word, so "ПРИ
            // ГРЕШКА" can fall back to the entry for ПРИ.
            ReferenceEntry entry = LanguageReference.ForWord(word);
            if (entry == null)
            {
                entry = LanguageReference.ForWord(word.Split(new[] { ' ' })[0]);
            }
            if (entry == null)
            {
                return string.Empty;
            }
            // Only the first line of the syntax is used. When it differs from the word, the detail
            // becomes "<syntax> - <summary>"; otherwise only the summary is used.
            string syntax = entry.Syntax.Split(new[] { '\n' })[0].Trim();
            if (syntax.Length > 0 && syntax != word)
            {
                return syntax + " - " + entry.Summary;
            }
            return entry.Summary;
        }

        private static void AddTables(List<CompletionItem> items)
        {
            // Every catalog table is added in catalog order; no prefix filtering happens here.
            foreach (TableInfo table in TableCatalog.All)
            {
                items.Add(new CompletionItem(CompletionKind.Table, table.Name, table.Name,
                    table.Description));
            }
        }

        private static void AddQuotedSubjects(List<CompletionItem> items, ScriptCompletionData data)
        {
            // Subjects are sorted case-insensitively under the current culture and wrapped in „“
            // quotes in both label and inserted text. The count picks the singular for 1; for
            // example, 3 gives "3 маркировки".
            foreach (KeyValuePair<string, int> pair in data.Subjects.OrderBy(x => x.Key,
                StringComparer.CurrentCultureIgnoreCase))
            {
                items.Add(new CompletionItem(CompletionKind.Subject, "„" + pair.Key + "“",
                    "„" + pair.Key + "“",
                    pair.Value == 1 ? "1 маркировка" : pair.Value + " маркировки"));
            }
        }

        private static void AddFields(List<CompletionItem> items, string table,
            ScriptCompletionData data)
        {
            // Uses the fields of the statement table for data.Place. It falls back to all fields
            // when no table is known or the table yields none, then appends that table's extra
            // columns in brackets.
            IList<FieldInfo> fields = table != null
                ? TableCatalog.FieldsOf(table, data.Place)
                : TableCatalog.AllFields();
            if (fields.Count == 0)
            {
                fields = TableCatalog.AllFields();
            }
            foreach (FieldInfo field in fields)
            {
                items.Add(new CompletionItem(CompletionKind.Field, field.Name, field.Name,
                    field.KindName + " · " + field.Description));
            }
            foreach (string column in ColumnsFor(table, data))
            {
                items.Add(new CompletionItem(CompletionKind.Column, "[" + column + "]",
                    "[" + column + "]", "допълнителна колона"));
            }
        }

        private static void AddFunctions(List<CompletionItem> items)
        {
            // Functions are sorted ordinally. Only the name and '(' are inserted, so the arguments
            // are left for the user, while the label shows "(…)".
            foreach (FunctionInfo function in FunctionCatalog.All.OrderBy(x => x.Name, StringComparer.Ordinal))
            {
                items.Add(new CompletionItem(CompletionKind.Function, function.Name + "(…)",
                    function.Name + "(", function.Signature + " - " + function.Description));
            }
        }

        private static void AddNames(List<CompletionItem> items, List<ScriptName> names, bool withFunctions)
        {
            // Script functions get the same "(" insertion as built-in ones, and their detail lists
            // the parameters that CollectNames joined with "; ".
            foreach (ScriptName name in names)
            {
                if (name.IsFunction)
                {
                    if (withFunctions)
                    {
                        items.Add(new CompletionItem(CompletionKind.Variable, name.Name + "(…)",
                            name.Name + "(", "функция: " + name.Name + "(" + name.Detail + ")"));
                    }
                    continue;
                }
                items.Add(new CompletionItem(CompletionKind.Variable, name.Name, name.Name,
                    name.Detail));
            }
        }

        private static IEnumerable<string> ColumnsFor(string table, ScriptCompletionData data)
        {
            // With no table, columns of all tables are merged, and duplicates that differ only in
            // case are dropped.
            if (table == null)
            {
                return data.Columns.Values.SelectMany(x => x).Distinct(StringComparer.CurrentCultureIgnoreCase);
            }
            // ИЗБРАНО maps to the main table of data.Place and stays ИЗБРАНО when none is
            // returned; an unknown key yields an empty array.
            string key = table == "ИЗБРАНО" ? TableCatalog.MainTableOf(data.Place) ?? table : table;
            IList<string> columns;
            return data.Columns.TryGetValue(key, out columns) ? columns : new string[0];
        }

        private static CompletionResult Empty(int caret)
        {
            // A zero-length replacement at the caret with no items.
            return new CompletionResult(caret, 0, string.Empty, new List<CompletionItem>());
        }

        private static CompletionResult Shift(CompletionResult result, int offset)
        {
            // Only ReplaceStart moves; length, prefix and items are carried over unchanged.
            return new CompletionResult(result.ReplaceStart + offset, result.ReplaceLength,
                result.Prefix, result.Items);
        }

        private static int LineStart(string text, int caret)
        {
            // Searches backward from caret - 1, so a caret right after '\n' begins a new line.
            // When there is no '\n', LastIndexOf gives -1 and the start is 0.
            return caret > 0 ? text.LastIndexOf('\n', caret - 1) + 1 : 0;
        }

        private static int LineEnd(string text, int caret)
        {
            // Finds the first '\n' at or after the caret.
            int end = text.IndexOf('\n', caret);
            if (end < 0)
            {
                return text.Length;
            }
            // Drops a preceding '\r' for CRLF text; with "a\r\nb" and caret 0, end is 2 and
            // text[1] is '\r', so 1 is returned.
            return end > 0 && text[end - 1] == '\r' ? end - 1 : end;
        }

        /// <summary>
        /// Each '#' is tested in turn against the text before it. For x = "a#b" # c, the first '#'
        /// is inside an open string and is skipped, and the second starts a comment.
        /// </summary>
        private static bool InComment(string before)
        {
            int from = 0;
            while (true)
            {
                int hash = before.IndexOf('#', from);
                if (hash < 0)
                {
                    return false;
                }
                int literal;
                char quote;
                if (!QueryCompletion.TryFindOpenLiteral(before.Substring(0, hash), hash, out literal, out quote))
                {
                    return true;
                }
                from = hash + 1;
            }
        }

        private static bool IsSubjectPlace(string before, int literalStart)
        {
            // tail is the line before the opening quote. It must end with "ПРЕДМЕТ =" (with
            // optional spaces), or its last word must be ОТ, И or НЕТО.
            string tail = before.Substring(0, literalStart).TrimEnd();
            if (tail.EndsWith("=", StringComparison.Ordinal))
            {
                string left = tail.Substring(0, tail.Length - 1).TrimEnd();
                return left.EndsWith("ПРЕДМЕТ", StringComparison.Ordinal);
            }
            string word = LastWord(tail);
            return word == "ОТ" || word == "И" || word == "НЕТО";
        }

        /// <summary>
        /// Returns the run of word characters at the end of the text; this is empty when the text
        /// ends with a space or a symbol.
        /// </summary>
        private static string LastWord(string text)
        {
            int end = text.Length;
            int i = end;
            while (i > 0 && QueryCompletion.IsWordChar(text[i - 1]))
            {
                i--;
            }
            return text.Substring(i, end - i);
        }

        /// <summary>
        /// Returns the nearest non-whitespace character before the word, or '\0' when there is
        /// none.
        /// </summary>
        private static char PreviousChar(string line, int wordStart)
        {
            for (int i = wordStart - 1; i >= 0; i--)
            {
                if (!char.IsWhiteSpace(line[i]))
                {
                    return line[i];
                }
            }
            return '\0';
        }

        /// <summary>
        /// Reads word characters and hyphens from the start; the result is empty when the text
        /// starts with a quote, a bracket or another symbol.
        /// </summary>
        private static string FirstWord(string trimmed)
        {
            int i = 0;
            while (i < trimmed.Length && (QueryCompletion.IsWordChar(trimmed[i]) || trimmed[i] == '-'))
            {
                i++;
            }
            return trimmed.Substring(0, i);
        }

        /// <summary>
        /// Substring checks anywhere before the caret, so these words decide the case wherever they
        /// appear in the line.
        /// </summary>
        private static bool IsFieldStatement(string before)
        {
            return before.Contains("ИЗБОР") || before.Contains("ПЛЪЗГАЧ")
                   || before.Contains("ЧИСЛОВО ПОЛЕ");
        }

        /// <summary>
        /// Also true for the first line, since the empty text above splits into one blank line;
        /// Trim removes a '\r' left by Split.
        /// </summary>
        private static bool IsHeaderArea(string text, int lineStart)
        {
            string above = text.Substring(0, lineStart);
            string[] lines = above.Split('\n');
            foreach (string line in lines)
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (!HeaderWords.Contains(FirstWord(trimmed)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the caret line and any neighbours that form one statement with it. A line that
        /// starts with a continuation word pulls in the line above, and that line pulls in its own
        /// predecessor only if it also starts with one. Following lines are added while each one
        /// starts with a continuation word, and everything is joined with spaces.
        /// </summary>
        private static string StatementText(string text, int lineStart, int lineEnd)
        {
            List<string> lines = new List<string>();
            string line = text.Substring(lineStart, lineEnd - lineStart);
            string current = line;
            int start = lineStart;
            while (start > 0 && IsContinuation(current))
            {
                int prevEnd = start - 1;
                // prevEnd is the '\n' just before start, and the previous line begins after the
                // '\n' before that, or at 0; its '\r' is trimmed.
                int prevStart = prevEnd > 0 ? text.LastIndexOf('\n', prevEnd - 1) + 1 : 0;
                current = text.Substring(prevStart, prevEnd - prevStart).TrimEnd('\r');
                lines.Insert(0, current);
                start = prevStart;
            }
            lines.Add(line);
            int end = lineEnd;
            while (end < text.Length)
            {
                // end may point at a '\r' excluded by LineEnd, but the search for '\n' still finds
                // the line break.
                int nextStart = text.IndexOf('\n', end);
                if (nextStart < 0)
                {
                    break;
                }
                nextStart++;
                int nextEnd = text.IndexOf('\n', nextStart);
                if (nextEnd < 0)
                {
                    nextEnd = text.Length;
                }
                string next = text.Substring(nextStart, nextEnd - nextStart).TrimEnd('\r');
                if (!IsContinuation(next))
                {
                    break;
                }
                lines.Add(next);
                end = nextEnd;
            }
            return string.Join(" ", lines);
        }

        private static bool IsContinuation(string line)
        {
            return ContinuationWords.Contains(FirstWord(line.TrimStart()));
        }

        private static bool IsQuery(string statement)
        {
            // True when any query marker appears as a whole word anywhere in the joined statement.
            return QueryMarkers.Any(x => ContainsWord(statement, x));
        }

        private static bool ContainsWord(string text, string word)
        {
            // Accepts a match only when neither neighbour is a word character; for example, ОТ
            // inside a longer word is skipped and the search continues one character further on.
            int index = text.IndexOf(word, StringComparison.Ordinal);
            while (index >= 0)
            {
                bool leftOk = index == 0 || !QueryCompletion.IsWordChar(text[index - 1]);
                bool rightOk = index + word.Length >= text.Length
                               || !QueryCompletion.IsWordChar(text[index + word.Length]);
                if (leftOk && rightOk)
                {
                    return true;
                }
                index = text.IndexOf(word, index + 1, StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// Checks every whole-word ОТ, then every В, that is followed by whitespace. A known table
        /// after one of them becomes the result, and a quote after ОТ means МАРКИРОВКИ. The last
        /// hit wins, so a table after any В overrides one after ОТ. The result is null when nothing
        /// matches.
        /// </summary>
        private static string StatementTable(string statement)
        {
            string last = null;
            foreach (string marker in new[] { "ОТ", "В" })
            {
                int index = statement.IndexOf(marker, StringComparison.Ordinal);
                while (index >= 0)
                {
                    bool leftOk = index == 0 || !QueryCompletion.IsWordChar(statement[index - 1]);
                    bool spaced = index + marker.Length < statement.Length
                                  && char.IsWhiteSpace(statement[index + marker.Length]);
                    if (leftOk && spaced)
                    {
                        string rest = statement.Substring(index + marker.Length).TrimStart();
                        string table = FirstWord(rest);
                        if (Keywords.Tables.Contains(table))
                        {
                            last = table;
                        }
                        else if (marker == "ОТ" && rest.Length > 0)
                        {
                            char quote = rest[0];
                            if (quote == '„' || quote == '“' || quote == '"')
                            {
                                last = "МАРКИРОВКИ";
                            }
                        }
                    }
                    index = statement.IndexOf(marker, index + marker.Length, StringComparison.Ordinal);
                }
            }
            return last;
        }

        /// <summary>
        /// Име от скрипта - променлива, брояч на цикъл, параметър или функция. Събират се
        /// от лексемите по редове, без скриптът да се изпълнява: име = (или +=, -=), ЗА име,
        /// ЗА ВСЕКИ име, ПРИ ГРЕШКА име, имената след ГЛОБАЛНА, ФУНКЦИЯ име и параметрите
        /// на функцията, в която е курсорът.
        /// </summary>
        private sealed class ScriptName
        {
            public string Name;
            /// <summary>
            /// For functions this holds the parameter list; for other names it gives the kind of
            /// definition and its line.
            /// </summary>
            public string Detail;
            public bool IsFunction;
        }

        /// <summary>
        /// Tokenizes the whole text on each call and discards the lexer diagnostics. Definitions
        /// count only on lines strictly before the caret line, while function declarations count
        /// anywhere. The first definition of a name wins. Functions are keyed with "ф:", so a
        /// function and a variable with the same name both appear.
        /// </summary>
        private static List<ScriptName> CollectNames(string text, int caret)
        {
            List<ScriptName> names = new List<ScriptName>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            SourceText source = new SourceText(text);
            List<ScriptDiagnostic> ignored = new List<ScriptDiagnostic>();
            List<Token> tokens = Lexer.Tokenize(source, ignored);
            int caretLine;
            int caretColumn;
            source.GetPosition(caret, out caretLine, out caretColumn);

            List<List<Token>> lines = SplitLines(tokens);
            List<Token> function = null;
            int functionLine = 0;
            foreach (List<Token> line in lines)
            {
                if (line.Count == 0)
                {
                    continue;
                }
                Token first = line[0];
                int lineNo = first.Line;
                if (first.IsWord("ФУНКЦИЯ") && line.Count > 1 && line[1].IsName)
                {
                    List<string> parameters = Parameters(line);
                    if (seen.Add("ф:" + line[1].Text))
                    {
                        names.Add(new ScriptName
                        {
                            Name = line[1].Text, Detail = string.Join("; ", parameters), IsFunction = true
                        });
                    }
                    // The last declaration at or above the caret line is the enclosing function
                    // whose parameters are offered.
                    if (lineNo <= caretLine)
                    {
                        function = line;
                        functionLine = lineNo;
                    }
                    continue;
                }
                // Only a КРАЙ in column 1 above the caret closes the function, so an indented КРАЙ
                // of an inner block does not.
                if (first.IsWord("КРАЙ") && first.Column == 1 && lineNo < caretLine)
                {
                    function = null;
                }
                if (lineNo >= caretLine)
                {
                    continue;
                }
                // An assignment is recognised only when the name is the first token and is
                // directly followed by =, += or -=.
                if (first.IsName && line.Count > 1 && (line[1].Kind == TokenKind.Equal
                    || line[1].Kind == TokenKind.PlusAssign || line[1].Kind == TokenKind.MinusAssign))
                {
                    Add(names, seen, first.Text, "променлива · ред " + lineNo);
                }
                else if (first.IsWord("ЗА") && line.Count > 1 && line[1].IsName)
                {
                    Add(names, seen, line[1].Text, "брояч на цикъла · ред " + lineNo);
                }
                else if (first.IsWord("ЗА") && line.Count > 2 && line[1].IsWord("ВСЕКИ") && line[2].IsName)
                {
                    Add(names, seen, line[2].Text, "елемент на цикъла · ред " + lineNo);
                }
                else if (first.IsWord("ПРИ") && line.Count > 2 && line[1].IsWord("ГРЕШКА") && line[2].IsName)
                {
                    Add(names, seen, line[2].Text, "текстът на грешката · ред " + lineNo);
                }
                else if (first.IsWord("ГЛОБАЛНА"))
                {
                    foreach (Token token in line.Skip(1).Where(x => x.IsName))
                    {
                        Add(names, seen, token.Text, "глобална променлива · ред " + lineNo);
                    }
                }
            }
            // Parameters come last, and only the name part is kept, since the text before the
            // first space drops " = …".
            if (function != null)
            {
                foreach (string parameter in Parameters(function))
                {
                    Add(names, seen, parameter.Split(' ')[0], "параметър на функцията · ред " + functionLine);
                }
            }
            return names;
        }

        private static void Add(List<ScriptName> names, HashSet<string> seen, string name, string detail)
        {
            // Later definitions of a name already seen are ignored, so the detail keeps the line
            // of the first one.
            if (seen.Add(name))
            {
                names.Add(new ScriptName { Name = name, Detail = detail });
            }
        }

        /// <summary>Параметрите между скобите на декларацията: име с незадължителна стойност.</summary>
        private static List<string> Parameters(List<Token> line)
        {
            List<string> result = new List<string>();
            int depth = 0;
            // Starts after ФУНКЦИЯ and the name, and stops at the parenthesis that closes the
            // outer list. At depth 1, only a name right after '(' or ';' counts as a parameter, so
            // names inside default values are skipped; a following '=' adds " = …".
            for (int i = 2; i < line.Count; i++)
            {
                Token token = line[i];
                if (token.Kind == TokenKind.LeftParen)
                {
                    depth++;
                    continue;
                }
                if (token.Kind == TokenKind.RightParen && --depth <= 0)
                {
                    break;
                }
                if (depth == 1 && token.IsName && (i == 0
                    || line[i - 1].Kind == TokenKind.LeftParen || line[i - 1].Kind == TokenKind.Semicolon))
                {
                    result.Add(i + 1 < line.Count && line[i + 1].Kind == TokenKind.Equal
                        ? token.Text + " = …" : token.Text);
                }
            }
            return result;
        }

        private static List<List<Token>> SplitLines(List<Token> tokens)
        {
            List<List<Token>> lines = new List<List<Token>>();
            List<Token> current = new List<Token>();
            foreach (Token token in tokens)
            {
                // NewLine and EndOfFile each close a line, even an empty one, and comment tokens
                // are dropped.
                if (token.Kind == TokenKind.NewLine || token.Kind == TokenKind.EndOfFile)
                {
                    lines.Add(current);
                    current = new List<Token>();
                    continue;
                }
                if (token.Kind != TokenKind.Comment)
                {
                    current.Add(token);
                }
            }
            // Tokens left after the last terminator still form a final line.
            if (current.Count > 0)
            {
                lines.Add(current);
            }
            return lines;
        }
    }
}
