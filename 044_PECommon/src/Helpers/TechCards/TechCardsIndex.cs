/*
 * Loads the search file and answers full-text queries over cards and analyses. Read fills card
 * names and descriptions and one index for each kind. A query is stemmed by QueryTerms through
 * Tokens. Search then ranks documents by the best score of each term in the chosen index, and
 * Snippet picks a document's most telling line, finding word forms with TermsRegex and wrapping
 * them through Mark. CardLines flattens a parsed card into the lines Snippet expects, with chapter
 * titles flagged by a leading form feed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PECore;

namespace PECommon.Helpers.TechCards
{
    // Блокът за търсене в документацията. Съдържа текстовете на техкартите
    // и индекса им и се чете целият наведнъж.
    public class TechSearch
    {
        public const string FileName = "search.ctk";

        public IList<string> CardDocs { get { return _cards.Docs; } }
        public IList<string> AnalysisDocs { get { return _analyses.Docs; } }
        public Dictionary<string, string> CardNames { get; private set; }
        public Dictionary<string, string> CardDescriptions { get; private set; }

        public static bool Exists(string directory)
        {
            return File.Exists(Path.Combine(directory, FileName));
        }

        public static TechSearch Read(string directory)
        {
            string path = Path.Combine(directory, FileName);
            // The whole file is read and decrypted in one go. Cards is optional, and each Index
            // element goes to the analyses slot when Kind is "Analyses" and to the cards slot
            // otherwise.
            XElement root = XDocument.Parse(EncryptionHelper.Decrypt(File.ReadAllText(path))).Root;

            TechSearch result = new TechSearch { CardNames = new Dictionary<string, string>(), CardDescriptions = new Dictionary<string, string>() };

            XElement cards = root.Element("Cards");
            if (cards != null)
                foreach (XElement card in cards.Elements("Card"))
                {
                    // A repeated Id overwrites the earlier name and description. The description
                    // is the element's whole text content.
                    string id = (string)card.Attribute("Id");
                    result.CardNames[id] = (string)card.Attribute("Name");
                    result.CardDescriptions[id] = card.Value;
                }

            foreach (XElement index in root.Elements("Index"))
            {
                TechSearchIndex read = TechSearchIndex.Read(index);
                // If several Index elements target one slot, the last one read wins. A slot with
                // no Index stays null, and Search then returns no hits for that kind.
                if ((string)index.Attribute("Kind") == "Analyses")
                    result._analyses = read;
                else
                    result._cards = read;
            }

            return result;
        }

        /// <summary>
        /// Mark wraps each match between these two control characters.
        /// </summary>
        public const char MarkStart = '\x1';
        public const char MarkEnd = '\x2';

        /// <summary>
        /// Checked against the whole lowercased word before any ending is cut, so a stop word is
        /// dropped outright and never reduced to a stem.
        /// </summary>
        private static readonly HashSet<string> StopWords = new HashSet<string>(
            "и на за в във с със от по при до се да или е са към като че не както това тези този тя той те им ги го които която който което между след през чрез над под без как какво какъв каква какви кой коя кое кои колко защо къде кога a the".Split(' '));

        // Окончания, от най-дългите към късите.
        private static readonly string[] Endings = new string[]
        {
            "ските", "ията", "ите", "ата", "ото", "ият", "ски", "ска", "ско",
            "ова", "ови", "ове", "ния", "ен", "на", "но", "ни", "ия", "ът", "та",
            "то", "те", "ов", "и", "а", "о", "е", "я", "у", "ь"
        };

        /// <summary>
        /// Applied twice: to each index entry whose mask has bit 0 set, and again to a document's
        /// final score when every query term hit with that bit.
        /// </summary>
        private const double NameBoost = 1.6;

        private TechSearchIndex _cards;
        private TechSearchIndex _analyses;

        // null ако думата се отхвърля напълно - твърде къса, или предлог,
        // свързка или местоимение, които се срещат във всеки текст.
        private static string Stem(string t)
        {
            // Returns null for one-character words and stop words. A digit run longer than 16,
            // such as an 18-digit number, is kept as its first 16 digits.
            if (t.Length < 2 || StopWords.Contains(t))
                return null;

            // Числата са кодове, не думи: окончанието им не се отрязва никога.
            if (t.All(char.IsDigit))
                return t.Length > 16 ? t.Substring(0, 16) : t;

            // Only the first ending in list order is cut, and only when at least 4 characters
            // remain. "бетониране" loses "е" and becomes "бетониран", which is then cut to 8 as
            // "бетонира". "вода" keeps its "а", since only 3 letters would remain.
            foreach (string e in Endings)
                if (t.Length - e.Length >= 4 && t.EndsWith(e, StringComparison.Ordinal))
                {
                    t = t.Substring(0, t.Length - e.Length);
                    break;
                }

            // По-дългите думи се съкращават до първите 8 букви.
            return t.Length <= 8 ? t : t.Substring(0, 8);
        }

        /// <summary>
        /// Letters and numeric characters form words, and everything else splits them. "C-25" gives
        /// "c" and "25", and "c" is then dropped as too short.
        /// </summary>
        private static bool IsWordChar(char c)
        {
            return Char.IsLetter(c) || Char.IsNumber(c);
        }

        // Думите на един текст в последователността, в която се срещат.
        // Буквите се свеждат до малки и до стема си. Числата се пазят като
        // цифри, защото те са кодовете на самите работи.
        public static List<string> Tokens(string text)
        {
            List<string> result = new List<string>();
            if (String.IsNullOrEmpty(text))
                return result;

            StringBuilder word = new StringBuilder();
            // The appended space lets the last word be flushed by the same separator branch as all
            // the others.
            string lower = text.ToLowerInvariant() + " ";

            for (int k = 0; k < lower.Length; k++)
            {
                char c = lower[k];
                if (IsWordChar(c))
                    word.Append(c);
                else if (word.Length > 0)
                {
                    string stem = Stem(word.ToString());
                    if (stem != null)
                        result.Add(stem);
                    word.Clear();
                }
            }

            return result;
        }

        // Думите на заявката, сведени по същото правило, без повторенията.
        // Последната, която още се пише, и думите от 4 букви нагоре се
        // сравняват като префикс: "утопя" намира "утопяване" и "утопяем".
        // Числата се сравняват точно.
        public static List<TechQueryTerm> QueryTerms(string query)
        {
            // Distinct keeps first occurrences, so terms follow query order. Example: "стена от
            // тухли" gives "стен" (4 letters, prefix) and "тухл" (last, prefix), while "от" is
            // dropped as a stop word.
            List<string> stems = Tokens(query).Distinct().ToList();
            List<TechQueryTerm> terms = new List<TechQueryTerm>();

            for (int k = 0; k < stems.Count; k++)
            {
                string stem = stems[k];
                bool digits = stem.All(char.IsDigit);
                // A 3-letter stem that is not last is exact, and a digit stem is never a prefix,
                // even when it is last.
                terms.Add(new TechQueryTerm { Stem = stem, Prefix = !digits && (k == stems.Count - 1 || stem.Length >= 4) });
            }

            return terms;
        }

        // Регекс за намиране на формите на заявката в конкретен текст.
        // Префиксните думи и стемовете от 8 букви нагоре се намират като
        // префикс. Останалите се намират точно, само с някое от окончанията.
        public static Regex TermsRegex(IList<TechQueryTerm> terms)
        {
            List<string> safe = new List<string>();
            List<string> exact = new List<string>();

            // Digit stems of 8 or more characters also go to the prefix group, since only the
            // length is checked here.
            foreach (TechQueryTerm term in terms)
                if (term.Prefix || term.Stem.Length >= 8)
                    safe.Add(Regex.Escape(term.Stem));
                else
                    exact.Add(Regex.Escape(term.Stem));

            List<string> parts = new List<string>();
            if (safe.Count > 0)
                parts.Add("(?:" + String.Join("|", safe) + @")[\p{L}\p{N}]*");
            if (exact.Count > 0)
                parts.Add("(?:" + String.Join("|", exact) + ")(?:" + String.Join("|", Endings) + @")?(?![\p{L}\p{N}])");

            if (parts.Count == 0)
                return null;

            // The lookbehind anchors every match at a word start, and IgnoreCase lets the
            // lowercase stems match capitalised text. With no terms, null is returned, and both
            // Snippet and Mark accept that.
            return new Regex(@"(?<![\p{L}\p{N}])(?:" + String.Join("|", parts) + ")", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        // Попаденията за една заявка, по документи.
        public List<TechHit> Search(IList<TechQueryTerm> terms, bool analyses)
        {
            // index-ът за търсене - анализи или техкарти
            TechSearchIndex index = analyses ? _analyses : _cards;
            List<TechHit> hits = new List<TechHit>();
            // With no index of the requested kind, or with no terms, the result is empty.
            if (index == null || terms.Count == 0)
                return hits;

            // best holds each term's highest score per document, with -1 meaning not found. masks
            // ORs the entry masks over all terms, and inName records which terms hit with mask bit
            // 0.
            Dictionary<int, double[]> best = new Dictionary<int, double[]>();   // per term
            Dictionary<int, int> masks = new Dictionary<int, int>();
            Dictionary<int, bool[]> inName = new Dictionary<int, bool[]>();

            int termCount = terms.Count;

            for (int termIndex = 0; termIndex < termCount; termIndex++)
            {
                List<TechSearchIndex.Form> found = index.Lookup(terms[termIndex]);

                HashSet<int> docs = new HashSet<int>();
                foreach (TechSearchIndex.Form form in found)
                    for (int k = 0; k < form.Df; k++)
                        docs.Add(index.Doc(form, k));

                // A document is counted once per term even when several forms hit it, and idf
                // grows as such documents get fewer. With N = 100 and 9 documents, ln(1 + 91.5 /
                // 9.5) ≈ 2.36, while a term found in all 100 gives about 0.005.
                double idf = Math.Log(1 + (index.N - docs.Count + 0.5) / (docs.Count + 0.5));

                foreach (TechSearchIndex.Form form in found)
                {
                    // Forms that are not an exact match for the term count at 0.6 of their weight.
                    double factor = form.Exact ? 1 : 0.6;
                    for (int k = 0; k < form.Df; k++)
                    {
                        int doc = index.Doc(form, k);
                        int mask = index.Mask(form, k);
                        double score = factor * idf * index.Impact(form, k) / 65535d;
                        if ((mask & 1) != 0)
                            score *= NameBoost;

                        double[] row;
                        if (!best.TryGetValue(doc, out row))
                        {
                            row = Enumerable.Repeat(-1d, termCount).ToArray();
                            best.Add(doc, row);
                        }
                        // Only the best form per term and document is kept, so a term found in
                        // several forms is not counted twice. Any score, even 0, beats the -1
                        // marker and marks the term as found.
                        if (score > row[termIndex])
                            row[termIndex] = score;

                        int previous;
                        masks.TryGetValue(doc, out previous);
                        masks[doc] = previous | mask;

                        if ((mask & 1) != 0)
                        {
                            bool[] names;
                            if (!inName.TryGetValue(doc, out names))
                            {
                                names = new bool[termCount];
                                inName.Add(doc, names);
                            }
                            names[termIndex] = true;
                        }
                    }
                }
            }

            foreach (KeyValuePair<int, double[]> doc in best)
            {
                int matched = doc.Value.Count(s => s >= 0);
                // The sum of found terms gets a bonus of 0.5 per extra matched term. Scores 1.0,
                // 0.8 and 0.5 for three terms give 2.3 × 2 = 4.6, while a single term keeps its
                // own score.
                double score = doc.Value.Where(s => s >= 0).Sum() * (1 + 0.5 * (matched - 1));

                bool[] names;
                // The second NameBoost needs every query term to have hit a name-flagged entry in
                // this document.
                if (inName.TryGetValue(doc.Key, out names) && names.All(x => x))
                    score *= NameBoost;

                hits.Add(new TechHit { Doc = doc.Key, Score = score, Mask = masks[doc.Key], All = matched == termCount });
            }

            // Documents containing all terms come first whatever their score. Equal scores fall
            // back to the lower document index, so the order is stable between runs.
            return hits.OrderByDescending(h => h.All).ThenByDescending(h => h.Score).ThenBy(h => h.Doc).ToList();
        }

        // Текста за търсене в една техкарта: заглавието на документа и
        // главите с абзацни текстове и клетките от таблиците. Всичко
        // останало е формат (стилове, цветове) и не се търси.
        // Заглавията на главите се държат отделно, без номерацията, за да
        // се покаже пред изрязъка главата, от която е.
        public static List<string> CardLines(TechCardDocument document)
        {
            // Entry 0 is always the card description, which Snippet treats as having no chapter.
            // Newlines become spaces so that every entry stays one line.
            List<string> lines = new List<string> { (document.Card.Description ?? String.Empty).Replace('\n', ' ') };

            foreach (TechChapter chapter in document.Chapters)
            {
                if (!String.IsNullOrWhiteSpace(chapter.Title))
                    lines.Add("\f" + (String.IsNullOrEmpty(chapter.Number) ? String.Empty : chapter.Number + ". ") + Capitalize(chapter.Title.Trim()));

                foreach (TechBlock block in chapter.Blocks)
                {
                    if (block.Kind == TechBlockKind.Table)
                    {
                        foreach (TechTableRow row in block.Rows)
                        {
                            // A row becomes one line of its non-merged, non-blank cells joined by
                            // " | ". An all-empty row adds nothing, and the continue skips the
                            // table block's own Text.
                            string text = String.Join(" | ", row.Cells.Where(c => !c.IsMerged && !String.IsNullOrWhiteSpace(c.Text)).Select(c => c.Text.Trim().Replace('\n', ' ')));
                            if (text.Length > 0)
                                lines.Add(text);
                        }
                        continue;
                    }

                    if (block.Kind != TechBlockKind.Image && !String.IsNullOrWhiteSpace(block.Text))
                        lines.Add(block.Text.Trim().Replace('\n', ' '));
                }
            }

            return lines;
        }

        // Заглавията на документа са изписани главно, което е
        // причината в оглавянията да се появят “КЛОПКОЕУЛАВЯЩИ” и “ГИПСОКАРТОНЕНИ”.
        // Заглавието, което е изцяло с главни букви, се показва като изречение:
        // само първата буква главна. Заглавието с малки и с главни букви се
        // запазва така, както е.
        public static string Capitalize(string title)
        {
            // A title with no letters, or with any lowercase letter, is returned unchanged.
            // Otherwise "ГИПСОКАРТОНЕНИ СТЕНИ" becomes "Гипсокартонени стени", and a leading digit
            // leaves the whole title lowercase.
            List<char> letters = title.Where(Char.IsLetter).ToList();
            if (letters.Count == 0 || letters.Any(Char.IsLower))
                return title;

            string lower = title.ToLowerInvariant();
            return Char.ToUpperInvariant(lower[0]) + lower.Substring(1);
        }

        // Най-изразителният ред на документа: редът с повече различни
        // стемове, после с повече общи попадения.
        public static string Snippet(IList<string> lines, IList<TechQueryTerm> terms, int max, ref string chapter)
        {
            Regex regex = TermsRegex(terms);
            double bestScore = Double.MinValue;
            string bestLine = null;
            chapter = String.Empty;

            string current = String.Empty;

            for (int k = 0; k < lines.Count; k++)
            {
                string line = lines[k];

                // \f отбелязва заглавията на главите от CardLines.
                if (line.Length > 0 && line[0] == '\f')
                    current = line.Substring(1);
                else if (regex != null)
                {
                    MatchCollection hits = regex.Matches(line);
                    if (hits.Count > 0)
                    {
                        HashSet<int> distinct = new HashSet<int>();
                        foreach (Match m in hits)
                        {
                            string word = m.Value.ToLowerInvariant();
                            // A word counts for every term whose stem it begins with, and
                            // exact-form matches count too, since they also begin with the stem.
                            for (int t = 0; t < terms.Count; t++)
                                if (word.StartsWith(terms[t].Stem, StringComparison.Ordinal))
                                    distinct.Add(t);
                        }

                        // Distinct terms dominate, repeated hits add at most 25, and length costs
                        // at most 4. Two terms with three hits in a 400-character line score 200 +
                        // 15 - 2 = 213, which beats one term with ten hits in a short line at
                        // about 125.
                        double score = distinct.Count * 100 + Math.Min(hits.Count, 5) * 5 - Math.Min(line.Length, 800) / 200.0;
                        // Strictly greater, so among equal scores the earliest line is kept.
                        if (score > bestScore)
                        {
                            bestScore = score;
                            bestLine = line;
                            chapter = k == 0 ? String.Empty : current;
                        }
                    }
                }
            }

            // When no line matched, or there is no regex, entry 0 is returned cut to max
            // characters plus an ellipsis, with the chapter left empty.
            if (bestLine == null)
            {
                string first = lines.Count > 0 ? lines[0].Trim() : String.Empty;
                return first.Length <= max ? first : first.Substring(0, max) + "…";
            }

            return Mark(WindowAround(bestLine, regex, max), regex);
        }

        // Изрязък от реда около първото съвпадение, с до 45 знака преди него,
        // за да не остане съвпадението извън показания текст.
        private static string WindowAround(string line, Regex regex, int max)
        {
            if (line.Length <= max)
                return line;

            Match hit = regex.Match(line);
            int anchor = hit.Success ? hit.Index : 0;
            // The start moves forward past the next space if that space still lies before the
            // match, so the window does not open mid-word. A match at 100 gives 55, and a space at
            // 58 moves the start to 59.
            int from = Math.Max(0, anchor - 45);

            if (from > 0)
            {
                int space = line.IndexOf(' ', from);
                if (space >= 0 && space < anchor)
                    from = space + 1;
            }

            string text = line.Substring(from, Math.Min(max, line.Length - from));

            // When text remains on the right, the cut is pulled back to the last space if it lies
            // beyond 60% of max (past 72 for max 120), and an ellipsis marks the cut. A leading
            // ellipsis marks a cut on the left.
            if (from + max < line.Length)
            {
                int space = text.LastIndexOf(' ');
                if (space > max * 0.6)
                    text = text.Substring(0, space);
                text += "…";
            }

            return (from > 0 ? "…" : String.Empty) + text;
        }

        public static string Mark(string text, Regex regex)
        {
            // Null text gives an empty string, and a null regex leaves the text unmarked.
            if (regex == null || String.IsNullOrEmpty(text))
                return text ?? String.Empty;

            // Every match in the text is wrapped, not only the first one that WindowAround
            // anchored on.
            return regex.Replace(text, m => MarkStart + m.Value + MarkEnd);
        }
    }

    // Една дума от заявката и дали се сравнява като префикс.
    public class TechQueryTerm
    {
        public string Stem { get; set; }
        public bool Prefix { get; set; }
    }

    // Едно попадение: индексът на документа, оценката, маската на частите,
    // в които е намерено, и дали всички думи са намерени.
    public class TechHit
    {
        /// <summary>
        /// Doc is the document's position in the searched index. Mask bit 0 is the bit that Search
        /// rewards with NameBoost.
        /// </summary>
        public int Doc { get; set; }
        public double Score { get; set; }
        public int Mask { get; set; }
        public bool All { get; set; }
    }
}
