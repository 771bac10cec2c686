/*
 * Defines the cell-level values used by the sheet model: an ordered rectangular range, a cell
 * whose value and formula cannot change after creation, a style whose unset fields are null, and
 * an operation that pairs a style with a range. A range orders its corners when built, so Rows,
 * Columns, Count and the overlap tests can assume Top ≤ Bottom and Left ≤ Right.
 */
using System;
using System.Linq;

namespace SysaRio
{
    // Клетки, обхвати и стилове.

    // Обхват: клетка или правоъгълен диапазон; ъглите се подреждат.
    public struct CellRange
    {
        public CellRange(int row, int column) : this(row, column, row, column) { }
        /// <summary>
        /// For example, (5, 4, 2, 1) gives Top 2, Left 1, Bottom 5, Right 4, so Rows 4, Columns 4
        /// and Count 16.
        /// </summary>
        public CellRange(int top, int left, int bottom, int right) : this()
        {
            Top = Math.Min(top, bottom);
            Bottom = Math.Max(top, bottom);
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
        }

        public int Top { get; private set; }
        public int Left { get; private set; }
        public int Bottom { get; private set; }
        public int Right { get; private set; }

        public bool IsCell { get { return Top == Bottom && Left == Right; } }
        public int Rows { get { return Bottom - Top + 1; } }
        public int Columns { get { return Right - Left + 1; } }
        /// <summary>
        /// Cast to long before multiplying so that very large ranges do not overflow int.
        /// </summary>
        public long Count { get { return (long)Rows * Columns; } }

        public bool Overlaps(CellRange other)
        {
            // Bounds are inclusive, so two ranges that share even one cell overlap.
            return Top <= other.Bottom && other.Top <= Bottom && Left <= other.Right && other.Left <= Right;
        }

        public bool Contains(CellRange other)
        {
            // Also inclusive, so a range contains itself.
            return Top <= other.Top && other.Bottom <= Bottom && Left <= other.Left && other.Right <= Right;
        }

        public override string ToString()
        {
            string first = SheetAddress.Of(Top, Left);
            // A single cell prints one address; any other range prints the top-left and
            // bottom-right addresses joined by a colon.
            return IsCell ? first : first + ":" + SheetAddress.Of(Bottom, Right);
        }
    }

    // Клетка: стойност и формула.
    public sealed class ScriptCell
    {
        public ScriptCell(object value, string formula)
        {
            Value = value;
            Formula = formula;
        }

        public object Value { get; private set; }
        public string Formula { get; private set; }

        // Показва се формулата, ако я има, иначе стойността.
        public object Shown { get { return Formula == null ? Value : Formula; } }
    }

    // Записи на стил; незададените са null.
    public sealed class ScriptCellStyle
    {
        public string FontName { get; set; }
        public double? FontSize { get; set; }
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public bool? Underline { get; set; }
        public bool? Strike { get; set; }
        public string FontColor { get; set; }
        public string Fill { get; set; }
        public string NumberFormat { get; set; }
        public ScriptHorizontal? Horizontal { get; set; }
        public ScriptVertical? Vertical { get; set; }
        public bool? Wrap { get; set; }
        public int? Indent { get; set; }
        public int? Rotation { get; set; }
        public ScriptLine? Borders { get; set; }
        public ScriptLine? Outline { get; set; }
        public ScriptLine? TopBorder { get; set; }
        public ScriptLine? BottomBorder { get; set; }
        public ScriptLine? LeftBorder { get; set; }
        public ScriptLine? RightBorder { get; set; }
        public string BorderColor { get; set; }

        public bool IsEmpty
        {
            get
            {
                // BorderColor is not part of this test, so a style that sets only BorderColor
                // reports empty.
                return FontName == null && FontSize == null && Bold == null && Italic == null && Underline == null && Strike == null
                    && FontColor == null && Fill == null && NumberFormat == null
                    && Horizontal == null && Vertical == null && Wrap == null && Indent == null && Rotation == null
                    && Borders == null && Outline == null && TopBorder == null && BottomBorder == null
                    && LeftBorder == null && RightBorder == null;
            }
        }
    }

    // Операция „стил“: какви записи стоят върху кой обхват.
    public sealed class ScriptStyleOperation
    {
        /// <summary>
        /// The style is held by reference, so later changes to it show through this operation.
        /// </summary>
        public ScriptStyleOperation(CellRange range, ScriptCellStyle style)
        {
            Range = range;
            Style = style;
        }

        public CellRange Range { get; private set; }
        public ScriptCellStyle Style { get; private set; }
    }
}
