/*
 * Lays out flowing report content in a PDF: paragraphs and tables are measured with the real font
 * metrics, wrapped to the content width and written from the top of the page down. A new page
 * starts whenever the next line or row would pass the bottom limit. Paragraph, Space and Table all
 * share one cursor (_page and _y), so content appears in the order of the calls. Table sizes its
 * columns once, lays out each row into wrapped lines and then draws it, repeating the header rows
 * after each page break. Save must come last: it stamps "n / total" on every page and writes the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PECore.Pdf
{
    /// <summary>
    /// Sets where text sits inside the width it has; AlignX applies it. In a table, any alignment
    /// other than Left on a data row also keeps that cell from wrapping when the columns are sized.
    /// </summary>
    public enum PdfAlign { Left, Center, Right }

    /// <summary>
    ///   Writes body text and tables with automatic line wrapping, column sizing and page
    ///   breaks, on top of the low-level PdfDocument.
    /// </summary>
    public class PdfFlowWriter
    {
        private readonly PdfFont _regular;
        private readonly PdfFont _bold;
        private readonly double _pageWidth;
        private readonly double _pageHeight;
        private readonly PdfDocument _document = new PdfDocument();
        /// <summary>
        /// Null until the first content call, so building a writer adds no page. _y is the position
        /// on the current page: each new page resets it to Margin, and each line or row moves it
        /// down.
        /// </summary>
        private PdfPage _page;
        private double _y;

        /// <summary>
        /// These settings are read on every call, so a change affects only content written after
        /// it.
        /// </summary>
        public double Margin = 42;
        public double FontSize = 10;
        public double CellPadding = 3.5;
        public PdfColor BorderColor = new PdfColor(176, 184, 196);
        public PdfColor TextColor = new PdfColor(28, 36, 51);

        public PdfFlowWriter(PdfFont regular, PdfFont bold, bool landscape)
        {
            _regular = regular;
            _bold = bold;
            // Landscape swaps the two sizes. With the default margin the content width is 595.28 -
            // 84 = 511.28 in portrait and 757.89 in landscape.
            _pageWidth = landscape ? PdfDocument.A4Height : PdfDocument.A4Width;
            _pageHeight = landscape ? PdfDocument.A4Width : PdfDocument.A4Height;
        }

        public PdfDocument Document => _document;

        private double ContentWidth => _pageWidth - 2 * Margin;

        /// <summary>
        /// At the default size of 10 a line is 12.5 points tall.
        /// </summary>
        private double LineHeight(double size) => size * 1.25;

        private void EnsurePage() { if (_page == null) NewPage(); }

        private void NewPage()
        {
            _page = _document.AddPage(_pageWidth, _pageHeight);
            _y = Margin;
        }

        /// <summary>
        /// Body content stops 14 points above the bottom margin, clear of the page numbers that
        /// Save draws at Height - Margin + 4. In portrait with the defaults this limit is 785.89.
        /// </summary>
        private double Bottom => _pageHeight - Margin - 14;

        /// <summary>Writes a wrapped paragraph.</summary>
        public void Paragraph(string text, bool bold = false, double size = 0, PdfAlign align = PdfAlign.Left)
        {
            EnsurePage();
            // A zero or negative size falls back to FontSize. Null text becomes one empty line,
            // which still uses up a line height.
            if (size <= 0) size = FontSize;
            var font = bold ? _bold : _regular;
            var lines = Wrap(font, size, text ?? string.Empty, ContentWidth);
            foreach (var line in lines)
            {
                // The check runs for each line, so a long paragraph carries on to the next page.
                if (_y + LineHeight(size) > Bottom) NewPage();
                _page.Text(font, size, AlignX(font, size, line, Margin, ContentWidth, align), _y, line, TextColor);
                _y += LineHeight(size);
            }
        }

        /// <summary>Adds vertical space.</summary>
        public void Space(double points)
        {
            EnsurePage();
            // Only the cursor moves here, with no page break. The next Paragraph line or Table row
            // starts a new page if the cursor has passed Bottom.
            _y += points;
        }

        /// <summary>Writes a table: column widths from weights, wrapped cells, repeated header on new pages.</summary>
        public void Table(PdfTable table)
        {
            EnsurePage();
            if (table.Rows.Count == 0) return;

            // The table has as many columns as its longest row; shorter rows are padded with empty
            // cells when they are laid out and drawn.
            var columns = table.Rows.Max(row => row.Count);
            var widths = ColumnWidths(table, columns);
            // HeaderRows is clamped to the row count so the header never runs past the table.
            var headerCount = Math.Min(table.HeaderRows, table.Rows.Count);
            var header = table.Rows.Take(headerCount).ToList();

            for (int i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                var layout = LayoutRow(row, widths);
                // A page only breaks when the cursor is below the top of the page, so a tall row
                // never produces blank pages. LayoutRow caps every row at Bottom - Margin, so a
                // row always fits on a fresh page.
                if (_y + layout.Height > Bottom && _y > Margin + 1)
                {
                    NewPage();
                    // A header row that itself lands on a page break is not repeated; repeating it
                    // would show it twice.
                    if (i >= headerCount)
                        foreach (var h in header) DrawRow(LayoutRow(h, widths), widths);
                }
                DrawRow(layout, widths);
            }
        }

        /// <summary>
        ///   Column widths: the declared weights when given, otherwise sized to the content.
        ///   Per column, two numbers are measured over all rows:
        ///   - the minimum: the longest single word of a text cell, or the whole width of an
        ///     aligned data cell, capped at a third of the content width;
        ///   - the natural width: the widest content.
        ///   When the natural widths fit, each column gets its natural width and the widest
        ///   column gets the leftover page width. Otherwise every column gets its minimum, and
        ///   the remainder is shared out in proportion to how much wider its natural width is
        ///   than its minimum.
        /// </summary>
        private double[] ColumnWidths(PdfTable table, int columns)
        {
            var widths = new double[columns];

            // Weights are used only when every column has one, and any extra weights are ignored.
            // Example with a content width of 511.28 and weights 2, 1, 1: the widths are 255.64,
            // 127.82 and 127.82.
            if (table.ColumnWeights != null && table.ColumnWeights.Length >= columns)
            {
                double total = table.ColumnWeights.Take(columns).Sum();
                for (int i = 0; i < columns; i++) widths[i] = ContentWidth * table.ColumnWeights[i] / total;
                return widths;
            }

            var minimum = new double[columns];      // the longest word, or the whole aligned value
            var natural = new double[columns];      // the widest content

            for (int r = 0; r < table.Rows.Count; r++)
            {
                var row = table.Rows[r];
                for (int c = 0; c < row.Count; c++)
                {
                    var cell = row[c];
                    var font = cell.Bold ? _bold : _regular;
                    var padding = 2 * CellPadding;
                    // An aligned data cell is kept whole; a text cell can wrap down to its
                    // longest word.
                    bool numeric = r >= table.HeaderRows && cell.Align != PdfAlign.Left;
                    double cellMinimum = numeric
                        ? font.Measure(cell.Text, FontSize)
                        : (cell.Text ?? string.Empty).Split(new[] { ' ', '\n' }).Select(word => font.Measure(word, FontSize)).DefaultIfEmpty(0).Max();
                    // Both measures include a padding of 2 * CellPadding, which is 7 at the
                    // default. Only the minimum is capped, at ContentWidth / 3 (170.43 in
                    // portrait).
                    minimum[c] = Math.Max(minimum[c], Math.Min(cellMinimum, ContentWidth / 3) + padding);
                    natural[c] = Math.Max(natural[c], font.Measure(cell.Text, FontSize) + padding);
                }
            }

            double naturalTotal = natural.Sum();
            if (naturalTotal <= ContentWidth)
            {
                // Contents fit: keep each column's own width and give the remainder to the widest.
                int widest = Array.IndexOf(natural, natural.Max());
                for (int i = 0; i < columns; i++) widths[i] = natural[i];
                widths[widest] += ContentWidth - naturalTotal;
                return widths;
            }

            // Contents do not fit together, so each column keeps its own minimum and the
            // remainder is shared out.
            double minimumTotal = minimum.Sum();
            double freeSpace = Math.Max(ContentWidth - minimumTotal, 0);
            // Example: minimums 60, 80 and 50 with natural widths 300, 400 and 100 leave 321.28
            // free. The growth values are 240, 320 and 50 (total 610), giving widths of 186.41,
            // 248.54 and 76.33.
            var grow = natural.Select((d, i) => Math.Max(d - minimum[i], 0)).ToArray();
            double growTotal = grow.Sum();
            for (int i = 0; i < columns; i++)
                widths[i] = minimum[i] + (growTotal > 0 ? freeSpace * grow[i] / growTotal : 0);
            double sum = widths.Sum();
            // When the minimums alone are wider than the page, freeSpace is 0 and this step
            // shrinks every column in proportion, below its minimum. Wrap then breaks words
            // character by character.
            if (sum > ContentWidth)
                for (int i = 0; i < columns; i++) widths[i] *= ContentWidth / sum;
            return widths;
        }

        /// <summary>
        /// Holds one row ready for drawing: its cells, a list of wrapped lines for each column, and
        /// the row height.
        /// </summary>
        private class RowLayout { public List<PdfCell> Cells; public List<List<string>> Lines; public double Height; }

        private RowLayout LayoutRow(List<PdfCell> row, double[] widths)
        {
            var layout = new RowLayout { Cells = row, Lines = new List<List<string>>() };
            // Starting at one line keeps an empty row 12.5 + 7 = 19.5 points tall at the defaults.
            double maxLines = 1;
            for (int i = 0; i < widths.Length; i++)
            {
                var cell = i < row.Count ? row[i] : new PdfCell(string.Empty);
                var lines = Wrap(cell.Bold ? _bold : _regular, FontSize, cell.Text, widths[i] - 2 * CellPadding);
                layout.Lines.Add(lines);
                maxLines = Math.Max(maxLines, lines.Count);
            }
            // Example: a cell that wraps to three lines gives a row 3 * 12.5 + 2 * 3.5 = 44.5
            // points tall.
            layout.Height = maxLines * LineHeight(FontSize) + 2 * CellPadding;

            // A row never grows taller than a page; lines beyond that are not drawn.
            layout.Height = Math.Min(layout.Height, Bottom - Margin);
            return layout;
        }

        private void DrawRow(RowLayout layout, double[] widths)
        {
            double x = Margin;
            for (int i = 0; i < widths.Length; i++)
            {
                var cell = i < layout.Cells.Count ? layout.Cells[i] : new PdfCell(string.Empty);
                // The background is filled first so that the text is drawn on top of it.
                if (cell.Background != null)
                    _page.FillRect(x, _y, widths[i], layout.Height, cell.Background.Value);
                var font = cell.Bold ? _bold : _regular;
                double textY = _y + CellPadding;
                foreach (var line in layout.Lines[i])
                {
                    // Lines that would run past the row's capped height are skipped. The 0.5
                    // tolerance absorbs rounding so that the last full line still draws.
                    if (textY + LineHeight(FontSize) > _y + layout.Height + 0.5) break;
                    _page.Text(font, FontSize, AlignX(font, FontSize, line, x + CellPadding, widths[i] - 2 * CellPadding, cell.Align), textY, line, TextColor);
                    textY += LineHeight(FontSize);
                }
                x += widths[i];
            }
            // Borders span the whole content width. Each row draws its own top and bottom edge, so
            // the edge two rows share is drawn twice.
            _page.Line(Margin, _y, Margin + ContentWidth, _y, 0.5, BorderColor);
            _page.Line(Margin, _y + layout.Height, Margin + ContentWidth, _y + layout.Height, 0.5, BorderColor);
            x = Margin;
            // The loop runs widths.Length + 1 times to draw the left edge, every boundary between
            // columns and the right edge.
            for (int i = 0; i <= widths.Length; i++)
            {
                _page.Line(x, _y, x, _y + layout.Height, 0.5, BorderColor);
                if (i < widths.Length) x += widths[i];
            }
            _y += layout.Height;
        }

        private static double AlignX(PdfFont font, double size, string line, double left, double width, PdfAlign align)
        {
            if (align == PdfAlign.Left) return left;
            double w = font.Measure(line, size);
            // Text wider than its space is pinned to the left edge. Example: with a width of 100
            // and text 60 wide, centred text starts at left + 20 and right-aligned text at left +
            // 40.
            return align == PdfAlign.Center ? left + Math.Max((width - w) / 2, 0) : left + Math.Max(width - w, 0);
        }

        /// <summary>Greedy word wrap measuring with the real font metrics.</summary>
        private static List<string> Wrap(PdfFont font, double size, string text, double width)
        {
            var lines = new List<string>();
            // Every \r\n or \n starts a new line, and every paragraph gives at least one line,
            // even when it is empty.
            var paragraphs = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            foreach (var paragraph in paragraphs)
            {
                string line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    // A candidate line is kept as long as it fits within the width plus 0.05
                    // points.
                    if (font.Measure(candidate, size) <= width + 0.05 || line.Length == 0 && font.Measure(word, size) <= width + 0.05)
                    { line = candidate; continue; }
                    if (line.Length > 0) lines.Add(line);
                    // A word longer than the column is broken character by character.
                    string rest = word;
                    // Each piece is the longest prefix that fits, and always at least one
                    // character, so rest gets shorter every time and the loop ends. The last
                    // remainder starts the next line, and later words can join it.
                    while (font.Measure(rest, size) > width + 0.05 && rest.Length > 1)
                    {
                        int cut = rest.Length - 1;
                        while (cut > 1 && font.Measure(rest.Substring(0, cut), size) > width + 0.05) cut--;
                        lines.Add(rest.Substring(0, cut));
                        rest = rest.Substring(cut);
                    }
                    line = rest;
                }
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>Adds page numbers and saves the document.</summary>
        public void Save(string path, string title)
        {
            // A writer with no content still saves a one-page document.
            EnsurePage();
            int total = _document.Pages.Count;
            for (int i = 0; i < total; i++)
            {
                var page = _document.Pages[i];
                // Labels read like "2 / 5", at 0.8 * FontSize and right-aligned to the margin.
                // Every call stamps them again, so call Save only once, after all content.
                string label = (i + 1) + " / " + total;
                double size = FontSize * 0.8;
                page.Text(_regular, size, page.Width - Margin - _regular.Measure(label, size), page.Height - Margin + 4, label, new PdfColor(138, 148, 166));
            }
            _document.Title = title;
            _document.Save(path);
        }
    }
}
