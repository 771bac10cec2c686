/*
 * Exposes a range's formatting as small wrapper objects for style, font, fill and border, each
 * holding only the range. Every getter reads the range's CurrentFormat at the moment it is called,
 * so values are live rather than snapshots. Every setter passes one builder change to
 * ChangeFormat, which applies it across the range. Colours are handed out as XlsxColor objects
 * built from a read delegate and a write delegate over the same format, and borders are written
 * edge by edge through ChangeEdge.
 */
using System;
using System.Drawing;

namespace QualeTo
{
    /// <summary>Стилът на диапазон - шрифтът, запълването, контурът и подравняването.</summary>
    public sealed class XlsxStyle
    {
        private readonly XlsxRange _range;

        internal XlsxStyle(XlsxRange range)
        {
            _range = range;
        }

        private XlsxCellFormat Current
        {
            // Read afresh on every access. For a Cells range this is the top-left cell's effective
            // format.
            get { return _range.CurrentFormat; }
        }

        /// <summary>Шрифтът на диапазона.</summary>
        public XlsxFont Font
        {
            // Font, Fill, Border and Numberformat each return a new wrapper over the same range on
            // every call.
            get { return new XlsxFont(_range); }
        }

        public XlsxFill Fill
        {
            get { return new XlsxFill(_range); }
        }

        public XlsxBorder Border
        {
            get { return new XlsxBorder(_range); }
        }

        public XlsxNumberFormat Numberformat
        {
            get { return new XlsxNumberFormat(_range); }
        }

        public XlsxHorizontalAlignment HorizontalAlignment
        {
            get { return Current.Horizontal; }
            // Each setter makes its own ChangeFormat call, so setting two properties rewrites the
            // formats twice.
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.Horizontal = value; }); }
        }

        public XlsxVerticalAlignment VerticalAlignment
        {
            get { return Current.Vertical; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.Vertical = value; }); }
        }

        public bool WrapText
        {
            get { return Current.WrapText; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.WrapText = value; }); }
        }

        public bool ShrinkToFit
        {
            get { return Current.ShrinkToFit; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.ShrinkToFit = value; }); }
        }

        /// <summary>Вдлъбване.</summary>
        public int Indent
        {
            get { return Current.Indent; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.Indent = value; }); }
        }

        /// <summary>Завъртане на текста.</summary>
        public int TextRotation
        {
            get { return Current.TextRotation; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.TextRotation = value; }); }
        }

        internal XlsxRange Range
        {
            get { return _range; }
        }
    }

    /// <summary>Шрифт на диапазон.</summary>
    public sealed class XlsxFont
    {
        private readonly XlsxRange _range;

        internal XlsxFont(XlsxRange range)
        {
            _range = range;
        }

        private XlsxCellFormat Current
        {
            get { return _range.CurrentFormat; }
        }

        public string Name
        {
            // When the format has no font name, the workbook's default name is reported.
            get { return Current.FontName ?? _range.Worksheet.Workbook.DefaultFontName; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.FontName = value; }); }
        }

        public float Size
        {
            // A size of zero or less counts as unset, and the workbook's default size is reported.
            get { return Current.FontSize > 0 ? Current.FontSize : _range.Worksheet.Workbook.DefaultFontSize; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.FontSize = value; }); }
        }

        public bool Bold
        {
            get { return Current.Bold; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.Bold = value; }); }
        }

        public bool Italic
        {
            get { return Current.Italic; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.Italic = value; }); }
        }

        public bool UnderLine
        {
            get { return Current.Underline; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.Underline = value; }); }
        }

        public bool Strike
        {
            get { return Current.Strike; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.Strike = value; }); }
        }

        public XlsxColor Color
        {
            get
            {
                // The read delegate looks up CurrentFormat each time it runs, so the returned
                // object keeps reflecting later changes. The write delegate sets only the font
                // colour.
                return new XlsxColor(delegate { return _range.CurrentFormat.FontColor; }, delegate(XlsxColorValue value)
                {
                    _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.FontColor = value; });
                });
            }
        }
    }

    /// <summary>Запълване на диапазон.</summary>
    public sealed class XlsxFill
    {
        private readonly XlsxRange _range;

        internal XlsxFill(XlsxRange range)
        {
            _range = range;
        }

        public XlsxFillStyle PatternType
        {
            get { return _range.CurrentFormat.FillPattern; }
            set { _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.FillPattern = value; }); }
        }

        public XlsxColor BackgroundColor
        {
            get
            {
                // Same pattern as the font colour, but it reads and writes the fill colour.
                return new XlsxColor(delegate { return _range.CurrentFormat.FillColor; }, delegate(XlsxColorValue value)
                {
                    _range.ChangeFormat(delegate(XlsxCellFormat.Builder x) { x.FillColor = value; });
                });
            }
        }
    }

    /// <summary>Контурът на диапазон.</summary>
    public sealed class XlsxBorder
    {
        private readonly XlsxRange _range;

        internal XlsxBorder(XlsxRange range)
        {
            _range = range;
        }

        /// <summary>
        /// Each side is identified by the same letter that ChangeEdge switches on.
        /// </summary>
        public XlsxBorderItem Top { get { return new XlsxBorderItem(_range, 'T'); } }
        public XlsxBorderItem Bottom { get { return new XlsxBorderItem(_range, 'B'); } }
        public XlsxBorderItem Left { get { return new XlsxBorderItem(_range, 'L'); } }
        public XlsxBorderItem Right { get { return new XlsxBorderItem(_range, 'R'); } }

        /// <summary>Рамка около целия диапазон - с един и същ стил и цвят по четирите страни.</summary>
        public void BorderAround(XlsxBorderStyle style)
        {
            Around(style, null);
        }

        public void BorderAround(XlsxBorderStyle style, Color color)
        {
            // The Color's alpha, red, green and blue components are passed on unchanged.
            Around(style, XlsxColorValue.FromArgb(color.A, color.R, color.G, color.B));
        }

        private void Around(XlsxBorderStyle style, XlsxColorValue color)
        {
            // Each side is a separate ChangeEdge call on a one-row or one-column edge, so corner
            // cells receive two sides. For A1:C3, A1 gets top and left, while B2 gets nothing.
            // With a null colour only the style is set, and any existing edge colour is kept.
            _range.ChangeEdge('T', delegate(XlsxCellFormat.Builder x) { x.TopBorder = style; if (color != null) x.TopBorderColor = color; });
            _range.ChangeEdge('B', delegate(XlsxCellFormat.Builder x) { x.BottomBorder = style; if (color != null) x.BottomBorderColor = color; });
            _range.ChangeEdge('L', delegate(XlsxCellFormat.Builder x) { x.LeftBorder = style; if (color != null) x.LeftBorderColor = color; });
            _range.ChangeEdge('R', delegate(XlsxCellFormat.Builder x) { x.RightBorder = style; if (color != null) x.RightBorderColor = color; });
        }
    }
}
