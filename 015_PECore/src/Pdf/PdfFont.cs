/*
 * Reads a TrueType font file into the metrics and character-to-glyph map that a PDF writer needs,
 * and measures and cleans up text against that font. The constructor runs Parse, which finds the
 * head, hhea, maxp, hmtx, OS/2 and cmap tables and fills the metric properties, the per-glyph
 * advance array and the code-point-to-glyph dictionary. Drawing code calls Normalize and GlyphOf
 * to turn text into glyph ids and records each glyph in Used. The document later embeds the whole
 * file but writes widths and a Unicode map only for glyphs in Used, so all drawing must finish
 * before saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PECore.Pdf
{
    /// <summary>
    /// Външен TrueType шрифт за PDF документи. Шрифтът трябва да има Unicode cmap -
    /// гарнитури само със символен cmap не се поддържат.
    /// </summary>
    public class PdfFont
    {
        /// <summary>Байтовете на .ttf файла.</summary>
        public byte[] Data { get; private set; }

        /// <summary>Вътрешно име на гарнитурата (без интервали) - за PostScript името в документа.</summary>
        public string Name { get; private set; }

        /// <summary>
        /// Font design units per em; the other metrics here use the same units. Dividing by
        /// UnitsPerEm and multiplying by the font size gives points.
        /// </summary>
        public int UnitsPerEm { get; private set; }
        public int Ascender { get; private set; }
        public int Descender { get; private set; }
        public int CapHeight { get; private set; }
        /// <summary>
        /// Holds xMin, yMin, xMax and yMax from the head table, in font units.
        /// </summary>
        public short[] BoundingBox { get; private set; }

        /// <summary>
        /// Maps a Unicode code point to a glyph id. Code points missing from this map resolve to
        /// glyph 0.
        /// </summary>
        private readonly Dictionary<int, ushort> _cmap = new Dictionary<int, ushort>();
        /// <summary>
        /// Advance width per glyph id, filled so that glyphs past the last long horizontal metric
        /// repeat its width.
        /// </summary>
        private ushort[] _advances;

        /// <summary>Символите, използвани в документите - попълват се автоматично при рисуване.</summary>
        internal readonly SortedDictionary<ushort, int> Used = new SortedDictionary<ushort, int>();

        /// <summary>
        /// The data is parsed at once, so a truncated or non-TrueType array throws here rather than
        /// later during drawing.
        /// </summary>
        public PdfFont(byte[] data, string name)
        {
            Data = data;
            Name = name;
            Parse();
        }

        public static PdfFont FromFile(string path, string name)
        {
            return new PdfFont(File.ReadAllBytes(path), name);
        }

        public static PdfFont FromStream(Stream stream, string name)
        {
            using (var ms = new MemoryStream())
            {
                // Reads the stream from its current position to the end; the caller's stream is
                // not disposed.
                stream.CopyTo(ms);
                return new PdfFont(ms.ToArray(), name);
            }
        }

        /// <summary>
        /// Glyph 0 is the font's missing-glyph box, so a result of 0 means the character is not
        /// covered.
        /// </summary>
        public ushort GlyphOf(int codePoint)
        {
            ushort gid;
            return _cmap.TryGetValue(codePoint, out gid) ? gid : (ushort)0;
        }

        /// <summary>
        /// Заменя символи, които този шрифт не покрива (типографски тирета, неразтегливи
        /// интервали...) с подобни символи, а ако няма такива - с "?".
        /// </summary>
        public string Normalize(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            StringBuilder fixedText = null;
            int index = 0;
            // fixedText stays null while every character is covered, so fully covered text comes
            // back as the same instance without copying. At the first gap, the prefix up to index
            // (counted in UTF-16 units) is copied, and from then on every code point is appended.
            foreach (int cp in CodePoints(text))
            {
                int units = cp > 0xFFFF ? 2 : 1;
                // Control characters below 0x20 pass through even without a glyph. An uncovered
                // code point listed in Substitutes is replaced when every character of its
                // replacement is covered; otherwise it becomes "?".
                if (cp >= 0x20 && GlyphOf(cp) == 0)
                {
                    if (fixedText == null) fixedText = new StringBuilder(text.Substring(0, index));
                    string substitute;
                    fixedText.Append(Substitutes.TryGetValue(cp, out substitute) && AllPresent(substitute) ? substitute : "?");
                }
                else if (fixedText != null)
                {
                    fixedText.Append(text, index, units);
                }
                // A surrogate pair advances index by 2, so index keeps pointing into the original
                // UTF-16 string.
                index += units;
            }
            return fixedText == null ? text : fixedText.ToString();
        }

        private bool AllPresent(string text)
        {
            foreach (int cp in CodePoints(text)) if (GlyphOf(cp) == 0) return false;
            return true;
        }

        public int AdvanceOf(ushort gid)
        {
            // Without an advance array, half an em is assumed. Glyph ids past the end of the array
            // reuse the last width.
            if (_advances == null || _advances.Length == 0) return UnitsPerEm / 2;
            return gid < _advances.Length ? _advances[gid] : _advances[_advances.Length - 1];
        }

        /// <summary> Ширина на текста в точки при дадения размер на шрифта. </summary>
        public double Measure(string text, double size)
        {
            // Measures the normalised text, so the width matches what Text and TextAt will draw.
            // For example, advances totalling 2048 units in a 2048-unit font at size 10 give 10
            // points.
            if (string.IsNullOrEmpty(text)) return 0;
            long units = 0;
            foreach (int cp in CodePoints(Normalize(text))) units += AdvanceOf(GlyphOf(cp));
            return units * size / UnitsPerEm;
        }

        internal static IEnumerable<int> CodePoints(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                // A high surrogate followed by a low surrogate becomes one supplementary code
                // point. An unpaired surrogate is yielded as its own value.
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    yield return char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                }
                else
                {
                    yield return text[i];
                }
            }
        }

        private void Parse()
        {
            var tables = new Dictionary<string, int>();
            // The table count sits at offset 4 of the offset table. Each 16-byte record from
            // offset 12 holds the tag, checksum, offset and length; only the offset is kept.
            int count = U16(4);
            for (int i = 0; i < count; i++)
            {
                int entry = 12 + i * 16;
                string tag = Encoding.ASCII.GetString(Data, entry, 4);
                tables[tag] = (int)U32(entry + 8);
            }
            int head;
            // Only head is checked explicitly. hhea, maxp, hmtx and cmap are read with the
            // indexer, so a font missing one of them throws KeyNotFoundException.
            if (!tables.TryGetValue("head", out head)) throw new InvalidDataException("Шрифтът няма таблица head.");
            UnitsPerEm = U16(head + 18);
            BoundingBox = new[] { S16(head + 36), S16(head + 38), S16(head + 40), S16(head + 42) };

            int hhea = tables["hhea"];
            Ascender = S16(hhea + 4);
            Descender = S16(hhea + 6);
            // Only the first hmetrics glyphs have their own 4-byte entry of advance and left side
            // bearing.
            int hmetrics = U16(hhea + 34);

            int maxp = tables["maxp"];
            int glyphs = U16(maxp + 4);

            int hmtx = tables["hmtx"];
            _advances = new ushort[glyphs];
            ushort last = 0;
            for (int g = 0; g < glyphs; g++)
            {
                // Later glyphs keep the last advance read. For example, with 3 metrics and 5
                // glyphs, glyphs 3 and 4 get glyph 2's width.
                if (g < hmetrics) last = (ushort)U16(hmtx + g * 4);
                _advances[g] = last;
            }

            // Fallback estimate. It is replaced by the OS/2 cap height when that table is version
            // 2 or later, the first version that has the field.
            CapHeight = (int)(Ascender * 0.7);
            int os2;
            if (tables.TryGetValue("OS/2", out os2) && U16(os2) >= 2) CapHeight = S16(os2 + 88);

            ParseCmap(tables["cmap"]);
        }

        private void ParseCmap(int cmap)
        {
            int records = U16(cmap + 2);
            int table = -1;
            int format = 0;
            for (int i = 0; i < records; i++)
            {
                int platform = U16(cmap + 4 + i * 8);
                int encoding = U16(cmap + 6 + i * 8);
                int sub = cmap + (int)U32(cmap + 8 + i * 8);
                int subFormat = U16(sub);
                // Only Unicode subtables count: platform 0, or platform 3 with encoding 1 or 10.
                bool unicodeCmap = platform == 0 || (platform == 3 && (encoding == 1 || encoding == 10));
                if (!unicodeCmap) continue;
                // A format 12 subtable, which can reach code points above U+FFFF, takes precedence
                // over format 4. Format 4 is taken only while nothing has been chosen yet. Among
                // several subtables of the same format, the first is kept.
                if (subFormat == 12 && format != 12) { table = sub; format = 12; }
                else if (subFormat == 4 && format == 0) { table = sub; format = 4; }
            }
            if (table < 0) throw new InvalidDataException("Шрифтът няма Unicode cmap.");

            if (format == 12)
            {
                int groups = (int)U32(table + 12);
                for (int i = 0; i < groups; i++)
                {
                    int start = (int)U32(table + 16 + i * 12);
                    int end = (int)U32(table + 20 + i * 12);
                    int glyph = (int)U32(table + 24 + i * 12);
                    // Each group maps a consecutive range to consecutive glyphs: start 100, end
                    // 102 and glyph 36 map codes 100, 101 and 102 to glyphs 36, 37 and 38. Codes
                    // above 0x10FFFF are ignored.
                    for (int c = start; c <= end && c <= 0x10FFFF; c++) _cmap[c] = (ushort)(glyph + c - start);
                }
            }
            else
            {
                // The segment count is stored doubled at offset 6. The four parallel arrays follow
                // it, with a 2-byte reserved pad between the end codes and the start codes.
                int segments = U16(table + 6) / 2;
                int endCode = table + 14;
                int startCode = endCode + segments * 2 + 2;
                int idDelta = startCode + segments * 2;
                int idRange = idDelta + segments * 2;
                for (int s = 0; s < segments; s++)
                {
                    int end = U16(endCode + s * 2);
                    int start = U16(startCode + s * 2);
                    short delta = S16(idDelta + s * 2);
                    int rangeOffset = U16(idRange + s * 2);
                    // Code 0xFFFF ends the last segment and is never mapped.
                    for (int c = start; c <= end && c != 0xFFFF; c++)
                    {
                        int glyph;
                        // The glyph is the code plus idDelta modulo 65536: code 100 with delta -29
                        // gives glyph 71.
                        if (rangeOffset == 0) glyph = (c + delta) & 0xFFFF;
                        else
                        {
                            // idRangeOffset is a byte offset counted from its own slot in the
                            // idRangeOffset array, pointing into the glyph id array that follows.
                            int pos = idRange + s * 2 + rangeOffset + (c - start) * 2;
                            glyph = U16(pos);
                            if (glyph != 0) glyph = (glyph + delta) & 0xFFFF;
                        }
                        // Glyph 0 is never stored, so GlyphOf's default of 0 stands for it.
                        if (glyph != 0) _cmap[c] = (ushort)glyph;
                    }
                }
            }
        }

        /// <summary>
        /// All font fields are big-endian, so the high byte comes first.
        /// </summary>
        private int U16(int offset) { return (Data[offset] << 8) | Data[offset + 1]; }
        private short S16(int offset) { return (short)U16(offset); }
        private uint U32(int offset) { return ((uint)Data[offset] << 24) | ((uint)Data[offset + 1] << 16) | ((uint)Data[offset + 2] << 8) | Data[offset + 3]; }

        /// <summary>
        /// Символи, които се заменят с подобни, когато шрифтът не ги покрива
        /// (включително символите от частната област на шрифта Symbol).
        /// </summary>
        private static readonly Dictionary<int, string> Substitutes = new Dictionary<int, string>
        {
            { 0x2264, "<=" }, { 0x2265, ">=" }, { 0x2260, "<>" }, { 0x2248, "~" }, { 0x00D7, "x" },
            { 0x2212, "-" }, { 0x2013, "-" }, { 0x2014, "-" }, { 0x2018, "'" }, { 0x2019, "'" },
            { 0x201C, "\"" }, { 0x201D, "\"" }, { 0x201E, "\"" }, { 0x2026, "..." }, { 0x00A0, " " },
            { 0x202F, " " }, { 0x00B2, "2" }, { 0x00B3, "3" }, { 0x2116, "No" }, { 0x00B0, "o" },
            { 0xF0A3, "\u2264" }, { 0xF0B3, "\u2265" }, { 0xF0B1, "\u00B1" }, { 0xF0B4, "\u00D7" },
            { 0xF0B0, "\u00B0" }, { 0xF0B8, "\u00F7" }, { 0xF0B9, "\u2260" }, { 0xF0BB, "\u2248" },
            { 0xF06D, "\u00B5" }, { 0xF0C6, "\u2205" }, { 0xF0E6, "(" }, { 0xF0F6, ")" },
            { 0xF02D, "-" }
        };
    }
}
