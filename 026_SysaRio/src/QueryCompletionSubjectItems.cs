/*
 * Builds the candidate items for each completion case from the context's lists. SubjectItems pairs
 * each subject pattern and each subject with a marking count for its description. The Add helpers
 * append fields, tables, columns, row codes and quoted subjects to a shared list, which Complete
 * then passes to Result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SysaRio
{
    public static partial class QueryCompletion
    {
        // The subjects to offer: the patterns first, each with how many markings it covers, then the subjects themselves.
        private static List<KeyValuePair<string, string>> SubjectItems(CompletionContext context)
        {
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, int>> subjects = context.Subjects.Where(x => !string.IsNullOrWhiteSpace(x.Key)).ToList();

            foreach (string pattern in SubjectPatterns(subjects.Select(_ => _.Key)))
            {
                // A pattern's count is the sum of the counts of the subjects for which
                // ValueOps.AreEqual returns true against it.
                int count = subjects.Where(x => ValueOps.AreEqual(x.Key.Trim(), pattern, true)).Sum(x => x.Value);
                items.Add(new KeyValuePair<string, string>(pattern, "шаблон · " + Markups(count)));
            }

            // The subjects follow the patterns, sorted in the current culture and ignoring case;
            // only exactly 1 takes the singular in Markups.
            foreach (KeyValuePair<string, int> subject in subjects.OrderBy(x => x.Key, StringComparer.CurrentCultureIgnoreCase))
                items.Add(new KeyValuePair<string, string>(subject.Key.Trim(), Markups(subject.Value)));

            return items;
        }

        // How many markings, in words.
        private static string Markups(int count)
        { return count == 1 ? "1 маркировка" : count.ToString(CultureInfo.InvariantCulture) + " маркировки"; }

        private static void AddFields(List<CompletionItem> items, CompletionContext context)
        {
            foreach (KeyValuePair<string, string> pair in context.Fields)
                items.Add(new CompletionItem(CompletionKind.Field, pair.Key, pair.Key, pair.Value));
        }

        private static void AddTables(List<CompletionItem> items, CompletionContext context)
        {
            foreach (string table in context.Tables)
                items.Add(new CompletionItem(CompletionKind.Table, table, table, "таблица"));
        }

        private static void AddColumns(List<CompletionItem> items, CompletionContext context, bool withBrackets)
        {
            // The label always shows brackets; withBrackets decides whether they are inserted too,
            // as after ПО, where no [ has been typed yet.
            foreach (string name in context.Columns)
                items.Add(new CompletionItem(CompletionKind.Column, "[" + name + "]", withBrackets ? "[" + name + "]" : name, "допълнителна колона"));
        }

        private static void AddRowCodes(List<CompletionItem> items, CompletionContext context)
        {
            foreach (KeyValuePair<string, string> pair in context.RowCodes)
            {
                // Blank codes are skipped and the rest are trimmed, so surrounding spaces never
                // reach the script.
                if (string.IsNullOrWhiteSpace(pair.Key)) continue;
                // E.g. 3.11 goes in as it is, while a code containing a hyphen or a space is
                // wrapped in „“.
                string code = pair.Key.Trim();
                // A code with anything but letters, digits, dots and underscores goes in quotes.
                string insert = code.All(x => char.IsLetterOrDigit(x) || x == '.' || x == '_') ? code : "„" + code + "“";
                items.Add(new CompletionItem(CompletionKind.RowCode, code, insert, pair.Value));
            }
        }

        private static void AddQuotedSubjects(List<CompletionItem> items, CompletionContext context)
        {
            // Both label and insert text carry „“; Result trims the quotes for filtering, so
            // typing Пло still finds „Плочи*“.
            foreach (KeyValuePair<string, string> subject in SubjectItems(context))
                items.Add(new CompletionItem(CompletionKind.Subject, "„" + subject.Key + "“", "„" + subject.Key + "“", subject.Value));
        }
    }
}
