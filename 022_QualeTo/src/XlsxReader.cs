/*
 * Opens a workbook package as a zip archive, finds the workbook part through the package
 * relationships, and fills a caller-supplied XlsxWorkbook with its contents. Read works in a fixed
 * order: workbook relationships, shared strings, date and calculation settings, styles, each
 * sheet, then sheet-scoped defined names and core properties. This order matters because sheet
 * reading needs the shared string list and the style tables already built. Styles become three
 * parallel lookups (cell formats, their number format ids, and id-to-format-code text) that
 * ReadSheet and ReadCell index by a cell's style number. Workbook-level parts are parsed with LINQ
 * to XML, while sheet parts are streamed through an XmlReader and handled element by element,
 * always matching elements by local name only.
 */
namespace QualeTo
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Holds no mutable static state; every method works only on its arguments.
    /// </summary>
    internal static class XlsxReader
    {
        private const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string StrictMain = "http://purl.oclc.org/ooxml/spreadsheetml/main";
        /// <summary>
        /// A sheet's relationship id attribute is looked up in this namespace first, then in the
        /// strict relationships namespace below.
        /// </summary>
        private const string RelationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string StrictRelationships = "http://purl.oclc.org/ooxml/officeDocument/relationships";

        /// <summary>
        /// Fills workbook in place and leaves the caller's stream open, since the archive is
        /// created with leaveOpen set. Throws InvalidDataException when no workbook part can be
        /// loaded. Missing shared strings, styles or core properties just leave the related data
        /// empty or at its defaults.
        /// </summary>
        public static void Read(Stream stream, XlsxWorkbook workbook)
        {
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                string workbookPath = FindWorkbook(zip);
                // Folder of the workbook part, used to resolve its relative targets:
                // xl/workbook.xml gives xl/, and a workbook at the package root gives an empty
                // folder.
                string folder = workbookPath.Contains("/") ? workbookPath.Substring(0, workbookPath.LastIndexOf('/') + 1) : string.Empty;
                Dictionary<string, string> workbookRelations = Relationships(zip, RelationshipsPath(workbookPath));
                // Must run before any sheet is read, since cells of type s store only an index
                // into this list; when no sharedStrings relationship exists, the file beside the
                // workbook part is tried.
                List<string> shared = ReadSharedStrings(zip, Target(folder, workbookRelations, "sharedStrings") ?? (folder + "sharedStrings.xml"));
                XDocument document = Load(zip, workbookPath);
                if (document == null) throw new InvalidDataException("Няма книга (xl/workbook.xml) - файлът не е .xlsx");
                XElement root = document.Root;
                XElement workbookPr = Element(root, "workbookPr");
                // Set before sheets are read because ReadCell converts date-formatted serial
                // numbers using this base.
                workbook.Date1904 = workbookPr != null && Flag(workbookPr, "date1904");
                List<XlsxCellFormat> formats;
                List<int> numberFormatIds;
                Dictionary<int, string> numberFormats;
                // The three outputs are filled together and passed to every sheet, so style number
                // i means the same entry in formats and numberFormatIds.
                ReadStyles(zip, Target(folder, workbookRelations, "styles") ?? (folder + "styles.xml"), workbook, out formats, out numberFormatIds, out numberFormats);
                XElement calcPr = Element(root, "calcPr");
                if (calcPr != null)
                {
                    workbook.FullCalcOnLoad = Flag(calcPr, "fullCalcOnLoad");
                    string mode = (string)calcPr.Attribute("calcMode");
                    // Only manual and autoNoTable are recognised; any other or missing value gives
                    // automatic calculation.
                    workbook.CalcMode = mode == "manual" ? XlsxCalcMode.Manual : mode == "autoNoTable" ? XlsxCalcMode.AutomaticNoTable : XlsxCalcMode.Automatic;
                }
                XElement sheets = Element(root, "sheets");
                List<XlsxWorksheet> loaded = new List<XlsxWorksheet>();
                if (sheets != null)
                {
                    foreach (XElement item in Elements(sheets, "sheet"))
                    {
                        string relationId = (string)item.Attribute(XName.Get("id", RelationshipsNs)) ?? (string)item.Attribute(XName.Get("id", StrictRelationships));
                        string target;
                        // Sheets whose relationship id is missing or unknown are skipped entirely
                        // and get no entry in the workbook or in loaded.
                        if (relationId == null || !workbookRelations.TryGetValue(relationId, out target)) continue;
                        // An unnamed sheet gets a fixed prefix followed by its 1-based position
                        // among the sheets loaded so far.
                        XlsxWorksheet sheet = workbook.Worksheets.Add((string)item.Attribute("name") ?? ("Лист" + (loaded.Count + 1).ToString(CultureInfo.InvariantCulture)));
                        // Any state other than visible, such as hidden or veryHidden, marks the
                        // sheet hidden.
                        sheet.Hidden = ((string)item.Attribute("state") ?? "visible") != "visible";
                        ReadSheet(zip, Combine(folder, target), sheet, shared, formats, numberFormatIds, numberFormats, workbook.Date1904);
                        // loaded keeps the sheets in document order so that defined names can
                        // refer to them by localSheetId.
                        loaded.Add(sheet);
                    }
                }
                XElement definedNames = Element(root, "definedNames");
                if (definedNames != null)
                {
                    foreach (XElement item in Elements(definedNames, "definedName"))
                    {
                        int local;
                        // Only sheet-scoped names are applied: names without a parseable
                        // localSheetId, or whose index falls outside loaded, are ignored. For
                        // example, localSheetId 0 targets the first sheet added above.
                        if (int.TryParse((string)item.Attribute("localSheetId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out local) && local >= 0 && local < loaded.Count)
                        {
                            ApplyName(loaded[local], (string)item.Attribute("name"), item.Value);
                        }
                    }
                }
                ReadCore(zip, workbook.Properties);
            }
        }

        /// <summary>
        /// Scans the package root relationships for a target ending in workbook.xml that exists in
        /// the archive, with its leading slash removed. Otherwise it falls back to xl/workbook.xml,
        /// and Read fails later if that part cannot be loaded either.
        /// </summary>
        private static string FindWorkbook(ZipArchive zip)
        {
            foreach (KeyValuePair<string, string> relation in Relationships(zip, "_rels/.rels"))
            {
                if (relation.Value.EndsWith("workbook.xml", StringComparison.OrdinalIgnoreCase) && zip.GetEntry(relation.Value.TrimStart('/')) != null)
                {
                    return relation.Value.TrimStart('/');
                }
            }
            return "xl/workbook.xml";
        }

        /// <summary>
        /// Builds the relationships part path for a part: xl/workbook.xml becomes
        /// xl/_rels/workbook.xml.rels, and workbook.xml at the root becomes
        /// _rels/workbook.xml.rels.
        /// </summary>
        private static string RelationshipsPath(string part)
        {
            int slash = part.LastIndexOf('/');
            if (slash >= 0) return part.Substring(0, slash + 1) + "_rels/" + part.Substring(slash + 1) + ".rels";
            return "_rels/" + part + ".rels";
        }

        /// <summary>
        /// Returns an empty map when the part is missing. Each internal relationship is stored
        /// twice: under its Id, and under # plus the last segment of its Type, so a type ending in
        /// /styles is also found as #styles. External targets and entries lacking Id or Target are
        /// dropped, and when several relationships share a type, the last one wins for the # key.
        /// </summary>
        private static Dictionary<string, string> Relationships(ZipArchive zip, string path)
        {
            Dictionary<string, string> relations = new Dictionary<string, string>(StringComparer.Ordinal);
            XDocument document = Load(zip, path);
            if (document == null) return relations;
            foreach (XElement item in document.Root.Elements().Where(x => x.Name.LocalName == "Relationship"))
            {
                string id = (string)item.Attribute("Id");
                string target = (string)item.Attribute("Target");
                string type = (string)item.Attribute("Type") ?? string.Empty;
                if (id == null || target == null || (string)item.Attribute("TargetMode") == "External") continue;
                relations[id] = target;
                relations["#" + type.Substring(type.LastIndexOf('/') + 1)] = target;
            }
            return relations;
        }

        /// <summary>
        /// Resolves the target registered under the # key for type, or returns null so the caller
        /// can fall back to its own default path.
        /// </summary>
        private static string Target(string folder, Dictionary<string, string> relations, string type)
        {
            string target;
            return relations.TryGetValue("#" + type, out target) ? Combine(folder, target) : null;
        }

        /// <summary>
        /// Joins a relative target to the folder and collapses . and .. segments, while a leading
        /// slash means package-root-relative. For example, folder xl/ with ../docProps/app.xml
        /// gives docProps/app.xml, and /xl/styles.xml gives xl/styles.xml. A .. with nothing before
        /// it is simply dropped.
        /// </summary>
        private static string Combine(string folder, string target)
        {
            if (target.StartsWith("/", StringComparison.Ordinal)) return target.TrimStart('/');
            List<string> parts = (folder + target).Split('/').ToList();
            for (int index = 0; index < parts.Count; index++)
            {
                if (parts[index] == "..")
                {
                    parts.RemoveAt(index);
                    // The index steps back once for the removed .. and once more for the parent
                    // removed before it, so the loop resumes on the element that moved into place.
                    if (index > 0) { parts.RemoveAt(index - 1); index--; }
                    index--;
                }
                else if (parts[index] == ".")
                {
                    parts.RemoveAt(index);
                    index--;
                }
            }
            return string.Join("/", parts);
        }

        /// <summary>
        /// Returns null when no entry matches; an exact name is tried first, then a
        /// case-insensitive match over all entries.
        /// </summary>
        private static XDocument Load(ZipArchive zip, string path)
        {
            ZipArchiveEntry entry = zip.GetEntry(path) ?? zip.Entries.FirstOrDefault(x => string.Equals(x.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (entry == null) return null;
            using (Stream stream = entry.Open()) return XDocument.Load(stream);
        }

        /// <summary>
        /// Matches on local name only, so elements are found whatever namespace the document uses.
        /// </summary>
        private static XElement Element(XElement parent, string name)
        {
            return parent.Elements().FirstOrDefault(x => x.Name.LocalName == name);
        }

        private static IEnumerable<XElement> Elements(XElement parent, string name)
        {
            return parent.Elements().Where(x => x.Name.LocalName == name);
        }

        /// <summary>
        /// A flag counts as set only for 1 or true in any case; a missing attribute, 0 or false all
        /// give false.
        /// </summary>
        private static bool Flag(XElement element, string name)
        {
            string value = (string)element.Attribute(name);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same rule as the element overload, applied to an attribute of the reader's current
        /// element.
        /// </summary>
        private static bool Flag(XmlReader reader, string name)
        {
            string value = reader.GetAttribute(name);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses with the invariant culture, so a dot is always the decimal separator; null or
        /// unparseable text returns fallback.
        /// </summary>
        private static double Number(string text, double fallback)
        {
            double value;
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// Same invariant-culture rule for whole numbers; text with a fraction or out of int range
        /// returns fallback.
        /// </summary>
        private static int Integer(string text, int fallback)
        {
            int value;
            return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// Copies a few document properties by element local name from the core properties part, so
        /// creator fills Author and description fills Comments. Other elements are ignored, and a
        /// missing part changes nothing.
        /// </summary>
        private static void ReadCore(ZipArchive zip, XlsxProperties properties)
        {
            XDocument document = Load(zip, "docProps/core.xml");
            if (document == null) return;
            foreach (XElement item in document.Root.Elements())
            {
                switch (item.Name.LocalName)
                {
                    case "title": properties.Title = item.Value; break;
                    case "subject": properties.Subject = item.Value; break;
                    case "creator": properties.Author = item.Value; break;
                    case "keywords": properties.Keywords = item.Value; break;
                    case "description": properties.Comments = item.Value; break;
                }
            }
        }

        /// <summary>
        /// Replaces _xHHHH_ escapes (four hex digits between _x and a closing underscore) with the
        /// matching character, so A_x0042_C becomes ABC. Text without _x is returned as is, and
        /// underscores that do not start a full escape are copied unchanged.
        /// </summary>
        private static string Decode(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("_x", StringComparison.Ordinal) < 0) return text;
            StringBuilder builder = new StringBuilder(text.Length);
            for (int index = 0; index < text.Length; index++)
            {
                int value;
                if (text[index] == '_' && index + 6 < text.Length && text[index + 1] == 'x' && text[index + 6] == '_'
                    && int.TryParse(text.Substring(index + 2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    builder.Append((char)value);
                    // Skips the rest of the seven-character escape; the loop increment covers its
                    // last character.
                    index += 6;
                }
                else builder.Append(text[index]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A string's position in the list is the index that cells of type s store, so every si
        /// element adds exactly one entry, even an empty one.
        /// </summary>
        private static List<string> ReadSharedStrings(ZipArchive zip, string path)
        {
            List<string> strings = new List<string>();
            XDocument document = Load(zip, path);
            if (document == null) return strings;
            foreach (XElement item in document.Root.Elements().Where(x => x.Name.LocalName == "si"))
            {
                strings.Add(Decode(InlineText(item)));
            }
            return strings;
        }

        /// <summary>
        /// Concatenates plain t children and the t children of rich text runs, dropping run
        /// formatting; any other children are skipped.
        /// </summary>
        private static string InlineText(XElement item)
        {
            StringBuilder builder = new StringBuilder();
            foreach (XElement child in item.Elements())
            {
                if (child.Name.LocalName == "t") builder.Append(child.Value);
                else if (child.Name.LocalName == "r")
                {
                    foreach (XElement part in child.Elements().Where(x => x.Name.LocalName == "t")) builder.Append(part.Value);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Always initialises all three outputs, even when the styles part is missing.
        /// numberFormats starts as a copy of XlsxText.BuiltIn, and custom numFmt entries override
        /// or add ids. Each cellXfs xf appends exactly one entry to both formats and
        /// numberFormatIds, so index i in either list is style number i as used by cells, rows and
        /// columns.
        /// </summary>
        private static void ReadStyles(ZipArchive zip, string path, XlsxWorkbook workbook, out List<XlsxCellFormat> formats, out List<int> numberFormatIds, out Dictionary<int, string> numberFormats)
        {
            formats = new List<XlsxCellFormat>();
            numberFormatIds = new List<int>();
            numberFormats = new Dictionary<int, string>(XlsxText.BuiltIn);
            XDocument document = Load(zip, path);
            if (document == null) return;
            XElement style = document.Root;
            XElement customFormats = Element(style, "numFmts");
            if (customFormats != null)
            {
                foreach (XElement item in Elements(customFormats, "numFmt"))
                {
                    // A numFmt without numFmtId lands on id 0, and one without formatCode becomes
                    // General.
                    numberFormats[Integer((string)item.Attribute("numFmtId"), 0)] = Decode((string)item.Attribute("formatCode") ?? "General");
                }
            }
            List<XElement> fonts = new List<XElement>(), fills = new List<XElement>(), borders = new List<XElement>();
            XElement fontsContainer = Element(style, "fonts"), fillsContainer = Element(style, "fills"), bordersContainer = Element(style, "borders");
            if (fontsContainer != null) fonts.AddRange(Elements(fontsContainer, "font"));
            if (fillsContainer != null) fills.AddRange(Elements(fillsContainer, "fill"));
            if (bordersContainer != null) borders.AddRange(Elements(bordersContainer, "border"));
            // The first font is taken as the workbook default; later formats record a font name or
            // size only when it differs from this default.
            if (fonts.Count > 0)
            {
                XElement first = Element(fonts[0], "name");
                XElement size = Element(fonts[0], "sz");
                if (first != null && (string)first.Attribute("val") != null) workbook.DefaultFontName = (string)first.Attribute("val");
                // An sz element without a parseable val falls back to 11.
                if (size != null) workbook.DefaultFontSize = (float)Number((string)size.Attribute("val"), 11);
            }
            XElement cellXfs = Element(style, "cellXfs");
            if (cellXfs == null) return;
            foreach (XElement xf in Elements(cellXfs, "xf"))
            {
                // Ids that are missing, negative or past the end of their list give null through
                // Pick, and that part of the format keeps its default.
                int numberFormatId = Integer((string)xf.Attribute("numFmtId"), 0);
                XElement font = Pick(fonts, Integer((string)xf.Attribute("fontId"), 0));
                XElement fill = Pick(fills, Integer((string)xf.Attribute("fillId"), 0));
                XElement border = Pick(borders, Integer((string)xf.Attribute("borderId"), 0));
                XElement alignment = Element(xf, "alignment");
                string format;
                // format stays null for an id not in numberFormats, and General is not stored, so
                // both cases leave NumberFormat unchanged.
                numberFormats.TryGetValue(numberFormatId, out format);
                numberFormatIds.Add(numberFormatId);
                formats.Add(XlsxCellFormat.Default.Change(item => {
                    if (format != null && format != "General") item.NumberFormat = format;
                    if (font != null)
                    {
                        XElement name = Element(font, "name"), size = Element(font, "sz");
                        string fontName = name != null ? (string)name.Attribute("val") : null;
                        // A missing or unparseable size gives 0, which is never stored.
                        float fontSize = size != null ? (float)Number((string)size.Attribute("val"), 0) : 0;
                        if (fontName != null && fontName != workbook.DefaultFontName) item.FontName = fontName;
                        if (fontSize > 0 && fontSize != workbook.DefaultFontSize) item.FontSize = fontSize;
                        item.Bold = On(Element(font, "b"));
                        item.Italic = On(Element(font, "i"));
                        item.Strike = On(Element(font, "strike"));
                        XElement underline = Element(font, "u");
                        // Any u element counts as underline unless its val is none.
                        item.Underline = underline != null && (string)underline.Attribute("val") != "none";
                        item.FontColor = Color(Element(font, "color"));
                    }
                    if (fill != null)
                    {
                        XElement pattern = Element(fill, "patternFill");
                        string type = pattern != null ? (string)pattern.Attribute("patternType") : null;
                        if (type != null && type != "none")
                        {
                            // Pattern types not named here are read as solid fills, and the color
                            // comes from fgColor.
                            item.FillPattern = type == "solid" ? XlsxFillStyle.Solid : type == "gray125" ? XlsxFillStyle.Gray125 : type == "lightGray" ? XlsxFillStyle.LightGray : type == "mediumGray" ? XlsxFillStyle.MediumGray : type == "darkGray" ? XlsxFillStyle.DarkGray : XlsxFillStyle.Solid;
                            item.FillColor = Color(Element(pattern, "fgColor"));
                        }
                    }
                    if (border != null)
                    {
                        // start and end stand in for left and right when those sides are absent.
                        item.LeftBorder = Side(Element(border, "left") ?? Element(border, "start"));
                        item.RightBorder = Side(Element(border, "right") ?? Element(border, "end"));
                        item.TopBorder = Side(Element(border, "top"));
                        item.BottomBorder = Side(Element(border, "bottom"));
                        item.LeftBorderColor = SideColor(Element(border, "left") ?? Element(border, "start"));
                        item.RightBorderColor = SideColor(Element(border, "right") ?? Element(border, "end"));
                        item.TopBorderColor = SideColor(Element(border, "top"));
                        item.BottomBorderColor = SideColor(Element(border, "bottom"));
                    }
                    if (alignment != null)
                    {
                        // Names are matched case-insensitively; empty or unknown values fall back
                        // to General and Bottom.
                        item.Horizontal = Parse((string)alignment.Attribute("horizontal"), XlsxHorizontalAlignment.General);
                        item.Vertical = Parse((string)alignment.Attribute("vertical"), XlsxVerticalAlignment.Bottom);
                        item.WrapText = Flag(alignment, "wrapText");
                        item.ShrinkToFit = Flag(alignment, "shrinkToFit");
                        item.Indent = Integer((string)alignment.Attribute("indent"), 0);
                        item.TextRotation = Integer((string)alignment.Attribute("textRotation"), 0);
                    }
                }));
            }
        }

        private static XElement Pick(List<XElement> list, int index)
        {
            return index < 0 || index >= list.Count ? null : list[index];
        }

        /// <summary>
        /// An element present without val counts as on, so a b element with no val means bold while
        /// val 0 does not; a missing element is off.
        /// </summary>
        private static bool On(XElement element)
        {
            if (element == null) return false;
            string value = (string)element.Attribute("val");
            return value == null || value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// rgb takes precedence over indexed. Indexed 64, a missing element, and colors given by
        /// any other attribute all yield null.
        /// </summary>
        private static XlsxColorValue Color(XElement element)
        {
            if (element == null) return null;
            string rgb = (string)element.Attribute("rgb");
            if (rgb != null) return XlsxColorValue.FromRgb(rgb);
            string indexed = (string)element.Attribute("indexed");
            return indexed != null && indexed != "64" ? XlsxColorValue.FromIndex(Integer(indexed, 0)) : null;
        }

        /// <summary>
        /// A missing side or an unrecognised style name gives None.
        /// </summary>
        private static XlsxBorderStyle Side(XElement element)
        {
            return element == null ? XlsxBorderStyle.None : Parse((string)element.Attribute("style"), XlsxBorderStyle.None);
        }

        /// <summary>
        /// A side's color is read only when the side has a style attribute.
        /// </summary>
        private static XlsxColorValue SideColor(XElement element)
        {
            return element != null && (string)element.Attribute("style") != null ? Color(Element(element, "color")) : null;
        }

        /// <summary>
        /// Case-insensitive enum parse shared by alignment and border names; empty or unmatched
        /// text returns fallback.
        /// </summary>
        private static T Parse<T>(string text, T fallback) where T : struct
        {
            T value;
            return !string.IsNullOrEmpty(text) && Enum.TryParse(text, true, out value) ? value : fallback;
        }

        /// <summary>
        /// Streams the sheet part and reacts to elements by local name wherever they appear,
        /// without checking their nesting. row and column track the current position, so rows and
        /// cells without explicit references continue from the previous one. If the part is
        /// missing, the sheet stays empty.
        /// </summary>
        private static void ReadSheet(ZipArchive zip, string path, XlsxWorksheet sheet, List<string> strings, List<XlsxCellFormat> formats, List<int> numberFormatIds, Dictionary<int, string> numberFormats, bool date1904)
        {
            ZipArchiveEntry entry = zip.GetEntry(path);
            if (entry == null) return;
            using (Stream stream = entry.Open())
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = false, DtdProcessing = DtdProcessing.Prohibit }))
            {
                int row = 0, column = 0;
                // Cleared after ReadElementContentAsString, which already leaves the reader on the
                // following node; skipping the next Read keeps that node from being passed over.
                bool read = true;
                while (!read || reader.Read())
                {
                    if (reader.EOF) return;
                    read = true;
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    switch (reader.LocalName)
                    {
                        case "tabColor":
                            string tabText = reader.GetAttribute("rgb");
                            int tabValue;
                            // A six-digit rgb gets an FF alpha prefix, so FF0000 becomes FFFF0000
                            // and is parsed as a 32-bit ARGB value.
                            if (tabText != null && int.TryParse(tabText.Length == 6 ? "FF" + tabText : tabText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tabValue))
                            {
                                sheet.TabColor = System.Drawing.Color.FromArgb(tabValue);
                            }
                            break;
                        case "pageSetUpPr":
                            sheet.PrinterSettings.FitToPage = Flag(reader, "fitToPage");
                            break;
                        case "sheetView":
                            // showGridLines is assigned only when present, so the view keeps its
                            // own default otherwise; zoom defaults to 100.
                            if (reader.GetAttribute("showGridLines") != null) sheet.View.ShowGridLines = Flag(reader, "showGridLines");
                            sheet.View.ZoomScale = Integer(reader.GetAttribute("zoomScale"), 100);
                            sheet.View.TabSelected = Flag(reader, "tabSelected");
                            break;
                        case "pane":
                            string pane = reader.GetAttribute("state");
                            // Passes the first unfrozen row and column, so ySplit 2 and xSplit 1
                            // give FreezePanes(3, 2); other pane states are ignored.
                            if (pane == "frozen" || pane == "frozenSplit") sheet.View.FreezePanes((int)Number(reader.GetAttribute("ySplit"), 0) + 1, (int)Number(reader.GetAttribute("xSplit"), 0) + 1);
                            break;
                        case "col":
                            ReadColumn(reader, sheet, formats);
                            break;
                        case "row":
                            // A row without r follows the previous row, and column resets so that
                            // cells without r in this row start at column 1.
                            row = Integer(reader.GetAttribute("r"), row + 1);
                            column = 0;
                            // A row object is created only for rows with a custom height, a hidden
                            // state or a custom format, so plain rows add nothing to the sheet.
                            bool hasRow = Flag(reader, "customHeight") || Flag(reader, "hidden") || (reader.GetAttribute("s") != null && Flag(reader, "customFormat"));
                            if (!hasRow) break;
                            XlsxRow rowObject = sheet.Row(row);
                            // A custom height without a parseable ht becomes 15.
                            if (Flag(reader, "customHeight")) rowObject.Height = Number(reader.GetAttribute("ht"), 15);
                            rowObject.Hidden = Flag(reader, "hidden");
                            if (reader.GetAttribute("s") != null && Flag(reader, "customFormat")) rowObject.Format = Format(formats, Integer(reader.GetAttribute("s"), 0));
                            break;
                        case "c":
                            // ReadCell consumes the cell's children and stops on its end tag,
                            // which the next Read of this loop moves past.
                            ReadCell(reader, sheet, ref row, ref column, strings, formats, numberFormatIds, numberFormats, date1904);
                            break;
                        case "mergeCell":
                            string merge = reader.GetAttribute("ref");
                            int mr, mc, mr2, mc2;
                            // A merge or filter whose ref does not parse is ignored.
                            if (merge != null && XlsxAddress.TryParse(merge, out mr, out mc, out mr2, out mc2)) sheet.Merges.Add(new XlsxAddress(mr, mc, mr2, mc2));
                            break;
                        case "autoFilter":
                            string filter = reader.GetAttribute("ref");
                            int fr, fc, fr2, fc2;
                            if (filter != null && XlsxAddress.TryParse(filter, out fr, out fc, out fr2, out fc2)) sheet.AutoFilterAddress = new XlsxAddress(fr, fc, fr2, fc2);
                            break;
                        case "printOptions":
                            sheet.PrinterSettings.HorizontalCentered = Flag(reader, "horizontalCentered");
                            sheet.PrinterSettings.VerticalCentered = Flag(reader, "verticalCentered");
                            sheet.PrinterSettings.ShowGridLines = Flag(reader, "gridLines");
                            break;
                        case "pageMargins":
                            XlsxPrinterSettings settings = sheet.PrinterSettings;
                            // Each margin keeps its current value when its attribute is absent or
                            // not a number.
                            settings.LeftMargin = Margin(reader.GetAttribute("left"), settings.LeftMargin);
                            settings.RightMargin = Margin(reader.GetAttribute("right"), settings.RightMargin);
                            settings.TopMargin = Margin(reader.GetAttribute("top"), settings.TopMargin);
                            settings.BottomMargin = Margin(reader.GetAttribute("bottom"), settings.BottomMargin);
                            settings.HeaderMargin = Margin(reader.GetAttribute("header"), settings.HeaderMargin);
                            settings.FooterMargin = Margin(reader.GetAttribute("footer"), settings.FooterMargin);
                            break;
                        case "pageSetup":
                            XlsxPrinterSettings setup = sheet.PrinterSettings;
                            int paper = Integer(reader.GetAttribute("paperSize"), 0);
                            string orientation = reader.GetAttribute("orientation");
                            // A missing or non-positive paperSize leaves the current paper size;
                            // any other number is cast straight to XlsxPaperSize.
                            if (paper > 0) setup.PaperSize = (XlsxPaperSize)paper;
                            // Any orientation other than landscape or portrait, including none,
                            // resets to Default.
                            setup.Orientation = orientation == "landscape" ? XlsxOrientation.Landscape : orientation == "portrait" ? XlsxOrientation.Portrait : XlsxOrientation.Default;
                            // fitToWidth and fitToHeight default to 1, while scale is assigned
                            // only when present.
                            setup.FitToWidth = Integer(reader.GetAttribute("fitToWidth"), 1);
                            setup.FitToHeight = Integer(reader.GetAttribute("fitToHeight"), 1);
                            if (reader.GetAttribute("scale") != null) setup.Scale = Integer(reader.GetAttribute("scale"), 100);
                            setup.BlackAndWhite = Flag(reader, "blackAndWhite");
                            break;
                        case "oddHeader":
                            // Only the odd-page header and footer are read, and their text is
                            // unescaped before being passed to FromFileText.
                            sheet.HeaderFooter.OddHeader.FromFileText(Decode(reader.ReadElementContentAsString()));
                            read = false;
                            break;
                        case "oddFooter":
                            sheet.HeaderFooter.OddFooter.FromFileText(Decode(reader.ReadElementContentAsString()));
                            read = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parsed as decimal with the invariant culture; null or unparseable text keeps fallback.
        /// </summary>
        private static decimal Margin(string text, decimal fallback)
        {
            decimal value;
            return text != null && decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// Style 0 and any index outside the list both return null, so cells, rows and columns with
        /// the default style carry no format object.
        /// </summary>
        private static XlsxCellFormat Format(List<XlsxCellFormat> formats, int index)
        {
            return index <= 0 || index >= formats.Count ? null : formats[index];
        }

        /// <summary>
        /// Applies one col element to every column from min to max, with min at least 1 and max at
        /// most 16384. When a span is wider than 1000 columns, a style reaching 16384 becomes the
        /// sheet-wide format. If such a span has no custom width or hidden flag, no columns are
        /// created; otherwise only the first 1001 columns are touched. For example, min 1, max
        /// 16384 and style 3 set SheetFormat to formats[3] and return.
        /// </summary>
        private static void ReadColumn(XmlReader reader, XlsxWorksheet sheet, List<XlsxCellFormat> formats)
        {
            int first = Math.Max(1, Integer(reader.GetAttribute("min"), 1));
            // A missing max means the element covers the single column min.
            int last = Math.Min(XlsxAddress.MaxColumns, Integer(reader.GetAttribute("max"), first));
            bool hasWidth = Flag(reader, "customWidth");
            bool hidden = Flag(reader, "hidden");
            double width = Number(reader.GetAttribute("width"), XlsxWorksheet.DefaultColumnWidth);
            string styleText = reader.GetAttribute("style");
            XlsxCellFormat style = styleText == null ? null : Format(formats, Integer(styleText, 0));
            if (last - first > 1000)
            {
                if (style != null && last >= XlsxAddress.MaxColumns) sheet.SheetFormat = style;
                if (!hasWidth && !hidden) return;
                last = Math.Min(last, first + 1000);
            }
            for (int index = first; index <= last; index++)
            {
                XlsxColumn column = sheet.Column(index);
                // A width is applied when marked custom, or when present and different from
                // 9.140625 by more than a tiny tolerance; otherwise the column keeps its own
                // width.
                if (hasWidth || (reader.GetAttribute("width") != null && Math.Abs(width - XlsxWorksheet.DefaultColumnWidth) > 0.000000001)) column.Width = width;
                column.Hidden = hidden;
                if (style != null) column.Format = style;
            }
        }

        /// <summary>
        /// Resolves the cell position from r, or one column to the right of the previous cell, then
        /// reads the v, f and is children and stores a typed value. row and column are passed by
        /// reference so the sheet loop knows the position for the next cell. Cells that do not
        /// resolve to row and column 1 or more are returned from before their children are read.
        /// </summary>
        private static void ReadCell(XmlReader reader, XlsxWorksheet sheet, ref int row, ref int column, List<string> strings, List<XlsxCellFormat> formats, List<int> numberFormatIds, Dictionary<int, string> numberFormats, bool date1904)
        {
            string reference = reader.GetAttribute("r");
            string type = reader.GetAttribute("t") ?? "n";
            // A missing s means style 0.
            int styleIndex = Integer(reader.GetAttribute("s"), 0);
            if (reference != null)
            {
                int cellRow, cellColumn, endRow, endColumn;
                if (XlsxAddress.TryParse(reference, out cellRow, out cellColumn, out endRow, out endColumn)) { row = cellRow; column = cellColumn; }
            }
            else column++;
            if (row < 1 || column < 1) return;
            string value = null, formula = null, inline = null;
            // Reading stops at the end tag at this cell's depth. The v and f content reads and
            // XNode.ReadFrom each move past their element, so only other nodes need an explicit
            // Read, and other elements are stepped into rather than skipped.
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                reader.Read();
                while (!reader.EOF && (reader.NodeType != XmlNodeType.EndElement || reader.Depth != depth))
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName == "v") value = reader.ReadElementContentAsString();
                        else if (reader.LocalName == "f") formula = reader.ReadElementContentAsString();
                        else if (reader.LocalName == "is") inline = Decode(InlineText((XElement)XNode.ReadFrom(reader)));
                        else { reader.Read(); continue; }
                    }
                    else reader.Read();
                }
            }
            XlsxCell cell = sheet.GetOrCreate(row, column);
            // Assigned even when null, which is the case for style 0 or an unknown style.
            cell.Format = Format(formats, styleIndex);
            // An empty f element stores no formula.
            if (!string.IsNullOrEmpty(formula)) cell.Formula = Decode(formula);
            switch (type)
            {
                // A missing, negative or out-of-range shared index gives a null value.
                case "s": int sharedIndex = Integer(value, -1); cell.Value = sharedIndex >= 0 && sharedIndex < strings.Count ? strings[sharedIndex] : null; break;
                case "inlineStr": cell.Value = inline; break;
                // 1 or true in any case is true; anything else is false, including a missing v.
                case "b": cell.Value = value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase); break;
                case "str": case "e": cell.Value = value == null ? null : Decode(value); break;
                case "d":
                    DateTime date;
                    // Date text is parsed with RoundtripKind, and text that does not parse is kept
                    // as the raw string.
                    cell.Value = value != null && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date) ? (object)date : value;
                    break;
                // Covers type n and any unrecognised type. A number becomes
                // XlsxText.FromOADate(number, date1904) when its style's format code passes
                // XlsxText.IsDateFormat and the value lies strictly between -657435 and 2958466;
                // otherwise the double is stored. Non-numeric text is kept as a string, and a
                // missing v leaves Value untouched.
                default:
                    if (value != null)
                    {
                        double number;
                        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        {
                            // Style indexes outside numberFormatIds fall back to number format id
                            // 0.
                            int numberFormatId = styleIndex >= 0 && styleIndex < numberFormatIds.Count ? numberFormatIds[styleIndex] : 0;
                            string code;
                            if (numberFormats.TryGetValue(numberFormatId, out code) && XlsxText.IsDateFormat(code) && number > -657435 && number < 2958466)
                            {
                                cell.Value = XlsxText.FromOADate(number, date1904);
                            }
                            else cell.Value = number;
                        }
                        else cell.Value = value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles only the print area and print titles names; other names and empty values are
        /// ignored. For the print area, only the first comma-separated range is used. For titles, a
        /// whole-row part sets RepeatRows and a whole-column part sets RepeatColumns. Other or
        /// unparseable parts are skipped, and a later part of the same kind replaces an earlier
        /// one.
        /// </summary>
        private static void ApplyName(XlsxWorksheet sheet, string name, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            if (name == "_xlnm.Print_Area")
            {
                int r, c, r2, c2;
                if (XlsxAddress.TryParse(value.Split(',')[0], out r, out c, out r2, out c2)) sheet.PrinterSettings.PrintArea = new XlsxAddress(r, c, r2, c2);
            }
            else if (name == "_xlnm.Print_Titles")
            {
                foreach (string part in value.Split(','))
                {
                    int r, c, r2, c2;
                    if (!XlsxAddress.TryParse(part, out r, out c, out r2, out c2)) continue;
                    XlsxAddress address = new XlsxAddress(r, c, r2, c2);
                    if (address.IsWholeRows) sheet.PrinterSettings.RepeatRows = address;
                    else if (address.IsWholeColumns) sheet.PrinterSettings.RepeatColumns = address;
                }
            }
        }
    }
}
