/*
 * Low-level scanning for completion: which characters open and close quotes, whether a quote or
 * bracket is still open before the caret, and where the word around the caret begins and ends. The
 * completion methods build their replacement spans and context checks from these.
 */
using System;

namespace SysaRio
{
    public static partial class QueryCompletion
    {
        // The characters that open a quoted text.
        private static bool IsOpener(char c)
        { return c == '„' || c == '“' || c == '"'; }

        // Whether the character closes a text the opener opened.
        private static bool Closes(char opener, char c)
        { return opener == '"' ? c == '"' : c == '“' || c == '”'; }

        // Where the quoted text closes on its line, or -1.
        private static int FindLiteralEnd(string text, int contentStart, char opener)
        {
            for (int i = contentStart; i < text.Length; i++)
            {
                if (text[i] == '\r' || text[i] == '\n') return -1;
                // Only the same line is searched: a line break met before any closing quote means
                // the quote is still open.
                if (Closes(opener, text[i])) return i;
            }
            return -1;
        }

        // Where the [ the caret stands after is, or -1 - the last [ not closed by ] or a
        // semicolon, outside a quoted text.
        internal static int FindOpenBracket(string text, int caret)
        {
            int open = -1;
            bool inLiteral = false;
            char opener = '\0';

            for (int i = 0; i < caret; i++)
            {
                char c = text[i];
                // Inside a quote every character but its closer is skipped, so [, ] and ; in
                // quoted text never change the open bracket.
                if (inLiteral) { if (Closes(opener, c)) inLiteral = false; continue; }
                if (IsOpener(c)) { inLiteral = true; opener = c; }
                else if (c == '[') open = i;
                else if (c == ']') open = -1;
                else if (c == ';') open = -1;
            }

            return open;
        }

        // Letters, digits, the underscore and the diameter signs.
        internal static bool IsWordChar(char c)
        { return char.IsLetterOrDigit(c) || c == '_' || c == 'Ø' || c == 'ø' || c == '∅'; }

        // "НАЙ-МАЛКО" is one word - the hyphen belongs to it.
        internal static int WordStart(string text, int caret)
        {
            int start = caret;
            // Steps back over word characters and over a dot or comma between digits, so in 3.11
            // with the caret at the end the start lands on the 3.
            while (start > 0 && (IsWordChar(text[start - 1]) || IsCodeDot(text, start - 1)))
                start--;

            // A hyphen preceded by НАЙ, in any case, then extends the word: for НАЙ-МА the loop
            // stops at М, and the four characters НАЙ- are added.
            if (start >= 4 && text[start - 1] == '-' && string.Equals(text.Substring(start - 4, 3), "НАЙ", StringComparison.OrdinalIgnoreCase))
                start -= 4;

            return start;
        }

        internal static int WordEnd(string text, int caret)
        {
            int end = caret;
            while (end < text.Length && (IsWordChar(text[end]) || IsCodeDot(text, end)))
                end++;
            return end;
        }

        // A code - 3.11 - stays one word while it is being replaced.
        private static bool IsCodeDot(string text, int index)
        {
            char c = text[index];
            if (c != '.' && c != ',') return false;
            // A dot or comma counts only between two digits, so 12,5 is one word, while a comma
            // after a word or at the text's end is not.
            return index > 0 && index + 1 < text.Length && char.IsDigit(text[index - 1]) && char.IsDigit(text[index + 1]);
        }

        // The word before the one starting at the index, or null when there is none.
        internal static string PreviousWord(string text, int wordStart)
        {
            int end = wordStart;
            while (end > 0 && char.IsWhiteSpace(text[end - 1]))
                end--;
            // No whitespace before the word, e.g. a word right after ( or at the text's start,
            // gives null.
            if (end == wordStart)
                return null;

            int begin = end;
            while (begin > 0 && IsWordChar(text[begin - 1]))
                begin--;
            // The text before the spaces must end in a word character; a bracket or operator there
            // gives null.
            if (begin >= end)
                return null;

            return text.Substring(begin, end - begin);
        }
    }
}
