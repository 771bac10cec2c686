/*
 * Computes indentation and line edits for the script language from its keyword sets, and returns
 * new texts instead of changing an editor. FirstWord and LeadingWhitespace split a line into its
 * keyword and its indent. IndentAfter and IndentForClosing use these with the Openers and Middles
 * sets to place the next line or a closing word; IndentForClosing does this by scanning backwards
 * with a nesting counter. ToggleComment, Indent and Outdent map a list of lines to a new list, and
 * ApplyFix splices a diagnostic's replacement into the text. The only shared state is the two
 * read-only sets, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    /// <summary>
    /// Editor assistance built from the language's own rules: opening words, closing words, nesting.
    /// Independent of any editor - returns texts, the editor applies them.
    /// </summary>
    public static class ScriptEditing
    {
        /// <summary>
        /// Two spaces: Indent adds exactly this, Outdent removes it first, and IndentAfter and
        /// IndentForClosing add it for one extra level.
        /// </summary>
        public const string IndentUnit = "  ";

        /// <summary>
        /// Words that begin a block ended by КРАЙ; matching is ordinal, so a word only counts when
        /// written exactly as listed.
        /// </summary>
        private static readonly HashSet<string> Openers = new HashSet<string>(StringComparer.Ordinal)
        {
            "АКО", "ЗА", "ДОКАТО", "ИЗБЕРИ", "ФУНКЦИЯ", "ОПИТАЙ", "КОЛОНИ", "РАЗДЕЛ", "ТАБОВЕ"
        };
        /// <summary>
        /// Words that continue a block. They are placed like a closing word but still indent the
        /// line after them.
        /// </summary>
        private static readonly HashSet<string> Middles = new HashSet<string>(StringComparer.Ordinal)
        {
            "ИНАЧЕ", "СЛУЧАЙ", "ПРИ", "ТАБ"
        };

        /// <summary>The word a line starts with; empty if none.</summary>
        public static string FirstWord(string line)
        {
            // A null line is treated as empty, and leading whitespace is skipped so that indented
            // lines still yield their word.
            string text = (line ?? string.Empty).TrimStart();
            int i = 0;
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '-')) i++;
            return text.Substring(0, i);
        }

        /// <summary>The line's leading whitespace (spaces and tabs).</summary>
        public static string LeadingWhitespace(string line)
        {
            // Only spaces and tabs count here, unlike the TrimStart in FirstWord, which also drops
            // other whitespace. For example, "\t  x" yields "\t  ".
            line = line ?? string.Empty;
            int i = 0;
            while (i < line.Length && (line[i] == ' ' || line[i] == '\t')) i++;
            return line.Substring(0, i);
        }

        /// <summary>The indentation the next line gets after: its own plus an extra level after an opening or middle word.</summary>
        public static string IndentAfter(string line)
        {
            string indent = LeadingWhitespace(line);
            string word = FirstWord(line);
            // A middle word also indents what follows it: after "  ИНАЧЕ" the next line gets four
            // spaces.
            return Openers.Contains(word) || Middles.Contains(word) ? indent + IndentUnit : indent;
        }

        /// <summary>
        /// The indentation a closing word (КРАЙ, ИНАЧЕ, ПРИ, СЛУЧАЙ, ТАБ) gets: that of the line of its opening
        /// word, one level deeper for СЛУЧАЙ/ТАБ. Null when the line is no such word or has no opening yet.
        /// </summary>
        public static string IndentForClosing(IList<string> lines, int lineIndex)
        {
            if (lines == null || lineIndex < 0 || lineIndex >= lines.Count) return null;
            string word = FirstWord(lines[lineIndex]);
            // Only КРАЙ and the middle words get a computed position; any other line gets null.
            if (word != "КРАЙ" && !Middles.Contains(word)) return null;

            // Counts the КРАЙ lines passed while walking upwards, so that an opener already closed
            // by one of them is skipped; middle words in between are ignored.
            int depth = 0;
            // Trace for lines "АКО a", "  ЗА i", "  КРАЙ", "ИНАЧЕ" at index 3: КРАЙ makes depth 1,
            // ЗА brings it back to 0, and АКО is then the match, so ИНАЧЕ gets "".
            for (int i = lineIndex - 1; i >= 0; i--)
            {
                string line = FirstWord(lines[i]);
                if (line == "КРАЙ") depth++;
                else if (Openers.Contains(line))
                {
                    if (depth > 0) depth--;
                    else
                    {
                        string indent = LeadingWhitespace(lines[i]);
                        // СЛУЧАЙ and ТАБ sit one level inside the opener they belong to; ИНАЧЕ,
                        // ПРИ and КРАЙ line up with it.
                        return word == "СЛУЧАЙ" || word == "ТАБ" ? indent + IndentUnit : indent;
                    }
                }
            }
            // Reached when every opener above is already closed or there is none.
            return null;
        }

        /// <summary>True for a word that closes a construction - КРАЙ or a middle one.</summary>
        public static bool IsClosingWord(string word)
        {
            return word == "КРАЙ" || Middles.Contains(word);
        }

        /// <summary>
        /// '#' comments in and out for the lines given (skipping the blank ones): removed, when every
        /// non-blank one is commented already; otherwise added after their common indentation.
        /// </summary>
        public static IList<string> ToggleComment(IList<string> lines)
        {
            List<string> nonBlank = lines.Where(x => x.Trim().Length > 0).ToList();
            // With no non-blank line there is nothing to toggle, so a copy of the input is
            // returned.
            if (nonBlank.Count == 0) return lines.ToList();

            // Comments are removed only when every non-blank line already starts with '#' after
            // its indentation; a single uncommented line makes the whole selection get comments
            // added.
            if (nonBlank.All(x => x.TrimStart().StartsWith("#", StringComparison.Ordinal)))
            {
                return lines.Select(line =>
                {
                    string indent = LeadingWhitespace(line);
                    string rest = line.Substring(indent.Length);
                    if (!rest.StartsWith("#", StringComparison.Ordinal)) return line;  // the only such would be a blank one
                    rest = rest.Substring(1);
                    // One space after '#' is dropped to undo the "# " added below. For example, "
                    // #  x" becomes "   x".
                    if (rest.StartsWith(" ", StringComparison.Ordinal)) rest = rest.Substring(1);
                    return indent + rest;
                }).ToList();
            }

            // Uses the smallest indentation so that all '#' marks line up. For example, lines with
            // 4 and 2 leading spaces both get "# " after column 2, and "    a" becomes "  #   a".
            int common = nonBlank.Min(x => LeadingWhitespace(x).Length);
            // The common indentation is counted in characters, so a tab and a space each count as
            // one.
            return lines.Select(x => x.Trim().Length == 0 ? x : x.Substring(0, common) + "# " + x.Substring(common)).ToList();
        }

        /// <summary>One indentation level more at the lines' start (blank lines unchanged).</summary>
        public static IList<string> Indent(IList<string> lines)
        {
            // Lines of whitespace only are returned as they are.
            return lines.Select(x => x.Trim().Length == 0 ? x : IndentUnit + x).ToList();
        }

        /// <summary>One indentation level less at the lines' start.</summary>
        public static IList<string> Outdent(IList<string> lines)
        {
            // Removes a whole unit when present, otherwise a single space or tab. For example,
            // "\tx" and " x" both become "x", and "x" stays as it is.
            return lines.Select(line =>
                line.StartsWith(IndentUnit, StringComparison.Ordinal) ? line.Substring(IndentUnit.Length) :
                line.StartsWith(" ", StringComparison.Ordinal) || line.StartsWith("\t", StringComparison.Ordinal) ? line.Substring(1) :
                line).ToList();
        }

        /// <summary>The text with the fix applied at the diagnostic's position; null when there is no usable fix.</summary>
        public static string ApplyFix(string text, ScriptDiagnostic diagnostic)
        {
            // Null signals that nothing was applied, so callers must check it before replacing
            // their text.
            if (text == null || diagnostic == null || diagnostic.Fix == null) return null;
            // The replaced range must lie inside the text. For example, with text "abc", Offset 1,
            // Length 1 and Fix "XY", the result is "aXYc"; an empty Fix deletes the range.
            if (diagnostic.Offset < 0 || diagnostic.Offset + diagnostic.Length > text.Length) return null;
            return text.Substring(0, diagnostic.Offset) + diagnostic.Fix +
                text.Substring(diagnostic.Offset + diagnostic.Length);
        }
    }
}
