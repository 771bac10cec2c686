/*
 * Finds rows whose text fields, or the names of the resources in their analysis, contain a piece
 * of text, and replaces that text where it occurs. XdbSearchOptions selects the fields to search
 * and whether case must match. Find checks every row of the document through Matches. Replace
 * rewrites only the rows it is given, with all its edits inside a single document.Batch call, and
 * shares the same comparison rule.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelsaVo.Editing
{
    /// <summary>Where search looks and whether it is exact-case.</summary>
    public sealed class XdbSearchOptions
    {
        public XdbSearchOptions()
        {
            // Code and name are searched by default; unit, note, resources and exact case start
            // off.
            InCode = true;
            InName = true;
        }

        public bool InCode { get; set; }
        public bool InName { get; set; }
        public bool InUnit { get; set; }
        public bool InNote { get; set; }
        public bool InResources { get; set; }
        public bool MatchCase { get; set; }
    }

    /// <summary>
    /// Finding and replacing over the rows of an estimate.
    /// </summary>
    public static class XdbSearchService
    {
        /// <summary>
        /// Every row matching the text, in document order: by its code, name, unit or note,
        /// or the names of the resources in its analysis, as the options select.
        /// </summary>
        public static List<XdbEditorRow> Find(XdbEditorDocument document, string text, XdbSearchOptions options)
        {
            var result = new List<XdbEditorRow>();
            // Empty or null text gives an empty list, not every row.
            if (document == null || string.IsNullOrEmpty(text))
            {
                return result;
            }
            options = options ?? new XdbSearchOptions();
            foreach (XdbEditorRow row in document.AllRows())
            {
                if (!Matches(row, text, options))
                {
                    continue;
                }
                result.Add(row);
            }
            return result;
        }

        public static bool Matches(XdbEditorRow row, string text, XdbSearchOptions options)
        {
            if (row == null || string.IsNullOrEmpty(text))
            {
                return false;
            }
            // Fields are tried in the order code, name, unit, note, then resources. The first hit
            // ends the check, so a row appears once in Find however many of its fields match.
            StringComparison comparison = Comparison(options);
            if (options.InCode && Contains(row.Code, text, comparison))
            {
                return true;
            }
            if (options.InName && Contains(row.Name, text, comparison))
            {
                return true;
            }
            if (options.InUnit && Contains(row.Unit, text, comparison))
            {
                return true;
            }
            if (options.InNote && Contains(row.Note, text, comparison))
            {
                return true;
            }
            if (options.InResources)
            {
                foreach (XdbEditorResource resource in row.Resources)
                {
                    if (Contains(resource.Name, text, comparison))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces every occurrence of the text with the replacement in the selected fields
        /// of the given rows - all occurrences inside one field. Returns the number of
        /// replaced occurrences.
        /// </summary>
        public static int Replace(XdbEditorDocument document, IList<XdbEditorRow> rows, string text,
            string replacement, XdbSearchOptions options)
        {
            if (document == null || rows == null || string.IsNullOrEmpty(text))
            {
                return 0;
            }
            options = options ?? new XdbSearchOptions();
            replacement = replacement ?? string.Empty;
            StringComparison comparison = Comparison(options);
            int replaced = 0;
            document.Batch(delegate()
            {
                foreach (XdbEditorRow row in rows)
                {
                    // Every selected field of each given row is assigned again, even when it holds
                    // no match; in that case ReplaceAll hands back the same string and a count of
                    // 0.
                    int count;
                    if (options.InCode)
                    {
                        row.Code = ReplaceAll(row.Code, text, replacement, comparison, out count);
                        replaced += count;
                    }
                    if (options.InName)
                    {
                        row.Name = ReplaceAll(row.Name, text, replacement, comparison, out count);
                        replaced += count;
                    }
                    if (options.InUnit)
                    {
                        row.Unit = ReplaceAll(row.Unit, text, replacement, comparison, out count);
                        replaced += count;
                    }
                    if (options.InNote)
                    {
                        row.Note = ReplaceAll(row.Note, text, replacement, comparison, out count);
                        replaced += count;
                    }
                    if (options.InResources)
                    {
                        foreach (XdbEditorResource resource in row.Resources)
                        {
                            resource.Name = ReplaceAll(resource.Name, text, replacement, comparison, out count);
                            replaced += count;
                        }
                    }
                }
            });
            return replaced;
        }

        private static StringComparison Comparison(XdbSearchOptions options)
        {
            // MatchCase selects Ordinal. Otherwise OrdinalIgnoreCase compares character codes
            // while ignoring case, with no culture rules.
            return options != null && options.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        private static bool Contains(string source, string text, StringComparison comparison)
        {
            // A null or empty field never matches. The text is never empty here, because every
            // caller rejects empty text first.
            return !string.IsNullOrEmpty(source) && source.IndexOf(text, comparison) >= 0;
        }

        private static string ReplaceAll(string source, string text, string replacement,
            StringComparison comparison, out int count)
        {
            count = 0;
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }
            var result = new StringBuilder();
            int from = 0;
            int found;
            // The search resumes after the end of each match, so matches never overlap and
            // inserted replacements are never searched again. Example: replacing "aa" with "a" in
            // "aaaa" finds matches at 0 and 2, gives "aa" and a count of 2.
            while ((found = source.IndexOf(text, from, comparison)) >= 0)
            {
                result.Append(source, from, found - from);
                result.Append(replacement);
                from = found + text.Length;
                count++;
            }
            // With no match, the original string is returned instead of a rebuilt one.
            if (count == 0)
            {
                return source;
            }
            result.Append(source, from, source.Length - from);
            return result.ToString();
        }
    }
}
