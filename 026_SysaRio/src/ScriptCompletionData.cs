/*
 * Gathers completion data from the project's tables. For every catalogued table that is present,
 * it collects the column names found in its records. From the МАРКИРОВКИ table it also takes the
 * ПРЕДМЕТ values and counts how often each occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    // What completion knows from the project's tables: the markings' "ПРЕДМЕТ" values
    // and each table's column names.
    public sealed class ScriptCompletionData
    {
        public ScriptCompletionData()
        {
            Subjects = new List<KeyValuePair<string, int>>();
            Columns = new Dictionary<string, IList<string>>(StringComparer.Ordinal);
        }

        // Where the box stands.
        public string Place { get; set; }

        // The markings' "ПРЕДМЕТ" values, with how many markings each is in.
        public List<KeyValuePair<string, int>> Subjects { get; private set; }

        // Each table's column names, under the table's name.
        public Dictionary<string, IList<string>> Columns { get; private set; }

        // Collected from the project's tables.
        public static ScriptCompletionData FromTables(IScriptTables tables, string place)
        {
            ScriptCompletionData data = new ScriptCompletionData { Place = place };
            // Without tables the data is returned empty, with only Place set.
            if (tables == null)
                return data;

            foreach (TableInfo info in TableCatalog.All)
            {
                ScriptList list; string anyTable;
                // A table that cannot be got or has a null list is skipped and stays out of
                // Columns.
                if (!tables.TryGetTable(info.Name, out list, out anyTable) || list == null)
                    continue;

                // Column names are gathered across all records, compared case-insensitively in the
                // current culture, keeping the first spelling met; a table is stored only with at
                // least one name.
                List<string> columns = new List<string>();
                foreach (ScriptRecord record in list.Items.OfType<ScriptRecord>())
                    foreach (string name in record.ColumnNames)
                        if (!columns.Contains(name, StringComparer.CurrentCultureIgnoreCase))
                            columns.Add(name);
                if (columns.Count > 0)
                    data.Columns[info.Name] = columns;

                if (info.Name != "МАРКИРОВКИ") continue;
                // Each record's ПРЕДМЕТ is turned to text and trimmed, blanks are dropped, and
                // values equal ignoring case are counted together under the first spelling; e.g.
                // Плочи, плочи and Стени give Плочи 2 and Стени 1.
                foreach (IGrouping<string, string> group in list.Items.OfType<ScriptRecord>().Select(x => ValueOps.ToText(x.Get("ПРЕДМЕТ")).Trim()).Where(x => x.Length > 0).GroupBy(x => x, StringComparer.CurrentCultureIgnoreCase))
                    data.Subjects.Add(new KeyValuePair<string, int>(group.Key, group.Count()));
            }

            return data;
        }
    }
}
