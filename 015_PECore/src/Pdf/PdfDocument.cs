/*
 * Collects pages, fonts and JPEG images and writes them out as a PDF 1.4 file in one pass when
 * Save is called. Pages register the fonts and images they draw with, which fixes their resource
 * names. Save then writes each font and image once, followed by every page's compressed content
 * stream and resource dictionary, the page tree, the catalog and the info dictionary. The private
 * ObjectWriter hands out object numbers, records each object's byte offset as it is written, and
 * emits the cross-reference table and trailer at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace PECore.Pdf
{
    /// <summary>
    /// Изключително опростен PDF-генератор: текст с вграден TrueType шрифт (и кирилица),
    /// линии, пътища, правоъгълници и JPEG изображения. Обектите се записват при запис на файла.
    /// </summary>
    public class PdfDocument
    {
        /// <summary>
        /// Page size in points, 72 to the inch.
        /// </summary>
        public const double A4Width = 595.28;
        public const double A4Height = 841.89;

        private readonly List<PdfPage> _pages = new List<PdfPage>();
        private readonly List<PdfFont> _fonts = new List<PdfFont>();
        private readonly List<PdfJpeg> _images = new List<PdfJpeg>();

        /// <summary>
        /// Returns the live list, so pages added or removed through it change what Save writes.
        /// </summary>
        public IList<PdfPage> Pages { get { return _pages; } }

        public string Title { get; set; }

        public PdfPage AddPage(double width, double height)
        {
            PdfPage page = new PdfPage(this, width, height);
            _pages.Add(page);
            return page;
        }

        internal void Register(PdfFont font)
        {
            // Contains compares PdfFont instances, so the same instance is registered only once.
            if (!_fonts.Contains(font)) _fonts.Add(font);
        }

        internal void Register(PdfJpeg image)
        {
            if (!_images.Contains(image))
            {
                _images.Add(image);
                // Names follow the order of registration across the whole document: the first
                // image is Im1, the second Im2.
                image.Name = "Im" + _images.Count;
            }
        }

        internal string FontKey(PdfFont font)
        {
            // The key is the font's 1-based position in registration order, F1 for the first font.
            // Callers register the font before asking for its key.
            return "F" + (_fonts.IndexOf(font) + 1);
        }

        public void Save(string path)
        {
            using (FileStream file = File.Create(path))
            {
                // File.Create overwrites an existing file.
                Save(file);
            }
        }

        public void Save(Stream output)
        {
            ObjectWriter writer = new ObjectWriter(output);
            writer.Raw("%PDF-1.4\n%âãÏÓ\n");
            // The catalog and the page tree get object numbers 1 and 2 up front, because each page
            // object must reference the page tree before the tree is written.
            int catalog = writer.Reserve();
            int pages = writer.Reserve();

            // Шрифтовете и изображенията се записват веднъж за целия документ
            Dictionary<PdfFont, int> fontIds = new Dictionary<PdfFont, int>();
            // Fonts and images are written before the pages, so each page's resource dictionary
            // can point at object numbers that are already known.
            foreach (PdfFont font in _fonts)
                fontIds[font] = WriteFont(writer, font);

            Dictionary<PdfJpeg, int> imageIds = new Dictionary<PdfJpeg, int>();
            foreach (PdfJpeg image in _images)
            {
                int id = writer.Reserve();
                // The JPEG bytes are written unchanged and decoded by the viewer, with the pixel
                // size taken from the PdfJpeg.
                writer.Stream(id,
                    string.Format(CultureInfo.InvariantCulture,
                        "/Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode",
                        image.PixelWidth, image.PixelHeight), image.Data);
                imageIds[image] = id;
            }

            List<int> pageIds = new List<int>();
            foreach (PdfPage page in _pages)
            {
                int content = writer.Reserve();
                // Page content is pure ASCII because text is stored as hex glyph ids, so ASCII
                // encoding loses nothing.
                writer.Stream(content, "/Filter /FlateDecode", Zlib(Encoding.ASCII.GetBytes(page.Content)));

                StringBuilder resources = new StringBuilder("<< ");
                if (page.Fonts.Count > 0)
                {
                    resources.Append("/Font << ");
                    foreach (PdfFont font in page.Fonts)
                        resources.AppendFormat("/{0} {1} 0 R ", FontKey(font), fontIds[font]);
                    resources.Append(">> ");
                }
                if (page.Images.Count > 0)
                {
                    resources.Append("/XObject << ");
                    foreach (PdfJpeg image in page.Images)
                        resources.AppendFormat("/{0} {1} 0 R ", image.Name, imageIds[image]);
                    resources.Append(">> ");
                }
                resources.Append(">>");

                int pageId = writer.Reserve();
                // The MediaBox uses the page's own size, rounded to two decimals.
                writer.Object(pageId, string.Format(CultureInfo.InvariantCulture,
                    "<< /Type /Page /Parent {0} 0 R /MediaBox [0 0 {1:0.##} {2:0.##}] /Resources {3} /Contents {4} 0 R >>",
                    pages, page.Width, page.Height, resources, content));
                pageIds.Add(pageId);
            }

            // Written after all the pages, because /Kids needs every page object number.
            writer.Object(pages, string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>",
                string.Join(" ", pageIds.Select(id => id + " 0 R").ToArray()), pageIds.Count));
            writer.Object(catalog, string.Format("<< /Type /Catalog /Pages {0} 0 R >>", pages));

            int info = writer.Reserve();
            // The title is written as a UTF-16 hex string, so Cyrillic titles survive.
            // CreationDate uses local time with no time-zone suffix.
            writer.Object(info, string.Format("<< /Producer (Project Estimator) /Title {0} /CreationDate (D:{1}) >>",
                TextString(Title ?? string.Empty), DateTime.Now.ToString("yyyyMMddHHmmss")));

            // Finish must come last, because it builds the xref table from the offsets recorded so
            // far.
            writer.Finish(catalog, info);
        }

        private int WriteFont(ObjectWriter writer, PdfFont font)
        {
            // PDF font metrics are in thousandths of an em, so font units are rescaled: with 2048
            // units per em, an advance of 1229 becomes 600.
            double scale = 1000.0 / font.UnitsPerEm;
            int fontFile = writer.Reserve();
            // The whole .ttf is embedded in compressed form; Length1 gives its uncompressed size.
            writer.Stream(fontFile, "/Filter /FlateDecode /Length1 " + font.Data.Length, Zlib(font.Data));

            int descriptor = writer.Reserve();
            short[] bbox = font.BoundingBox;
            writer.Object(descriptor, string.Format(CultureInfo.InvariantCulture,
                "<< /Type /FontDescriptor /FontName /{0} /Flags 32 /FontBBox [{1} {2} {3} {4}] /ItalicAngle 0 /Ascent {5} /Descent {6} /CapHeight {7} /StemV 80 /FontFile2 {8} 0 R >>",
                font.Name, (int)(bbox[0] * scale), (int)(bbox[1] * scale), (int)(bbox[2] * scale), (int)(bbox[3] * scale),
                (int)(font.Ascender * scale), (int)(font.Descender * scale), (int)(font.CapHeight * scale), fontFile));

            StringBuilder widths = new StringBuilder();
            // Widths are listed only for glyphs recorded in Used, in ascending glyph order, one
            // "gid [width]" entry per glyph.
            foreach (ushort gid in font.Used.Keys)
                widths.AppendFormat("{0} [{1}] ", gid, (int)Math.Round(font.AdvanceOf(gid) * scale));

            int descendant = writer.Reserve();
            // CIDToGIDMap Identity makes the two-byte codes in the content stream act directly as
            // glyph ids, matching the hex that PdfPage writes.
            writer.Object(descendant, string.Format(CultureInfo.InvariantCulture,
                "<< /Type /Font /Subtype /CIDFontType2 /BaseFont /{0} /CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> /FontDescriptor {1} 0 R /W [{2}] /CIDToGIDMap /Identity >>",
                font.Name, descriptor, widths));

            int toUnicode = writer.Reserve();
            // The ToUnicode map lets viewers copy and search text by mapping each glyph id back to
            // the code point recorded for it.
            writer.Stream(toUnicode, "/Filter /FlateDecode", Zlib(Encoding.ASCII.GetBytes(ToUnicode(font))));

            int type0 = writer.Reserve();
            // Identity-H tells the viewer to read the text string as two-byte codes written
            // horizontally.
            writer.Object(type0, string.Format(
                "<< /Type /Font /Subtype /Type0 /BaseFont /{0} /Encoding /Identity-H /DescendantFonts [{1} 0 R] /ToUnicode {2} 0 R >>",
                font.Name, descendant, toUnicode));
            return type0;
        }

        private static string ToUnicode(PdfFont font)
        {
            StringBuilder map = new StringBuilder();
            map.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n");
            map.Append("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n");
            map.Append("/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n");
            map.Append("1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
            List<KeyValuePair<ushort, int>> used = font.Used.ToList();
            // Entries are written in blocks of at most 100, the limit for one beginbfchar section.
            for (int i = 0; i < used.Count; i += 100)
            {
                List<KeyValuePair<ushort, int>> chunk = used.Skip(i).Take(100).ToList();
                map.AppendFormat("{0} beginbfchar\n", chunk.Count);
                foreach (KeyValuePair<ushort, int> pair in chunk)
                {
                    // A supplementary code point becomes two UTF-16 units, so its target is 8 hex
                    // digits; all others use 4.
                    string cp = string.Concat(char.ConvertFromUtf32(pair.Value).Select(
                        c => ((int)c).ToString("X4")).ToArray());
                    map.AppendFormat("<{0}> <{1}>\n", pair.Key.ToString("X4"), cp);
                }
                map.Append("endbfchar\n");
            }
            map.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n");
            return map.ToString();
        }

        private static string TextString(string value)
        {
            // Заглавието на документа е UTF-16BE низ с BOM
            byte[] bytes = Encoding.BigEndianUnicode.GetBytes(value);
            // For example, "A" becomes <FEFF0041>.
            return "<FEFF" + BitConverter.ToString(bytes).Replace("-", "") + ">";
        }

        /// <summary>Zlib потокът за /FlateDecode се пише сам - добавят се заглавието и Adler-32.</summary>
        internal static byte[] Zlib(byte[] data)
        {
            using (MemoryStream result = new MemoryStream())
            {
                // These two bytes form the zlib header that /FlateDecode expects in front of the
                // raw deflate data that DeflateStream produces.
                result.WriteByte(0x78);
                result.WriteByte(0x9C);
                // leaveOpen keeps result usable after the DeflateStream is disposed. Disposing it
                // flushes the last compressed block before the checksum is appended.
                using (DeflateStream deflate = new DeflateStream(result, CompressionMode.Compress, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                // Computes the Adler-32 checksum of the uncompressed data, which is appended
                // big-endian as the zlib trailer.
                uint a = 1, b = 0;
                foreach (byte value in data)
                {
                    a = (a + value) % 65521;
                    b = (b + a) % 65521;
                }
                uint checksum = (b << 16) | a;
                result.WriteByte((byte)(checksum >> 24));
                result.WriteByte((byte)(checksum >> 16));
                result.WriteByte((byte)(checksum >> 8));
                result.WriteByte((byte)checksum);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Object numbers are 1-based positions in _offsets, and -1 marks a number that has been
        /// reserved but not yet written. Once reserved, objects can be written in any order.
        /// </summary>
        private class ObjectWriter
        {
            private readonly Stream _output;
            private readonly List<long> _offsets = new List<long>();

            public ObjectWriter(Stream output) { _output = output; }

            public int Reserve()
            {
                _offsets.Add(-1);
                return _offsets.Count;
            }

            public void Raw(string text)
            {
                // ISO-8859-1 maps each character below 256 to one byte. The binary header
                // characters therefore stay single bytes, and the stream position grows by exactly
                // the string length.
                byte[] data = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
                _output.Write(data, 0, data.Length);
            }

            public void Object(int id, string body)
            {
                // The offset is taken before writing, so the xref entry points at the "N 0 obj"
                // line. The output stream must support reading Position.
                _offsets[id - 1] = _output.Position;
                Raw(id + " 0 obj\n" + body + "\nendobj\n");
            }

            public void Stream(int id, string dictionary, byte[] data)
            {
                _offsets[id - 1] = _output.Position;
                // /Length is the byte count of data as passed in, which for the FlateDecode
                // streams is the compressed size.
                Raw(string.Format("{0} 0 obj\n<< {1} /Length {2} >>\nstream\n", id, dictionary, data.Length));
                _output.Write(data, 0, data.Length);
                Raw("\nendstream\nendobj\n");
            }

            public void Finish(int root, int info)
            {
                long xref = _output.Position;
                // Entry 0 is the required head of the free list. /Size counts it too, hence Count
                // + 1.
                Raw(string.Format("xref\n0 {0}\n0000000000 65535 f \n", _offsets.Count + 1));
                // Each entry is a fixed 20-byte line with a 10-digit offset; negative offsets are
                // written as 0.
                foreach (long offset in _offsets) Raw(string.Format("{0:0000000000} 00000 n \n", Math.Max(offset, 0)));
                Raw(string.Format("trailer\n<< /Size {0} /Root {1} 0 R /Info {2} 0 R >>\nstartxref\n{3}\n%%EOF\n",
                    _offsets.Count + 1, root, info, xref));
            }
        }
    }
}
