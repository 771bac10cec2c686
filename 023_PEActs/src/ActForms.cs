/*
 * Loads the built-in templates from embedded resources on first use and keeps them for the life of
 * the process. Lookup by number, the mandatory forms per building category, reading a category
 * from free text, and a print-order rank all work on normalised form numbers. The lock makes
 * concurrent first calls parse the resources only once, and the same cached list is returned to
 * every caller afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace PEActs
{
    public static class ActForms
    {
        /// <summary>
        /// This order sets the order of All. Each entry is matched to a resource whose name ends in
        /// "obr-&lt;entry&gt;.txt".
        /// </summary>
        private static readonly string[] Files = new string[]
        {
            "01", "02", "02a", "03", "04", "05", "06", "07", "08", "09", "10",
            "11", "12", "13", "14", "15", "16", "17"
        };

        private static readonly object Sync = new object();
        private static List<ActForm> _all;

        public static IList<ActForm> All
        {
            get
            {
                lock (Sync)
                {
                    // The null check runs inside the lock, so Load runs at most once while the
                    // list is still null.
                    if (_all == null) { _all = Load(); }

                    return _all;
                }
            }
        }

        public static ActForm Find(string id)
        {
            // The input is normalised, but form.Id is compared as written after @образец. A
            // template is found only if its Id is already in normalised form, such as "2а" rather
            // than "02a".
            string wanted = NormalizeId(id);
            foreach (ActForm form in All)
            {
                if (form.Id == wanted) { return form; }
            }

            return null;
        }

        // „обр. 02а“, „образец № 2а“ → „2а“. Кирилското и латинското а се свеждат до едно.
        public static string NormalizeId(string id)
        {
            // Lowercasing happens before the Latin a is swapped, so "A" is covered too. Because
            // "обр." is removed before "обр", the dot goes with it. For example, "Обр. 02A"
            // becomes "обр. 02а", then " 02а", then "02а", then "2а".
            string value = (id ?? string.Empty).ToLowerInvariant().Replace('a', 'а');
            foreach (string noise in new string[] { "образец", "обр.", "обр", "№", "приложение" })
            {
                value = value.Replace(noise, string.Empty);
            }

            value = value.Replace(" ", string.Empty).Replace("\u00A0", string.Empty);
            // Leading zeros are stripped, but one character is always kept, so "00" becomes "0".
            while (value.Length > 1 && value[0] == '0')
            {
                value = value.Substring(1);
            }

            return value;
        }

        public static IList<string> MandatoryForms(int category)
        {
            if (category >= 1 && category <= 3)
            {
                // The entries are normalised ids. "2/2а" is one entry, not two.
                return new string[] { "2/2а", "3", "4", "5", "6", "7", "10", "11", "12", "14", "15", "16", "17" };
            }

            if (category == 4 || category == 5)
            {
                return new string[] { "2/2а", "3", "4", "7", "12", "14", "15" };
            }

            // Any category outside 1 to 5, including the 0 returned by ParseCategory, gets an
            // empty list.
            return new string[0];
        }

        // „I кат.“, „втора“, „VI“ → 1..6, 0 когато не се разпознава.
        public static int ParseCategory(string text)
        {
            string value = Regex.Replace((text ?? string.Empty).ToLowerInvariant(), @"\s+", " ").Trim();
            // A standalone digit from 1 to 6 takes precedence over words and numerals. For
            // example, "3 кат." gives 3.
            Match m = Regex.Match(value, @"\b([1-6])\b");
            if (m.Success)
            {
                return int.Parse(m.Groups[1].Value);
            }

            string[] bgWords = new string[] { "шеста", "пета", "четвърта", "трета", "втора", "първа" };
            for (int i = 0; i < bgWords.Length; i++)
            {
                // This is a substring test, and the index is mapped so "шеста" gives 6 and "първа"
                // gives 1.
                if (value.Contains(bgWords[i])) { return 6 - i; }
            }

            // Cyrillic "і" and "х" are mapped to Latin so that numerals typed in mixed script
            // still match.
            value = value.Replace('і', 'i').Replace('х', 'x');
            string[] romans = new string[] { "vi", "iv", "v", "iii", "ii", "i" };
            int[] romanValues = new int[] { 6, 4, 5, 3, 2, 1 };
            for (int i = 0; i < romans.Length; i++)
            {
                // A numeral counts only when no Latin or Cyrillic letter is next to it. For
                // example, "VI кат." gives 6, while "vi" inside a word is ignored.
                if (Regex.IsMatch(value, "(^|[^a-zа-я])" + romans[i] + "($|[^a-zа-я])")) { return romanValues[i]; }
            }

            return 0;
        }

        public static int RankOf(string formId)
        {
            // Lower ranks come first. Ids not listed get 4 and sort between "6" and "14". The ids
            // must be normalised, so "02" falls to the default.
            switch (formId)
            {
                case "1": return 0;
                case "2а": case "2": case "4": return 1;
                case "5": return 2;
                case "6": return 3;
                case "14": return 6;
                case "15": case "17": return 7;
                case "16": return 8;
                default: return 4;
            }
        }

        private static List<ActForm> Load()
        {
            Assembly asm = typeof(ActForms).Assembly;
            string[] resources = asm.GetManifestResourceNames();
            List<ActForm> all = new List<ActForm>();
            foreach (string file in Files)
            {
                string suffix = "obr-" + file + ".txt";
                string resource = null;
                foreach (string r in resources)
                {
                    // The suffix test ignores case. If more than one resource matches, the last
                    // one wins.
                    if (r.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) { resource = r; }
                }

                // A file with no resource is skipped silently, so All can hold fewer forms than
                // Files lists.
                if (resource == null) { continue; }

                using (Stream input = asm.GetManifestResourceStream(resource))
                using (StreamReader reader = new StreamReader(input, Encoding.UTF8))
                {
                    all.Add(ActFormParser.Parse(reader.ReadToEnd(), null));
                }
            }

            return all;
        }
    }
}
