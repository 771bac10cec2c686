/*
 * Turns a raw candidate list into the final result: filters it by the typed prefix, orders it,
 * drops duplicates, and wraps it with the replacement span. Every completion path in
 * QueryCompletion ends here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    public static partial class QueryCompletion
    {
        // The suggestions filtered by the label without its quotes.
        internal static CompletionResult Result(int start, int length, string prefix, List<CompletionItem> items, bool filter)
        { return Result(start, length, prefix, items, filter, null); }

        // Those starting with the prefix first, then those containing it; each kind and label once.
        internal static CompletionResult Result(int start, int length, string prefix, List<CompletionItem> items, bool filter, Func<CompletionItem, string> key)
        {
            // By default the label's quote marks are trimmed, so the quoted subject „Плочи*“ is
            // matched on Плочи*.
            if (key == null)
                key = item => item.Label.Trim('„', '“', '”', '"');

            List<CompletionItem> shown = items;
            if (filter && prefix.Length > 0)
            {
                List<CompletionItem> starting = items.Where(x => key(x).StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase)).ToList();
                // IndexOf > 0 keeps only matches inside the label, because matches at the start
                // are already in starting; e.g. prefix ЛО puts ПЛОЩ here.
                List<CompletionItem> containing = items.Where(x => !starting.Contains(x) && key(x).IndexOf(prefix, StringComparison.CurrentCultureIgnoreCase) > 0).ToList();
                // Identical spelling first: what the user typed is usually what was meant.
                starting = starting.Where(x => key(x).StartsWith(prefix, StringComparison.Ordinal)).Concat(starting.Where(x => !key(x).StartsWith(prefix, StringComparison.Ordinal))).ToList();
                shown = starting.Concat(containing).ToList();
            }

            // An item is a duplicate only if both its kind and its label repeat, and the first
            // occurrence wins, so a name can appear once as a field and once as a table.
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            List<CompletionItem> unique = new List<CompletionItem>();
            foreach (CompletionItem item in shown)
                if (seen.Add(item.Kind.ToString() + "|" + item.Label))
                    unique.Add(item);

            // A lone item that equals the prefix and would insert the same text changes nothing,
            // so the list is emptied instead.
            if (unique.Count == 1 && string.Equals(key(unique[0]), prefix, StringComparison.Ordinal) && unique[0].InsertText == prefix)
                unique.Clear();   // what is there, exactly
            return new CompletionResult(start, length, prefix, unique);
        }
    }
}
