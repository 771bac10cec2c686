/*
 * Holds what Complete found for one cursor position: the span of text a chosen item replaces, the
 * typed prefix and the filtered items. Apply then splices one item into the text over that span.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    // The suggestions and the word they are for.
    public sealed class CompletionResult
    {
        public CompletionResult(int replaceStart, int replaceLength, string prefix, List<CompletionItem> items)
        {
            ReplaceStart = replaceStart;
            ReplaceLength = replaceLength;
            Prefix = prefix ?? string.Empty;
            Items = items ?? new List<CompletionItem>();
        }

        // Where to replace the word the user is on, and how long it is.
        public int ReplaceStart { get; private set; }
        public int ReplaceLength { get; private set; }

        // What the user has typed so far - the list is filtered by it.
        public string Prefix { get; private set; }

        public List<CompletionItem> Items { get; private set; }

        // The text with the chosen suggestion in - and where the cursor goes after it.
        public string Apply(string text, CompletionItem item, out int caret)
        {
            text = text ?? string.Empty;
            // Start is clamped into 0..text.Length and length to what remains after it, so an
            // out-of-range span never makes Substring throw; e.g. text ПЛ with start 0, length 3
            // and insert ПЛОЩ gives ПЛОЩ with the caret at 4.
            int start = Math.Max(0, Math.Min(ReplaceStart, text.Length));
            int length = Math.Max(0, Math.Min(ReplaceLength, text.Length - start));
            string result = text.Substring(0, start) + item.InsertText + text.Substring(start + length);
            caret = start + item.InsertText.Length;
            return result;
        }
    }
}
