/*
 * Gives one type for working with part of a sheet, whether it names cells, whole columns, whole
 * rows or the whole sheet. The Kind recorded at creation decides how reads and writes spread.
 * Reads come from the top-left cell. Writing a value or formula goes through ForEachCell, which
 * creates cells as needed and clips whole columns or rows to the sheet's used area. Format changes
 * go through ChangeFormat, which for columns, rows or the sheet rewrites the stored default
 * formats as well as existing cells. Cells sit in the worksheet's CellMap under a long key that
 * holds the row above bit 15 and the column in the low 15 bits. Merges, the autofilter and formats
 * all live on the worksheet, so a range holds nothing of its own beyond its bounds and kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QualeTo
{
    /// <summary>Клетка, диапазон, колона, ред или целият лист - едно и също API.
    /// 
    /// Зададеното върху колона или ред се прилага до края на листа. Прочетеното се взима от горния ляв ъгъл.</summary>
    public sealed class XlsxRange : XlsxAddress, IEnumerable<XlsxRange>, IDisposable
    {
        internal enum Kind
        {
            Cells,
            Sheet,
            Column,
            Row
        }

        /// <summary>
        /// Ranges built by the indexers and by ChangeEdge are always Cells.
        /// </summary>
        private readonly Kind _kind;

        internal XlsxRange(XlsxWorksheet sheet, int fromRow, int fromColumn, int toRow, int toColumn, Kind kind)
            : base(fromRow, fromColumn, toRow, toColumn)
        {
            Worksheet = sheet;
            _kind = kind;
        }

        public XlsxWorksheet Worksheet { get; private set; }

        /// <summary>Едноклетъчен диапазон по ред и колона - 1-базирани.</summary>
        public XlsxRange this[int row, int column]
        {
            // Coordinates are absolute on the sheet, not relative to this range, so [1, 1] on any
            // range gives A1. Values outside the sheet throw from Check before the range is built.
            get { return new XlsxRange(Worksheet, Check(row, true), Check(column, false), row, column, Kind.Cells); }
        }

        /// <summary>Диапазон по четири числа.</summary>
        public XlsxRange this[int fromRow, int fromColumn, int toRow, int toColumn]
        {
            get
            {
                // Each bound must lie between 1 and the sheet limit, or
                // ArgumentOutOfRangeException is thrown.
                Check(fromRow, true);
                Check(toRow, true);
                Check(fromColumn, false);
                Check(toColumn, false);
                return new XlsxRange(Worksheet, fromRow, fromColumn, toRow, toColumn, Kind.Cells);
            }
        }

        /// <summary>Диапазон по адрес - "A1", "A1:C5" или съкратен колонен/редов диапазон.</summary>
        public XlsxRange this[string address]
        {
            get
            {
                int fromRow;
                int fromColumn;
                int toRow;
                int toColumn;
                // Text that does not parse throws ArgumentException naming the address. A parsed
                // address still yields Kind.Cells, so a column address such as "A:C" reaches the
                // whole-column paths only through the IsWholeColumns and IsWholeRows checks.
                if (!TryParse(address, out fromRow, out fromColumn, out toRow, out toColumn))
                {
                    throw new ArgumentException("Невалиден адрес: " + address, "address");
                }

                return new XlsxRange(Worksheet, fromRow, fromColumn, toRow, toColumn, Kind.Cells);
            }
        }

        /// <summary>Клетките, които са записани, една по една - като клетъчен диапазон.</summary>
        public IEnumerator<XlsxRange> GetEnumerator()
        {
            // Each key is decoded as row = key >> 15 and column = key & 0x7FFF. For example, row
            // 2, column 3 is stored as 2 * 32768 + 3 = 65539. Only cells present in CellMap are
            // visited, so empty cells inside the range are skipped.
            IEnumerable<long> keys = Worksheet.CellMap.Keys.Where(delegate(long key)
            {
                int row = (int)(key >> 15);
                int column = (int)(key & 0x7FFF);
                return Contains(row, column);
            });

            // Sorting the keys in ascending order gives row-major order, because the column part
            // never reaches 32768. ToList collects the keys before the first yield, so the caller
            // may add cells to the sheet during the loop without breaking this enumeration.
            foreach (long key in keys.OrderBy(delegate(long item) { return item; }).ToList())
            {
                int row = (int)(key >> 15);
                int column = (int)(key & 0x7FFF);
                yield return new XlsxRange(Worksheet, row, column, row, column, Kind.Cells);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// There is nothing to release. This only lets a range appear in a using statement.
        /// </summary>
        public void Dispose()
        {
        }

        private static int Check(int value, bool row)
        {
            if (value < 1 || value > (row ? MaxRows : MaxColumns))
            {
                throw new ArgumentOutOfRangeException(row ? "row" : "column", value, "Извън листа");
            }

            return value;
        }

        /// <summary>Стойността на горния ляв ъгъл - null, ако е празен.</summary>
        public object Value
        {
            get
            {
                XlsxCell cell = Worksheet.GetCell(Start.Row, Start.Column);
                // A missing cell and a cell without a value both give null.
                return cell == null ? null : cell.Value;
            }
            set
            {
                // Every cell of the range is written, missing ones are created, and any formula is
                // cleared, so a cell holds either a value or a formula.
                ForEachCell(delegate(XlsxCell cell)
                {
                    cell.Value = value;
                    cell.Formula = null;
                });
            }
        }

        public string Formula
        {
            get
            {
                XlsxCell cell = Worksheet.GetCell(Start.Row, Start.Column);
                // Returns an empty string, never null, when there is no formula.
                return cell == null || cell.Formula == null ? string.Empty : cell.Formula;
            }
            set
            {
                // One leading = is stripped after trimming, so "=SUM(A1:A3)" is stored as
                // "SUM(A1:A3)". Null, whitespace or a lone = store no formula, but every cell's
                // value is still cleared.
                string formula = value == null ? null : value.Trim();
                if (formula != null && formula.StartsWith("=", StringComparison.Ordinal))
                {
                    formula = formula.Substring(1);
                }

                ForEachCell(delegate(XlsxCell cell)
                {
                    cell.Formula = string.IsNullOrEmpty(formula) ? null : formula;
                    cell.Value = null;
                });
            }
        }

        /// <summary>Стойността, както ще се чете от Excel-a - форматирана според числовия формат.</summary>
        public string Text
        {
            get
            {
                XlsxCell cell = Worksheet.GetCell(Start.Row, Start.Column);
                if (cell == null || cell.Value == null)
                {
                    return string.Empty;
                }

                // The value is formatted with the top-left cell's effective number format and the
                // current culture, and dates use the workbook's 1904 setting.
                return XlsxText.Format(cell.Value, Worksheet.EffectiveFormat(Start.Row, Start.Column).NumberFormat, CultureInfo.CurrentCulture, Worksheet.Workbook.Date1904);
            }
        }

        /// <summary>Типизиран достъп до стойността на горния ляв ъгъл - null, когато е празна или не може да се превърне.</summary>
        public T GetValue<T>()
        {
            object value = Value;
            if (value == null)
            {
                return default(T);
            }

            // Checks run in this order: exact type, then DateTime from a number using the
            // workbook's date base, then string in the invariant culture, then Convert.ChangeType
            // to T or to the type under Nullable<T>. For example, a stored 3.7 read as int gives
            // 4.
            if (value is T)
            {
                return (T)value;
            }

            try
            {
                double number;
                if (typeof(T) == typeof(DateTime) && XlsxText.TryNumber(value, out number))
                {
                    return (T)(object)XlsxText.FromOADate(number, Worksheet.Workbook.Date1904);
                }

                if (typeof(T) == typeof(string))
                {
                    return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                }

                Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Any failed conversion becomes default(T); for example, "abc" read as int gives
                // 0, the same result as an empty cell.
                return default(T);
            }
        }

        /// <summary>Дали диапазонът е обединен - може да се зададе и.</summary>
        public bool Merge
        {
            get
            {
                foreach (XlsxAddress merge in Worksheet.Merges)
                {
                    // True whenever the top-left cell lies in any merge, even one that differs
                    // from this range.
                    if (merge.Contains(Start.Row, Start.Column))
                    {
                        return true;
                    }
                }

                return false;
            }
            set
            {
                if (!value)
                {
                    // Clearing removes every merge that overlaps this range, not only one that
                    // matches it exactly.
                    Worksheet.Merges.RemoveAll(delegate(XlsxAddress x) { return x.Overlaps(this); });
                    return;
                }

                // A single cell is never stored as a merge.
                if (Start.Row == End.Row && Start.Column == End.Column)
                {
                    return;
                }

                foreach (XlsxAddress merge in Worksheet.Merges)
                {
                    // An identical merge already in the list makes the call do nothing. An
                    // overlapping merge throws InvalidOperationException naming both addresses,
                    // and the list is left unchanged.
                    if (merge.Start.Row == Start.Row && merge.Start.Column == Start.Column
                        && merge.End.Row == End.Row && merge.End.Column == End.Column)
                    {
                        return;
                    }

                    if (merge.Overlaps(this))
                    {
                        throw new InvalidOperationException("Обединените клетки " + Address + " се застъпват с " + merge.Address);
                    }
                }

                // A plain XlsxAddress copy of the bounds is stored, not the range itself.
                Worksheet.Merges.Add(new XlsxAddress(Start.Row, Start.Column, End.Row, End.Column));
            }
        }

        /// <summary>Дали върху диапазона е сложен автофилтър - зададеното го заменя.</summary>
        public bool AutoFilter
        {
            get
            {
                // The filter is matched by address text, so only a filter on exactly this range
                // counts.
                return Worksheet.AutoFilterAddress != null && Worksheet.AutoFilterAddress.Address == Address;
            }
            set
            {
                // The sheet holds one filter. Setting true replaces it, and setting false clears
                // it even when it sits on a different range.
                Worksheet.AutoFilterAddress = value ? new XlsxAddress(Start.Row, Start.Column, End.Row, End.Column) : null;
            }
        }

        /// <summary>Стилът на диапазона.</summary>
        public XlsxStyle Style
        {
            // A new wrapper is made on each call and works through this range, so nothing is
            // cached.
            get { return new XlsxStyle(this); }
        }

        /// <summary>Всички колони в диапазона - според съдържанието, от 9,140625 до 255.</summary>
        public void AutoFitColumns()
        {
            AutoFitColumns(XlsxWorksheet.DefaultColumnWidth, 255);
        }

        /// <summary>Всички колони - според съдържанието, но не по-тясно от зададеното.</summary>
        public void AutoFitColumns(double minimumWidth)
        {
            AutoFitColumns(minimumWidth, 255);
        }

        /// <summary>Всички колони - според съдържанието, между зададените ширини.</summary>
        public void AutoFitColumns(double minimumWidth, double maximumWidth)
        {
            XlsxMeasure.AutoFit(this, minimumWidth, maximumWidth);
        }

        /// <summary>Приложи действие върху всяка клетка в диапазона. Цели колони и редове се отрязват до използваната част на листа.</summary>
        private void ForEachCell(Action<XlsxCell> action)
        {
            int endRow = End.Row;
            int endColumn = End.Column;

            // Whole-sheet, whole-column and whole-row ranges have their end clipped to the sheet's
            // Dimension, and with no Dimension nothing is written. For example, column C on a
            // sheet used up to row 10 and column E writes only C1:C10.
            if (_kind != Kind.Cells || IsWholeColumns || IsWholeRows)
            {
                XlsxAddress dimension = Worksheet.Dimension;
                if (dimension == null)
                {
                    return;
                }

                endRow = Math.Min(endRow, dimension.End.Row);
                endColumn = Math.Min(endColumn, dimension.End.Column);
            }

            for (int row = Start.Row; row <= endRow; row++)
            {
                for (int column = Start.Column; column <= endColumn; column++)
                {
                    // GetOrCreate adds any missing cell, so writing a value to A1:C3 leaves nine
                    // cells in CellMap.
                    action(Worksheet.GetOrCreate(row, column));
                }
            }
        }

        /// <summary>Текущият формат - на лист, колона или ред е форматът по подразбиране.</summary>
        internal XlsxCellFormat CurrentFormat
        {
            get
            {
                switch (_kind)
                {
                    case Kind.Sheet:
                        // Each kind falls back from its own stored format to the sheet format and
                        // then to XlsxCellFormat.Default. A Cells range asks the worksheet for the
                        // top-left cell's effective format.
                        return Worksheet.SheetFormat ?? XlsxCellFormat.Default;
                    case Kind.Column:
                        return Worksheet.Column(Start.Column).Format ?? Worksheet.SheetFormat ?? XlsxCellFormat.Default;
                    case Kind.Row:
                        return Worksheet.Row(Start.Row).Format ?? Worksheet.SheetFormat ?? XlsxCellFormat.Default;
                    default:
                        return Worksheet.EffectiveFormat(Start.Row, Start.Column);
                }
            }
        }

        /// <summary>Променя формата в диапазона. На лист, колона или ред върху целия формат по подразбиране.</summary>
        internal void ChangeFormat(Action<XlsxCellFormat.Builder> change)
        {
            // Each distinct source format is mapped to its changed result. The change then runs
            // once per distinct format, and cells that shared a format still share the result.
            var cache = new Dictionary<XlsxCellFormat, XlsxCellFormat>();
            Func<XlsxCellFormat, XlsxCellFormat> apply = delegate(XlsxCellFormat format)
            {
                // A null format is changed starting from XlsxCellFormat.Default.
                XlsxCellFormat source = format ?? XlsxCellFormat.Default;
                XlsxCellFormat result;
                if (!cache.TryGetValue(source, out result))
                {
                    result = source.Change(change);
                    cache.Add(source, result);
                }

                return result;
            };

            XlsxWorksheet sheet = Worksheet;
            // A Cells range takes the sheet, column or row path when its bounds satisfy
            // IsWholeColumns and IsWholeRows, so a range parsed from text follows the same paths
            // as one built with those kinds.
            bool wholeSheet = _kind == Kind.Sheet || (_kind == Kind.Cells && IsWholeColumns && IsWholeRows);
            bool wholeColumn = _kind == Kind.Column || (_kind == Kind.Cells && IsWholeColumns && !IsWholeRows);
            bool wholeRow = _kind == Kind.Row || (_kind == Kind.Cells && IsWholeRows && !IsWholeColumns);

            if (wholeSheet)
            {
                // The sheet default is changed. Column and row defaults are changed only where one
                // already exists. Every stored cell is changed too, including cells whose format
                // is null.
                sheet.SheetFormat = apply(sheet.SheetFormat);
                foreach (XlsxColumn column in sheet.ColumnMap.Values)
                {
                    if (column.Format != null)
                    {
                        column.Format = apply(column.Format);
                    }
                }

                foreach (XlsxRow row in sheet.RowMap.Values)
                {
                    if (row.Format != null)
                    {
                        row.Format = apply(row.Format);
                    }
                }

                foreach (XlsxCell cell in sheet.CellMap.Values)
                {
                    cell.Format = apply(cell.Format);
                }

                return;
            }

            if (wholeColumn)
            {
                // Before the column defaults change, a cell is created wherever a row with its own
                // format crosses the columns. This has to come before the CellMap loop below, so
                // that loop also changes those crossings.
                foreach (KeyValuePair<int, XlsxRow> pair in sheet.RowMap)
                {
                    if (pair.Value.Format != null)
                    {
                        for (int column = Start.Column; column <= End.Column; column++)
                        {
                            sheet.GetOrCreate(pair.Key, column);
                        }
                    }
                }

                for (int column = Start.Column; column <= End.Column; column++)
                {
                    XlsxColumn info = sheet.Column(column);
                    // A column without a format of its own starts from the sheet format.
                    info.Format = apply(info.Format ?? sheet.SheetFormat);
                }

                foreach (KeyValuePair<long, XlsxCell> pair in sheet.CellMap)
                {
                    int column = (int)(pair.Key & 0x7FFF);
                    if (column >= Start.Column && column <= End.Column)
                    {
                        pair.Value.Format = apply(pair.Value.Format);
                    }
                }

                return;
            }

            if (wholeRow)
            {
                for (int row = Start.Row; row <= End.Row; row++)
                {
                    XlsxRow info = sheet.Row(row);
                    // Cells where formatted columns cross the row are created only while the row
                    // has no format yet.
                    if (info.Format == null)
                    {
                        foreach (KeyValuePair<int, XlsxColumn> pair in sheet.ColumnMap)
                        {
                            if (pair.Value.Format != null)
                            {
                                sheet.GetOrCreate(row, pair.Key);
                            }
                        }
                    }

                    // As with columns, a row without a format starts from the sheet format.
                    info.Format = apply(info.Format ?? sheet.SheetFormat);
                }

                foreach (KeyValuePair<long, XlsxCell> pair in sheet.CellMap)
                {
                    int row = (int)(pair.Key >> 15);
                    if (row >= Start.Row && row <= End.Row)
                    {
                        pair.Value.Format = apply(pair.Value.Format);
                    }
                }

                return;
            }

            // A plain block creates every cell in it and, unlike ForEachCell, is not clipped to
            // the used area.
            for (int row = Start.Row; row <= End.Row; row++)
            {
                for (int column = Start.Column; column <= End.Column; column++)
                {
                    XlsxCell cell = sheet.GetOrCreate(row, column);
                    cell.Format = apply(cell.Format);
                }
            }
        }

        /// <summary>Променя формата само на една страна от контура на диапазона.</summary>
        internal void ChangeEdge(char side, Action<XlsxCellFormat.Builder> change)
        {
            XlsxRange edge;
            // Narrows the range to one side: 'T' gives the top row, 'B' the bottom row, 'L' the
            // left column, and any other character the right column. For B2:D5, 'R' gives D2:D5.
            // The edge is a Cells range, so ChangeFormat picks its path from the edge's bounds
            // alone.
            switch (side)
            {
                case 'T':
                    edge = new XlsxRange(Worksheet, Start.Row, Start.Column, Start.Row, End.Column, Kind.Cells);
                    break;
                case 'B':
                    edge = new XlsxRange(Worksheet, End.Row, Start.Column, End.Row, End.Column, Kind.Cells);
                    break;
                case 'L':
                    edge = new XlsxRange(Worksheet, Start.Row, Start.Column, End.Row, Start.Column, Kind.Cells);
                    break;
                default:
                    edge = new XlsxRange(Worksheet, Start.Row, End.Column, End.Row, End.Column, Kind.Cells);
                    break;
            }

            edge.ChangeFormat(change);
        }
    }
}
