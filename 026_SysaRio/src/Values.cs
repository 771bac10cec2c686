/*
 * Defines the runtime containers that ValueOps formats, compares and sorts: a list that becomes a
 * table once it has column names, an ordered record, a date without time, and a keyword value.
 * Records keep keys in first-insertion order and track which keys are columns in a separate set.
 * Clone rebuilds both the order and the column marks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SysaRio
{
    /// <summary>
    /// Списък от стойности; с имена на колоните е таблица.
    /// </summary>
    public sealed class ScriptList
    {
        public ScriptList()
        {
            Items = new List<object>();
        }

        public ScriptList(IEnumerable<object> items)
        {
            // The sequence is copied into a new list, so later changes to the source collection do
            // not reach this one.
            Items = new List<object>(items);
        }

        /// <summary>Елементите.</summary>
        public List<object> Items { get; private set; }

        /// <summary>
        /// Имена на колоните при таблица; при обикновен списък е null.
        /// </summary>
        public List<string> Columns { get; set; }

        /// <summary>
        /// Assigning any list to Columns, even an empty one, turns the list into a table as far as
        /// TypeName is concerned.
        /// </summary>
        public bool IsTable
        {
            get { return Columns != null; }
        }

        public int Count
        {
            get { return Items.Count; }
        }
    }

    /// <summary>Запис: подредени, именувани стойности.</summary>
    public sealed class ScriptRecord
    {
        /// <summary>
        /// _keys supplies the order used by ToText and Clone, and _values the ordinal,
        /// case-sensitive lookup; Set keeps the two in step.
        /// </summary>
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, object> _values =
            new Dictionary<string, object>(StringComparer.Ordinal);
        /// <summary>
        /// Created on the first SetColumn, so a record without columns keeps it null and column
        /// lookups fall back to plain keys.
        /// </summary>
        private HashSet<string> _columns;

        /// <summary>Източникът на записа.</summary>
        public object Source { get; set; }

        /// <summary>Таблицата, от която е записът.</summary>
        public string SourceTable { get; set; }

        public object Item { get; set; }

        /// <summary>Файлът, от който е прочетен.</summary>
        public string FromFile { get; set; }

        /// <summary>
        /// Дали записът е само за четене.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public IList<string> Keys
        {
            get { return _keys; }
        }

        public int Count
        {
            get { return _keys.Count; }
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool TryGet(string key, out object value)
        {
            return _values.TryGetValue(key, out value);
        }

        public object Get(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Overwriting keeps the key's original position; only new keys are appended.
        /// </summary>
        public void Set(string key, object value)
        {
            if (!_values.ContainsKey(key))
            {
                _keys.Add(key);
            }

            _values[key] = value;
        }

        /// <summary>Задава стойност и отбелязва ключа като колона.</summary>
        public void SetColumn(string name, object value)
        {
            Set(name, value);
            if (_columns == null)
            {
                _columns = new HashSet<string>(StringComparer.Ordinal);
            }

            // Adding a name twice leaves the set unchanged, while Set above still replaces the
            // value.
            _columns.Add(name);
        }

        public bool IsColumn(string key)
        {
            return _columns != null && _columns.Contains(key);
        }

        /// <summary>Имената на колоните.</summary>
        public IEnumerable<string> ColumnNames
        {
            // Empty when there are no columns; the set's enumeration order need not follow key
            // order.
            get { return _columns ?? (IEnumerable<string>)new string[0]; }
        }

        /// <summary>Колона по име (без значение на регистъра) — при записи без колони по ключ.</summary>
        public bool TryGetColumn(string name, out object value)
        {
            // The name is trimmed first. An exact ordinal hit wins, then the first column equal
            // under the current culture ignoring case. Once any column exists, keys that are not
            // columns cannot be found here.
            value = null;
            if (name == null)
            {
                return false;
            }

            string trimmed = name.Trim();
            if (_columns == null)
            {
                return _values.TryGetValue(trimmed, out value);
            }

            if (_columns.Contains(trimmed))
            {
                return _values.TryGetValue(trimmed, out value);
            }

            foreach (string column in _columns)
            {
                if (string.Equals(column, trimmed, StringComparison.CurrentCultureIgnoreCase))
                {
                    return _values.TryGetValue(column, out value);
                }
            }

            return false;
        }

        /// <summary>Копие на записа, без да пипа оригинала.</summary>
        public ScriptRecord Clone(bool keepSource)
        {
            // Keys are replayed in order with their column marks. Values are stored by reference,
            // so a nested list or record is shared with the original, and IsReadOnly is not
            // carried over.
            ScriptRecord copy = new ScriptRecord();
            foreach (string key in _keys)
            {
                if (IsColumn(key))
                {
                    copy.SetColumn(key, _values[key]);
                }
                else
                {
                    copy.Set(key, _values[key]);
                }
            }

            if (keepSource)
            {
                copy.Source = Source;
                copy.SourceTable = SourceTable;
                copy.Item = Item;
                copy.FromFile = FromFile;
            }

            return copy;
        }
    }

    /// <summary>Календарна дата без час.</summary>
    public sealed class ScriptDate : IComparable<ScriptDate>
    {
        public ScriptDate(DateTime value)
        {
            // The time of day is dropped, so equality and ordering work on whole days.
            Value = value.Date;
        }

        public DateTime Value { get; private set; }

        public int CompareTo(ScriptDate other)
        {
            // A null other counts as smaller, so this date sorts after it.
            return other == null ? 1 : Value.CompareTo(other.Value);
        }

        public override bool Equals(object obj)
        {
            ScriptDate other = obj as ScriptDate;
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            // Day, month and year with two-digit day and month, independent of the current
            // culture.
            return Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Ключова дума като стойност.</summary>
    public sealed class ScriptKeyword
    {
        public ScriptKeyword(string word)
        {
            Word = word;
        }

        public string Word { get; private set; }

        public override string ToString()
        {
            return Word;
        }
    }
}
