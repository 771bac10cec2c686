using System;
using System.Collections.Generic;
using System.Text;

namespace PECore
{
    /// <summary>
    /// BM25 index over a set of documents (the names and specifications of price items),
    /// searched with short free-text notes. Query words are weighted by their position in
    /// the note: the first word names the work and the words after it qualify it, with a
    /// decaying weight. Words in brackets, after a slash, after "вкл", numbers, units and
    /// generic work words count as secondary.
    /// </summary>
    public sealed class Bm25Index
    {
        // Term frequency saturation: repetition within a document is weak evidence.
        private const double K1 = 1.2;

        // Length normalization relative to the average document length, so that a short
        // name does not win only by being short.
        private const double B = 0.75;

        // The coverage a document needs is the greater of this floor and RelativeCoverage
        // times the best document's coverage for the same note.
        public const double MinCoverage = 0.4;

        // Relative to the best document's coverage for the note being weighed.
        private const double RelativeCoverage = 0.6;

        // Weight factor for secondary words: bracketed, after a slash or "вкл", numbers,
        // units and generic work words.
        private const double SecondaryWeight = 0.3;

        // Weight of a match through another word form, so the form written in the note
        // scores above its variants.
        private const double VariantWeight = 0.7;
        private const double PositionDecay = 0.8;

        // A word is never weightless, however far down the note it sits.
        private const double MinPositionWeight = 0.15;

        private readonly int[] _lengths;
        private readonly double _averageLength;
        private readonly Dictionary<string, List<Posting>> _postings = new Dictionary<string, List<Posting>>();

        // How each query term expands into the indexed spellings it is matched through.
        // Shared between threads, so guarded by a lock.
        private readonly Dictionary<string, List<string>> _variants = new Dictionary<string, List<string>>();

        public Bm25Index(IList<string> documents)
        {
            if (documents == null) throw new ArgumentNullException(nameof(documents));

            _lengths = new int[documents.Count];
            long totalLength = 0;
            var frequencies = new Dictionary<string, int>();
            for (int d = 0; d < documents.Count; d++)
            {
                frequencies.Clear();
                var tokens = Tokenize(documents[d]);
                foreach (var token in tokens)
                {
                    int count;
                    frequencies.TryGetValue(token, out count);
                    frequencies[token] = count + 1;
                }
                _lengths[d] = tokens.Count;
                totalLength += tokens.Count;
                foreach (var pair in frequencies)
                {
                    List<Posting> postings;
                    if (!_postings.TryGetValue(pair.Key, out postings))
                    {
                        postings = new List<Posting>();
                        _postings[pair.Key] = postings;
                    }
                    postings.Add(new Posting { Document = d, Frequency = pair.Value });
                }
            }
            _averageLength = documents.Count > 0 ? (double)totalLength / documents.Count : 0;
        }

        public int DocumentCount => _lengths.Length;

        /// <summary>
        /// Ranks the documents and returns no more than limit, best first. Only documents
        /// whose share of the query's weight reaches the coverage gate are returned; ties
        /// are ordered by document number. filter, when given, restricts which documents
        /// are searched.
        /// </summary>
        public List<Bm25Hit> Search(string query, int limit, Func<int, bool> filter = null)
        {
            var hits = new List<Bm25Hit>();
            if (_lengths.Length == 0 || limit <= 0) return hits;

            var terms = WeighQuery(query);
            var scores = new Dictionary<int, double>();
            var coverage = new Dictionary<int, double>();
            double total = 0;
            foreach (var pair in terms)
            {
                var term = pair.Key;
                var matched = MatchTerm(term, filter);
                if (matched.Count == 0) continue;

                var documents = CountDocuments(term);
                var handle = pair.Value * Math.Log(1 + (_lengths.Length - documents + 0.5) / (documents + 0.5));
                total += handle;
                foreach (var hit in matched)
                {
                    double previous;
                    scores.TryGetValue(hit.Key, out previous);
                    scores[hit.Key] = previous + handle * hit.Value;
                    coverage.TryGetValue(hit.Key, out previous);
                    coverage[hit.Key] = previous + handle;
                }
            }
            if (total <= 0) return hits;

            // When a document covers most of the note, its coverage sets the cut; when
            // none does, the floor keeps weak matches out.
            var best = 0d;
            foreach (var pair in coverage) best = Math.Max(best, pair.Value / total);
            var minimum = Math.Max(MinCoverage, RelativeCoverage * best);

            // The score carries the document's share of the note's weight, squared.
            foreach (var pair in scores)
            {
                var share = coverage[pair.Key] / total;
                if (share < minimum) continue;

                hits.Add(new Bm25Hit { Document = pair.Key, Score = pair.Value * share * share });
            }
            hits.Sort((first, second) =>
            {
                int ordering = second.Score.CompareTo(first.Score);
                return ordering != 0 ? ordering : first.Document.CompareTo(second.Document);
            });
            if (hits.Count > limit) hits.RemoveRange(limit, hits.Count - limit);
            return hits;
        }

