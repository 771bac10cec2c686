/*
 * Models a workbook in memory: a list of named sheets, each storing cells in a dictionary keyed by
 * packed row and column, together with style operations, merges, column widths, row heights, view
 * options and print settings. The used range is tracked as cells are added and recalculated only
 * when needed after removals. Snapshot copies the workbook sheet by sheet through CopyTo, so the
 * copy's collections can change on their own while cell and style objects are shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    // Книга.
    //
    // Снимката на книгата копира листовете с клетките, стиловете,
    // сливанията и размерите им.

    // Настройки на печата.
    public sealed class ScriptPrintSettings
    {
        public string Paper { get; set; }
        public bool? Landscape { get; set; }
        public ScriptFit? Fit { get; set; }
        public int RepeatTop { get; set; }
        public int RepeatBottom { get; set; }
        public CellRange? Area { get; set; }
        public double? MarginTop { get; set; }
        public double? MarginBottom { get; set; }
        public double? MarginLeft { get; set; }
        public double? MarginRight { get; set; }
        public bool? CenterHorizontally { get; set; }
        public bool? Gridlines { get; set; }
        public string HeaderLeft { get; set; }
        public string HeaderCenter { get; set; }
        public string HeaderRight { get; set; }
        public string FooterLeft { get; set; }
        public string FooterCenter { get; set; }
        public string FooterRight { get; set; }

        public ScriptPrintSettings Clone()
        {
            // A memberwise copy: every member is a string, a nullable value, an int or a nullable
            // struct, so the clone does not share mutable state.
            return (ScriptPrintSettings)MemberwiseClone();
        }
    }

    public sealed class ScriptWorkbook
    {
        private readonly List<ScriptSheet> _sheets = new List<ScriptSheet>();

        public IList<ScriptSheet> Sheets { get { return _sheets; } }
        public string FontName { get; set; }
        public double? FontSize { get; set; }
        /// <summary>
        /// Added up across all sheets each time it is read.
        /// </summary>
        public int CellCount { get { return _sheets.Sum(x => x.CellCount); } }

        public ScriptSheet FindSheet(string name)
        {
            // Matches names ignoring case under the current culture; the first match wins, and
            // null is returned if there is none.
            return _sheets.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Existing names are not checked, so with duplicate names FindSheet returns the one added
        /// first.
        /// </summary>
        public ScriptSheet AddSheet(string name)
        {
            var sheet = new ScriptSheet(this, name);
            _sheets.Add(sheet);
            return sheet;
        }

        public ScriptWorkbook Snapshot()
        {
            // Font settings are copied; each sheet is then copied into the new workbook so its
            // Workbook property points at the copy.
            var copy = new ScriptWorkbook { FontName = FontName, FontSize = FontSize };
            foreach (var sheet in _sheets)
                copy._sheets.Add(sheet.CopyTo(copy));
            return copy;
        }

        public override string ToString()
        {
            // Each sheet is listed with its used range text.
            return _sheets.Count == 0 ? "книга без листове" : "книга: " + string.Join(", ", _sheets.Select(x => x.Name + " (" + x.UsedRangeText + ")"));
        }
    }

    public sealed class ScriptSheet
    {
        /// <summary>
        /// Keyed by Key(row, column), so each position holds at most one cell.
        /// </summary>
        private readonly Dictionary<long, ScriptCell> _cells = new Dictionary<long, ScriptCell>();
        private readonly List<ScriptStyleOperation> _styles = new List<ScriptStyleOperation>();
        private readonly List<CellRange> _merges = new List<CellRange>();
        private readonly SortedDictionary<int, double> _widths = new SortedDictionary<int, double>();
        private readonly SortedDictionary<int, double> _heights = new SortedDictionary<int, double>();
        /// <summary>
        /// Highest row and column among stored cells, 0 for an empty sheet; they are valid only
        /// while _boundsDirty is false.
        /// </summary>
        private int _lastRow;
        private int _lastColumn;
        private bool _boundsDirty;

        internal ScriptSheet(ScriptWorkbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
        }

        public ScriptWorkbook Workbook { get; private set; }
        public string Name { get; private set; }
        public int CellCount { get { return _cells.Count; } }
        public IList<ScriptStyleOperation> Styles { get { return _styles; } }
        public IList<CellRange> Merges { get { return _merges; } }
        public IDictionary<int, double> ColumnWidths { get { return _widths; } }
        public IDictionary<int, double> RowHeights { get { return _heights; } }
        public CellRange? Freeze { get; set; }
        public CellRange? Filter { get; set; }
        public ScriptPrintSettings Print { get; set; }
        public bool? ShowGridlines { get; set; }
        public int? Zoom { get; set; }
        public string TabColor { get; set; }

        public int LastRow { get { UpdateBounds(); return _lastRow; } }
        public int LastColumn { get { UpdateBounds(); return _lastColumn; } }
        /// <summary>
        /// Gives the empty-sheet text when there are no cells; otherwise the range from row 1,
        /// column 1 to the last row and column.
        /// </summary>
        public string UsedRangeText { get { return LastRow == 0 ? "празен" : new CellRange(1, 1, LastRow, LastColumn).ToString(); } }

        /// <summary>
        /// The row goes in the bits above 15 and the column in the low 15 bits; for example, row 3,
        /// column 2 gives 3 × 32768 + 2 = 98306. Decoding back assumes the column is at most
        /// 0x7FFF.
        /// </summary>
        private static long Key(int row, int column) { return ((long)row << 15) | (long)column; }

        public ScriptCell GetCell(int row, int column)
        {
            ScriptCell cell;
            return _cells.TryGetValue(Key(row, column), out cell) ? cell : null;
        }

        public void SetCell(int row, int column, ScriptCell cell)
        {
            long key = Key(row, column);
            // Passing null removes the cell; bounds become stale only if something was actually
            // removed.
            if (cell == null)
            {
                if (_cells.Remove(key)) _boundsDirty = true;
            }
            else
            {
                _cells[key] = cell;
                // While the bounds are stale, growth is not tracked here; the full rescan in
                // UpdateBounds will pick it up.
                if (!_boundsDirty)
                {
                    _lastRow = Math.Max(_lastRow, row);
                    _lastColumn = Math.Max(_lastColumn, column);
                }
            }
        }

        public IEnumerable<KeyValuePair<CellRange, ScriptCell>> Cells
        {
            // Ordering by key sorts row by row and then by column, because the row sits in the
            // high bits.
            get { return _cells.OrderBy(x => x.Key).Select(x => new KeyValuePair<CellRange, ScriptCell>(new CellRange((int)(x.Key >> 15), (int)(x.Key & 0x7FFF)), x.Value)); }
        }

        private void UpdateBounds()
        {
            // Rescans every key only after a removal; an empty sheet gives 0 and 0.
            if (!_boundsDirty) return;
            _lastRow = 0;
            _lastColumn = 0;
            foreach (long key in _cells.Keys)
            {
                _lastRow = Math.Max(_lastRow, (int)(key >> 15));
                _lastColumn = Math.Max(_lastColumn, (int)(key & 0x7FFF));
            }
            _boundsDirty = false;
        }

        internal ScriptSheet CopyTo(ScriptWorkbook workbook)
        {
            var copy = new ScriptSheet(workbook, Name)
            {
                Freeze = Freeze,
                Filter = Filter,
                Print = Print == null ? null : Print.Clone(),
                ShowGridlines = ShowGridlines,
                Zoom = Zoom,
                TabColor = TabColor,
                _lastRow = LastRow,
                _lastColumn = LastColumn
            };
            // The copy gets its own dictionaries and lists, but the ScriptCell and
            // ScriptStyleOperation objects in them are the same references.
            foreach (var pair in _cells)
                copy._cells.Add(pair.Key, pair.Value);
            copy._styles.AddRange(_styles);
            copy._merges.AddRange(_merges);
            foreach (var pair in _widths)
                copy._widths.Add(pair.Key, pair.Value);
            foreach (var pair in _heights)
                copy._heights.Add(pair.Key, pair.Value);
            return copy;
        }

        public override string ToString()
        {
            // Shows the sheet name in quotes followed by its used range text.
            return "лист „" + Name + "“ (" + UsedRangeText + ")";
        }
    }
}
