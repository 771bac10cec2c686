/*
 * Holds named tables of read-only records for scripts, plus one project record. Each name is
 * either an available table or is marked unavailable with a reason. AddTable and SetUnavailable
 * move a name between these two states and clear the other entry. AddRow builds each record in
 * column order and converts values into the script's number, text, true/false and date types.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SysaRio
{
    // Таблици от записи.
    //
    // Таблица е списък на записи; добавените записи са само за четене.

    // Таблици в паметта; за недостъпна таблица се връща причината ѝ.
    public sealed class ScriptTableSet : IScriptTables
    {
        /// <summary>
        /// Ordinal comparer, so table names are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, ScriptList> _tables = new Dictionary<string, ScriptList>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _unavailable = new Dictionary<string, string>(StringComparer.Ordinal);

        public ScriptRecord Project { get; set; }

        public ScriptTableSet()
        {
            Project = new ScriptRecord { IsReadOnly = true };
        }

        public ScriptList AddTable(string name, IEnumerable<string> fields)
        {
            // Copies the field names, so later changes to the caller's sequence do not alter the
            // columns.
            var table = new ScriptList { Columns = new List<string>(fields) };
            // Adding a name again replaces the earlier table and its rows.
            _tables[name] = table;
            _unavailable.Remove(name);
            return table;
        }

        public void SetUnavailable(string name, string reason)
        {
            _tables.Remove(name);
            _unavailable[name] = reason;
        }

        // Полетата следват реда на колоните, след тях идват допълнителните колони.
        public static ScriptRecord AddRow(ScriptList table, string tableName, IDictionary<string, object> fields, IList<KeyValuePair<string, object>> columns, object source)
        {
            var row = new ScriptRecord { Source = source, SourceTable = tableName };
            foreach (string column in table.Columns)
            {
                object value;
                // A field missing from the dictionary leaves value null, so the record still gets
                // every column.
                fields.TryGetValue(column, out value);
                row.Set(column, Normalize(value));
            }
            if (columns != null)
                foreach (var pair in columns)
                    row.SetColumn(pair.Key, Normalize(pair.Value));
            // The record is locked only after all fields are set, since setting comes first.
            row.IsReadOnly = true;
            table.Items.Add(row);
            return row;
        }

        public static object Normalize(object value)
        {
            if (value == null || value is double || value is string || value is bool || value is ScriptDate) return value;
            // Every numeric type becomes double; for example, int 7 becomes 7.0 and decimal 2.5m
            // becomes 2.5.
            if (value is int) return (double)(int)value;
            if (value is long) return (double)(long)value;
            if (value is float) return (double)(float)value;
            if (value is decimal) return (double)(decimal)value;
            if (value is DateTime) return new ScriptDate((DateTime)value);
            // Any other type is stored as its ToString text.
            return value.ToString();
        }

        public bool TryGetTable(string name, out ScriptList table, out string reason)
        {
            reason = null;
            if (_tables.TryGetValue(name, out table)) return true;
            // If the name is neither a table nor marked unavailable, reason stays null and the
            // result is false.
            _unavailable.TryGetValue(name, out reason);
            return false;
        }

        public ScriptRecord GetProject()
        {
            return Project;
        }
    }
}