        /// <summary>
        /// The documents that contain the term or one of its word forms, with the strength
        /// of the match — the term itself at full weight, a word form at VariantWeight.
        /// </summary>
        private Dictionary<int, double> MatchTerm(string term, Func<int, bool> filter)
        {
            var result = new Dictionary<int, double>();
            foreach (var variant in GetVariants(term))
            {
                var weight = variant == term ? 1.0 : VariantWeight;
                foreach (var posting in _postings[variant])
                {
                    if (filter != null && !filter(posting.Document)) continue;

                    var norm = _averageLength > 0 ? 1 - B + B * _lengths[posting.Document] / _averageLength : 1.0;
                    var value = weight * posting.Frequency * (K1 + 1) / (posting.Frequency + K1 * norm);
                    double previous;
                    if (!result.TryGetValue(posting.Document, out previous) || value > previous)
                    {
                        result[posting.Document] = value;
                    }
                }
            }
            return result;
        }

        private int CountDocuments(string term)
        {
            var documents = new HashSet<int>();
            foreach (var variant in GetVariants(term))
            {
                foreach (var posting in _postings[variant]) documents.Add(posting.Document);
            }
            return documents.Count;
        }

        private List<string> GetVariants(string term)
        {
            List<string> cached;
            lock (_variants)
            {
                if (_variants.TryGetValue(term, out cached)) return cached;
            }

            cached = new List<string>();
            if (_postings.ContainsKey(term)) cached.Add(term);
            if (term.Length >= 5 && !HasDigit(term))
            {
                foreach (var vocabulary in _postings.Keys)
                {
                    if (vocabulary == term || vocabulary.Length < 5) continue;
                    if (vocabulary[0] != term[0] || HasDigit(vocabulary)) continue;

                    var shared = 0;
                    var limit = Math.Min(vocabulary.Length, term.Length);
                    while (shared < limit && vocabulary[shared] == term[shared]) shared++;

                    // Another form of the word shares at least its first five letters and
                    // leaves no more than four letters of the longer word unshared.
                    if (shared < Math.Max(5, Math.Max(vocabulary.Length, term.Length) - 4)) continue;

                    cached.Add(vocabulary);
                }
            }
            lock (_variants)
            {
                _variants[term] = cached;
            }
            return cached;
        }

        private static bool HasDigit(string word)
        {
            foreach (var letter in word)
            {
                if (char.IsDigit(letter)) return true;
            }
            return false;
        }

        /// <summary>
        /// A weight to each distinct query word by where it sits in the written line —
        /// the first word is the one the text is about, and each word after it is less so.
        /// Stopwords and secondary words do not advance the position. A note repeating a
        /// word keeps the highest weight among its occurrences.
        /// </summary>
        public static Dictionary<string, double> WeighQuery(string query)
        {
            var result = new Dictionary<string, double>();
            if (string.IsNullOrEmpty(query)) return result;

            var word = new StringBuilder();
            int qualifiers = 0, unbalanced = 0;
            bool afterSlash = false, bracketed = false;
            for (int position = 0; position <= query.Length; position++)
            {
                char current = position < query.Length ? query[position] : ' ';
                if (char.IsLetterOrDigit(current))
                {
                    word.Append(char.ToLowerInvariant(current));
                    continue;
                }

                if (word.Length > 0)
                {
                    var raw = word.ToString();
                    word.Length = 0;

                    if (raw == "вкл" || raw == "включително") bracketed = true;

                    // A stopword holds no weight at all and does not advance the position.
                    if (!IsStopWord(raw))
                    {
                        var normalized = Normalize(raw);
                        var weight = Math.Max(MinPositionWeight, Math.Pow(PositionDecay, qualifiers));
                        if (unbalanced > 0 || afterSlash || bracketed || HasDigit(normalized) || Units.Contains(normalized) || WorkWords.Contains(normalized))
                        {
                            weight *= SecondaryWeight;
                        }
                        else qualifiers++;

                        double previous;
                        if (!result.TryGetValue(normalized, out previous) || weight > previous)
                        {
                            result[normalized] = weight;
                        }
                    }
                }

                if (current == '(' || current == '[') { unbalanced++; continue; }
                if ((current == ')' || current == ']') && unbalanced > 0) { unbalanced--; continue; }

                if (current != '/') continue;
                var beforeSpace = position == 0 || char.IsWhiteSpace(query[position - 1]);
                var afterWord = position + 1 >= query.Length || !char.IsLetterOrDigit(query[position + 1]);
                if (beforeSpace && !afterSlash)
                {
                    afterSlash = true; // a slash after a space opens secondary words
                }
                else if (afterWord && afterSlash)
                {
                    afterSlash = false; // a slash before a non-letter closes them
                    bracketed = false;
                }
            }
            return result;
        }

