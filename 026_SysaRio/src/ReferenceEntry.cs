// --------------------------------------------------------------------
// ScriptReference.cs - one entry of the script reference: a word of
// the language with its group, syntax, a description and an example.
// More words that lead to this entry are in OtherWords.
// --------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio {
    public sealed class ReferenceEntry {
        /// <summary>
        /// Null syntax, description and example become empty strings, so Summary and searching
        /// never meet null in them. Group and Word are stored as given.
        /// </summary>
        public ReferenceEntry(string group, string word, string syntax, string description,
                              string example, params string[] otherWords) {
            Group = group;
            Word = word;
            Syntax = syntax ?? string.Empty;
            Description = description ?? string.Empty;
            Example = example ?? string.Empty;
            OtherWords = otherWords ?? new string[0];
        }

        public string Group { get; private set; }
        public string Word { get; private set; }
        public string Syntax { get; private set; }
        public string Description { get; private set; }
        public string Example { get; private set; }
        public IList<string> OtherWords { get; private set; }

        // The first sentence of the description.
        public string Summary {
            get {
                int dot = Description.IndexOf(". ", StringComparison.Ordinal);
                // Cuts at the first ". ", so "Дата. Пример" gives "Дата". With no such break, or
                // one at index 0, the whole text is returned without trailing dots.
                return dot > 0 ? Description.Substring(0, dot) : Description.TrimEnd('.');
            }
        }

        public bool Matches(string text) {
            // A blank filter matches every entry, so an empty search shows the whole reference.
            if (String.IsNullOrWhiteSpace(text)) {
                return true;
            }
            text = text.Trim();
            // Searches every text except Group, as a substring in the current culture, ignoring
            // case.
            return Contains(Word, text) || Contains(Syntax, text) || Contains(Description, text) || Contains(Example, text)
                || OtherWords.Any(x => Contains(x, text));
        }

        private static bool Contains(string where, string what) {
            // The null check covers Word and the extra words, which the constructor does not
            // replace.
            return where != null && where.IndexOf(what, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        public override string ToString() {
            return Word;
        }
    }
}
