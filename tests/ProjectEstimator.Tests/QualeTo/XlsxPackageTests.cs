/*
 * Writes a small workbook with XlsxPackage and checks it two ways: reading it back through the
 * same API, and opening the zip to see the attribute values written into the XML parts.
 * WriteSample fills values, a formula, a merge, styles, borders and page setup, and returns the
 * package bytes. A further test checks the text a cell shows under its number format, and the
 * column widths AutoFitColumns picks.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using QualeTo;
using Xunit;

namespace ProjectEstimator.Tests.QualeTo
{
    public class XlsxPackageTests
    {
        private static byte[] WriteSample()
        {
            // The bytes are taken inside the using block, before the package is disposed.
            using (XlsxPackage package = new XlsxPackage())
            {
                package.Workbook.CalcMode = XlsxCalcMode.Manual;
                XlsxWorksheet sheet = package.Workbook.Worksheets.Add("КСС");
                sheet.Cells[1, 1].Value = "Заглавие";
                sheet.Cells[1, 1, 1, 3].Merge = true;
                sheet.Cells[2, 1].Value = 12.5;
                sheet.Cells[2, 2].Value = 3;
                // The formula is set with a leading '=' and comes back without it when read.
                sheet.Cells[2, 3].Formula = "=A2*B2";
                sheet.Cells[3, 1].Value = new DateTime(2024, 1, 15);
                sheet.Cells[3, 1].Style.Numberformat.Format = "dd.mm.yyyy";
                sheet.Cells[3, 2].Value = true;

                XlsxStyle style = sheet.Cells[1, 1].Style;
                style.Font.Bold = true;
                style.HorizontalAlignment = XlsxHorizontalAlignment.CenterContinuous;
                style.VerticalAlignment = XlsxVerticalAlignment.Top;
                style.Fill.PatternType = XlsxFillStyle.Solid;
                // Alpha 255 with RGB 0,112,192 is stored as the hex string FF0070C0.
                style.Fill.BackgroundColor.SetColor(255, 0, 112, 192);
                style.Border.Bottom.Style = XlsxBorderStyle.MediumDashed;
                // BorderAround draws only the range's outer edges, so C2 gets a right border and
                // B2 in the middle doesn't.
                sheet.Cells[2, 1, 2, 3].Style.Border.BorderAround(XlsxBorderStyle.Thin);

                XlsxPrinterSettings printer = sheet.PrinterSettings;
                printer.PaperSize = XlsxPaperSize.A4;
                printer.Orientation = XlsxOrientation.Landscape;
                printer.FitToPage = true;
                // With FitToPage on, a height of 0 is written and reads back as 0.
                printer.FitToHeight = 0;
                printer.LeftMargin = 0.39m;
                // The range is read back in its absolute form, $1:$2.
                printer.RepeatRows = new XlsxAddress("1:2");
                return package.GetAsByteArray();
            }
        }

        [Fact]
        public void WrittenWorkbookReadsBackWithValuesFormulaStylesMergeAndPageSetup()
        {
            // The package is opened from a stream over the bytes just written.
            using (XlsxPackage package = new XlsxPackage(new MemoryStream(WriteSample())))
            {
                Assert.Equal(XlsxCalcMode.Manual, package.Workbook.CalcMode);
                XlsxWorksheet sheet = package.Workbook.Worksheets["КСС"];
                Assert.Equal("Заглавие", sheet.Cells[1, 1].Value);
                // B1 lies inside the merged range A1:C1, so it reports Merge as true.
                Assert.True(sheet.Cells["B1"].Merge);
                Assert.Equal(12.5, sheet.Cells[2, 1].Value);
                Assert.Equal("A2*B2", sheet.Cells[2, 3].Formula);
                Assert.Equal(new DateTime(2024, 1, 15), sheet.Cells[3, 1].Value);
                // Equal<object> compares boxed values, so the cell must hold a bool, not a number.
                Assert.Equal<object>(true, sheet.Cells[3, 2].Value);

                XlsxStyle style = sheet.Cells[1, 1].Style;
                Assert.True(style.Font.Bold);
                Assert.Equal(XlsxHorizontalAlignment.CenterContinuous, style.HorizontalAlignment);
                Assert.Equal(XlsxVerticalAlignment.Top, style.VerticalAlignment);
                Assert.Equal(XlsxFillStyle.Solid, style.Fill.PatternType);
                Assert.Equal("FF0070C0", style.Fill.BackgroundColor.Rgb);
                Assert.Equal(XlsxBorderStyle.MediumDashed, style.Border.Bottom.Style);
                Assert.Equal(XlsxBorderStyle.Thin, sheet.Cells[2, 3].Style.Border.Right.Style);
                Assert.Equal(XlsxBorderStyle.None, sheet.Cells[2, 2].Style.Border.Right.Style);
                Assert.Equal("dd.mm.yyyy", sheet.Cells[3, 1].Style.Numberformat.Format);

                XlsxPrinterSettings printer = sheet.PrinterSettings;
                Assert.Equal(XlsxPaperSize.A4, printer.PaperSize);
                Assert.Equal(XlsxOrientation.Landscape, printer.Orientation);
                Assert.True(printer.FitToPage);
                Assert.Equal(0, printer.FitToHeight);
                Assert.Equal(0.39m, printer.LeftMargin);
                Assert.Equal("$1:$2", printer.RepeatRows.Address);
            }
        }

        [Fact]
        public void NamesInTheFileAreTheOnesExcelReads()
        {
            // The package is a zip archive, so its parts can be read directly.
            using (ZipArchive zip = new ZipArchive(new MemoryStream(WriteSample())))
            {
                string styles = Part(zip, "xl/styles.xml");
                Assert.Contains("style=\"mediumDashed\"", styles);
                Assert.Contains("style=\"thin\"", styles);
                Assert.Contains("patternType=\"solid\"", styles);
                Assert.Contains("horizontal=\"centerContinuous\"", styles);
                Assert.Contains("vertical=\"top\"", styles);
                string sheet = Part(zip, "xl/worksheets/sheet1.xml");
                // A4 is written as paper size code 9.
                Assert.Contains("paperSize=\"9\"", sheet);
                Assert.Contains("orientation=\"landscape\"", sheet);
                Assert.Contains("calcMode=\"manual\"", Part(zip, "xl/workbook.xml"));
            }
        }

        private static string Part(ZipArchive zip, string name)
        {
            // GetEntry gives null for a missing part, so a wrong name fails here with a
            // NullReferenceException.
            using (StreamReader reader = new StreamReader(zip.GetEntry(name).Open()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void TextFollowsTheNumberFormatAndColumnsFitTheText()
        {
            // The expected texts use invariant separators, so the current culture is switched to
            // invariant for the test and restored in finally.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                using (XlsxPackage package = new XlsxPackage())
                {
                    XlsxWorksheet sheet = package.Workbook.Worksheets.Add("Лист1");
                    sheet.Cells[1, 1].Value = 1234.5;
                    sheet.Cells[1, 1].Style.Numberformat.Format = "#,##0.00";
                    sheet.Cells[2, 1].Value = -3.5;
                    // The second section applies to negative values, so -3.5 shows as (3.50) with
                    // no minus sign.
                    sheet.Cells[2, 1].Style.Numberformat.Format = "0.00;(0.00)";
                    sheet.Cells[3, 1].Value = 0.25;
                    sheet.Cells[3, 1].Style.Numberformat.Format = "0%";
                    // A serial date number whose .5 fraction is half a day, shown as 12:00.
                    sheet.Cells[4, 1].Value = 45306.5;
                    sheet.Cells[4, 1].Style.Numberformat.Format = "dd.mm.yyyy hh:mm";
                    sheet.Cells[1, 2].Value = "Дълго описание на позицията от сметката";

                    Assert.Equal("1,234.50", sheet.Cells[1, 1].Text);
                    Assert.Equal("(3.50)", sheet.Cells[2, 1].Text);
                    Assert.Equal("25%", sheet.Cells[3, 1].Text);
                    Assert.Equal("15.01.2024 12:00", sheet.Cells[4, 1].Text);

                    // Widths are bounded to the range 8 to 30. Column 1 lands between the limits,
                    // and the long text in column 2 is capped at 30.
                    sheet.Cells[1, 1, 4, 3].AutoFitColumns(8, 30);
                    Assert.True(sheet.Column(1).Width > 8 && sheet.Column(1).Width < 30);
                    Assert.Equal(30, sheet.Column(2).Width);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
