/*
 * Fits column widths to the text the cells show. There is no font measuring here: a column width
 * counts characters of the default font, so the shown text's longest line is counted in characters,
 * scaled by the cell's font size against the workbook's default size, widened for bold text and
 * given a small margin. Merged cells are left out, as Excel does. Every column of the range within
 * the used area gets a width between the minimum and the maximum; an empty one gets the minimum.
 */
using System;
using System.Collections.Generic;

namespace QualeTo
{
    internal static class XlsxMeasure
    {
        internal static void AutoFit(XlsxRange range, double minimumWidth, double maximumWidth)
        {
            XlsxWorksheet sheet = range.Worksheet;
            XlsxAddress used = sheet.Dimension;
            if (used == null) return;
            float defaultSize = sheet.Workbook.DefaultFontSize > 0 ? sheet.Workbook.DefaultFontSize : 11f;

            Dictionary<int, double> widths = new Dictionary<int, double>();
            foreach (XlsxRange cell in range)
            {
                int column = cell.Start.Column;
                if (sheet.IsMerged(cell.Start.Row, column)) continue;
                string text = cell.Text;
                if (text.Length == 0) continue;
                int longest = 0;
                foreach (string line in text.Split('\n'))
                    longest = Math.Max(longest, line.TrimEnd('\r').Length);
                XlsxCellFormat format = sheet.EffectiveFormat(cell.Start.Row, column);
                double size = format.FontSize > 0 ? format.FontSize : defaultSize;
                double width = longest * size / defaultSize * (format.Bold ? 1.1 : 1d) + 1;
                double current;
                if (!widths.TryGetValue(column, out current) || width > current) widths[column] = width;
            }

            int first = Math.Max(range.Start.Column, used.Start.Column);
            int last = Math.Min(range.End.Column, used.End.Column);
            for (int column = first; column <= last; column++)
            {
                double width;
                widths.TryGetValue(column, out width);
                sheet.Column(column).Width = Math.Min(maximumWidth, Math.Max(minimumWidth, width));
            }
        }
    }
}
