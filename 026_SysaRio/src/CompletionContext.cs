/*
 * Carries the data completion draws on: fields, tables, marking subjects with their counts, extra
 * columns, row codes and keywords, plus a switch for functions. The caller fills the lists and
 * passes the context to QueryCompletion.Complete, which reads each list only where the cursor
 * position calls for it.
 */
using System.Collections.Generic;

namespace SysaRio
{
    // What to complete with. Everything is optional - empty fields just give fewer suggestions.
    public sealed class CompletionContext
    {
        /// <summary>
        /// Every list starts empty and has a private setter, so the lists are never null and
        /// callers add to them rather than replace them; IncludeFunctions starts false.
        /// </summary>
        public CompletionContext()
        {
            Fields = new List<KeyValuePair<string, string>>();
            Tables = new List<string>();
            Subjects = new List<KeyValuePair<string, int>>();
            Columns = new List<string>();
            RowCodes = new List<KeyValuePair<string, string>>();
            Keywords = new List<KeyValuePair<string, string>>();
        }

        // The fields of the current place, each with its description.
        public List<KeyValuePair<string, string>> Fields { get; private set; }

        // The names of the tables.
        public List<string> Tables { get; private set; }

        // The markings' "ПРЕДМЕТ" values, with the number of markings each is in.
        public List<KeyValuePair<string, int>> Subjects { get; private set; }

        // The markings' own columns: Ниво, Обхват.
        public List<string> Columns { get; private set; }

        // The codes of the rows, each with its description: РЕД 17 - "СУМА ТЕГЛО ОТ АРМИРОВКА".
        public List<KeyValuePair<string, string>> RowCodes { get; private set; }

        // The statement's own words: ОТ, ПО, КЪДЕТО… with what each does.
        public List<KeyValuePair<string, string>> Keywords { get; private set; }

        // Whether the functions are offered too.
        public bool IncludeFunctions { get; set; }
    }
}
