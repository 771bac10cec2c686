/*
 * Builds the content stream of one PDF page, together with the colour and JPEG types its drawing
 * methods take. Callers use a top-left origin with y growing downward, in points, and every method
 * converts to PDF's bottom-up space as Height minus y. Drawing calls append operators to _content,
 * while path calls collect in _path until StrokePath, FillPath or ClipPath copy it into _content.
 * Text and image calls register their font or image with the owning document and with this page's
 * resource sets, which Save later turns into resource dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PECore.Pdf
{
    /// <summary>Цвят с компоненти 0-1.</summary>
    public struct PdfColor
    {
        public readonly double R;
        public readonly double G;
        public readonly double B;

        /// <summary>
        /// Each component is scaled from 0–255 to 0–1: 255 gives 1 and 128 gives about 0.502.
        /// </summary>
        public PdfColor(byte r, byte g, byte b)
        {
            R = r / 255.0;
            G = g / 255.0;
            B = b / 255.0;
        }

        /// <summary>
        /// Lower-case rg sets the fill colour and upper-case RG sets the stroke colour, each to
        /// three decimals.
        /// </summary>
        internal string Fill() { return string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###} rg", R, G, B); }
        internal string Stroke() { return string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###} RG", R, G, B); }

        public static readonly PdfColor Black = new PdfColor(0, 0, 0);
    }

    /// <summary>
    /// Външно JPEG-изображение за PDF документи.
    /// Байтовете се вмъкват непроменени (DCTDecode).
    /// </summary>
    public class PdfJpeg
    {
        public byte[] Data { get; private set; }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary> Име на изображението в документа - задава се от PdfDocument. </summary>
        internal string Name;

        /// <summary>
        /// The pixel size is not read from the JPEG; it is written to the image dictionary exactly
        /// as given.
        /// </summary>
        public PdfJpeg(byte[] data, int pixelWidth, int pixelHeight)
        {
            Data = data;
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }
    }

    public class PdfPage
    {
        private readonly StringBuilder _content = new StringBuilder();
        private readonly StringBuilder _path = new StringBuilder();
        private readonly PdfDocument _document;

        public double Width { get; private set; }
        public double Height { get; private set; }

        /// <summary>
        /// Fonts and images drawn on this page, which PdfDocument uses to build this page's
        /// resource dictionary.
        /// </summary>
        internal readonly HashSet<PdfFont> Fonts = new HashSet<PdfFont>();
        internal readonly HashSet<PdfJpeg> Images = new HashSet<PdfJpeg>();

        internal PdfPage(PdfDocument document, double width, double height)
        {
            _document = document;
            Width = width;
            Height = height;
        }

        internal string Content { get { return _content.ToString(); } }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator whatever the regional settings;
        /// at most three decimals are kept.
        /// </summary>
        private static string N(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        public void FillRect(double x, double y, double width, double height, PdfColor color)
        {
            // PDF's re operator takes the lower-left corner, so y is moved down by the height: on
            // an 841.89 page, y 100 with height 50 gives 691.89. q and Q keep the colour change
            // local.
            _content.AppendFormat("q {0} {1} {2} {3} {4} re f Q\n", color.Fill(), N(x), N(Height - y - height), N(width), N(height));
        }

        public void Line(double x1, double y1, double x2, double y2, double width, PdfColor color)
        {
            // Both end points are flipped, and q and Q keep the colour and line width local.
            _content.AppendFormat("q {0} {1} w {2} {3} m {4} {5} l S Q\n", color.Stroke(), N(width), N(x1), N(Height - y1), N(x2), N(Height - y2));
        }

        /// <summary>
        /// Текст с горния ляв ъгъл в зададените x/y (в точки).
        /// </summary>
        public void Text(PdfFont font, double size, double x, double y, string text, PdfColor color)
        {
            if (string.IsNullOrEmpty(text)) return;
            Fonts.Add(font);
            // The font is registered before FontKey is called, so the key resolves to the font's
            // position in the document's list.
            _document.Register(font);

            StringBuilder hex = new StringBuilder();
            foreach (int cp in PdfFont.CodePoints(font.Normalize(text)))
            {
                ushort gid = font.GlyphOf(cp);
                // The first code point seen for a glyph is kept for the ToUnicode map. Each glyph
                // id is written as 4 hex digits, two bytes per glyph.
                if (!font.Used.ContainsKey(gid)) font.Used[gid] = cp;
                hex.Append(gid.ToString("X4"));
            }
            // y е горният край на реда, а Td очаква базовата линия
            double baselineY = y + font.Ascender * size / font.UnitsPerEm;
            // For example, an ascender of 1854 in a 2048-unit font at size 10 puts the baseline
            // 9.05 points below y.
            _content.AppendFormat("BT {0} /{1} {2} Tf {3} {4} Td <{5}> Tj ET\n",
                color.Fill(), _document.FontKey(font), N(size), N(x), N(Height - baselineY), hex);
        }

        /// <summary>Започва нов път - координатите са в текущата система (y надолу).</summary>
        public void BeginPath() { _path.Length = 0; }

        /// <summary>
        /// Path points are stored already flipped, using the page height at the time of the call.
        /// </summary>
        public void MoveTo(double x, double y) { _path.AppendFormat("{0} {1} m ", N(x), N(Height - y)); }
        public void LineTo(double x, double y) { _path.AppendFormat("{0} {1} l ", N(x), N(Height - y)); }
        public void CurveTo(double x1, double y1, double x2, double y2, double x, double y)
        {
            _path.AppendFormat("{0} {1} {2} {3} {4} {5} c ", N(x1), N(Height - y1), N(x2), N(Height - y2), N(x), N(Height - y));
        }
        /// <summary>
        /// h closes the current subpath back to its starting point.
        /// </summary>
        public void ClosePath() { _path.Append("h "); }

        /// <summary>Очертава текущия път; dash е интервалите щрих/празно в точки.</summary>
        public void StrokePath(double width, PdfColor color, double[] dash)
        {
            // The path is not cleared here, so the same path can be stroked and then filled or
            // clipped; BeginPath starts a new one.
            if (_path.Length == 0) return;
            StringBuilder pattern = new StringBuilder();
            if (dash != null && dash.Length > 0)
            {
                pattern.Append("[");
                foreach (double part in dash) pattern.Append(N(part)).Append(' ');
                pattern.Append("] 0 d ");
            }
            // Uses round line joins (1 j). A dash of {3, 2} writes "[3 2 ] 0 d", meaning three
            // points on and two off from phase 0. With no dash, the line is solid.
            _content.AppendFormat("q {0} {1} w 1 j {2}{3}S Q\n", color.Stroke(), N(width), pattern, _path);
        }

        /// <summary>Запълва текущия път.</summary>
        public void FillPath(PdfColor color)
        {
            if (_path.Length == 0) return;
            // f* fills with the even-odd rule, so a subpath nested inside another leaves a hole.
            _content.AppendFormat("q {0} {1}f* Q\n", color.Fill(), _path);
        }

        /// <summary>Ограничава рисуването до текущия път.</summary>
        public void ClipPath()
        {
            if (_path.Length == 0) return;
            // Unlike stroking and filling, this adds no q/Q, so the even-odd clip stays in force
            // until a matching RestoreState. n ends the path without painting it.
            _content.AppendFormat("{0}W* n\n", _path);
        }

        /// <summary>
        /// Every SaveState needs a matching RestoreState within the page content.
        /// </summary>
        public void SaveState() { _content.Append("q\n"); }
        public void RestoreState() { _content.Append("Q\n"); }

        /// <summary>
        /// Текст със зададена базова линия, завъртян на ъгъл в градуси
        /// (положителен ъгъл - обратно на часовниковата стрелка).
        /// </summary>
        public void TextAt(PdfFont font, double size, double x, double baselineY, double angle, string text, PdfColor color)
        {
            if (string.IsNullOrEmpty(text)) return;
            Fonts.Add(font);
            _document.Register(font);

            StringBuilder hex = new StringBuilder();
            foreach (int cp in PdfFont.CodePoints(font.Normalize(text)))
            {
                ushort gid = font.GlyphOf(cp);
                if (!font.Used.ContainsKey(gid)) font.Used[gid] = cp;
                hex.Append(gid.ToString("X4"));
            }
            // Tm sets the whole text matrix to a rotation plus a translation that puts the start
            // of the baseline at x and the flipped baselineY. At 90 degrees the matrix is 0 1 -1
            // 0, so the text runs upward.
            double radians = angle * Math.PI / 180.0;
            double cosine = Math.Cos(radians), sine = Math.Sin(radians);
            _content.AppendFormat("BT {0} /{1} {2} Tf {3} {4} {5} {6} {7} {8} Tm <{9}> Tj ET\n",
                color.Fill(), _document.FontKey(font), N(size),
                cosine.ToString("0.#####", CultureInfo.InvariantCulture), sine.ToString("0.#####", CultureInfo.InvariantCulture),
                (-sine).ToString("0.#####", CultureInfo.InvariantCulture), cosine.ToString("0.#####", CultureInfo.InvariantCulture),
                N(x), N(Height - baselineY), hex);
        }

        /// <summary> Вмъква JPEG изображение на дадените координати/размер (точки). </summary>
        public void Image(PdfJpeg image, double x, double y, double width, double height)
        {
            Images.Add(image);
            _document.Register(image);
            // cm maps the image's unit square onto width by height, with its lower-left corner at
            // the flipped bottom edge. Register runs first because it assigns image.Name.
            _content.AppendFormat("q {0} 0 0 {1} {2} {3} cm /{4} Do Q\n",
                N(width), N(height), N(x), N(Height - y - height), image.Name);
        }
    }
}
