/*
 * Lays out a rebar schedule as a landscape FixedDocument and sends it to the printer chosen in the
 * print dialog. BuildDocument cuts the rows into equal chunks sized to the page height, and adds a
 * page when the totals block does not fit under the last chunk. It then draws each page on a
 * Canvas with a header, a table of rows and a page number. Each row places its text cells and a
 * RebarSketch using proportional widths from Columns, and the last page also carries the
 * per-diameter totals. All positions are device-independent units from the page's top-left corner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EldaDor;

namespace EldaDorView
{
    /// <summary>
    /// Отпечатване на спецификацията на армировката във FixedDocument.
    /// Разделянето в страници се прави по броя редове, които се събират на една страница.
    /// </summary>
    public static class RebarSchedulePrinter
    {
        /// <summary>
        /// Layout sizes in device-independent units. RowHeight fixes both the sketch height and how
        /// many rows fit on a page.
        /// </summary>
        const double PageMargin = 40;
        const double HeaderHeight = 54;
        const double TableHeaderHeight = 26;
        const double RowHeight = 76;
        const double FooterHeight = 22;

        /// <summary>
        /// Each column is its header text, its relative width, and whether its text is
        /// right-aligned. Widths total 11.8, so with 1000 units of content width the Схема column
        /// gets about 186. AddRow fills cells by the same index and draws the sketch in column 3.
        /// </summary>
        static readonly Tuple<string, double, bool>[] Columns =
        {
            Tuple.Create("Поз.", 0.5, true),
            Tuple.Create("Чертеж", 1.6, false),
            Tuple.Create("Запис", 1.3, false),
            Tuple.Create("Схема", 2.2, false),
            Tuple.Create("Размери, cm", 1.5, false),
            Tuple.Create("Брой", 0.6, true),
            Tuple.Create("Ø, mm", 0.6, true),
            Tuple.Create("L, cm", 0.8, true),
            Tuple.Create("Дължина, m", 1.0, true),
            Tuple.Create("kg/m", 0.7, true),
            Tuple.Create("Тегло, kg", 1.0, true)
        };

        public static void Print(RebarSchedule schedule, string documentTitle)
        {
            // Nothing is printed for a null or empty schedule, which also keeps BuildDocument from
            // receiving zero rows.
            if (schedule == null || schedule.Rows.Count == 0)
            {
                return;
            }
            var dialog = new PrintDialog();
            // Landscape is requested before the dialog opens so it appears as the default; a
            // driver that rejects the setting is ignored.
            try
            {
                // Схемите на спецификацията са широки - страницата се поставя хоризонтално.
                dialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
            }
            catch (Exception)
            {
                // Някои драйвери не приемат тази настройка.
            }
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            try
            {
                // Requested again on the ticket the user confirmed, again ignoring a refusal.
                dialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
            }
            catch (Exception)
            {
                // Драйверът е отказал настройката.
            }
            // The longer printable side becomes the width, so pages are laid out landscape even
            // when the ticket stays portrait.
            var pageSize = new Size(Math.Max(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight),
                Math.Min(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
            FixedDocument document = BuildDocument(schedule, documentTitle, pageSize);
            dialog.PrintDocument(document.DocumentPaginator, "Спецификация на армировката");
        }

        public static FixedDocument BuildDocument(RebarSchedule schedule, string documentTitle, Size pageSize)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = pageSize;

            double contentWidth = pageSize.Width - 2 * PageMargin;
            // Height of the totals block: a fixed 34 plus one FooterHeight line per diameter and
            // one for the grand total. Three diameters give 34 + 22 × 4 = 122.
            double footerBlock = 34 + FooterHeight * (schedule.Totals.Count + 1);
            // Height left for rows: the page height less both margins, the title header, the table
            // header and the page-number line. A page 794 high leaves 794 − 80 − 54 − 26 − 22 =
            // 612.
            double tableArea = pageSize.Height - 2 * PageMargin - HeaderHeight - TableHeaderHeight - FooterHeight;
            // Every page, not only the first, takes this many rows; 612 / 76 gives 8. At least one
            // row is taken even when none fits.
            int rowsOnFirst = Math.Max(1, (int)Math.Floor((tableArea) / RowHeight));

            var chunks = new List<List<RebarScheduleRow>>();
            {
                int taken = 0;
                // Splits the rows into chunks of that size; 19 rows at 8 per page give chunks of
                // 8, 8 and 3.
                while (taken < schedule.Rows.Count)
                {
                    chunks.Add(schedule.Rows.Skip(taken).Take(rowsOnFirst).ToList());
                    taken += rowsOnFirst;
                }
            }
            // The totals go under the last chunk only when both fit in the table area. Three rows
            // take 228 and, with a 122 block, fit in 612. Eight rows take 608 and push the totals
            // onto an extra page with no table.
            bool footerFits = chunks[chunks.Count - 1].Count * RowHeight + footerBlock <= tableArea;
            int pageCount = chunks.Count + (footerFits ? 0 : 1);

            double[] widths = ColumnWidths(contentWidth);

            for (int page = 0; page < pageCount; page++)
            {
                var fixedPage = new FixedPage
                {
                    Width = pageSize.Width,
                    Height = pageSize.Height,
                    Background = Brushes.White
                };
                var canvas = new Canvas { Width = pageSize.Width, Height = pageSize.Height };

                double y = PageMargin;

                AddText(canvas, "Спецификация на армировката", PageMargin, y, 18, FontWeights.SemiBold, contentWidth, TextAlignment.Left);
                // The document title and the date share a second line, placed TableHeaderHeight
                // below the heading, each in half the content width.
                AddText(canvas, documentTitle ?? string.Empty, PageMargin, y + TableHeaderHeight, 11, FontWeights.Normal, contentWidth / 2, TextAlignment.Left);
                AddText(canvas, DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.CurrentCulture), PageMargin + contentWidth / 2, y + TableHeaderHeight, 11, FontWeights.Normal, contentWidth / 2, TextAlignment.Right);
                y += HeaderHeight;

                // The extra totals-only page has no chunk, so it gets no table header.
                List<RebarScheduleRow> chunk = page < chunks.Count ? chunks[page] : new List<RebarScheduleRow>();
                if (chunk.Count > 0)
                {
                    AddTableHeader(canvas, widths, y);
                    y += TableHeaderHeight;
                    foreach (RebarScheduleRow row in chunk)
                    {
                        AddRow(canvas, widths, y, row);
                        y += RowHeight;
                    }
                }

                if (page == pageCount - 1)
                {
                    // Totals start 12 below the last row, or 12 below the header on a totals-only
                    // page.
                    AddTotals(canvas, schedule, PageMargin, y + 12, contentWidth);
                }

                // The page number sits just above the bottom margin, in the band that tableArea
                // keeps free with FooterHeight.
                AddText(canvas, string.Format(CultureInfo.CurrentCulture, "Страница {0} от {1}", page + 1, pageCount),
                    PageMargin, pageSize.Height - PageMargin - 14, 10, FontWeights.Normal, contentWidth, TextAlignment.Right);

                fixedPage.Children.Add(canvas);
                // Lays out the canvas, its text and its sketches before the page is added for
                // printing.
                fixedPage.Measure(pageSize);
                fixedPage.Arrange(new Rect(pageSize));
                fixedPage.UpdateLayout();

                // PageContent takes its page through IAddChild.
                var content = new PageContent();
                ((System.Windows.Markup.IAddChild)content).AddChild(fixedPage);
                document.Pages.Add(content);
            }
            return document;
        }

        static double[] ColumnWidths(double contentWidth)
        {
            // Each width is the column's share of the total weight times the content width.
            double total = Columns.Sum(x => x.Item2);
            return Columns.Select(x => contentWidth * x.Item2 / total).ToArray();
        }

        static void AddTableHeader(Canvas canvas, double[] widths, double y)
        {
            double x = PageMargin;
            // A shaded band spans the whole table width behind the headers.
            canvas.Children.Add(Rectangle(PageMargin, y, widths.Sum(), TableHeaderHeight, Color.FromRgb(232, 238, 247)));
            for (int i = 0; i < Columns.Length; i++)
            {
                // Text is inset 4 on each side of its column.
                AddText(canvas, Columns[i].Item1, x + 4, y + 6, 10, FontWeights.SemiBold, widths[i] - 8, Columns[i].Item3 ? TextAlignment.Right : TextAlignment.Left);
                x += widths[i];
            }
        }

        static void AddRow(Canvas canvas, double[] widths, double y, RebarScheduleRow row)
        {
            var culture = CultureInfo.CurrentCulture;
            // Cells follow Columns by index; the null at index 3 is never read, because that
            // column draws a sketch instead.
            string[] cells =
            {
                row.Number.ToString(culture),
                row.DrawingName,
                row.Notation,
                null, // схема
                row.Dimensions,
                row.Count.ToString(culture),
                row.Diameter.ToString("0.#", culture),
                row.BarLength.ToString("0.#", culture),
                row.TotalLength.ToString("N2", culture),
                row.KilogramsPerMeter.ToString("0.000", culture),
                row.Weight.ToString("N2", culture)
            };
            double x = PageMargin;
            for (int i = 0; i < Columns.Length; i++)
            {
                if (i == 3)
                {
                    // The sketch fills the column less a 4 inset and the row less 6, with a label
                    // font size of 9.
                    var sketch = new RebarSketch
                    {
                        Shape = row.Shape,
                        Width = widths[i] - 8,
                        Height = RowHeight - 6,
                        LabelFontSize = 9,
                        StrokeThickness = 2
                    };
                    Canvas.SetLeft(sketch, x + 4);
                    Canvas.SetTop(sketch, y + 3);
                    canvas.Children.Add(sketch);
                }
                else
                {
                    // Text is centred vertically by an 8 offset from the row middle, about half a
                    // line at size 10.
                    AddText(canvas, cells[i], x + 4, y + RowHeight / 2 - 8, 10, FontWeights.Normal, widths[i] - 8, Columns[i].Item3 ? TextAlignment.Right : TextAlignment.Left);
                }
                x += widths[i];
            }
            // A 0.5-thick line under each row separates it from the next.
            canvas.Children.Add(Rectangle(PageMargin, y + RowHeight - 0.5, widths.Sum(), 0.5, Color.FromRgb(200, 205, 212)));
        }

        static void AddTotals(Canvas canvas, RebarSchedule schedule, double x, double y, double width)
        {
            var culture = CultureInfo.CurrentCulture;
            AddText(canvas, "Общо по диаметри", x, y, 12, FontWeights.SemiBold, width, TextAlignment.Left);
            // The 24 step leaves room for the size-12 heading before the diameter lines.
            y += 24;
            foreach (RebarDiameterTotal total in schedule.Totals)
            {
                AddText(canvas, string.Format(culture, "Ø{0:0.#}:  {1} бр. · {2:N2} m · {3:N2} kg", total.Diameter, total.Count, total.TotalLength, total.Weight),
                    x + 12, y, 11, FontWeights.Normal, width, TextAlignment.Left);
                y += FooterHeight;
            }
            // The grand total comes from schedule.TotalWeight rather than from adding up the lines
            // shown above it.
            AddText(canvas, string.Format(culture, "Общо: {0:N2} kg", schedule.TotalWeight), x + 12, y, 12, FontWeights.SemiBold, width, TextAlignment.Left);
        }

        static void AddText(Canvas canvas, string text, double x, double y, double fontSize, FontWeight weight, double width, TextAlignment alignment)
        {
            // Width is kept at least 1 so that columns narrower than the 8 inset still get a valid
            // size. Long text is cut with an ellipsis rather than spilling into the next column.
            var block = new TextBlock
            {
                Text = text ?? string.Empty,
                FontSize = fontSize,
                FontWeight = weight,
                FontFamily = new FontFamily("Segoe UI"),
                Foreground = Brushes.Black,
                Width = Math.Max(1, width),
                TextAlignment = alignment,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Canvas.SetLeft(block, x);
            Canvas.SetTop(block, y);
            canvas.Children.Add(block);
        }

        static UIElement Rectangle(double x, double y, double width, double height, Color color)
        {
            // Fully qualified because this helper's own name hides the shapes type.
            var rectangle = new System.Windows.Shapes.Rectangle
            {
                Width = width,
                Height = height,
                Fill = new SolidColorBrush(color)
            };
            Canvas.SetLeft(rectangle, x);
            Canvas.SetTop(rectangle, y);
            return rectangle;
        }
    }
}
