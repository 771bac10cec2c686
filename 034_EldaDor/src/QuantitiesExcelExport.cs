/*
 * Writes a quantities job into xlsx workbooks. ToBytes builds one workbook with a markup sheet and
 * a summary sheet. It then adds the rebar, timber and steel schedule sheets only when
 * Specifications.IncludeSheet allows them, while the three schedule-specific methods each write a
 * single schedule for a chosen page number. Every sheet follows the same order: WriteHeader fills
 * row 1, a Write method fills data rows from row 2 on, FormatNumbers sets number formats over the
 * data rows, and Finish freezes the header and autofits the columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using QualeTo;

namespace EldaDor
{
    /// <summary>
    /// Износ на маркировките, обобщението и спецификациите в работна книга на Excel.
    /// </summary>
    public static class QuantitiesExcelExport
    {
        /// <summary>
        /// Two-decimal display with thousands separators; cells still hold the four-place value
        /// from Round, so 12.34567 is stored as 12.3457 and shown as 12.35.
        /// </summary>
        private const string NumberFormat = "#,##0.00";
        /// <summary>
        /// Row height used only for rebar rows that receive a sketch picture.
        /// </summary>
        private const double SketchRowHeight = 48d;

        /// <summary>
        /// The order here fixes the cell indexes used in WriteMarkups: there are 24 headers, so the
        /// first custom column lands at column 25.
        /// </summary>
        private static readonly string[] MarkupHeaders =
        {
            "Стр.", "Вид", "Чертеж", "Предмет", "Количество", "Мярка", "Височина", "Ширина", "Наклон", "К наклон",
            "Дължина", "Площ", "Обем", "Обрамчване", "Материал", "Стъпка", "Профил", "Клас", "Марка",
            "Маса на единица", "Тегло, kg", "Повърхност, m²", "Запис", "Бележки"
        };

        /// <summary>
        /// Thirteen fixed columns; visible formula columns are appended after them, starting at
        /// column 14.
        /// </summary>
        private static readonly string[] SummaryHeaders =
        {
            "Стр.", "Вид", "Чертеж", "Предмет", "Количество", "Мярка", "Височина", "Ширина", "Дължина", "Площ",
            "Обем", "Обрамчване", "Брой маркировки"
        };

        private static readonly string[] RebarHeaders =
        {
            "Поз.", "Чертеж", "Предмет", "Запис", "Форма", "Схема", "Размери, cm", "Брой", "Ø, mm",
            "Дължина на прът, cm", "Обща дължина, m", "kg/m", "Тегло, kg"
        };

        private static readonly string[] TimberHeaders =
        {
            "№", "Вид", "Предмет", "Чертежи", "Сечение b×h, cm", "Дължина на парче, m", "Брой", "Обща дължина, m",
            "Площ, m²", "Обем, m³"
        };

        private static readonly string[] SteelHeaders =
        {
            "№", "Марка", "Профил", "Семейство", "Клас", "Брой", "Дължина на парче, m", "Обща дължина, m",
            "Площ, m²", "Маса на единица", "Мярка", "Тегло, kg", "Повърхност, m²", "Чертежи", "Бележки"
        };

        /// <summary>
        /// renderSketch is optional; without it the rebar sheet carries no pictures. The schedules
        /// are built before the package so that their row counts can decide which sheets are added.
        /// </summary>
        public static byte[] ToBytes(QuantitiesDocumentModel document, Func<RebarShapeModel, byte[]> renderSketch = null)
        {
            // Only visible custom columns reach the markup and summary sheets.
            var columns = document.CustomColumns.Where(x => x.IsVisible).ToList();
            // All three schedules are built with page number 0, the same value the single-schedule
            // exports use by default.
            var rebar = RebarSchedule.Build(document, 0);
            var timber = TimberSchedule.Build(document, 0);
            var steel = SteelSchedule.Build(document, 0);

            using (var package = new XlsxPackage())
            {
                WriteMarkups(package.Workbook.Worksheets.Add("Маркировки"), document, columns);
                WriteSummary(package.Workbook.Worksheets.Add("Общо"), document, columns);
                // Sheet names and order are fixed; a schedule sheet is left out when IncludeSheet
                // returns false for the document setting and that schedule's row count.
                if (Specifications.IncludeSheet(document.RebarSpecification, rebar.Rows.Count))
                    WriteRebarSchedule(package.Workbook.Worksheets.Add("Армировка"), rebar, renderSketch);
                if (Specifications.IncludeSheet(document.TimberSpecification, timber.Rows.Count))
                    WriteTimberSchedule(package.Workbook.Worksheets.Add("Дървен материал"), timber);
                if (Specifications.IncludeSheet(document.SteelSpecification, steel.Rows.Count))
                    WriteSteelSchedule(package.Workbook.Worksheets.Add("Стомана"), steel);

                package.Workbook.Properties.Title = string.IsNullOrWhiteSpace(document.Title) ? "Количества" : document.Title;
                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Writes only the rebar schedule for the given page number; a null renderSketch leaves the
        /// sketch column empty.
        /// </summary>
        public static byte[] RebarScheduleToBytes(QuantitiesDocumentModel document, Func<RebarShapeModel, byte[]> renderSketch, int pageNumber = 0)
        {
            using (var package = new XlsxPackage())
            {
                WriteRebarSchedule(package.Workbook.Worksheets.Add("Армировка"), RebarSchedule.Build(document, pageNumber), renderSketch);
                package.Workbook.Properties.Title = "Спецификация на армировката";
                return package.GetAsByteArray();
            }
        }

        public static byte[] TimberScheduleToBytes(QuantitiesDocumentModel document, int pageNumber = 0)
        {
            using (var package = new XlsxPackage())
            {
                WriteTimberSchedule(package.Workbook.Worksheets.Add("Дървен материал"), TimberSchedule.Build(document, pageNumber));
                package.Workbook.Properties.Title = "Спецификация на дървения материал";
                return package.GetAsByteArray();
            }
        }

        public static byte[] SteelScheduleToBytes(QuantitiesDocumentModel document, int pageNumber = 0)
        {
            using (var package = new XlsxPackage())
            {
                WriteSteelSchedule(package.Workbook.Worksheets.Add("Стомана"), SteelSchedule.Build(document, pageNumber));
                package.Workbook.Properties.Title = "Спецификация на стоманата";
                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Rows arrive grouped by section. Whenever the section changes, a bold title row is
        /// written, preceded by a blank row for every section except the first. The nullable
        /// section starts as null, so the first row always opens a section.
        /// </summary>
        private static void WriteSteelSchedule(XlsxWorksheet sheet, SteelSchedule schedule)
        {
            WriteHeader(sheet, SteelHeaders);
            var row = 2;
            SteelScheduleSection? section = null;

            foreach (var item in schedule.Rows)
            {
                if (section != item.Section)
                {
                    if (section.HasValue) row++;
                    section = item.Section;
                    sheet.Cells[row, 1].Value = item.SectionTitle;
                    sheet.Cells[row, 1].Style.Font.Bold = true;
                    row++;
                }

                sheet.Cells[row, 1].Value = item.Number;
                // A mark used more than once shows its count, e.g. mark B2 with MarkCount 3
                // becomes "B2 ×3"; an empty mark stays empty.
                sheet.Cells[row, 2].Value = item.Mark.Length > 0 && item.MarkCount > 1
                    ? item.Mark + " ×" + item.MarkCount.ToString()
                    : item.Mark;
                sheet.Cells[row, 3].Value = item.Label;
                sheet.Cells[row, 4].Value = item.Family;
                sheet.Cells[row, 5].Value = item.Grade;
                // Zero or negative quantities leave the cell empty instead of showing 0; weight is
                // the exception and is always written.
                sheet.Cells[row, 6].Value = item.Count > 0 ? (object)item.Count : null;
                sheet.Cells[row, 7].Value = item.PieceLength > 0d ? (object)Round(item.PieceLength) : null;
                sheet.Cells[row, 8].Value = item.Length > 0d ? (object)Round(item.Length) : null;
                sheet.Cells[row, 9].Value = item.Area > 0d ? (object)Round(item.Area) : null;
                sheet.Cells[row, 10].Value = item.UnitMass > 0d ? (object)Round(item.UnitMass) : null;
                // The unit text appears only alongside a unit mass.
                sheet.Cells[row, 11].Value = item.UnitMass > 0d ? item.UnitMassUnit : null;
                sheet.Cells[row, 12].Value = Round(item.Weight);
                sheet.Cells[row, 13].Value = item.Surface > 0d ? (object)Round(item.Surface) : null;
                sheet.Cells[row, 14].Value = item.Pages;
                sheet.Cells[row, 15].Value = item.Notes;

                foreach (var column in new[] { 7, 8, 9, 12, 13 })
                    sheet.Cells[row, column].Style.Numberformat.Format = NumberFormat;
                // Unit mass keeps three decimals, unlike the other numeric columns.
                sheet.Cells[row, 10].Style.Numberformat.Format = "#,##0.000";

                // Total rows are made bold across every header column.
                if (item.IsTotal)
                    sheet.Cells[row, 1, row, SteelHeaders.Length].Style.Font.Bold = true;
                row++;
            }

            // row - 1 is the last written row, since row was advanced after writing it.
            Finish(sheet, SteelHeaders.Length, row - 1);
        }

        /// <summary>
        /// Writes one line per timber row, then a blank row, a bold "Общо по сечения" heading, one
        /// total line per cross-section and a bold grand total of volume. With three data rows, the
        /// data occupies rows 2–4, row 5 stays blank, the heading goes to row 6 and the section
        /// totals start at row 7.
        /// </summary>
        private static void WriteTimberSchedule(XlsxWorksheet sheet, TimberSchedule schedule)
        {
            WriteHeader(sheet, TimberHeaders);
            var row = 2;

            foreach (var item in schedule.Rows)
            {
                // Boards are measured by area and have no piece or total length, while other kinds
                // are measured by length and have no area, so the two groups fill different
                // columns.
                var isBoard = item.Kind == TimberRowKind.Board;
                sheet.Cells[row, 1].Value = item.Number;
                sheet.Cells[row, 2].Value = item.KindName;
                sheet.Cells[row, 3].Value = item.Subject;
                sheet.Cells[row, 4].Value = item.Pages;
                sheet.Cells[row, 5].Value = item.SectionText;
                sheet.Cells[row, 6].Value = isBoard ? null : (object)Round(item.PieceLength);
                sheet.Cells[row, 7].Value = item.Count;
                sheet.Cells[row, 8].Value = isBoard ? null : (object)Round(item.TotalLength);
                sheet.Cells[row, 9].Value = isBoard ? (object)Round(item.Area) : null;
                // A zero volume leaves the cell empty.
                sheet.Cells[row, 10].Value = item.Volume > 0d ? (object)Round(item.Volume) : null;
                row++;
            }

            var lastRow = row - 1;
            FormatNumbers(sheet, lastRow, new[] { 6, 8, 9 });
            // The guard skips the volume format when there are no data rows, so the range never
            // runs from row 2 up to row 1.
            if (lastRow >= 2)
                sheet.Cells[2, 10, lastRow, 10].Style.Numberformat.Format = "#,##0.000";

            row++;
            sheet.Cells[row, 3].Value = "Общо по сечения";
            sheet.Cells[row, 3].Style.Font.Bold = true;
            row++;

            foreach (var total in schedule.Totals)
            {
                var isBoard = total.Kind == TimberRowKind.Board;
                sheet.Cells[row, 5].Value = total.SectionText;
                sheet.Cells[row, 7].Value = total.Count;
                sheet.Cells[row, 8].Value = isBoard ? null : (object)Round(total.TotalLength);
                sheet.Cells[row, 9].Value = isBoard ? (object)Round(total.Area) : null;
                // Section totals always show a volume, even 0.
                sheet.Cells[row, 10].Value = Round(total.Volume);
                sheet.Cells[row, 8].Style.Numberformat.Format = NumberFormat;
                sheet.Cells[row, 9].Style.Numberformat.Format = NumberFormat;
                sheet.Cells[row, 10].Style.Numberformat.Format = "#,##0.000";
                row++;
            }

            sheet.Cells[row, 3].Value = "Общо";
            sheet.Cells[row, 10].Value = Round(schedule.TotalVolume);
            sheet.Cells[row, 10].Style.Numberformat.Format = "#,##0.000";
            sheet.Cells[row, 3, row, 10].Style.Font.Bold = true;
            // Finish receives the grand total row, so the autofit covers the totals block as well.
            Finish(sheet, TimberHeaders.Length, row);
        }

        /// <summary>
        /// Uses the same layout as the timber sheet, with totals grouped by bar diameter and a
        /// grand total of weight in column 13; a sketch picture is added for each row for which
        /// renderSketch returns bytes.
        /// </summary>
        private static void WriteRebarSchedule(XlsxWorksheet sheet, RebarSchedule schedule, Func<RebarShapeModel, byte[]> renderSketch)
        {
            WriteHeader(sheet, RebarHeaders);
            var row = 2;

            foreach (var item in schedule.Rows)
            {
                sheet.Cells[row, 1].Value = item.Number;
                sheet.Cells[row, 2].Value = item.DrawingName;
                sheet.Cells[row, 3].Value = item.Subject;
                sheet.Cells[row, 4].Value = item.Notation;
                sheet.Cells[row, 5].Value = item.ShapeName;
                sheet.Cells[row, 7].Value = item.Dimensions;
                sheet.Cells[row, 8].Value = item.Count;
                sheet.Cells[row, 9].Value = Round(item.Diameter);
                sheet.Cells[row, 10].Value = Round(item.BarLength);
                sheet.Cells[row, 11].Value = Round(item.TotalLength);
                sheet.Cells[row, 12].Value = Round(item.KilogramsPerMeter);
                sheet.Cells[row, 13].Value = Round(item.Weight);

                // No picture is added when the callback is missing, the row has no shape, or the
                // callback returns null or an empty array; such rows keep the default height.
                var sketch = renderSketch != null && item.Shape != null ? renderSketch(item.Shape) : null;
                if (sketch != null && sketch.Length != 0)
                {
                    sheet.Row(row).Height = SketchRowHeight;
                    // The name includes the row number, so each picture name in the sheet is
                    // distinct.
                    var picture = sheet.Drawings.AddPicture("sketch" + row.ToString(), sketch);
                    // Anchored by row - 1 and 5, which are one less than the 1-based row and the
                    // 6th column ("Схема"), with small offsets and a fixed 150×60 size.
                    picture.SetPosition(row - 1, 3, 5, 4);
                    picture.SetSize(150, 60);
                }

                // Vertical centring keeps the text level with the taller sketch rows.
                sheet.Cells[row, 1, row, RebarHeaders.Length].Style.VerticalAlignment = XlsxVerticalAlignment.Center;
                row++;
            }

            var lastRow = row - 1;
            FormatNumbers(sheet, lastRow, new[] { 10, 11, 13 });
            // The kg/m column gets three decimals and no thousands separator.
            if (lastRow >= 2)
                sheet.Cells[2, 12, lastRow, 12].Style.Numberformat.Format = "0.000";

            row++;
            sheet.Cells[row, 4].Value = "Общо по диаметри";
            sheet.Cells[row, 4].Style.Font.Bold = true;
            row++;

            foreach (var total in schedule.Totals)
            {
                // The diameter label drops a zero fraction: 12 gives Ø12 and 6.5 gives Ø6.5, or
                // Ø6,5 under a culture that uses a comma as decimal separator.
                sheet.Cells[row, 4].Value = "Ø" + total.Diameter.ToString("0.#", CultureInfo.CurrentCulture);
                sheet.Cells[row, 8].Value = total.Count;
                sheet.Cells[row, 11].Value = Round(total.TotalLength);
                sheet.Cells[row, 13].Value = Round(total.Weight);
                sheet.Cells[row, 11].Style.Numberformat.Format = NumberFormat;
                sheet.Cells[row, 13].Style.Numberformat.Format = NumberFormat;
                row++;
            }

            sheet.Cells[row, 4].Value = "Общо";
            sheet.Cells[row, 13].Value = Round(schedule.TotalWeight);
            sheet.Cells[row, 13].Style.Numberformat.Format = NumberFormat;
            sheet.Cells[row, 4, row, 13].Style.Font.Bold = true;
            Finish(sheet, RebarHeaders.Length, row);
            // The sketch column holds only pictures; this fixed width is applied after Finish's
            // autofit pass.
            sheet.Column(6).Width = 24d;
        }

        /// <summary>
        /// Writes one row per markup, in the order the CSV export uses, with steel mass, weight and
        /// surface calculated per markup and the visible custom columns appended after the fixed
        /// ones.
        /// </summary>
        private static void WriteMarkups(XlsxWorksheet sheet, QuantitiesDocumentModel document, IList<CustomColumnModel> columns)
        {
            var headers = MarkupHeaders.Concat(columns.Select(x => x.Header)).ToList();
            WriteHeader(sheet, headers);
            var row = 2;
            // A single dictionary is shared by every SteelTakeoff.Calculate call on this sheet,
            // with ordinal keys; the catalog is likewise taken once per document.
            var sections = new Dictionary<string, SteelSection>(StringComparer.Ordinal);
            var catalog = SteelCatalog.ForDocument(document);

            foreach (var markup in QuantitiesCsvExport.OrderRows(document.Markups))
            {
                var steel = SteelTakeoff.Calculate(document, markup, catalog, sections);
                // A steel result with a problem still supplies the profile label and grade, but
                // its unit mass, weight and surface stay empty.
                var steelValid = steel != null && !steel.HasProblem;

                sheet.Cells[row, 1].Value = markup.PageNumber;
                sheet.Cells[row, 2].Value = QuantitiesText.Describe(markup.Type);
                sheet.Cells[row, 3].Value = markup.DrawingName;
                sheet.Cells[row, 4].Value = markup.Subject;
                sheet.Cells[row, 5].Value = Round(markup.Quantity);
                sheet.Cells[row, 6].Value = markup.Unit;
                sheet.Cells[row, 7].Value = Round(markup.Height);
                sheet.Cells[row, 8].Value = Round(markup.Width);
                // Slope text and slope factor are written only when the markup has a slope.
                sheet.Cells[row, 9].Value = markup.Slope != null ? markup.Slope.ToString() : null;
                sheet.Cells[row, 10].Value = markup.Slope != null ? (object)Round(markup.SlopeFactor) : null;
                sheet.Cells[row, 11].Value = Round(markup.Measurement.Length);
                sheet.Cells[row, 12].Value = Round(markup.Measurement.Area);
                sheet.Cells[row, 13].Value = Round(markup.Measurement.Volume);
                sheet.Cells[row, 14].Value = FramingValue(markup.Measurement.Framing);
                sheet.Cells[row, 15].Value = markup.Material != MarkupMaterial.None ? QuantitiesText.Describe(markup.Material) : null;
                // Step is written only for series markups.
                sheet.Cells[row, 16].Value = markup.Type == MarkupType.Series ? (object)Round(markup.Step) : null;
                // Profile and grade come from the steel result when there is one, otherwise from
                // the markup's own fields; blank text leaves the cell empty.
                sheet.Cells[row, 17].Value = steel != null ? steel.Label : NullIfEmpty(markup.Profile);
                sheet.Cells[row, 18].Value = steel != null ? NullIfEmpty(steel.Grade) : NullIfEmpty(markup.Grade);
                sheet.Cells[row, 19].Value = NullIfEmpty(markup.Mark);
                sheet.Cells[row, 20].Value = steelValid ? QuantitiesText.FormatNumber(steel.UnitMass) + " " + steel.UnitMassUnit : null;
                sheet.Cells[row, 21].Value = steelValid ? (object)Round(steel.Weight) : null;
                sheet.Cells[row, 22].Value = steelValid && steel.Surface > 0d ? (object)Round(steel.Surface) : null;
                sheet.Cells[row, 23].Value = markup.Text;
                sheet.Cells[row, 24].Value = markup.Notes;

                for (var index = 0; index < columns.Count; index++)
                {
                    var column = columns[index];
                    // Custom values are read from the markup as text, by the column's key.
                    var text = markup[column.Key];
                    var cell = sheet.Cells[row, MarkupHeaders.Length + 1 + index];
                    // Non-text columns hold parsed, rounded numbers, while blank values and text
                    // columns keep the raw string. With 24 fixed headers, custom column 0 goes to
                    // sheet column 25.
                    if (column.Kind != CustomColumnKind.Text && !string.IsNullOrWhiteSpace(text))
                        cell.Value = Round(QuantitiesText.ParseNumber(text));
                    else
                        cell.Value = text;
                }
                row++;
            }

            FormatNumbers(sheet, row - 1, new[] { 5, 7, 8, 11, 12, 13, 14, 16, 21, 22 });
            // The slope factor column shows four decimals; the check skips it when no markup rows
            // were written.
            if (row > 2)
                sheet.Cells[2, 10, row - 1, 10].Style.Numberformat.Format = "0.0000";
            // Numeric custom columns use the same two-decimal format.
            for (var index = 0; index < columns.Count; index++)
            {
                if (columns[index].Kind != CustomColumnKind.Text)
                    FormatNumbers(sheet, row - 1, new[] { MarkupHeaders.Length + 1 + index });
            }

            Finish(sheet, headers.Count, row - 1);
        }

        /// <summary>
        /// Writes the grouped summary from QuantitiesReports.BuildSummary; only visible formula
        /// columns are appended, each value parsed from the summary item's text and rounded.
        /// </summary>
        private static void WriteSummary(XlsxWorksheet sheet, QuantitiesDocumentModel document, IList<CustomColumnModel> columns)
        {
            var formulaColumns = columns.Where(x => x.Kind == CustomColumnKind.Formula).ToList();
            var headers = SummaryHeaders.Concat(formulaColumns.Select(x => x.Header)).ToList();
            WriteHeader(sheet, headers);
            var row = 2;

            // BuildSummary receives every custom column, visible or not, while the sheet writes
            // only the visible formula ones.
            foreach (var item in QuantitiesReports.BuildSummary(document.Markups, document.CustomColumns.ToList()))
            {
                sheet.Cells[row, 1].Value = item.PageNumber;
                sheet.Cells[row, 2].Value = QuantitiesText.Describe(item.Type);
                sheet.Cells[row, 3].Value = item.DrawingName;
                sheet.Cells[row, 4].Value = item.Subject;
                sheet.Cells[row, 5].Value = Round(item.Quantity);
                sheet.Cells[row, 6].Value = item.Unit;
                sheet.Cells[row, 7].Value = Round(item.Height);
                sheet.Cells[row, 8].Value = Round(item.Width);
                sheet.Cells[row, 9].Value = Round(item.Length);
                sheet.Cells[row, 10].Value = Round(item.Area);
                sheet.Cells[row, 11].Value = Round(item.Volume);
                sheet.Cells[row, 12].Value = FramingValue(item.Framing);
                sheet.Cells[row, 13].Value = item.MarkupCount;
                for (var index = 0; index < formulaColumns.Count; index++)
                    sheet.Cells[row, SummaryHeaders.Length + 1 + index].Value = Round(QuantitiesText.ParseNumber(item[formulaColumns[index].Key]));
                row++;
            }

            // Column 13, the markup count, is an integer and is left out of the decimal format.
            var numberColumns = new List<int> { 5, 7, 8, 9, 10, 11, 12 };
            for (var index = 0; index < formulaColumns.Count; index++)
                numberColumns.Add(SummaryHeaders.Length + 1 + index);
            FormatNumbers(sheet, row - 1, numberColumns);
            Finish(sheet, headers.Count, row - 1);
        }

        /// <summary>
        /// Math.Round with its default rounding of midpoints to even; four places are kept so that
        /// the formats can show two or three of them.
        /// </summary>
        private static double Round(double value)
        {
            return Math.Round(value, 4);
        }

        /// <summary>
        /// Blank or whitespace text becomes null, so the cell stays empty; other text is trimmed.
        /// </summary>
        private static object NullIfEmpty(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        /// <summary>
        /// Framing of zero or less is written as an empty cell.
        /// </summary>
        private static object FramingValue(double value)
        {
            return value > 0d ? (object)Round(value) : null;
        }

        /// <summary>
        /// Header row 1 gets bold text on a solid light blue-grey fill with a thin bottom border,
        /// across exactly headers.Count columns.
        /// </summary>
        private static void WriteHeader(XlsxWorksheet sheet, IList<string> headers)
        {
            for (var index = 0; index < headers.Count; index++)
                sheet.Cells[1, index + 1].Value = headers[index];

            using (var range = sheet.Cells[1, 1, 1, headers.Count])
            {
                range.Style.Font.Bold = true;
                range.Style.Fill.PatternType = XlsxFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(232, 238, 247));
                range.Style.Border.Bottom.Style = XlsxBorderStyle.Thin;
            }
        }

        private static void FormatNumbers(XlsxWorksheet sheet, int lastRow, IEnumerable<int> columns)
        {
            // A lastRow below 2 means there are no data rows; without this check the range would
            // run from row 2 up to row 1.
            if (lastRow < 2) return;
            foreach (var column in columns)
                sheet.Cells[2, column, lastRow, column].Style.Numberformat.Format = NumberFormat;
        }

        private static void Finish(XlsxWorksheet sheet, int columnCount, int lastRow)
        {
            // Freezing at row 2, column 1 keeps the header row in view while scrolling.
            sheet.View.FreezePanes(2, 1);
            // Autofit spans the header and all written rows, with widths bounded between 6 and 60.
            if (lastRow >= 1)
                sheet.Cells[1, 1, lastRow, columnCount].AutoFitColumns(6d, 60d);
        }
    }
}
