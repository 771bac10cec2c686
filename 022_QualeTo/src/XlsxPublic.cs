/*
 * Holds an in-memory spreadsheet model: an XlsxPackage owns one XlsxWorkbook, which keeps an
 * ordered XlsxWorksheets collection, and each XlsxWorksheet stores its cells sparsely in a
 * dictionary keyed by a packed row and column number, with column and row settings created on
 * demand in sorted maps. Cell formats are changed only through Change, which works on a copy, and
 * their Key strings make formats with equal settings compare equal as text. XlsxAddress converts
 * between A1 text and 1-based numeric bounds, filling a missing axis with the full sheet extent.
 * Loading from a stream or file and every save pass the package's single Workbook to
 * XlsxReader.Read or XlsxWriter.Write.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace QualeTo
{
    /// <summary>Цвят - RGB или индекс от палитрата</summary>
    public sealed class XlsxColorValue
    {
        /// <summary>
        /// Exactly one of Rgb and Indexed is set, because the only constructor is private and every
        /// factory passes null for the other one; Key relies on this.
        /// </summary>
        public string Rgb { get; private set; }
        public int? Indexed { get; private set; }

        private XlsxColorValue(string rgb, int? indexed)
        {
            Rgb = rgb;
            Indexed = indexed;
        }

        /// <summary>От отделни ARGB компоненти</summary>
        public static XlsxColorValue FromArgb(int alpha, int red, int green, int blue)
        {
            // Each component is masked to its low byte and written as two uppercase hex digits, so
            // FromArgb(255, 0, 112, 192) gives "FF0070C0".
            return new XlsxColorValue(
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}",
                              alpha & 0xFF, red & 0xFF, green & 0xFF, blue & 0xFF),
                null);
        }

        /// <summary>От ARGB като текст „FF0070C0“ (или 6-цифрено вместо 8-цифрено)</summary>
        public static XlsxColorValue FromRgb(string argb)
        {
            // Leading '#' and surrounding spaces are dropped and letters are uppercased, so
            // "#0070c0" becomes "0070C0" before the length check.
            string s = (argb ?? string.Empty).Trim().TrimStart('#').ToUpperInvariant();
            // A six-digit value gets an opaque alpha prefix, giving "FF0070C0" in the example
            // above; any length other than 6 or 8 after this step returns null instead of
            // throwing.
            if (s.Length == 6) s = "FF" + s;
            if (s.Length != 8) return null;
            return new XlsxColorValue(s, null);
        }

        /// <summary>От индекс в палитрата (fgColor.indexed)</summary>
        public static XlsxColorValue FromIndex(int index)
        {
            return new XlsxColorValue(null, index);
        }

        internal string Key
        {
            // The prefix keeps a palette index apart from an RGB text that happens to look like a
            // number, for example "i64" versus "r000000FF".
            get { return Rgb != null ? "r" + Rgb : "i" + Indexed.Value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>Оформление на клетка - шрифт, фон, рамка, формат, подравняване</summary>
    public sealed class XlsxCellFormat
    {
        public string FontName { get; private set; }
        public float FontSize { get; private set; }
        public bool Bold { get; private set; }
        public bool Italic { get; private set; }
        public bool Underline { get; private set; }
        public bool Strike { get; private set; }
        public XlsxColorValue FontColor { get; private set; }

        public XlsxFillStyle FillPattern { get; private set; }
        public XlsxColorValue FillColor { get; private set; }

        public XlsxBorderStyle TopBorder { get; private set; }
        public XlsxBorderStyle BottomBorder { get; private set; }
        public XlsxBorderStyle LeftBorder { get; private set; }
        public XlsxBorderStyle RightBorder { get; private set; }
        public XlsxColorValue TopBorderColor { get; private set; }
        public XlsxColorValue BottomBorderColor { get; private set; }
        public XlsxColorValue LeftBorderColor { get; private set; }
        public XlsxColorValue RightBorderColor { get; private set; }

        public string NumberFormat { get; private set; }

        public XlsxHorizontalAlignment Horizontal { get; private set; }
        public XlsxVerticalAlignment Vertical { get; private set; }
        public bool WrapText { get; private set; }
        public int Indent { get; private set; }
        public int TextRotation { get; private set; }
        public bool ShrinkToFit { get; private set; }

        /// <summary>
        /// Vertical is set to Bottom here so that a fresh format matches the baseline HasAlignment
        /// tests against and reports no alignment.
        /// </summary>
        public XlsxCellFormat() { Vertical = XlsxVerticalAlignment.Bottom; }

        /// <summary>Копие с промени — например Change(b => b.FontName="Arial")</summary>
        public XlsxCellFormat Change(Action<Builder> change)
        {
            // MemberwiseClone copies the cached _key too, so it is cleared before the builder
            // runs; otherwise the copy would keep the key of the original settings.
            var f = (XlsxCellFormat)MemberwiseClone();
            f._key = null;
            // The builder writes through the private setters of the copy only, which leaves the
            // receiver and any format sharing its XlsxColorValue references unchanged.
            change(new Builder(f));
            return f;
        }

        /// <summary>
        /// Write-only view over a format under construction; it exists so callers can set
        /// properties inside Change while the format's own setters stay private.
        /// </summary>
        public sealed class Builder
        {
            private readonly XlsxCellFormat _format;
            internal Builder(XlsxCellFormat format) { _format = format; }

            public string FontName { set { _format.FontName = value; } }
            public float FontSize { set { _format.FontSize = value; } }
            public bool Bold { set { _format.Bold = value; } }
            public bool Italic { set { _format.Italic = value; } }
            public bool Underline { set { _format.Underline = value; } }
            public bool Strike { set { _format.Strike = value; } }
            public XlsxColorValue FontColor { set { _format.FontColor = value; } }

            public XlsxFillStyle FillPattern { set { _format.FillPattern = value; } }
            public XlsxColorValue FillColor { set { _format.FillColor = value; } }

            public XlsxBorderStyle TopBorder { set { _format.TopBorder = value; } }
            public XlsxBorderStyle BottomBorder { set { _format.BottomBorder = value; } }
            public XlsxBorderStyle LeftBorder { set { _format.LeftBorder = value; } }
            public XlsxBorderStyle RightBorder { set { _format.RightBorder = value; } }
            public XlsxColorValue TopBorderColor { set { _format.TopBorderColor = value; } }
            public XlsxColorValue BottomBorderColor { set { _format.BottomBorderColor = value; } }
            public XlsxColorValue LeftBorderColor { set { _format.LeftBorderColor = value; } }
            public XlsxColorValue RightBorderColor { set { _format.RightBorderColor = value; } }

            public string NumberFormat { set { _format.NumberFormat = value; } }

            public XlsxHorizontalAlignment Horizontal { set { _format.Horizontal = value; } }
            public XlsxVerticalAlignment Vertical { set { _format.Vertical = value; } }
            public bool WrapText { set { _format.WrapText = value; } }
            public int Indent { set { _format.Indent = value; } }
            public int TextRotation { set { _format.TextRotation = value; } }
            public bool ShrinkToFit { set { _format.ShrinkToFit = value; } }
        }

        internal string FontKey
        {
            get
            {
                // Seven parts are joined with '|', with empty text for unset flags, so Arial at
                // size 11, bold and with no color gives "Arial|11|b||||".
                return string.Join("|", new[]
                {
                    FontName ?? string.Empty,
                    FontSize.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                    Bold ? "b" : string.Empty,
                    Italic ? "i" : string.Empty,
                    Underline ? "u" : string.Empty,
                    Strike ? "s" : string.Empty,
                    FontColor != null ? FontColor.Key : string.Empty
                });
            }
        }

        internal string FillKey
        {
            get
            {
                // With no pattern the fill key is empty whatever FillColor holds, so a color
                // without a pattern does not make two formats differ.
                if (FillPattern == XlsxFillStyle.None) return string.Empty;
                // The pattern name comes from the enum's ToString, so the key follows the enum
                // member names.
                return FillPattern.ToString() + "|" + (FillColor != null ? FillColor.Key : string.Empty);
            }
        }

        internal string BorderKey
        {
            get
            {
                // Sides are always joined in the order left, right, top, bottom, so an unchanged
                // format produces three bare separators.
                return string.Join("|", new[]
                {
                    Side(LeftBorder, LeftBorderColor),
                    Side(RightBorder, RightBorderColor),
                    Side(TopBorder, TopBorderColor),
                    Side(BottomBorder, BottomBorderColor)
                });
            }
        }

        private static string Side(XlsxBorderStyle style, XlsxColorValue color)
        {
            // A side with no style contributes empty text even when a color is set, mirroring
            // FillKey; otherwise the result is the style name, then ':' and the color key when a
            // color exists.
            if (style == XlsxBorderStyle.None) return string.Empty;
            return style.ToString() + (color != null ? ":" + color.Key : string.Empty);
        }

        internal bool HasAlignment
        {
            get
            {
                // True when any alignment setting differs from the constructor's baseline of
                // General, Bottom, no wrap, zero indent, zero rotation and no shrink.
                return Horizontal != XlsxHorizontalAlignment.General || Vertical != XlsxVerticalAlignment.Bottom ||
                       WrapText || Indent != 0 || TextRotation != 0 || ShrinkToFit;
            }
        }

        internal string Key
        {
            get
            {
                // The key is built once and cached, which is valid because properties change only
                // on a fresh copy inside Change, and that copy's cache is reset first.
                if (_key == null)
                {
                    var sb = new System.Text.StringBuilder();
                    // Parts are separated by '#' and the alignment values by ',', using enum
                    // integers and 1 or 0 for flags, so the same settings always give the same
                    // text.
                    sb.Append(FontKey).Append('#')
                      .Append(FillKey).Append('#')
                      .Append(BorderKey).Append('#')
                      .Append(NumberFormat ?? string.Empty).Append('#')
                      .Append((int)Horizontal).Append(',')
                      .Append((int)Vertical).Append(',')
                      .Append(WrapText ? 1 : 0).Append(',')
                      .Append(Indent).Append(',')
                      .Append(TextRotation).Append(',')
                      .Append(ShrinkToFit ? 1 : 0);
                    _key = sb.ToString();
                }
                return _key;
            }
        }
        private string _key;

        /// <summary>
        /// Shared default used by EffectiveFormat when neither the cell nor its row, column or
        /// sheet supplies a format.
        /// </summary>
        public static readonly XlsxCellFormat Default = new XlsxCellFormat();
    }

    /// <summary>Адрес на единична клетка - ред и колона</summary>
    public sealed class XlsxCellAddress
    {
        public XlsxCellAddress(int row, int column) { Row = row; Column = column; }
        public int Row { get; private set; }
        public int Column { get; private set; }
        /// <summary>
        /// Computed on each read from Row and Column, so row 3 and column 28 give "AB3".
        /// </summary>
        public string Address { get { return XlsxAddress.CellName(Row, Column); } }
        public override string ToString() { return Address; }
    }

    /// <summary>Област от клетки - A1, A1:B5, цели колони, цели редове</summary>
    public class XlsxAddress
    {
        /// <summary>
        /// Upper bounds of the sheet grid; IsWholeRows, IsWholeColumns and the parser use them to
        /// represent and recognise whole columns and rows.
        /// </summary>
        public const int MaxRows = 1048576;
        public const int MaxColumns = 16384;

        /// <summary>
        /// Corners may be given in any order; each axis is sorted, so (5, 3, 1, 1) stores Start at
        /// row 1, column 1 and End at row 5, column 3. Values are stored without range checks.
        /// </summary>
        public XlsxAddress(int fromRow, int fromColumn, int toRow, int toColumn)
        {
            Start = new XlsxCellAddress(Math.Min(fromRow, toRow), Math.Min(fromColumn, toColumn));
            End = new XlsxCellAddress(Math.Max(fromRow, toRow), Math.Max(fromColumn, toColumn));
        }

        /// <summary>
        /// Parses A1 text through TryParse and throws ArgumentException on any text it rejects,
        /// including null or blank.
        /// </summary>
        public XlsxAddress(string address)
        {
            int r1, c1, r2, c2;
            if (!TryParse(address, out r1, out c1, out r2, out c2))
                throw new ArgumentException("Невалиден адрес: " + address, "address");
            Start = new XlsxCellAddress(r1, c1);
            End = new XlsxCellAddress(r2, c2);
        }

        public XlsxCellAddress Start { get; private set; }
        public XlsxCellAddress End { get; private set; }
        /// <summary>
        /// Counts are inclusive, so A1:B5 has 5 rows and 2 columns.
        /// </summary>
        public int Rows { get { return End.Row - Start.Row + 1; } }
        public int Columns { get { return End.Column - Start.Column + 1; } }
        /// <summary>
        /// True when the area spans every column, which is how a row-only address such as "2:5" is
        /// stored.
        /// </summary>
        public bool IsWholeRows { get { return Start.Column == 1 && End.Column == MaxColumns; } }
        public bool IsWholeColumns { get { return Start.Row == 1 && End.Row == MaxRows; } }

        public string Address
        {
            get
            {
                // A whole-rows area prints as "$2:$5" and a whole-columns area as "$A:$C"; an area
                // that spans the entire sheet fits neither test and falls through to the corner
                // form "A1:XFD1048576".
                if (IsWholeRows && !IsWholeColumns)
                    return "$" + Start.Row.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" +
                           "$" + End.Row.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (IsWholeColumns && !IsWholeRows)
                    return "$" + ColumnName(Start.Column) + ":$" + ColumnName(End.Column);

                string a = CellName(Start.Row, Start.Column);
                // A single cell prints only once, as "A1", instead of "A1:A1".
                if (Start.Row != End.Row || Start.Column != End.Column)
                    return a + ":" + CellName(End.Row, End.Column);
                return a;
            }
        }

        public bool Contains(int row, int column)
        {
            // Bounds are inclusive on every side.
            return row >= Start.Row && row <= End.Row && column >= Start.Column && column <= End.Column;
        }

        public bool Overlaps(XlsxAddress other)
        {
            // Two areas overlap when their row intervals and their column intervals both
            // intersect; sharing an edge row or column counts, so A1:B2 overlaps B2:C3.
            return Start.Row <= other.End.Row && other.Start.Row <= End.Row &&
                   Start.Column <= other.End.Column && other.Start.Column <= End.Column;
        }

        public override string ToString() { return Address; }

        // --- A1 адреси
        public static string ColumnName(int column)
        {
            var sb = new System.Text.StringBuilder();
            while (column > 0)
            {
                // Bijective base-26 conversion: subtracting 1 before each step makes 26 map to "Z"
                // rather than "A0". For 28, rem is 1 giving "B", then column becomes 1 giving "A",
                // so the result is "AB". Zero or negative input returns an empty string.
                int rem = (column - 1) % 26;
                sb.Insert(0, (char)('A' + rem));
                column = (column - 1) / 26;
            }
            return sb.ToString();
        }

        public static string CellName(int row, int column)
        {
            return ColumnName(column) + row.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static int ColumnNumber(string letters)
        {
            // More than three letters can never be a valid column, so such text, null and empty
            // all return 0, which callers treat as failure.
            if (string.IsNullOrEmpty(letters) || letters.Length > 3) return 0;
            int n = 0;
            foreach (char ch in letters)
            {
                char u = char.ToUpperInvariant(ch);
                if (u < 'A' || u > 'Z') return 0;
                // Letters are read most significant first: "AB" gives 1 * 26 + 2 = 28.
                n = n * 26 + (u - 'A' + 1);
            }
            // Three letters can reach beyond the grid, so the result is checked: "XFD" is 16384
            // and passes, while "XFE" is 16385 and returns 0.
            return n <= MaxColumns ? n : 0;
        }

        private static bool TryParsePart(string text, out int row, out int column)
        {
            row = 0; column = 0;
            // Absolute markers are removed so "$B$3" and "B3" parse the same.
            string t = text.Replace("$", string.Empty).Trim();

            // буквената част е в началото, цифрената - след нея
            int i = 0;
            while (i < t.Length && char.IsLetter(t[i])) i++;
            // char.IsLetter accepts letters outside A to Z, but ColumnNumber then returns 0 for
            // them, so the whole part fails.
            if (i > 0)
            {
                column = ColumnNumber(t.Substring(0, i));
                if (column == 0) return false;
            }
            // Whatever follows the letters must be a plain row number; NumberStyles.None rejects
            // signs, spaces and separators, so "B3x" or "B-3" fails, as does a row of 0 or above
            // MaxRows.
            string digits = t.Substring(i);
            if (digits.Length > 0)
            {
                if (!int.TryParse(digits,
                        System.Globalization.NumberStyles.None,
                        System.Globalization.CultureInfo.InvariantCulture, out row) ||
                    row < 1 || row > MaxRows)
                    return false;
            }
            // A part may carry only a column ("B" gives row 0, column 2) or only a row ("5" gives
            // row 5, column 0); empty text yields neither and fails. Zero in an output means that
            // axis was absent.
            return i > 0 || digits.Length > 0;
        }

        public static bool TryParse(string address, out int fromRow, out int fromColumn, out int toRow, out int toColumn)
        {
            fromRow = fromColumn = toRow = toColumn = 0;
            if (string.IsNullOrWhiteSpace(address)) return false;

            string a = address.Trim();
            // A sheet prefix such as "Sheet1!A1:B2" is dropped by cutting after the last '!', so
            // the sheet name itself is not checked.
            int bang = a.LastIndexOf('!');
            if (bang >= 0) a = a.Substring(bang + 1);

            string[] parts = a.Split(':');
            // A colon may appear at most once; text such as "A1:B2:C3" is rejected.
            if (parts.Length > 2) return false;
            int r1, c1;
            if (!TryParsePart(parts[0], out r1, out c1)) return false;
            int r2, c2;
            if (parts.Length == 2)
            {
                if (!TryParsePart(parts[1], out r2, out c2)) return false;
            }
            else
            {
                // A single part stands for both corners, so "B3" becomes B3:B3.
                r2 = r1; c2 = c1;
            }

            // ако липсва едната ос, областта минава в цялата колона/ред
            if (r1 == 0 && r2 == 0) { r1 = 1; r2 = MaxRows; }
            // Both corners missing the same axis expand it to the whole sheet: "A:C" becomes rows
            // 1 to MaxRows and "2:5" becomes columns 1 to MaxColumns.
            if (c1 == 0 && c2 == 0) { c1 = 1; c2 = MaxColumns; }
            // A mix where only one corner lacks an axis, such as "A1:C", still has a zero left and
            // is rejected.
            if (r1 == 0 || r2 == 0 || c1 == 0 || c2 == 0) return false;

            // Corners are sorted per axis, so "C5:A1" returns rows 1 to 5 and columns 1 to 3.
            fromRow = Math.Min(r1, r2);
            toRow = Math.Max(r1, r2);
            fromColumn = Math.Min(c1, c2);
            toColumn = Math.Max(c1, c2);
            return true;
        }
    }

    /// <summary>Книга .xlsx - източник за четене и/или цел за запис</summary>
    public sealed class XlsxPackage : IDisposable
    {
        /// <summary>
        /// Target for Save; stays null for packages created empty or from a stream.
        /// </summary>
        private readonly System.IO.FileInfo _file;

        public XlsxPackage()
        {
            Workbook = new XlsxWorkbook();
        }

        public XlsxPackage(System.IO.Stream stream) : this()
        {
            // The stream is passed to XlsxReader.Read together with the new Workbook made by the
            // chained constructor; the stream is not closed here.
            XlsxReader.Read(stream, Workbook);
        }

        public XlsxPackage(System.IO.FileInfo file) : this()
        {
            _file = file;
            // A file that does not yet exist is accepted, so the same constructor serves both
            // opening a workbook and naming a new one for a later Save.
            if (file != null && file.Exists)
            {
                // The file is opened read-only with FileShare.ReadWrite so it can be read while
                // another process has it open, and it is closed before the constructor returns.
                using (var s = new System.IO.FileStream(file.FullName, System.IO.FileMode.Open,
                                                        System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    XlsxReader.Read(s, Workbook);
            }
        }

        public XlsxWorkbook Workbook { get; private set; }

        public void Save()
        {
            if (_file == null) throw new InvalidOperationException("Книгата не е от файл - SaveAs(файл)");
            SaveAs(_file);
        }

        public void SaveAs(System.IO.FileInfo file)
        {
            if (file == null) throw new ArgumentNullException("file");
            if (file.Directory != null && !file.Directory.Exists) file.Directory.Create();
            // The whole package is built in memory first, so the file is written in one call only
            // after XlsxWriter.Write has finished.
            System.IO.File.WriteAllBytes(file.FullName, GetAsByteArray());
        }

        public void SaveAs(System.IO.Stream stream)
        {
            // Writes straight into the caller's stream, which stays open and keeps its position
            // after the written data.
            XlsxWriter.Write(Workbook, stream);
        }

        public byte[] GetAsByteArray()
        {
            using (var ms = new System.IO.MemoryStream())
            {
                XlsxWriter.Write(Workbook, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The package holds no open stream or file after construction, so there is nothing to
        /// release.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Книга - листове и свойства</summary>
    public sealed class XlsxWorkbook
    {
        internal XlsxWorkbook()
        {
            // The collection receives the workbook so sheets it creates point back to the workbook
            // that owns them.
            Worksheets = new XlsxWorksheets(this);
            Properties = new XlsxProperties();
            DefaultFontName = "Calibri";
            DefaultFontSize = 11f;
            // Set to true by default, so files written from a new workbook keep the fullCalcOnLoad
            // behaviour described on the property.
            FullCalcOnLoad = true;
        }

        public XlsxWorksheets Worksheets { get; private set; }
        public XlsxProperties Properties { get; private set; }
        /// <summary>Шрифт и размер по подразбиране</summary>
        public string DefaultFontName { get; set; }
        public float DefaultFontSize { get; set; }
        public XlsxCalcMode CalcMode { get; set; }
        /// <summary>Да остане fullCalcOnLoad - Excel преизчислява при отваряне</summary>
        public bool FullCalcOnLoad { get; set; }
        /// <summary>
        /// Only code inside the library can set this, so callers can read the date system but not
        /// change it.
        /// </summary>
        public bool Date1904 { get; internal set; }
    }

    public sealed class XlsxProperties
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string Company { get; set; }
        public string Keywords { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>Колекция от листове</summary>
    public sealed class XlsxWorksheets : IEnumerable<XlsxWorksheet>
    {
        private readonly XlsxWorkbook _workbook;
        private readonly List<XlsxWorksheet> _sheets = new List<XlsxWorksheet>();
        internal XlsxWorksheets(XlsxWorkbook workbook) { _workbook = workbook; }

        public int Count { get { return _sheets.Count; } }

        /// <summary>
        /// Positions are 1-based: the first sheet is [1], and 0 or anything above Count throws
        /// IndexOutOfRangeException.
        /// </summary>
        public XlsxWorksheet this[int position]
        {
            get
            {
                if (position < 1 || position > _sheets.Count)
                    throw new IndexOutOfRangeException("Няма лист " + position);
                return _sheets[position - 1];
            }
        }

        public XlsxWorksheet this[string name]
        {
            // Lookup ignores case and returns null when no sheet has the name.
            get { return _sheets.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public XlsxWorksheet Add(string name)
        {
            // The name goes through CheckName before the sheet exists, so an invalid or duplicate
            // name throws and nothing is added.
            var ws = new XlsxWorksheet(_workbook, CheckName(name, null));
            _sheets.Add(ws);
            return ws;
        }

        public XlsxWorksheet Add(string name, XlsxWorksheet copy)
        {
            if (copy == null) return Add(name);
            // The copy is built for this collection's workbook under the checked name; a null
            // source falls back to an empty sheet.
            var ws = copy.CopyTo(_workbook, CheckName(name, null));
            _sheets.Add(ws);
            return ws;
        }

        public void Delete(string name)
        {
            var ws = this[name];
            // Deleting a name that does not exist does nothing.
            if (ws != null) _sheets.Remove(ws);
        }

        internal int IndexOf(XlsxWorksheet sheet) { return _sheets.IndexOf(sheet); }

        /// <summary>Excel не приема [ ] : * ? / \ в името, нито апострофи в началото и в края</summary>
        internal string CheckName(string name, XlsxWorksheet self)
        {
            // Passing self excludes that sheet from the duplicate check, so renaming a sheet to
            // its own name in different case is allowed.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Името на листа е празно");

            // Forbidden characters are replaced by spaces rather than rejected, so "Sales:Q1"
            // becomes "Sales Q1".
            char[] bad = { '[', ']', ':', '*', '?', '/', '\\' };
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (Array.IndexOf(bad, chars[i]) >= 0) chars[i] = ' ';

            // Only apostrophes at the two ends are removed, so "'Sales Q1'" becomes "Sales Q1";
            // apostrophes inside the name stay.
            string clean = new string(chars).Trim('\'');
            if (string.IsNullOrWhiteSpace(clean)) throw new ArgumentException("Името на листа е празно");
            // Names are cut to 31 characters and trailing spaces left by the cut are dropped; the
            // duplicate check below runs on this final form.
            if (clean.Length > 31) clean = clean.Substring(0, 31).TrimEnd();

            // Duplicates are compared ignoring case, matching the name indexer.
            if (_sheets.Exists(x => x != self && string.Equals(x.Name, clean, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Вече има лист „" + clean + "“");

            return clean;
        }

        public IEnumerator<XlsxWorksheet> GetEnumerator() { return _sheets.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Клетка - стойност, формула, оформление</summary>
    internal sealed class XlsxCell
    {
        public object Value;
        public string Formula;
        public XlsxCellFormat Format;
        /// <summary>
        /// Shallow copy: the copy shares the same Value object and the same XlsxCellFormat
        /// instance, which formats allow because they are never changed in place.
        /// </summary>
        public XlsxCell Clone() { return (XlsxCell)MemberwiseClone(); }
    }

    /// <summary>Лист - клетки, колони, редове, оформление, сливания, филтър, закотвяне</summary>
    public sealed class XlsxWorksheet
    {
        public const double DefaultColumnWidth = 9.140625;   // в символи от шрифта по подразбиране
        public const double DefaultRowHeight = 15d;          // в пунктове

        private string _name;
        /// <summary>
        /// Lowest level of InheritedFormat; null means no sheet-wide format.
        /// </summary>
        internal XlsxCellFormat SheetFormat;                 // oформление по подразбиране за целия лист
        /// <summary>
        /// Sparse store of cells that exist; keys come from Key, so an address without an entry has
        /// no value, formula or own format.
        /// </summary>
        internal readonly Dictionary<long, XlsxCell> CellMap = new Dictionary<long, XlsxCell>();
        internal readonly SortedDictionary<int, XlsxColumn> ColumnMap = new SortedDictionary<int, XlsxColumn>();
        internal readonly SortedDictionary<int, XlsxRow> RowMap = new SortedDictionary<int, XlsxRow>();
        internal readonly List<XlsxAddress> Merges = new List<XlsxAddress>();

        internal XlsxWorksheet(XlsxWorkbook workbook, string name)
        {
            Workbook = workbook;
            _name = name;
            // Cells covers the full grid from A1 to the last row and column.
            Cells = new XlsxRange(this, 1, 1, XlsxAddress.MaxRows, XlsxAddress.MaxColumns, XlsxRange.Kind.Sheet);
            View = new XlsxView();
            PrinterSettings = new XlsxPrinterSettings();
            HeaderFooter = new XlsxHeaderFooter();
            Drawings = new XlsxDrawings();
            TabColor = Color.Empty;
        }

        public XlsxWorkbook Workbook { get; private set; }

        public string Name
        {
            get { return _name; }
            // While the sheet belongs to its workbook's collection, a rename is sanitised and
            // checked for duplicates against the other sheets; a sheet not yet in the collection
            // takes the value as given.
            set { _name = Workbook.Worksheets.IndexOf(this) >= 0 ? Workbook.Worksheets.CheckName(value, this) : value; }
        }

        /// <summary>Цялата област на листа</summary>
        public XlsxRange Cells { get; private set; }
        public XlsxView View { get; private set; }
        public XlsxPrinterSettings PrinterSettings { get; private set; }
        public XlsxHeaderFooter HeaderFooter { get; private set; }
        public XlsxDrawings Drawings { get; private set; }
        public Color TabColor { get; set; }
        public bool Hidden { get; set; }
        public XlsxAddress AutoFilterAddress { get; internal set; }

        /// <summary>Заниманата област - null, ако листът е празен</summary>
        public XlsxAddress Dimension
        {
            get
            {
                if (CellMap.Count == 0) return null;
                int rFrom = int.MaxValue, cFrom = int.MaxValue, rTo = 0, cTo = 0;
                foreach (long key in CellMap.Keys)
                {
                    // Reverses Key: the high bits are the row and the low 15 bits the column.
                    int r = (int)(key >> 15), c = (int)(key & 0x7FFF);
                    if (r < rFrom) rFrom = r;
                    if (r > rTo) rTo = r;
                    if (c < cFrom) cFrom = c;
                    if (c > cTo) cTo = c;
                }
                // The result bounds every stored cell, including cells that only have a format;
                // for example cells at B3 and D1 give B1:D3. The map is scanned on every read.
                return new XlsxAddress(rFrom, cFrom, rTo, cTo);
            }
        }

        public XlsxColumn Column(int column)
        {
            if (column < 1 || column > XlsxAddress.MaxColumns) throw new ArgumentOutOfRangeException("column");
            XlsxColumn c;
            // Column settings are created on first access and stored, so merely reading Column(n)
            // adds an entry to ColumnMap.
            if (!ColumnMap.TryGetValue(column, out c)) { c = new XlsxColumn(this, column); ColumnMap.Add(column, c); }
            return c;
        }

        public XlsxRow Row(int row)
        {
            if (row < 1 || row > XlsxAddress.MaxRows) throw new ArgumentOutOfRangeException("row");
            XlsxRow r;
            // Rows are created on first access in the same way and stored in row order.
            if (!RowMap.TryGetValue(row, out r)) { r = new XlsxRow(this, row); RowMap.Add(row, r); }
            return r;
        }

        /// <summary>
        /// The column fits in 15 bits because MaxColumns is 16384, so row and column never collide;
        /// B3 gives (3 &lt;&lt; 15) | 2 = 98306.
        /// </summary>
        internal static long Key(int row, int column) { return ((long)row << 15) | (uint)column; }

        internal XlsxCell GetCell(int row, int column)
        {
            XlsxCell c;
            return CellMap.TryGetValue(Key(row, column), out c) ? c : null;
        }

        internal XlsxCell GetOrCreate(int row, int column)
        {
            long key = Key(row, column);
            XlsxCell c;
            if (!CellMap.TryGetValue(key, out c))
            {
                // A new cell copies the inherited format at the moment it is created; later
                // changes to its row, column or sheet format do not reach it.
                c = new XlsxCell { Format = InheritedFormat(row, column) };
                CellMap.Add(key, c);
            }
            return c;
        }

        internal XlsxCellFormat InheritedFormat(int row, int column)
        {
            XlsxRow r;
            // Precedence is row format, then column format, then sheet format; the result can be
            // null when none is set.
            if (RowMap.TryGetValue(row, out r) && r.Format != null) return r.Format;
            XlsxColumn c;
            if (ColumnMap.TryGetValue(column, out c) && c.Format != null) return c.Format;
            return SheetFormat;
        }

        internal XlsxCellFormat EffectiveFormat(int row, int column)
        {
            XlsxCell c = GetCell(row, column);
            // A stored cell's own Format wins even when it is null, in which case Default is used
            // rather than the row, column or sheet format.
            XlsxCellFormat f = c != null ? c.Format : InheritedFormat(row, column);
            return f ?? XlsxCellFormat.Default;
        }

        internal bool IsMerged(int row, int column)
        {
            // Linear scan over all merged areas on every call.
            foreach (XlsxAddress m in Merges)
                if (m.Contains(row, column)) return true;
            return false;
        }

        /// <summary>Копие в друга книга - за Worksheets.Add(име, лист)</summary>
        internal XlsxWorksheet CopyTo(XlsxWorkbook workbook, string name)
        {
            // The new sheet shares the same SheetFormat instance and the same AutoFilterAddress
            // object, since neither is changed in place.
            var ws = new XlsxWorksheet(workbook, name)
            {
                SheetFormat = SheetFormat,
                TabColor = TabColor,
                Hidden = Hidden,
                AutoFilterAddress = AutoFilterAddress
            };
            foreach (var pair in CellMap)
                ws.CellMap.Add(pair.Key, pair.Value.Clone());
            foreach (var pair in ColumnMap)
                ws.ColumnMap.Add(pair.Key, pair.Value.CopyTo(ws));
            foreach (var pair in RowMap)
                ws.RowMap.Add(pair.Key, pair.Value.CopyTo(ws));
            // Merged areas are shared by reference; XlsxAddress has no public setters, so shared
            // entries cannot diverge.
            ws.Merges.AddRange(Merges);
            // View.CopyFrom takes grid lines, zoom and frozen panes but not TabSelected, which
            // stays at its default on the copy.
            ws.View.CopyFrom(View);
            ws.PrinterSettings.CopyFrom(PrinterSettings);
            ws.HeaderFooter.CopyFrom(HeaderFooter);
            ws.Drawings.CopyFrom(Drawings);
            return ws;
        }

        public override string ToString() { return Name; }
    }

    /// <summary>Колона - ширина, скриване, стил</summary>
    public sealed class XlsxColumn
    {
        private readonly XlsxWorksheet _sheet;
        private double _width;
        /// <summary>
        /// Format applied to new cells in this column when their row has no format; see
        /// InheritedFormat.
        /// </summary>
        internal XlsxCellFormat Format;

        internal XlsxColumn(XlsxWorksheet sheet, int index)
        {
            _sheet = sheet;
            Index = index;
            _width = XlsxWorksheet.DefaultColumnWidth;
        }

        public int Index { get; private set; }

        public double Width
        {
            get { return _width; }
            // Only assigning Width sets HasWidth, so a column left at the default width can be
            // told apart from one given an explicit width.
            set { _width = value; HasWidth = true; }
        }

        public bool Hidden { get; set; }

        public XlsxStyle Style
        {
            // Each read returns a new XlsxStyle over the full height of this column, rows 1 to
            // MaxRows.
            get { return new XlsxStyle(new XlsxRange(_sheet, 1, Index, XlsxAddress.MaxRows, Index, XlsxRange.Kind.Column)); }
        }

        internal bool HasWidth { get; private set; }

        internal XlsxColumn CopyTo(XlsxWorksheet sheet)
        {
            // The private width and HasWidth are copied directly so the copy does not become
            // custom-width just by being copied.
            return new XlsxColumn(sheet, Index) { Hidden = Hidden, Format = Format, _width = _width, HasWidth = HasWidth };
        }
    }

    /// <summary>Ред - височина, скриване, стил</summary>
    public sealed class XlsxRow
    {
        private readonly XlsxWorksheet _sheet;
        private double _height;
        internal XlsxCellFormat Format;

        internal XlsxRow(XlsxWorksheet sheet, int index)
        {
            _sheet = sheet;
            Index = index;
            _height = XlsxWorksheet.DefaultRowHeight;
        }

        public int Index { get; private set; }

        public double Height
        {
            get { return _height; }
            // Assigning Height marks the row as custom height; CustomHeight can also be set or
            // cleared on its own.
            set { _height = value; CustomHeight = true; }
        }

        public bool CustomHeight { get; set; }
        public bool Hidden { get; set; }

        public XlsxStyle Style
        {
            // Each read returns a new XlsxStyle over the whole row, columns 1 to MaxColumns.
            get { return new XlsxStyle(new XlsxRange(_sheet, Index, 1, Index, XlsxAddress.MaxColumns, XlsxRange.Kind.Row)); }
        }

        internal XlsxRow CopyTo(XlsxWorksheet sheet)
        {
            // The private height is copied directly so setting it does not alter the copied
            // CustomHeight flag.
            return new XlsxRow(sheet, Index) { CustomHeight = CustomHeight, Hidden = Hidden, Format = Format, _height = _height };
        }
    }

    /// <summary>Изглед на листа - решетка, мащаб, закотвяне</summary>
    public sealed class XlsxView
    {
        public XlsxView()
        {
            ShowGridLines = true;
            ZoomScale = 100;
        }

        public bool ShowGridLines { get; set; }
        public int ZoomScale { get; set; }
        public bool TabSelected { get; set; }
        /// <summary>
        /// Zero means no freeze; otherwise the value is the first row below the frozen area, with 1
        /// meaning no frozen rows.
        /// </summary>
        public int FrozenRow { get; private set; }
        public int FrozenColumn { get; private set; }

        /// <summary>Закотвя редовете над row и колоните вляво от column (1 или по-малко = в тази посока няма)</summary>
        public void FreezePanes(int row, int column)
        {
            // Both arguments at 1 or below mean nothing to freeze, so the call clears the freeze
            // instead.
            if (row <= 1 && column <= 1) { UnFreezePanes(); return; }
            // Each axis is raised to at least 1, so FreezePanes(0, 3) stores row 1 and column 3,
            // freezing columns A and B and no rows.
            FrozenRow = Math.Max(1, row);
            FrozenColumn = Math.Max(1, column);
        }

        public void UnFreezePanes()
        {
            FrozenRow = 0;
            FrozenColumn = 0;
        }

        internal void CopyFrom(XlsxView other)
        {
            ShowGridLines = other.ShowGridLines;
            ZoomScale = other.ZoomScale;
            // The frozen bounds are copied directly because their setters are private and
            // FreezePanes would clamp the values.
            FrozenRow = other.FrozenRow;
            FrozenColumn = other.FrozenColumn;
        }
    }
}
