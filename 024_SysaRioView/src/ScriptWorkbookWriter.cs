/*
 * Turns a ScriptWorkbook built by a script into the bytes of an XLSX file. ToBytes sets the
 * default font, writes every sheet through Write, then sets the title and switches the workbook to
 * automatic calculation with a full recalculation on load. Write applies each sheet's parts in a
 * fixed order: cell values, then style operations in their list order, then merges, row heights,
 * column widths, view settings and print settings. Apply and SetPrint copy only the properties the
 * script set, leaving library defaults for the rest. Colours arrive as hex text and margins as
 * centimetres, and both are converted here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using SysaRio;
using QualeTo;

namespace SysaRioView
{
    /// <summary>
    ///   Превръща <see cref="ScriptWorkbook"/> в XLSX файл - стойности, формули, стилове,
    ///   сливания, височини и ширини, замръзване, филтър и настройки за печат.
    /// </summary>
    public static class ScriptWorkbookWriter
    {
        // Ширина за колона, в която има формули, когато няма зададена друга.
        private const double FormulaColumnWidth = 13;

        /// <summary>
        /// Throws on a null workbook. A blank or whitespace title becomes "Справка"; any other
        /// title is trimmed.
        /// </summary>
        public static byte[] ToBytes(ScriptWorkbook workbook, string title)
        {
            if (workbook == null)
                throw new ArgumentNullException("workbook");

            // The package is disposed as soon as the byte array has been taken, so the caller only
            // ever holds the bytes.
            using (var package = new XlsxPackage())
            {
                // Runs before any sheet is added, so the default font is already in place when the
                // sheets are written.
                SetDefaultFont(package, workbook);
                // Sheets are added in the workbook's order under their script names. After the
                // loop, the calculation settings make every formula recalculate when the file is
                // opened.
                foreach (ScriptSheet sheet in workbook.Sheets)
                    Write(package.Workbook.Worksheets.Add(sheet.Name), sheet);

                package.Workbook.Properties.Title = string.IsNullOrWhiteSpace(title) ? "Справка" : title.Trim();
                package.Workbook.CalcMode = XlsxCalcMode.Automatic;
                package.Workbook.FullCalcOnLoad = true;
                return package.GetAsByteArray();
            }
        }

        private static void SetDefaultFont(XlsxPackage package, ScriptWorkbook workbook)
        {
            // A missing font name or size leaves the library's own default untouched.
            if (workbook.FontName != null)
                package.Workbook.DefaultFontName = workbook.FontName;
            if (workbook.FontSize.HasValue)
                package.Workbook.DefaultFontSize = (float)workbook.FontSize.Value;
        }

        /// <summary>
        /// Collects the columns that hold formulas so SetWidths can keep them from being fitted too
        /// narrow.
        /// </summary>
        private static void Write(XlsxWorksheet worksheet, ScriptSheet sheet)
        {
            var formulaColumns = new HashSet<int>();

            // Only the Top and Left corner of each key is used, so every entry fills exactly one
            // cell.
            foreach (KeyValuePair<CellRange, ScriptCell> entry in sheet.Cells)
            {
                XlsxRange source = worksheet.Cells[entry.Key.Top, entry.Key.Left];
                ScriptCell cell = entry.Value;

                // A formula takes precedence over any value in the same cell. It is passed through
                // SheetFormula.ToFile before being stored.
                if (cell.Formula != null)
                {
                    source.Formula = SheetFormula.ToFile(cell.Formula);
                    formulaColumns.Add(entry.Key.Left);
                }
                else if (cell.Value is ScriptDate)
                {
                    // A ScriptDate is unwrapped to its Value and given the format dd.mm.yyyy. A
                    // style operation with its own NumberFormat still replaces this, because
                    // styles are applied after all values.
                    source.Value = ((ScriptDate)cell.Value).Value;
                    source.Style.Numberformat.Format = "dd.mm.yyyy";
                }
                else
                {
                    // Any other value, including null, is stored exactly as the script gave it.
                    source.Value = cell.Value;
                }
            }

            // Operations run in list order, and each one sets only the properties it carries. A
            // later operation therefore overrides an earlier one property by property, not as a
            // whole.
            foreach (ScriptStyleOperation operation in sheet.Styles)
                Apply(worksheet, operation.Range, operation.Style);

            // Merging a range does not clear the values inside it; those values were already
            // written above.
            foreach (CellRange merge in sheet.Merges)
                Range(worksheet, merge).Merge = true;

            foreach (KeyValuePair<int, double> row in sheet.RowHeights)
            {
                // CustomHeight is set together with Height, so the row keeps the script's height
                // instead of being resized to its content.
                worksheet.Row(row.Key).Height = row.Value;
                worksheet.Row(row.Key).CustomHeight = true;
            }

            // Widths are set after values, styles and merges, so fitting runs on the finished
            // cells.
            SetWidths(worksheet, sheet, formulaColumns);

            // The freeze point is the Top and Left of the stored range.
            if (sheet.Freeze.HasValue)
                worksheet.View.FreezePanes(sheet.Freeze.Value.Top, sheet.Freeze.Value.Left);
            if (sheet.Filter.HasValue)
                Range(worksheet, sheet.Filter.Value).AutoFilter = true;

            if (sheet.ShowGridlines.HasValue)
                worksheet.View.ShowGridLines = sheet.ShowGridlines.Value;
            if (sheet.Zoom.HasValue)
                worksheet.View.ZoomScale = sheet.Zoom.Value;
            if (sheet.TabColor != null)
                worksheet.TabColor = ToColor(sheet.TabColor);
            if (sheet.Print != null)
                SetPrint(worksheet, sheet.Print);
        }

        private static XlsxRange Range(XlsxWorksheet worksheet, CellRange range)
        {
            // Converts a CellRange into the library range spanning Top/Left to Bottom/Right, with
            // both corners included.
            return worksheet.Cells[range.Top, range.Left, range.Bottom, range.Right];
        }

        private static void Apply(XlsxWorksheet worksheet, CellRange target, ScriptCellStyle style)
        {
            // Any style property left null or unset keeps whatever the range already has, so
            // several partial styles can build on the same cells.
            XlsxStyle result = Range(worksheet, target).Style;

            if (style.FontName != null) result.Font.Name = style.FontName;
            if (style.FontSize.HasValue) result.Font.Size = (float)style.FontSize.Value;
            if (style.Bold.HasValue) result.Font.Bold = style.Bold.Value;
            if (style.Italic.HasValue) result.Font.Italic = style.Italic.Value;
            if (style.Underline.HasValue) result.Font.UnderLine = style.Underline.Value;
            if (style.Strike.HasValue) result.Font.Strike = style.Strike.Value;
            if (style.FontColor != null) result.Font.Color.SetColor(ToColor(style.FontColor));

            if (style.Fill != null)
            {
                // A fill switches the range to a solid pattern first and then sets the colour.
                result.Fill.PatternType = XlsxFillStyle.Solid;
                result.Fill.BackgroundColor.SetColor(ToColor(style.Fill));
            }

            if (style.NumberFormat != null)
                result.Numberformat.Format = style.NumberFormat;

            if (style.Horizontal.HasValue)
                result.HorizontalAlignment = Horizontal(style.Horizontal.Value);
            if (style.Vertical.HasValue)
                result.VerticalAlignment = style.Vertical.Value == ScriptVertical.Top ? XlsxVerticalAlignment.Top
                    : style.Vertical.Value == ScriptVertical.Bottom ? XlsxVerticalAlignment.Bottom : XlsxVerticalAlignment.Center;
            if (style.Wrap.HasValue) result.WrapText = style.Wrap.Value;
            if (style.Indent.HasValue) result.Indent = style.Indent.Value;
            // Non-negative angles pass through unchanged. A negative angle maps to 90 minus it, so
            // -30 becomes 120, which is the file's code for 30 degrees downward.
            if (style.Rotation.HasValue) result.TextRotation = style.Rotation.Value >= 0 ? style.Rotation.Value : 90 - style.Rotation.Value;

            // One colour serves every border set by this operation. Without a colour, borders keep
            // the library's default colour.
            Color? lineColor = style.BorderColor == null ? (Color?)null : ToColor(style.BorderColor);
            // Borders draws all four edges on every cell in the range, inner lines included.
            if (style.Borders.HasValue)
            {
                SetBorder(result.Border.Top, style.Borders.Value, lineColor);
                SetBorder(result.Border.Bottom, style.Borders.Value, lineColor);
                SetBorder(result.Border.Left, style.Borders.Value, lineColor);
                SetBorder(result.Border.Right, style.Borders.Value, lineColor);
            }
            if (style.Outline.HasValue)
            {
                // Outline draws only the outer frame of the whole range.
                if (lineColor.HasValue) result.Border.BorderAround(Line(style.Outline.Value), lineColor.Value);
                else result.Border.BorderAround(Line(style.Outline.Value));
            }
            // Each single-side border touches only the outer row or column on that side. For
            // A1:C5, TopBorder changes A1:C1 and RightBorder changes C1:C5.
            if (style.TopBorder.HasValue)
                SetBorder(worksheet.Cells[target.Top, target.Left, target.Top, target.Right].Style.Border.Top, style.TopBorder.Value, lineColor);
            if (style.BottomBorder.HasValue)
                SetBorder(worksheet.Cells[target.Bottom, target.Left, target.Bottom, target.Right].Style.Border.Bottom, style.BottomBorder.Value, lineColor);
            if (style.LeftBorder.HasValue)
                SetBorder(worksheet.Cells[target.Top, target.Left, target.Bottom, target.Left].Style.Border.Left, style.LeftBorder.Value, lineColor);
            if (style.RightBorder.HasValue)
                SetBorder(worksheet.Cells[target.Top, target.Right, target.Bottom, target.Right].Style.Border.Right, style.RightBorder.Value, lineColor);
        }

        private static void SetBorder(XlsxBorderItem border, ScriptLine line, Color? color)
        {
            // The colour is applied only when a line is drawn, so setting None never paints a
            // colour onto an absent border.
            border.Style = Line(line);
            if (color.HasValue && line != ScriptLine.None)
                border.Color.SetColor(color.Value);
        }

        private static XlsxBorderStyle Line(ScriptLine line)
        {
            switch (line)
            {
                case ScriptLine.Thin: return XlsxBorderStyle.Thin;
                case ScriptLine.Thick: return XlsxBorderStyle.Thick;
                case ScriptLine.Medium: return XlsxBorderStyle.Medium;
                case ScriptLine.MediumDash: return XlsxBorderStyle.MediumDashed;
                case ScriptLine.Dash: return XlsxBorderStyle.Dashed;
                case ScriptLine.Dots: return XlsxBorderStyle.Dotted;
                case ScriptLine.Double: return XlsxBorderStyle.Double;
                // None, and any other value not listed, turns the border off.
                default: return XlsxBorderStyle.None;
            }
        }

        private static XlsxHorizontalAlignment Horizontal(ScriptHorizontal horizontal)
        {
            switch (horizontal)
            {
                case ScriptHorizontal.Left: return XlsxHorizontalAlignment.Left;
                case ScriptHorizontal.Center: return XlsxHorizontalAlignment.Center;
                case ScriptHorizontal.Right: return XlsxHorizontalAlignment.Right;
                case ScriptHorizontal.Fill: return XlsxHorizontalAlignment.Fill;
                case ScriptHorizontal.Justify: return XlsxHorizontalAlignment.Justify;
                // Any value not listed falls back to General alignment.
                default: return XlsxHorizontalAlignment.General;
            }
        }

        /// <summary>
        ///   Колоните без зададена ширина се нагласят по съдържанието (между 8 и 60), а колона
        ///   с формули не остава по-тясна от <see cref="FormulaColumnWidth"/>.
        /// </summary>
        private static void SetWidths(XlsxWorksheet worksheet, ScriptSheet sheet, HashSet<int> formulaColumns)
        {
            // Explicit widths are applied first, and those columns are then skipped by fitting.
            foreach (KeyValuePair<int, double> width in sheet.ColumnWidths)
                worksheet.Column(width.Key).Width = width.Value;

            int lastRow = sheet.LastRow;
            // A sheet with no rows gets only the explicit widths.
            if (lastRow == 0)
                return;

            for (int column = 1; column <= sheet.LastColumn; column++)
            {
                if (!sheet.ColumnWidths.ContainsKey(column))
                {
                    // Only rows 1 through LastRow are measured, and the fitted width is kept
                    // between 8 and 60.
                    worksheet.Cells[1, column, lastRow, column].AutoFitColumns(8, 60);
                    // A formula column is raised to at least 13, but only when it was fitted here
                    // and not given an explicit width.
                    if (formulaColumns.Contains(column) && worksheet.Column(column).Width < FormulaColumnWidth)
                        worksheet.Column(column).Width = FormulaColumnWidth;
                }
            }
        }

        private static void SetPrint(XlsxWorksheet worksheet, ScriptPrintSettings print)
        {
            XlsxPrinterSettings printer = worksheet.PrinterSettings;
            // Any paper name the Paper method does not recognise falls back to A4.
            if (print.Paper != null)
                printer.PaperSize = Paper(print.Paper);
            if (print.Landscape.HasValue)
                printer.Orientation = print.Landscape.Value ? XlsxOrientation.Landscape : XlsxOrientation.Portrait;
            if (print.Fit.HasValue)
            {
                // Any fit mode other than None scales the sheet to one page wide. Both also limits
                // it to one page tall.
                if (print.Fit.Value != ScriptFit.None)
                {
                    printer.FitToPage = true;
                    printer.FitToWidth = 1;
                    // A height of 0 leaves the number of pages tall open, so Width fits the
                    // columns only.
                    printer.FitToHeight = print.Fit.Value == ScriptFit.Both ? 1 : 0;
                }
                else if (print.Fit.HasValue)
                {
                    // Choosing None explicitly turns page fitting off; when no fit is given at
                    // all, the library setting is left as it is.
                    printer.FitToPage = false;
                }
            }
            if (print.RepeatTop > 0)
                printer.RepeatRows = new XlsxAddress(string.Format(CultureInfo.InvariantCulture, "${0}:${1}", print.RepeatTop, print.RepeatBottom));
            if (print.Area.HasValue)
                printer.PrintArea = Range(worksheet, print.Area.Value);
            // Margins are given in centimetres and stored in inches.
            if (print.MarginTop.HasValue) printer.TopMargin = Inches(print.MarginTop.Value);
            if (print.MarginBottom.HasValue) printer.BottomMargin = Inches(print.MarginBottom.Value);
            if (print.MarginLeft.HasValue) printer.LeftMargin = Inches(print.MarginLeft.Value);
            if (print.MarginRight.HasValue) printer.RightMargin = Inches(print.MarginRight.Value);
            if (print.CenterHorizontally.HasValue) printer.HorizontalCentered = print.CenterHorizontally.Value;
            if (print.Gridlines.HasValue) printer.ShowGridLines = print.Gridlines.Value;

            // Only the odd-page header and footer are written, and each of the six sections is set
            // only when the script gave it.
            XlsxHeaderFooterText header = worksheet.HeaderFooter.OddHeader;
            XlsxHeaderFooterText footer = worksheet.HeaderFooter.OddFooter;
            if (print.HeaderLeft != null) header.LeftAlignedText = print.HeaderLeft;
            if (print.HeaderCenter != null) header.CenteredText = print.HeaderCenter;
            if (print.HeaderRight != null) header.RightAlignedText = print.HeaderRight;
            if (print.FooterLeft != null) footer.LeftAlignedText = print.FooterLeft;
            if (print.FooterCenter != null) footer.CenteredText = print.FooterCenter;
            if (print.FooterRight != null) footer.RightAlignedText = print.FooterRight;
        }

        private static decimal Inches(double centimeters)
        {
            // Divides by 2.54 and rounds to 4 places, so 2 cm becomes 0.7874.
            return Math.Round((decimal)(centimeters / 2.54), 4);
        }

        private static XlsxPaperSize Paper(string paper)
        {
            // The match is exact and case-sensitive, so "a3" or any unknown name gives A4.
            switch (paper)
            {
                case "A3": return XlsxPaperSize.A3;
                case "A5": return XlsxPaperSize.A5;
                case "LETTER": return XlsxPaperSize.Letter;
                case "LEGAL": return XlsxPaperSize.Legal;
                default: return XlsxPaperSize.A4;
            }
        }

        private static Color ToColor(string hex)
        {
            // Reads the text as an RRGGBB hex number and always uses full opacity. "FF8800" gives
            // red 255, green 136, blue 0; text that is not hex makes int.Parse throw.
            int value = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb(255, (value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF);
        }
    }
}
