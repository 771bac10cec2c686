/*
 * Holds a sheet's print options: page setup, margins, repeated rows and columns, print area,
 * centring, and header and footer text split into left, centre and right parts. Margins start at
 * fixed defaults and count as set only once a setter runs, which HasMargins records. HasPageSetup
 * reports whether any page setup value differs from its default. The CopyFrom methods write
 * another object's settings into an existing one, so objects already held elsewhere remain the
 * same instances. Header and footer text converts to and from the single string form that uses the
 * &L, &C and &R section codes.
 */
using System;

namespace QualeTo
{
    /// <summary>Настройки за печат - pageSetup, полета и области за печат.</summary>
    public sealed class XlsxPrinterSettings
    {
        /// <summary>
        /// These are the default margins. CopyFrom copies them, but HasMargins stays false until
        /// some margin setter runs.
        /// </summary>
        private decimal _left = 0.7087M;
        private decimal _right = 0.7087M;
        private decimal _top = 0.748M;
        private decimal _bottom = 0.748M;
        private decimal _header = 0.315M;
        private decimal _footer = 0.315M;

        public XlsxPrinterSettings()
        {
            // Fit defaults to one page wide and one page tall. These two values on their own never
            // make HasPageSetup true.
            FitToWidth = 1;
            FitToHeight = 1;
        }

        public XlsxPaperSize? PaperSize { get; set; }
        public XlsxOrientation Orientation { get; set; }
        public bool FitToPage { get; set; }
        public int FitToWidth { get; set; }
        public int FitToHeight { get; set; }
        public int? Scale { get; set; }

        /// <summary>
        /// Every margin setter marks HasMargins, even when it stores the value that was already
        /// there.
        /// </summary>
        public decimal LeftMargin { get { return _left; } set { _left = value; HasMargins = true; } }
        public decimal RightMargin { get { return _right; } set { _right = value; HasMargins = true; } }
        public decimal TopMargin { get { return _top; } set { _top = value; HasMargins = true; } }
        public decimal BottomMargin { get { return _bottom; } set { _bottom = value; HasMargins = true; } }
        public decimal HeaderMargin { get { return _header; } set { _header = value; HasMargins = true; } }
        public decimal FooterMargin { get { return _footer; } set { _footer = value; HasMargins = true; } }

        internal bool HasMargins { get; private set; }

        public XlsxAddress RepeatRows { get; set; }
        public XlsxAddress RepeatColumns { get; set; }
        public XlsxAddress PrintArea { get; set; }

        public bool HorizontalCentered { get; set; }
        public bool VerticalCentered { get; set; }
        public bool ShowGridLines { get; set; }
        public bool BlackAndWhite { get; set; }

        /// <summary>Дали има настройки за pageSetup - иначе елементът се пропуска.</summary>
        internal bool HasPageSetup
        {
            get
            {
                // FitToWidth, FitToHeight and the margins are not checked here, so changing only
                // those gives false. Orientation counts only when it differs from the enum's
                // default value.
                return PaperSize != null || Orientation != default(XlsxOrientation) || FitToPage
                    || Scale != null || BlackAndWhite;
            }
        }

        internal void CopyFrom(XlsxPrinterSettings other)
        {
            PaperSize = other.PaperSize;
            Orientation = other.Orientation;
            FitToPage = other.FitToPage;
            FitToWidth = other.FitToWidth;
            FitToHeight = other.FitToHeight;
            Scale = other.Scale;
            // The backing fields are copied directly because going through the margin setters
            // would force HasMargins to true. HasMargins is then taken from other as it is.
            _left = other._left;
            _right = other._right;
            _top = other._top;
            _bottom = other._bottom;
            _header = other._header;
            _footer = other._footer;
            HasMargins = other.HasMargins;
            // The address objects are assigned, so both settings refer to the same instances.
            RepeatRows = other.RepeatRows;
            RepeatColumns = other.RepeatColumns;
            PrintArea = other.PrintArea;
            HorizontalCentered = other.HorizontalCentered;
            VerticalCentered = other.VerticalCentered;
            ShowGridLines = other.ShowGridLines;
            BlackAndWhite = other.BlackAndWhite;
        }
    }

