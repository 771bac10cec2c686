/*
 * Extension methods that lay out and style an XlsxWorksheet for the report exporters. The writers
 * share a row cursor passed by ref: AddLine, AddColumnIndexes, AddEmptyLine and AddStandardFooter
 * all advance it through NewRow, so the caller's index always points at the next free row. The
 * range stylers work on one row over the inclusive 1-based columns start..end and do nothing when
 * end is below start. SetPageSetup sets the sheet-wide font, number format, margins and print
 * header and footer, and the exporters call it before any cell-level styling.
 */
using PEModel;
using QualeTo;
using System;
using PECore;

namespace PEExport
{
    public static class ExcelStyleHelper
    {
        /// <summary>
        /// Example: rowIndex 4 and end 6 with the default start bold cells (4,1) through (4,6).
        /// </summary>
        public static void SetBoldToRow(this XlsxWorksheet worksheet, int rowIndex, int end, int start = 1)
        {
            if (end < start)
            {
                return;
            }

            for (int colIndex = start; colIndex <= end; colIndex++)
            {
                worksheet.Cells[rowIndex, colIndex].Style.Font.Bold = true;
            }
        }

        /// <summary>
        /// Column indexes below 1 are ignored.
        /// </summary>
        public static void SetBoldToColumn(this XlsxWorksheet worksheet, int columnIndex)
        {
            if (columnIndex < 1)
            {
                return;
            }

            worksheet.Column(columnIndex).Style.Font.Bold = true;
        }

        public static void SetAligmentToRow(this XlsxWorksheet worksheet, int rowIndex, int end, XlsxHorizontalAlignment aligment, int start = 1)
        {
            if (end < start)
            {
                return;
            }

            for (int colIndex = start; colIndex <= end; colIndex++)
            {
                worksheet.Cells[rowIndex, colIndex].Style.HorizontalAlignment = aligment;
            }
        }

        /// <summary>
        /// Size and name are set independently. A null size or an empty name leaves that part of
        /// the font unchanged.
        /// </summary>
        public static void SetFontToRow(this XlsxWorksheet worksheet, int rowIndex, int end, int start = 1, int? fontSize = null, string fontName = null)
        {
            if (end < start)
            {
                return;
            }

            for (int colIndex = start; colIndex <= end; colIndex++)
            {
                if (fontSize != null)
                {
                    worksheet.Cells[rowIndex, colIndex].Style.Font.Size = (int)fontSize;
                }
                if (!string.IsNullOrEmpty(fontName))
                {
                    worksheet.Cells[rowIndex, colIndex].Style.Font.Name = fontName;
                }
            }
        }

        /// <summary>
        /// indexColor selects an entry in the workbook's indexed colour palette. The fill is made
        /// solid so that the background colour shows.
        /// </summary>
        public static void SetRowColor(this XlsxWorksheet Worksheet, int rowIndex, int end, int start = 1, int indexColor = 22)
        {
            if (end < start)
            {
                return;
            }

            for (int colIndex = start; colIndex <= end; colIndex++)
            {
                Worksheet.Cells[rowIndex, colIndex].Style.Fill.PatternType = XlsxFillStyle.Solid;
                Worksheet.Cells[rowIndex, colIndex].Style.Fill.BackgroundColor.Indexed = indexColor;
            }
        }

        /// <summary>
        /// Besides wrapping and top-aligning the cells, this fixes the whole row's height at 22,
        /// regardless of content.
        /// </summary>
        public static void SetWordWrap(this XlsxWorksheet Worksheet, int rowIndex, int end, int start = 1)
        {
            if (end < start)
            {
                return;
            }

            for (int colIndex = start; colIndex <= end; colIndex++)
            {
                Worksheet.Cells[rowIndex, colIndex].Style.WrapText = true;
                Worksheet.Cells[rowIndex, colIndex].Style.VerticalAlignment = XlsxVerticalAlignment.Top;
            }

            Worksheet.Row(rowIndex).Height = 22;
        }

        /// <summary>
        /// Every argument is optional. A null infoModel or exportTitle skips the left or right
        /// header text. The page-number footer, print settings, number format and font are always
        /// applied.
        /// </summary>
        public static void SetPageSetup(this XlsxWorksheet Worksheet, InfoModel infoModel = null, string exportTitle = null, decimal headerMargin = 0.39M, decimal footerMargin = 0.39M, decimal topMargin = 0.75M, decimal bottomMargin = 0.78M, decimal leftMargin = 0.78M, decimal rightMargin = 0.39M,
            XlsxOrientation paperOrientation = XlsxOrientation.Landscape, XlsxPaperSize paperSize = XlsxPaperSize.A4)
        {
            string fontname = "Courier New";
            int fontsize = 8;

            if(infoModel != null)
            {
                // &B switches bold on and off around the label, and the line break puts the
                // upper-cased object title on a second header line.
                Worksheet.HeaderFooter.OddHeader.LeftAlignedText = GetFormatedText(fontname, fontsize, $"&BОбект:&B\n{infoModel.Title.ToUpper()}");
            }
            if(exportTitle != null)
            {
                Worksheet.HeaderFooter.OddHeader.RightAlignedText = GetFormatedText(fontname, fontsize, $"&BПриложение:&B\n{exportTitle.ToUpper()}");
            }
            // &P and &N are the Excel codes for the current page and the total page count, so page
            // 2 of 5 prints as "Стр. 2 от 5".
            Worksheet.HeaderFooter.OddFooter.RightAlignedText = GetFormatedText(fontname, fontsize, $"Стр. &P от &N");
            
            Worksheet.PrinterSettings.PaperSize = paperSize;
            Worksheet.PrinterSettings.Orientation = paperOrientation;
            Worksheet.PrinterSettings.HeaderMargin = headerMargin;
            Worksheet.PrinterSettings.FooterMargin = footerMargin;
            Worksheet.PrinterSettings.TopMargin = topMargin;
            Worksheet.PrinterSettings.BottomMargin = bottomMargin;
            Worksheet.PrinterSettings.LeftMargin = leftMargin;
            Worksheet.PrinterSettings.RightMargin = rightMargin;

            // These whole-sheet styles use the same Courier New 8 as the header text, and numeric
            // cells show two decimal places.
            Worksheet.Cells.Style.Numberformat.Format = "# ##0.00";
            Worksheet.Cells.Style.Font.Name = fontname;
            Worksheet.Cells.Style.Font.Size = fontsize;
        }