        public static List<string> Tokenize(string text)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(text)) return result;

            var word = new StringBuilder();
            for (int position = 0; position <= text.Length; position++)
            {
                if (position < text.Length && char.IsLetterOrDigit(text[position]))
                {
                    word.Append(char.ToLowerInvariant(text[position]));
                    continue;
                }

                if (word.Length == 0) continue;

                var raw = word.ToString();
                word.Length = 0;
                if (IsStopWord(raw)) continue;

                result.Add(Normalize(raw));
            }
            return result;
        }

        /// <summary>
        /// Carries Cyrillic letters that read as Latin back to Latin, so that a word written
        /// in mixed scripts matches its Latin spelling. Only on words that already hold a
        /// Latin letter.
        /// </summary>
        private static string FoldScripts(string word)
        {
            if (!HasLatin(word)) return word;

            var result = new StringBuilder(word.Length);
            foreach (var letter in word)
            {
                var index = CyrillicLookalikes.IndexOf(letter);
                result.Append(index >= 0 ? LatinLookalikes[index] : letter);
            }
            return result.ToString();
        }

        private static bool HasLatin(string word)
        {
            foreach (var letter in word)
            {
                if (letter >= 'a' && letter <= 'z') return true;
            }
            return false;
        }

        // The Cyrillic letters with Latin twins, in the same order as LatinLookalikes.
        private const string CyrillicLookalikes = "авекмнорстух";
        private const string LatinLookalikes = "abekmhopctyx";

        public static bool IsStopWord(string word)
        {
            if (word.Length == 1 && !char.IsDigit(word[0])) return true;

            return StopWords.Contains(word);
        }

        /// <summary>
        /// The query and the documents meet at this layer, and both need the same form of
        /// a word or they match nothing that was not written that way.
        /// </summary>
        public static string Normalize(string word)
        {
            // Lookalike letters are folded before the alias lookup.
            word = FoldScripts(word);

            string alias;
            if (Aliases.TryGetValue(word, out alias)) return alias;

            // A word that holds a digit or a Latin letter is never split by the ending list.
            if (HasDigit(word) || HasLatin(word)) return word;

            foreach (var ending in Endings)
            {
                if (word.Length - ending.Length >= 3 && word.EndsWith(ending, StringComparison.Ordinal))
                {
                    return word.Substring(0, word.Length - ending.Length);
                }
            }
            return word;
        }

        private struct Posting
        {
            public int Document;
            public int Frequency;
        }

        private static HashSet<string> WorkWords
        {
            get { return _workWords ?? (_workWords = CreateWorkWords()); }
        }

        private static HashSet<string> _workWords;

        private static HashSet<string> CreateWorkWords()
        {
            var result = new HashSet<string>();
            foreach (var raw in new[] { "доставка", "доставяне", "монтаж", "монтиране", "направа", "изработка", "изработване", "изпълнение", "полагане", "поставяне", "изграждане", "устройване", "комплект", "комплектно", "система", "системи" })
            {
                result.Add(Normalize(raw));
            }
            return result;
        }

        private static readonly HashSet<string> Units = new HashSet<string>
        {
            "мм", "см", "м", "м2", "м3", "кг", "гр", "л", "мл", "бр", "mm", "cm", "kg", "mk", "w", "kw", "kn", "mpa",
        };

        // Cyrillic spellings of material abbreviations, mapped to their Latin form.
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
        {
            { "епс", "eps" }, { "хпс", "xps" }, { "пвц", "pvc" }, { "ппр", "ppr" }, { "пе", "pe" }, { "мдф", "mdf" }, { "осб", "osb" },
        };

        // Endings removed by Normalize, checked in order; at least three letters of the
        // word must remain.
        private static readonly string[] Endings = new[]
        {
            "ионната", "ионното", "ионните", "ионния", "ионна", "ионно", "ионни", "ионен",
            "овете", "овата", "овото", "овите", "ията", "ият", "ите", "ата", "ото", "ове", "ови", "ова", "ово",
            "та", "то", "те", "ът", "ят", "ия", "и", "а", "о", "е", "я", "ъ",
        };

        // Words that carry nothing about the subject.
        private static readonly HashSet<string> StopWords = new HashSet<string>
        {
            "на", "за", "с", "със", "в", "във", "от", "до", "по", "при", "и", "или", "а", "но", "че", "се", "са", "е", "към", "над", "под", "пред", "след", "без", "чрез", "през", "между", "върху", "около", "срещу", "като", "не", "да", "си",
            "то", "те", "тя", "той", "това", "тези", "този", "тази", "който", "която", "което", "които", "всички", "всеки", "всяка", "всяко", "вкл", "включително", "др", "друг", "друга", "други", "също", "още", "един", "една", "едно", "бр", "тип", "вид", "видове",
        };
    }
}
