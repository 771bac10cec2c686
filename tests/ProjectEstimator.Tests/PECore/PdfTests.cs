/*
 * Writes a one-paragraph PDF with PdfFlowWriter, then reads the file back with regular
 * expressions. It checks the cross-reference table, the page count, the embedded font and the
 * text. The file is read as Latin-1, so each byte becomes one char and string offsets equal byte
 * offsets. Inflate pulls a stream object out by its number and decompresses it, which lets the
 * test follow the /FontFile2, /ToUnicode and /Contents references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PECore.Pdf;
using Xunit;

namespace ProjectEstimator.Tests.PECore
{
    public class PdfTests
    {
        private const string FontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        [Fact]
        public void FlowWriterPdfReadsBackWithItsText()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                var font = PdfFont.FromFile(FontPath, "DejaVuSans");
                var writer = new PdfFlowWriter(font, font, false);
                writer.Paragraph("Количествена сметка");
                writer.Save(path, "Сметка");

                string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(path));
                Assert.StartsWith("%PDF-1.4", pdf);

                // Every cross-reference entry points at its own object.
                int xref = int.Parse(Regex.Match(pdf, @"startxref\n(\d+)").Groups[1].Value);
                Assert.StartsWith("xref", pdf.Substring(xref));
                var offsets = Regex.Matches(pdf.Substring(xref), @"(\d{10}) 00000 n").Select(m => int.Parse(m.Groups[1].Value)).ToList();
                for (int i = 0; i < offsets.Count; i++)
                    Assert.StartsWith((i + 1) + " 0 obj", pdf.Substring(offsets[i]));
                // Exactly one page is expected for a single short paragraph.
                Assert.Contains("/Count 1", pdf);

                // The embedded font is the whole TrueType file.
                Assert.Equal(File.ReadAllBytes(FontPath), Inflate(pdf, Regex.Match(pdf, @"/FontFile2 (\d+) 0 R").Groups[1].Value));

                // The first text line, mapped back through the ToUnicode map, is the paragraph.
                var unicode = Regex.Matches(Encoding.ASCII.GetString(Inflate(pdf, Regex.Match(pdf, @"/ToUnicode (\d+) 0 R").Groups[1].Value)), @"<([0-9A-F]{4})> <([0-9A-F]{4})>")
                    .ToDictionary(m => m.Groups[1].Value, m => (char)Convert.ToInt32(m.Groups[2].Value, 16));
                string content = Encoding.ASCII.GetString(Inflate(pdf, Regex.Match(pdf, @"/Contents (\d+) 0 R").Groups[1].Value));
                string hex = Regex.Match(content, @"<([0-9A-F]+)> Tj").Groups[1].Value;
                string text = new string(Enumerable.Range(0, hex.Length / 4).Select(i => unicode[hex.Substring(i * 4, 4)]).ToArray());
                Assert.Equal("Количествена сметка", text);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static byte[] Inflate(string pdf, string id)
        {
            // Expects the object header, its dictionary and the stream keyword each on their own
            // line, with /Length somewhere in the one-line dictionary.
            Match header = Regex.Match(pdf, @"\n" + id + @" 0 obj\n<<[^\n]*/Length (\d+)[^\n]*>>\nstream\n");
            int length = int.Parse(header.Groups[1].Value);
            // Latin-1 turns the chars back into the exact stream bytes. The stream is zlib-wrapped
            // deflate, so ZLibStream is the reader.
            byte[] data = Encoding.Latin1.GetBytes(pdf.Substring(header.Index + header.Length, length));
            using (var zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var result = new MemoryStream())
            {
                zlib.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
