/*
 * Pulls comma-separated lists with no repeats out of free text. One lists runs of capital Cyrillic
 * letters that end a sentence or stand before a period; the other lists Latin words. Empty or
 * unmatched input gives an empty string.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace PECore.Helpers
{
    public static class AbbreviationExtractor
    {
        public static string ExtractAbbreviations(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // The first branch takes two or more capitals followed by a period and then whitespace
            // or the end of the text. The second takes such a run directly before '.', '!' or '?'.
            // So "АБ." at the end yields АБ.
            string pattern = @"\b([А-Я]{2,})\.(?=\s|$)|\b([А-Я]{2,})\b(?=[.!?])";
            MatchCollection matches = Regex.Matches(input, pattern);

            if (matches.Count == 0)
            {
                return string.Empty;
            }

            // Whichever group matched supplies the word; Distinct keeps the first occurrence of
            // each word, in order.
            var abbreviations = matches.Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
                .Distinct();

            return string.Join(",", abbreviations);
        }

        /// <summary>
        /// The distinct words of two or more Latin letters, separated by commas.
        /// </summary>
        public static string ExtractLatinWords(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            string pattern = @"\b[A-Za-z]{2,}\b";
            MatchCollection matches = Regex.Matches(input, pattern);

            if (matches.Count == 0)
            {
                return string.Empty;
            }

            var words = matches.Cast<Match>().Select(m => m.Value).Distinct();

            return string.Join(",", words);
        }
    }
}
