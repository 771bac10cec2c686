// --------------------------------------------------------------------
// TextDistance.cs - the closest match of a misspelled word; the
// letters are compared without regard to the case.
// --------------------------------------------------------------------

using System;
using System.Collections.Generic;

namespace SysaRio {
    public static class TextDistance {
        /// <summary>
        /// Computes edit distance with two rows. previous holds the row for the first i-1 letters
        /// of a, and current is filled from it; then the arrays swap, so memory grows with b only
        /// and the result ends in previous. Letters are compared after ToUpperInvariant, so "абс"
        /// against "АБС" gives 0. Null counts as empty, so "" against "АБС" gives 3.
        /// </summary>
        public static int Levenshtein(string a, string b) {
            a = a ?? string.Empty;
            b = b ?? string.Empty;

            int[] previous = new int[b.Length + 1];
            int[] current = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++) {
                previous[j] = j;
            }
            for (int i = 1; i <= a.Length; i++) {
                current[0] = i;
                for (int j = 1; j <= b.Length; j++) {
                    int cost = Char.ToUpperInvariant(a[i - 1]) == Char.ToUpperInvariant(b[j - 1]) ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                int[] swap = previous;
                previous = current;
                current = swap;
            }
            return previous[b.Length];
        }

        public static string Closest(string name, IEnumerable<string> candidates) {
            if (String.IsNullOrEmpty(name)) {
                return null;
            }
            string best = null;
            int bestDistance = Int32.MaxValue;
            // Allows at most a third of the name's length in edits, but never fewer than one: a
            // 5-letter name allows 1 and a 9-letter name allows 3. On a tie the first candidate
            // met is kept, and an empty candidate list leaves null.
            int limit = Math.Max(1, name.Length / 3);
            foreach (string candidate in candidates) {
                int distance = Levenshtein(name, candidate);
                if (distance < bestDistance) {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            return bestDistance <= limit ? best : null;
        }
    }
}
