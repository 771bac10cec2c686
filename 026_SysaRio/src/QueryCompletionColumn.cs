/*
 * Completes a column name inside square brackets, once FindOpenBracket has found an unclosed [
 * before the caret.
 */
using System;
using System.Collections.Generic;

namespace SysaRio
{
    public static partial class QueryCompletion
    {
        internal static CompletionResult CompleteColumn(string text, int caret, int bracket, CompletionContext context)
        {
            int columnStart = bracket + 1;
            // A ] after the caret closes this name only if no [ comes before it; otherwise it
            // belongs to a later column, and items add their own ].
            int closingFar = text.IndexOf(']', caret), opening = text.IndexOf('[', caret);
            if (closingFar >= 0 && opening >= 0 && opening < closingFar) closingFar = -1;
            string prefix = text.Substring(columnStart, caret - columnStart);

            List<CompletionItem> items = new List<CompletionItem>();
            foreach (string name in context.Columns)
                items.Add(new CompletionItem(CompletionKind.Column, "[" + name + "]", closingFar >= 0 ? name : name + "]", "допълнителна колона"));

            int replaceLength = closingFar >= 0 ? closingFar - columnStart : caret - columnStart;
            // Filtering compares the bare name, with the label's brackets cut off, since the
            // prefix is typed after the [.
            return Result(columnStart, replaceLength, prefix, items, true, item =>
                item.Kind == CompletionKind.Column ? item.Label.Substring(1, item.Label.Length - 2) : item.Label);
        }
    }
}