    /// <summary>Долен и горен колонтитул за печат.</summary>
    public sealed class XlsxHeaderFooter
    {
        public XlsxHeaderFooter()
        {
            // Both parts are created here and never replaced, because their setters are private.
            // CopyFrom writes into them instead.
            OddHeader = new XlsxHeaderFooterText();
            OddFooter = new XlsxHeaderFooterText();
        }

        public XlsxHeaderFooterText OddHeader { get; private set; }
        public XlsxHeaderFooterText OddFooter { get; private set; }

        internal void CopyFrom(XlsxHeaderFooter other)
        {
            OddHeader.CopyFrom(other.OddHeader);
            OddFooter.CopyFrom(other.OddFooter);
        }
    }

    /// <summary>Една част - ляво, център и дясно.</summary>
    public sealed class XlsxHeaderFooterText
    {
        public string LeftAlignedText { get; set; }
        public string CenteredText { get; set; }
        public string RightAlignedText { get; set; }

        internal bool IsEmpty
        {
            // Null and empty are treated alike, so a part whose three texts are all empty counts
            // as having nothing.
            get { return string.IsNullOrEmpty(LeftAlignedText) && string.IsNullOrEmpty(CenteredText) && string.IsNullOrEmpty(RightAlignedText); }
        }

        /// <summary>Текстът така както се записва във файла - с &amp;L, &amp;C и &amp;R.</summary>
        internal string ToFileText()
        {
            // Sections are written in the fixed order left, centre, right, and empty ones are left
            // out. For example, Left "A" and Right "B" give "&LA&RB", and all three empty give an
            // empty string.
            string result = string.Empty;
            if (!string.IsNullOrEmpty(LeftAlignedText))
            {
                result += "&L" + LeftAlignedText;
            }

            if (!string.IsNullOrEmpty(CenteredText))
            {
                result += "&C" + CenteredText;
            }

            if (!string.IsNullOrEmpty(RightAlignedText))
            {
                result += "&R" + RightAlignedText;
            }

            return result;
        }

        /// <summary>Разпределя текст от файла по частите. Без &amp;L/&amp;C/&amp;R текстът е център.</summary>
        internal void FromFileText(string text)
        {
            // All three parts are cleared first, so any section absent from the input ends up null
            // rather than keeping its old value.
            LeftAlignedText = null;
            CenteredText = null;
            RightAlignedText = null;

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Text before any section code goes to the centre. For example, "&Lleft&Cmid" gives
            // Left "left" and Centered "mid", while "Page &P" has no section code and so becomes
            // Centered whole, with &P kept.
            char section = 'C';
            var chunk = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '&' && i + 1 < text.Length)
                {
                    // Section codes are accepted in either case. Any other & pair, including &&,
                    // is kept verbatim, and both characters are consumed so the second is never
                    // read as a code. A trailing & with nothing after it falls through and is
                    // appended as plain text.
                    char code = char.ToUpperInvariant(text[i + 1]);
                    if (code == 'L' || code == 'C' || code == 'R')
                    {
                        Store(section, chunk.ToString());
                        chunk.Length = 0;
                        section = code;
                        i++;
                        continue;
                    }

                    chunk.Append(text[i]).Append(text[i + 1]);
                    i++;
                    continue;
                }

                chunk.Append(text[i]);
            }

            Store(section, chunk.ToString());
        }

        private void Store(char section, string text)
        {
            // Empty chunks are dropped, so adjacent codes such as "&L&C" leave the left part null.
            if (text.Length == 0)
            {
                return;
            }

            switch (section)
            {
                case 'L':
                    // A section named twice is appended to: "&La&Lb" gives Left "ab".
                    LeftAlignedText = (LeftAlignedText ?? string.Empty) + text;
                    break;
                case 'R':
                    RightAlignedText = (RightAlignedText ?? string.Empty) + text;
                    break;
                default:
                    CenteredText = (CenteredText ?? string.Empty) + text;
                    break;
            }
        }

        internal void CopyFrom(XlsxHeaderFooterText other)
        {
            LeftAlignedText = other.LeftAlignedText;
            CenteredText = other.CenteredText;
            RightAlignedText = other.RightAlignedText;
        }
    }
}
