/*
 * Derives wildcard patterns from the markings' subject texts, so one pattern can stand for a
 * family of subjects. SubjectItems offers these patterns before the subjects themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    public static partial class QueryCompletion
    {
        private static readonly string[] SubjectSeparators = { " · ", " • ", " — ", " – ", " - " };

        // The patterns the subjects suggest: the part before a separator, and a first word several subjects share.
        public static List<string> SubjectPatterns(IEnumerable<string> subjects)
        {
            // Each subject once, whatever its case.
            List<string> distinct = (subjects ?? new string[0])
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(_ => _.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            List<string> patterns = new List<string>();
            foreach (string subject in distinct)
            {
                // The separators are tried in list order, and only the first one found is used;
                // e.g. Плочи · ет. 1 gives Плочи*.
                foreach (string separator in SubjectSeparators)
                {
                    int end = subject.IndexOf(separator, StringComparison.Ordinal);
                    if (end > 0) { Add(patterns, subject.Substring(0, end).Trim() + "*"); break; }
                }
            }
            // A first word shared by two or more subjects also becomes a pattern, e.g. Колони К1
            // and Колони К2 give Колони*; a subject with no space has no first word and is left
            // out.
            foreach (IGrouping<string, string> group in distinct.GroupBy(FirstWord, StringComparer.OrdinalIgnoreCase))
                if (group.Key.Length > 0 && group.Count() > 1)
                    Add(patterns, group.Key + "*");

            return patterns;
        }

        private static string FirstWord(string subject)
        {
            int space = subject.IndexOf(' ');
            return space > 0 ? subject.Substring(0, space) : string.Empty;
        }

        private static void Add(List<string> list, string value)
        {
            if (value.Length > 1 && !list.Contains(value, StringComparer.OrdinalIgnoreCase))
                list.Add(value);
        }
    }
}