        /// <summary>
        /// Builds an Excel header/footer font prefix. For Courier New at size 8, the result is
        /// &amp;"Courier New"&amp;8 followed by a space and the text.
        /// </summary>
        private static string GetFormatedText(string font, float size, string text)
        {
            return $"&\"{font}\"&{size} {text}";
        }

        /// <summary>
        /// Width n applies to column n, so passing six values sets columns 1 to 6 and leaves later
        /// columns untouched.
        /// </summary>
        public static void SetColumnsWidth(this XlsxWorksheet excelWorksheet, params double[] columnWidths)
        {
            for (int index = 1; index <= columnWidths.Length; index++)
            {
                excelWorksheet.Column(index).Width = columnWidths[index - 1];
            }
        }

        /// <summary>
        /// Writes [1], [2] and so on across the current row, one per enum member, in small centred
        /// type, then moves to the next row. The enum's members should therefore map to columns 1
        /// to count without gaps.
        /// </summary>
        public static void AddColumnIndexes(this XlsxWorksheet excelWorksheet, ref int rowIndex, Type currentEnum)
        {
            for (int i = 1; i <= currentEnum.GetCount(); i++)
            {
                excelWorksheet.Cells[rowIndex, i].Value = $"[{i}]";
                excelWorksheet.Cells[rowIndex, i].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
                excelWorksheet.Cells[rowIndex, i].Style.Font.Size = 7;
            }
            excelWorksheet.NewRow(ref rowIndex);
        }

        /// <summary>
        /// Writes nothing: the row is left blank simply by moving the cursor past it.
        /// </summary>
        public static void AddEmptyLine(this XlsxWorksheet excelWorksheet, ref int rowIndex)
        {
            excelWorksheet.NewRow(ref rowIndex);
        }

        public static void NewRow(this XlsxWorksheet excelWorksheet, ref int rowIndex)
        {
            rowIndex++;
        }

        /// <summary>
        /// Value i goes to column i. Only non-empty strings, doubles and non-null double? values
        /// are written. A null or any other type still uses up its column but leaves the cell as it
        /// was, so AddLine(ref row, null, "x") puts "x" in column 2.
        /// </summary>
        public static void AddLine(this XlsxWorksheet excelWorksheet, ref int rowIndex, params object[] values)
        {
            for (int columnIndex = 1; columnIndex <= values.Length; columnIndex++)
            {
                if (values[columnIndex - 1] is string && !string.IsNullOrEmpty(values[columnIndex - 1] as string))
                {
                    excelWorksheet.Cells[rowIndex, columnIndex].Value = values[columnIndex - 1] as string;
                }

                if (values[columnIndex - 1] is double)
                {
                    excelWorksheet.Cells[rowIndex, columnIndex].Value = (double)values[columnIndex - 1];
                }

                if (values[columnIndex - 1] is double?)
                {
                    if (((double?)values[columnIndex - 1]) != null)
                    {
                        excelWorksheet.Cells[rowIndex, columnIndex].Value = ((double?)values[columnIndex - 1]).Value;
                    }
                }
            }

            excelWorksheet.NewRow(ref rowIndex);
        }

        /// <summary>
        /// Sets height 21, top alignment and wrapping for the whole row.
        /// </summary>
        public static void SetDoubleHeight(this XlsxWorksheet excelWorksheet, int rowIndex)
        {
            excelWorksheet.Row(rowIndex).Height = 21;
            excelWorksheet.Row(rowIndex).Style.VerticalAlignment = XlsxVerticalAlignment.Top;
            excelWorksheet.Row(rowIndex).Style.WrapText = true;
        }

        /// <summary>
        /// Advances the cursor by eight rows: three blank, then the investor label and name, one
        /// blank, then the author label and name. Names go in column 2 between slashes, and a
        /// missing name becomes a dotted blank line.
        /// </summary>
        public static void AddStandardFooter(this XlsxWorksheet excelWorksheet, ref int rowIndex, InfoModel infoModel)
        {
            string investor = string.IsNullOrEmpty(infoModel.Investor) ? "/.............................../" : $"/{infoModel.Investor}/";
            string author = string.IsNullOrEmpty(infoModel.Author) ? "/.............................../" : $"/{infoModel.Author}/";

            excelWorksheet.AddEmptyLine(ref rowIndex);
            excelWorksheet.AddEmptyLine(ref rowIndex);
            excelWorksheet.AddEmptyLine(ref rowIndex);
            excelWorksheet.AddLine(ref rowIndex, "Възложител:");
            excelWorksheet.AddLine(ref rowIndex, null, investor);
            excelWorksheet.AddEmptyLine(ref rowIndex);
            excelWorksheet.AddLine(ref rowIndex, "Изпълнител:");
            excelWorksheet.AddLine(ref rowIndex, null, author);
        }
    }
}
