/*
 * Decides what to offer at the cursor. Complete first checks whether the caret is inside an open
 * quote or unclosed brackets, then whether it directly follows РЕД, ОТ or ПО, and hands off or
 * narrows the list accordingly. In every other case it gathers fields, keywords, tables, functions
 * and, with nothing typed, quoted subjects. Every path ends in Result with the span of the word at
 * the caret.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    public static partial class QueryCompletion
    {
        // The suggestions for the word at the cursor.
        public static CompletionResult Complete(string text, int caret, CompletionContext context, bool explicitRequest)
        {
            // Null text and context are replaced and the caret is clamped into the text, so the
            // helpers below can index freely.
            text = text ?? string.Empty;
            caret = Math.Max(0, Math.Min(caret, text.Length));
            context = context ?? new CompletionContext();

            int literalStart; char opener;
            // The quote test runs first: inside an open quote only subjects are offered, whatever
            // brackets or words surround the caret.
            if (TryFindOpenLiteral(text, caret, out literalStart, out opener))
                return CompleteSubject(text, caret, literalStart, opener, context);

            int bracket = FindOpenBracket(text, caret);
            if (bracket >= 0)
                return CompleteColumn(text, caret, bracket, context);

            int wordStart = WordStart(text, caret);
            int wordEnd = WordEnd(text, caret);
            // The prefix is only the part before the caret, but the replacement spans the whole
            // word, so completing in the middle of ПЛОЩ replaces all of it.
            string prefix = text.Substring(wordStart, caret - wordStart);
            // The cases below apply even with nothing typed and without an explicit request, and
            // the word must match exactly, so a lower-case ред does not trigger them.
            string previous = PreviousWord(text, wordStart);

            List<CompletionItem> items = new List<CompletionItem>();

            // After РЕД, ОТ and ПО only what fits there.
            switch (previous)
            {
                case "РЕД":
                    AddRowCodes(items, context);
                    return Result(wordStart, wordEnd - wordStart, prefix, items, true);
                case "ОТ":
                    AddTables(items, context);
                    AddQuotedSubjects(items, context);
                    return Result(wordStart, wordEnd - wordStart, prefix, items, true);
                case "ПО":
                    // ВП is a keyword on its own
                    items.Add(new CompletionItem(CompletionKind.Keyword, "ВП", "ВП", "количество „по време на изпълнението“ - ПО ВП"));
                    AddColumns(items, context, true);
                    AddFields(items, context);
                    return Result(wordStart, wordEnd - wordStart, prefix, items, true);
            }

            // With nothing typed, only an explicit request fills the list.
            if (prefix.Length == 0 && !explicitRequest)
                return Result(wordStart, 0, prefix, items, false);

            // Digits are a number - nothing else can stand inside it.
            if (prefix.Length > 0 && char.IsDigit(prefix[0]))
                return Result(wordStart, 0, prefix, new List<CompletionItem>(), false);

            AddFields(items, context);
            foreach (KeyValuePair<string, string> keyword in context.Keywords)
                items.Add(new CompletionItem(CompletionKind.Keyword, keyword.Key, keyword.Key, keyword.Value));
            AddTables(items, context);
            // A function is skipped when an item already carries its bare name; function labels
            // end in (…), so this only catches a field, keyword or table of the same name.
            if (context.IncludeFunctions)
                foreach (FunctionInfo function in FunctionCatalog.All)
                    if (!items.Any(x => x.Label == function.Name))
                        items.Add(new CompletionItem(CompletionKind.Function, function.Name + "(…)", function.Name + "(", function.Signature + " - " + function.Description));

            // With nothing typed yet, the quoted subjects are offered too.
            if (prefix.Length == 0)
                AddQuotedSubjects(items, context);

            return Result(wordStart, wordEnd - wordStart, prefix, items, true);
        }
        /// <summary>
        /// Scans from the start of the text to the caret, opening on any quote character and
        /// closing according to Closes, without stopping at line ends. A # met outside a quote ends
        /// the scan with no open quote, so no quote after it counts.
        /// </summary>
        internal static bool TryFindOpenLiteral(string text, int caret, out int literalStart, out char opener)
        {
            literalStart = -1; opener = '\0';
            for (int i = 0; i < caret; i++)
            {
                char c = text[i];
                if (literalStart < 0)
                {
                    if (c == '#') return false;
                    if (IsOpener(c)) { literalStart = i; opener = c; }
                    continue;
                }
                if (Closes(opener, c)) { literalStart = -1; opener = '\0'; }
            }

            return literalStart >= 0;
        }
    }
}
