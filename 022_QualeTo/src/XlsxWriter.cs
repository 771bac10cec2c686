/*
 * Serializes an in-memory workbook into a zip package of SpreadsheetML parts, written to the
 * caller's stream. Write first renders every worksheet to bytes. That pass fills the shared Styles
 * and SharedStrings tables as cells, rows and columns are visited, and gathers each sheet's
 * pictures into numbered drawing and media parts. Only then are the workbook-level parts written,
 * so styles.xml, sharedStrings.xml and the content types see complete tables. Each part comes from
 * a Write* method run through Part and is stored by Entry. Part names and relationship ids follow
 * one-based positions (sheetN, drawingN, imageN, rIdN), so every writer must agree on that
 * numbering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace QualeTo
{
    internal static class XlsxWriter
    {
        private const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string RelationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string PackageRelationships = "http://schemas.openxmlformats.org/package/2006/relationships";
        private const string ContentTypesNs = "http://schemas.openxmlformats.org/package/2006/content-types";
        private const string DrawingNs = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
        private const string DrawingMainNs = "http://schemas.openxmlformats.org/drawingml/2006/main";
        /// <summary>
        /// Prefix for relationship type URIs: appending "worksheet", "styles", "drawing" or "image"
        /// gives the full Type attribute used in the .rels parts.
        /// </summary>
        private const string RelationType = RelationshipsNs + "/";
        /// <summary>
        /// English Metric Units per screen pixel, from 914400 EMU per inch at 96 pixels per inch; a
        /// picture 100 pixels wide is written as 952500 EMU.
        /// </summary>
        private const long EmuPerPixel = 9525;

        /// <summary>
        /// Builds the whole package in two phases. The first loop serializes sheets and drawings
        /// into byte arrays and registers every style and string they use. The zip block then
        /// writes the parts that depend on those totals, followed by the stored sheet, drawing and
        /// media bytes.
        /// </summary>
        public static void Write(XlsxWorkbook workbook, Stream output)
        {
            // A workbook needs at least one sheet; without one there would be no sheet to mark as
            // selected and no worksheet relationships.
            if (workbook.Worksheets.Count == 0)
                throw new InvalidOperationException("Книгата е без листове");

            // Both tables are shared by all sheets, so a format or text used on several sheets
            // gets a single id in styles.xml or sharedStrings.xml.
            Styles styles = new Styles();
            SharedStrings strings = new SharedStrings();
            List<byte[]> sheets = new List<byte[]>();
            // Each entry pairs the one-based number of the drawing's first media file with the
            // drawing XML, so the drawing's .rels can later point at the right image files.
            List<KeyValuePair<int, byte[]>> drawingParts = new List<KeyValuePair<int, byte[]>>();
            List<KeyValuePair<string, byte[]>> media = new List<KeyValuePair<string, byte[]>>();
            int sheetIndex = 0;
            foreach (XlsxWorksheet sheet in workbook.Worksheets)
            {
                sheetIndex++;
                List<XlsxPicture> pictures = sheet.Drawings.ToList();
                // Drawing numbers go consecutively to sheets that have pictures and are 0
                // otherwise. With pictures on sheets 1 and 3 only, sheet 1 gets drawing 1, sheet 2
                // gets 0 and sheet 3 gets drawing 2.
                int drawingNumber = pictures.Count > 0 ? drawingParts.Count + 1 : 0;
                // Part runs WriteSheet at once, so the styles and strings seen in this sheet are
                // registered before the next sheet is processed. The first sheet is flagged so its
                // tab is written as selected.
                sheets.Add(Part(xml => WriteSheet(xml, sheet, styles, strings, drawingNumber, sheetIndex == 1)));
                if (drawingNumber <= 0)
                    continue;
                // Media files are numbered across the whole workbook. If sheet 1 holds two
                // pictures (image1, image2), a later sheet's first picture becomes image3 and its
                // firstMedia is 3.
                int firstMedia = media.Count + 1;
                foreach (XlsxPicture picture in pictures)
                    media.Add(new KeyValuePair<string, byte[]>("image" + (media.Count + 1).ToString(CultureInfo.InvariantCulture) + "." + picture.Extension, picture.Image));
                drawingParts.Add(new KeyValuePair<int, byte[]>(firstMedia, Part(xml => WriteDrawing(xml, pictures))));
            }

            // The stream is left open after the archive is disposed, so the caller keeps ownership
            // of output and can still read or close it.
            using (ZipArchive zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                // Written after all sheets are serialized because it depends on the final
                // shared-string count and on the media extensions collected above.
                Entry(zip, "[Content_Types].xml", Part(xml => WriteContentTypes(xml, workbook, strings, drawingParts.Count, media)));
                Entry(zip, "_rels/.rels", Part(WriteRootRelationships));
                Entry(zip, "docProps/core.xml", Part(xml => WriteCore(xml, workbook.Properties)));
                Entry(zip, "docProps/app.xml", Part(xml => WriteApp(xml, workbook)));
                Entry(zip, "xl/workbook.xml", Part(xml => WriteWorkbook(xml, workbook)));
                Entry(zip, "xl/_rels/workbook.xml.rels", Part(xml => WriteWorkbookRelationships(xml, workbook, strings)));
                // By now every sheet has registered its formats, so the style lists and id maps
                // are complete and each s index used in the sheets has a matching xf entry.
                Entry(zip, "xl/styles.xml", Part(xml => WriteStyles(xml, styles, workbook)));
                // The shared-strings part exists only when some cell holds text. WriteContentTypes
                // and WriteWorkbookRelationships test the same condition so the package stays
                // consistent.
                if (strings.Items.Count > 0)
                    Entry(zip, "xl/sharedStrings.xml", Part(xml => WriteSharedStrings(xml, strings)));
                for (int i = 0; i < sheets.Count; i++)
                    Entry(zip, "xl/worksheets/sheet" + (i + 1).ToString(CultureInfo.InvariantCulture) + ".xml", sheets[i]);
                // Repeats the numbering of the first loop: drawing counts only sheets with
                // pictures, in the same order, so drawing N here is drawingParts[N - 1].
                int drawing = 0;
                sheetIndex = 0;
                foreach (XlsxWorksheet sheet in workbook.Worksheets)
                {
                    sheetIndex++;
                    if (sheet.Drawings.Count == 0)
                        continue;
                    drawing++;
                    string sheetFile = "xl/worksheets/sheet" + sheetIndex.ToString(CultureInfo.InvariantCulture) + ".xml";
                    // Every sheet with pictures has exactly one relationship, rId1, to its
                    // drawing. WriteSheet emits the drawing element with the same fixed id.
                    Entry(zip, "xl/worksheets/_rels/sheet" + sheetIndex.ToString(CultureInfo.InvariantCulture) + ".xml.rels",
                        Part(xml => WriteRelationships(xml, new[] { new[] { "rId1", RelationType + "drawing", "../drawings/drawing" + drawing.ToString(CultureInfo.InvariantCulture) + ".xml" } })));
                    KeyValuePair<int, byte[]> part = drawingParts[drawing - 1];
                    int count = sheet.Drawings.Count;
                    Entry(zip, "xl/drawings/drawing" + drawing.ToString(CultureInfo.InvariantCulture) + ".xml", part.Value);
                    List<string[]> relations = new List<string[]>();
                    // Image relationships rId1..rIdN follow the order of the pictures, matching
                    // the r:embed ids WriteDrawing gives each blip. With firstMedia 3 and two
                    // pictures, rId1 targets media[2] (image3) and rId2 targets media[3] (image4).
                    for (int i = 0; i < count; i++)
                        relations.Add(new[] { "rId" + (i + 1).ToString(CultureInfo.InvariantCulture), RelationType + "image", "../media/" + media[part.Key - 1 + i].Key });
                    Entry(zip, "xl/drawings/_rels/drawing" + drawing.ToString(CultureInfo.InvariantCulture) + ".xml.rels", Part(xml => WriteRelationships(xml, relations)));
                }
                // Image bytes are stored unchanged under the names chosen in the first loop, which
                // the drawing relationships already reference.
                foreach (KeyValuePair<string, byte[]> m in media)
                    Entry(zip, "xl/media/" + m.Key, m.Value);
            }
        }

        /// <summary>
        /// Renders one XML part into a byte array by handing a configured XmlWriter to the callback
        /// and then closing the document.
        /// </summary>
        private static byte[] Part(Action<XmlWriter> write)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                // UTF-8 without a byte-order mark, no indentation and no newline rewriting.
                // Character checking is off, so the writer does not throw on control characters;
                // text passed through Clean has already escaped them as _xHHHH_ sequences.
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Encoding = new UTF8Encoding(false),
                    Indent = false,
                    CheckCharacters = false,
                    NewLineHandling = NewLineHandling.None
                };
                using (XmlWriter xml = XmlWriter.Create(buffer, settings))
                {
                    // Writes the XML declaration with standalone="yes"; WriteEndDocument then
                    // closes any elements the callback left open.
                    xml.WriteStartDocument(true);
                    write(xml);
                    xml.WriteEndDocument();
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Adds one named entry to the archive and copies the finished bytes into it; the entry
        /// stream is disposed so the entry is finished before the next one is created.
        /// </summary>
        private static void Entry(ZipArchive zip, string name, byte[] content)
        {
            using (Stream output = zip.CreateEntry(name, CompressionLevel.Optimal).Open())
                output.Write(content, 0, content.Length);
        }

        /// <summary>
        /// Declares the content type of every part: defaults by extension for relationships, plain
        /// XML and each image type, plus overrides for workbook, sheets, styles, shared strings,
        /// drawings and document properties.
        /// </summary>
        private static void WriteContentTypes(XmlWriter xml, XlsxWorkbook workbook, SharedStrings strings, int drawings, List<KeyValuePair<string, byte[]>> media)
        {
            xml.WriteStartElement("Types", ContentTypesNs);
            Default(xml, "rels", "application/vnd.openxmlformats-package.relationships+xml");
            Default(xml, "xml", "application/xml");
            // One Default per distinct image extension, taken from the media file names; a picture
            // with extension png yields the type image/png.
            foreach (string extension in media.Select(x => Path.GetExtension(x.Key).TrimStart('.')).Distinct())
                Default(xml, extension, "image/" + extension);
            Override(xml, "/xl/workbook.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
            for (int i = 1; i <= workbook.Worksheets.Count; i++)
                Override(xml, "/xl/worksheets/sheet" + i.ToString(CultureInfo.InvariantCulture) + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
            Override(xml, "/xl/styles.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml");
            if (strings.Items.Count > 0)
                Override(xml, "/xl/sharedStrings.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml");
            for (int i = 1; i <= drawings; i++)
                Override(xml, "/xl/drawings/drawing" + i.ToString(CultureInfo.InvariantCulture) + ".xml", "application/vnd.openxmlformats-officedocument.drawing+xml");
            Override(xml, "/docProps/core.xml", "application/vnd.openxmlformats-package.core-properties+xml");
            Override(xml, "/docProps/app.xml", "application/vnd.openxmlformats-officedocument.extended-properties+xml");
            xml.WriteEndElement();
        }

        private static void Default(XmlWriter xml, string extension, string type)
        {
            xml.WriteStartElement("Default", ContentTypesNs);
            xml.WriteAttributeString("Extension", extension);
            xml.WriteAttributeString("ContentType", type);
            xml.WriteEndElement();
        }

        private static void Override(XmlWriter xml, string part, string type)
        {
            xml.WriteStartElement("Override", ContentTypesNs);
            xml.WriteAttributeString("PartName", part);
            xml.WriteAttributeString("ContentType", type);
            xml.WriteEndElement();
        }

        private static void WriteRootRelationships(XmlWriter xml)
        {
            // Package-level relationships pointing at the workbook and at the core and extended
            // document properties.
            WriteRelationships(xml, new[]
            {
                new[] { "rId1", RelationType + "officeDocument", "xl/workbook.xml" },
                new[] { "rId2", "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties", "docProps/core.xml" },
                new[] { "rId3", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties", "docProps/app.xml" }
            });
        }

        /// <summary>
        /// Each relation is a three-item array of Id, Type and Target, written in the given order.
        /// </summary>
        private static void WriteRelationships(XmlWriter xml, IEnumerable<string[]> relations)
        {
            xml.WriteStartElement("Relationships", PackageRelationships);
            foreach (string[] relation in relations)
            {
                xml.WriteStartElement("Relationship", PackageRelationships);
                xml.WriteAttributeString("Id", relation[0]);
                xml.WriteAttributeString("Type", relation[1]);
                xml.WriteAttributeString("Target", relation[2]);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Core document properties: optional title, subject, author, keywords and description,
        /// then created and modified stamps.
        /// </summary>
        private static void WriteCore(XmlWriter xml, XlsxProperties properties)
        {
            xml.WriteStartElement("cp", "coreProperties", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties");
            xml.WriteAttributeString("xmlns", "dc", null, "http://purl.org/dc/elements/1.1/");
            xml.WriteAttributeString("xmlns", "dcterms", null, "http://purl.org/dc/terms/");
            xml.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            Optional(xml, "dc", "title", "http://purl.org/dc/elements/1.1/", properties.Title);
            Optional(xml, "dc", "subject", "http://purl.org/dc/elements/1.1/", properties.Subject);
            Optional(xml, "dc", "creator", "http://purl.org/dc/elements/1.1/", properties.Author);
            Optional(xml, "cp", "keywords", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties", properties.Keywords);
            Optional(xml, "dc", "description", "http://purl.org/dc/elements/1.1/", properties.Comments);
            // Both created and modified get the current UTC time at write, in W3CDTF form such as
            // yyyy-MM-ddTHH:mm:ssZ, so a file always looks newly created.
            string stamp = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            foreach (string name in new[] { "created", "modified" })
            {
                xml.WriteStartElement("dcterms", name, "http://purl.org/dc/terms/");
                xml.WriteAttributeString("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance", "dcterms:W3CDTF");
                xml.WriteString(stamp);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Skips the element entirely when the value is null or empty, so empty properties leave no
        /// empty tags.
        /// </summary>
        private static void Optional(XmlWriter xml, string prefix, string name, string ns, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            xml.WriteStartElement(prefix, name, ns);
            xml.WriteString(Clean(value));
            xml.WriteEndElement();
        }

        /// <summary>
        /// Extended properties with a fixed application name and the company only when one is set.
        /// </summary>
        private static void WriteApp(XmlWriter xml, XlsxWorkbook workbook)
        {
            xml.WriteStartElement("Properties", "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties");
            xml.WriteElementString("Application", "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties", "Project Estimator");
            if (!string.IsNullOrEmpty(workbook.Properties.Company))
                xml.WriteElementString("Company", "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties", Clean(workbook.Properties.Company));
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes the workbook part: an empty workbookPr, a single workbook view, the sheet list,
        /// the per-sheet defined names for filters, print areas and print titles, and calculation
        /// settings.
        /// </summary>
        private static void WriteWorkbook(XmlWriter xml, XlsxWorkbook workbook)
        {
            xml.WriteStartElement("workbook", Main);
            xml.WriteAttributeString("xmlns", "r", null, RelationshipsNs);
            xml.WriteStartElement("workbookPr", Main);
            xml.WriteEndElement();
            // A single workbookView is written; every sheetView refers to it through
            // workbookViewId 0.
            xml.WriteStartElement("bookViews", Main);
            xml.WriteStartElement("workbookView", Main);
            xml.WriteEndElement();
            xml.WriteEndElement();
            xml.WriteStartElement("sheets", Main);
            int id = 0;
            foreach (XlsxWorksheet sheet in workbook.Worksheets)
            {
                id++;
                xml.WriteStartElement("sheet", Main);
                xml.WriteAttributeString("name", Clean(sheet.Name));
                xml.WriteAttributeString("sheetId", id.ToString(CultureInfo.InvariantCulture));
                if (sheet.Hidden)
                    xml.WriteAttributeString("state", "hidden");
                // The r:id rIdN matches the Nth worksheet relationship created in
                // WriteWorkbookRelationships, so sheet order here and there must stay the same.
                xml.WriteAttributeString("r", "id", RelationshipsNs, "rId" + id.ToString(CultureInfo.InvariantCulture));
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            // Each defined name is an array of name, localSheetId, formula and hidden flag; a null
            // hidden flag omits the attribute.
            List<string[]> definedNames = new List<string[]>();
            int localId = 0;
            foreach (XlsxWorksheet sheet in workbook.Worksheets)
            {
                // localSheetId is the zero-based position of the sheet, unlike the one-based
                // sheetId written above.
                string local = localId.ToString(CultureInfo.InvariantCulture);
                // Sheet names are quoted and embedded apostrophes doubled: a sheet named Q1's
                // gives the prefix 'Q1''s'!.
                string prefix = "'" + sheet.Name.Replace("'", "''") + "'!";
                XlsxPrinterSettings printer = sheet.PrinterSettings;
                // The filter range is kept as a hidden _xlnm._FilterDatabase name, alongside the
                // autoFilter element that WriteSheet writes.
                if (sheet.AutoFilterAddress != null)
                    definedNames.Add(new[] { "_xlnm._FilterDatabase", local, prefix + Absolute(sheet.AutoFilterAddress), "1" });
                if (printer.PrintArea != null)
                    definedNames.Add(new[] { "_xlnm.Print_Area", local, prefix + Absolute(printer.PrintArea), null });
                List<string> titles = new List<string>();
                // Repeated columns and rows become whole-column and whole-row references such as
                // $A:$B and $1:$2. When both are set they are joined with a comma, columns first.
                if (printer.RepeatColumns != null)
                    titles.Add(prefix + "$" + XlsxAddress.ColumnName(printer.RepeatColumns.Start.Column) + ":$" + XlsxAddress.ColumnName(printer.RepeatColumns.End.Column));
                if (printer.RepeatRows != null)
                    titles.Add(prefix + "$" + printer.RepeatRows.Start.Row.ToString(CultureInfo.InvariantCulture) + ":$" + printer.RepeatRows.End.Row.ToString(CultureInfo.InvariantCulture));
                if (titles.Count > 0)
                    definedNames.Add(new[] { "_xlnm.Print_Titles", local, string.Join(",", titles), null });
                localId++;
            }
            if (definedNames.Count > 0)
            {
                xml.WriteStartElement("definedNames", Main);
                foreach (string[] item in definedNames)
                {
                    xml.WriteStartElement("definedName", Main);
                    xml.WriteAttributeString("name", item[0]);
                    xml.WriteAttributeString("localSheetId", item[1]);
                    if (item[3] != null)
                        xml.WriteAttributeString("hidden", item[3]);
                    xml.WriteString(Clean(item[2]));
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            xml.WriteStartElement("calcPr", Main);
            xml.WriteAttributeString("calcId", "191029");
            // Automatic calculation is the default, so calcMode is written only for the manual and
            // no-table modes.
            if (workbook.CalcMode == XlsxCalcMode.Manual)
                xml.WriteAttributeString("calcMode", "manual");
            else if (workbook.CalcMode == XlsxCalcMode.AutomaticNoTable)
                xml.WriteAttributeString("calcMode", "autoNoTable");
            if (workbook.FullCalcOnLoad)
                xml.WriteAttributeString("fullCalcOnLoad", "1");
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        /// <summary>
        /// Formats a range as fully absolute. If ColumnName yields A and D for rows 1 and 10, the
        /// result is $A$1:$D$10.
        /// </summary>
        private static string Absolute(XlsxAddress address)
        {
            return "$" + XlsxAddress.ColumnName(address.Start.Column) + "$" + address.Start.Row.ToString(CultureInfo.InvariantCulture) + ":$" + XlsxAddress.ColumnName(address.End.Column) + "$" + address.End.Row.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Worksheets take rId1..rIdN in sheet order, styles takes rIdN+1 and shared strings, when
        /// present, rIdN+2.
        /// </summary>
        private static void WriteWorkbookRelationships(XmlWriter xml, XlsxWorkbook workbook, SharedStrings strings)
        {
            List<string[]> relations = new List<string[]>();
            for (int i = 1; i <= workbook.Worksheets.Count; i++)
                relations.Add(new[] { "rId" + i.ToString(CultureInfo.InvariantCulture), RelationType + "worksheet", "worksheets/sheet" + i.ToString(CultureInfo.InvariantCulture) + ".xml" });
            int id = workbook.Worksheets.Count + 1;
            relations.Add(new[] { "rId" + id.ToString(CultureInfo.InvariantCulture), RelationType + "styles", "styles.xml" });
            if (strings.Items.Count > 0)
                relations.Add(new[] { "rId" + (id + 1).ToString(CultureInfo.InvariantCulture), RelationType + "sharedStrings", "sharedStrings.xml" });
            WriteRelationships(xml, relations);
        }

        /// <summary>
        /// count is the total number of string cells written and uniqueCount the number of distinct
        /// texts. Items are written in the order of the ids given out by SharedStrings.Index, so a
        /// cell's v value is the position of its si.
        /// </summary>
        private static void WriteSharedStrings(XmlWriter xml, SharedStrings strings)
        {
            xml.WriteStartElement("sst", Main);
            xml.WriteAttributeString("count", strings.References.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("uniqueCount", strings.Items.Count.ToString(CultureInfo.InvariantCulture));
            foreach (string text in strings.Items)
            {
                xml.WriteStartElement("si", Main);
                Text(xml, text);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes a t element. xml:space="preserve" is added when the text starts or ends with
        /// whitespace or holds a newline, so those characters survive reading; an empty string gets
        /// no attribute.
        /// </summary>
        private static void Text(XmlWriter xml, string text)
        {
            xml.WriteStartElement("t", Main);
            if (text.Length > 0 && (char.IsWhiteSpace(text[0]) || char.IsWhiteSpace(text[text.Length - 1]) || text.IndexOf('\n') >= 0))
                xml.WriteAttributeString("xml", "space", "http://www.w3.org/XML/1998/namespace", "preserve");
            xml.WriteString(Clean(text));
            xml.WriteEndElement();
        }

        /// <summary>
        /// Escapes characters that XML 1.0 cannot hold as _xHHHH_ sequences. Text that already
        /// looks like such a sequence is protected by escaping its leading underscore. Input
        /// needing no change is returned as the same string, and null becomes an empty string.
        /// </summary>
        private static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            StringBuilder builder = null;
            for (int i = 0; i < text.Length; i++)
            {
                char character = text[i];
                // Control characters other than tab, newline and carriage return, plus U+FFFE and
                // U+FFFF, are not allowed in XML; U+0001, for example, becomes _x0001_.
                bool reserved = (character < 32 && character != '\t' && character != '\n' && character != '\r') || character == 0xFFFE || character == 0xFFFF;
                // An underscore followed by x and another underscore six positions on is read as
                // an escape. It is written as _x005F_ plus the rest, so a_x0041_b becomes
                // a_x005F_x0041_b and a reader gets the literal text back.
                bool marker = character == '_' && i + 6 < text.Length && text[i + 1] == 'x' && text[i + 6] == '_';
                if (!reserved && !marker)
                {
                    if (builder != null)
                        builder.Append(character);
                    continue;
                }
                if (builder == null)
                    builder = new StringBuilder(text, 0, i, text.Length + 16);
                if (marker)
                    builder.Append("_x005F_");
                else
                    builder.Append("_x").Append(((int)character).ToString("X4", CultureInfo.InvariantCulture)).Append('_');
            }
            return builder == null ? text : builder.ToString();
        }

        /// <summary>
        /// Writes styles.xml from the Styles tables filled while the sheets were written. The
        /// position of each entry in the lists is its id, and the cellXfs order must equal the ids
        /// Styles.Index handed out.
        /// </summary>
        private static void WriteStyles(XmlWriter xml, Styles styles, XlsxWorkbook workbook)
        {
            xml.WriteStartElement("styleSheet", Main);
            if (styles.NumberFormats.Count > 0)
            {
                xml.WriteStartElement("numFmts", Main);
                xml.WriteAttributeString("count", styles.NumberFormats.Count.ToString(CultureInfo.InvariantCulture));
                for (int i = 0; i < styles.NumberFormats.Count; i++)
                {
                    xml.WriteStartElement("numFmt", Main);
                    // Custom formats are numbered from 164 in registration order, the same ids
                    // Styles stored in NumberFormatIds.
                    xml.WriteAttributeString("numFmtId", (164 + i).ToString(CultureInfo.InvariantCulture));
                    xml.WriteAttributeString("formatCode", Clean(styles.NumberFormats[i]));
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            xml.WriteStartElement("fonts", Main);
            xml.WriteAttributeString("count", styles.Fonts.Count.ToString(CultureInfo.InvariantCulture));
            foreach (XlsxCellFormat font in styles.Fonts)
                WriteFont(xml, font, workbook);
            xml.WriteEndElement();
            xml.WriteStartElement("fills", Main);
            // Two fixed fills come first, none and gray125, so the count is the registered fills
            // plus two and FillId adds the same offset.
            xml.WriteAttributeString("count", (styles.Fills.Count + 2).ToString(CultureInfo.InvariantCulture));
            WriteFill(xml, "none", null);
            WriteFill(xml, "gray125", null);
            foreach (XlsxCellFormat fill in styles.Fills)
                WriteFill(xml, PatternName(fill.FillPattern), fill.FillColor);
            xml.WriteEndElement();
            xml.WriteStartElement("borders", Main);
            xml.WriteAttributeString("count", styles.Borders.Count.ToString(CultureInfo.InvariantCulture));
            foreach (XlsxCellFormat border in styles.Borders)
                WriteBorder(xml, border);
            xml.WriteEndElement();
            // A single master style that every cell format refers to through xfId 0.
            xml.WriteStartElement("cellStyleXfs", Main);
            xml.WriteAttributeString("count", "1");
            xml.WriteStartElement("xf", Main);
            xml.WriteAttributeString("numFmtId", "0");
            xml.WriteAttributeString("fontId", "0");
            xml.WriteAttributeString("fillId", "0");
            xml.WriteAttributeString("borderId", "0");
            xml.WriteEndElement();
            xml.WriteEndElement();
            xml.WriteStartElement("cellXfs", Main);
            xml.WriteAttributeString("count", styles.Formats.Count.ToString(CultureInfo.InvariantCulture));
            foreach (XlsxCellFormat format in styles.Formats)
            {
                // These lookups expect every format in the list to have been registered through
                // Styles.Index, which adds its font, border, fill and custom number format keys.
                int numberFormat = styles.NumberFormatId(format.NumberFormat);
                int font = styles.FontIds[format.FontKey];
                int fill = styles.FillId(format);
                int border = styles.BorderIds[format.BorderKey];
                xml.WriteStartElement("xf", Main);
                xml.WriteAttributeString("numFmtId", numberFormat.ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("fontId", font.ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("fillId", fill.ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("borderId", border.ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("xfId", "0");
                // The apply flags are set only for parts that differ from id 0, the default
                // format's entries.
                if (numberFormat != 0)
                    xml.WriteAttributeString("applyNumberFormat", "1");
                if (font != 0)
                    xml.WriteAttributeString("applyFont", "1");
                if (fill != 0)
                    xml.WriteAttributeString("applyFill", "1");
                if (border != 0)
                    xml.WriteAttributeString("applyBorder", "1");
                // Alignment is written only when the format has one; General horizontal and Bottom
                // vertical are left out as the defaults.
                if (format.HasAlignment)
                {
                    xml.WriteAttributeString("applyAlignment", "1");
                    xml.WriteStartElement("alignment", Main);
                    if (format.Horizontal != XlsxHorizontalAlignment.General)
                        xml.WriteAttributeString("horizontal", HorizontalName(format.Horizontal));
                    if (format.Vertical != XlsxVerticalAlignment.Bottom)
                        xml.WriteAttributeString("vertical", VerticalName(format.Vertical));
                    if (format.TextRotation != 0)
                        xml.WriteAttributeString("textRotation", format.TextRotation.ToString(CultureInfo.InvariantCulture));
                    if (format.WrapText)
                        xml.WriteAttributeString("wrapText", "1");
                    if (format.Indent != 0)
                        xml.WriteAttributeString("indent", format.Indent.ToString(CultureInfo.InvariantCulture));
                    if (format.ShrinkToFit)
                        xml.WriteAttributeString("shrinkToFit", "1");
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            xml.WriteStartElement("cellStyles", Main);
            xml.WriteAttributeString("count", "1");
            xml.WriteStartElement("cellStyle", Main);
            xml.WriteAttributeString("name", "Normal");
            xml.WriteAttributeString("xfId", "0");
            xml.WriteAttributeString("builtinId", "0");
            xml.WriteEndElement();
            xml.WriteEndElement();
            xml.WriteStartElement("dxfs", Main);
            xml.WriteAttributeString("count", "0");
            xml.WriteEndElement();
            xml.WriteStartElement("tableStyles", Main);
            xml.WriteAttributeString("count", "0");
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes one font from a cell format. Size and name fall back to the workbook defaults
        /// when the format leaves them unset (size 0 or less, name null).
        /// </summary>
        private static void WriteFont(XmlWriter xml, XlsxCellFormat font, XlsxWorkbook workbook)
        {
            xml.WriteStartElement("font", Main);
            if (font.Bold) Empty(xml, "b");
            if (font.Italic) Empty(xml, "i");
            if (font.Strike) Empty(xml, "strike");
            if (font.Underline) Empty(xml, "u");
            xml.WriteStartElement("sz", Main);
            // The "R" format keeps a size such as 10.5 exact in invariant culture.
            xml.WriteAttributeString("val", (font.FontSize > 0 ? font.FontSize : workbook.DefaultFontSize).ToString("R", CultureInfo.InvariantCulture));
            xml.WriteEndElement();
            if (font.FontColor != null)
                WriteColor(xml, "color", font.FontColor);
            xml.WriteStartElement("name", Main);
            xml.WriteAttributeString("val", Clean(font.FontName ?? workbook.DefaultFontName));
            xml.WriteEndElement();
            xml.WriteStartElement("family", Main);
            xml.WriteAttributeString("val", "2");
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        private static void Empty(XmlWriter xml, string name)
        {
            xml.WriteStartElement(name, Main);
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes a color element with rgb when set. Otherwise it uses the indexed value, which
        /// must then be present, because reading Value on an empty nullable throws.
        /// </summary>
        private static void WriteColor(XmlWriter xml, string element, XlsxColorValue color)
        {
            xml.WriteStartElement(element, Main);
            if (color.Rgb != null)
                xml.WriteAttributeString("rgb", color.Rgb);
            else
                xml.WriteAttributeString("indexed", color.Indexed.Value.ToString(CultureInfo.InvariantCulture));
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes a patternFill. Only when a color is given does it get an fgColor, and the bgColor
        /// is then fixed to indexed 64; the two built-in fills pass null and get neither.
        /// </summary>
        private static void WriteFill(XmlWriter xml, string pattern, XlsxColorValue color)
        {
            xml.WriteStartElement("fill", Main);
            xml.WriteStartElement("patternFill", Main);
            xml.WriteAttributeString("patternType", pattern);
            if (color != null)
            {
                WriteColor(xml, "fgColor", color);
                xml.WriteStartElement("bgColor", Main);
                xml.WriteAttributeString("indexed", "64");
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        /// <summary>
        /// Sides are written in the order left, right, top and bottom, followed by an empty
        /// diagonal element.
        /// </summary>
        private static void WriteBorder(XmlWriter xml, XlsxCellFormat border)
        {
            xml.WriteStartElement("border", Main);
            WriteBorderSide(xml, "left", border.LeftBorder, border.LeftBorderColor);
            WriteBorderSide(xml, "right", border.RightBorder, border.RightBorderColor);
            WriteBorderSide(xml, "top", border.TopBorder, border.TopBorderColor);
            WriteBorderSide(xml, "bottom", border.BottomBorder, border.BottomBorderColor);
            Empty(xml, "diagonal");
            xml.WriteEndElement();
        }

        /// <summary>
        /// A side without a style stays an empty element. A styled side gets its color, or auto="1"
        /// when no color is given.
        /// </summary>
        private static void WriteBorderSide(XmlWriter xml, string side, XlsxBorderStyle style, XlsxColorValue color)
        {
            xml.WriteStartElement(side, Main);
            if (style != XlsxBorderStyle.None)
            {
                xml.WriteAttributeString("style", BorderName(style));
                if (color != null)
                    WriteColor(xml, "color", color);
                else
                {
                    xml.WriteStartElement("color", Main);
                    xml.WriteAttributeString("auto", "1");
                    xml.WriteEndElement();
                }
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Maps the fill enum to a patternType. Any value other than the three grays and Gray125,
        /// including solid, is written as solid; this is only called for fills whose pattern is not
        /// None.
        /// </summary>
        private static string PatternName(XlsxFillStyle style)
        {
            switch (style)
            {
                case XlsxFillStyle.Gray125: return "gray125";
                case XlsxFillStyle.LightGray: return "lightGray";
                case XlsxFillStyle.MediumGray: return "mediumGray";
                case XlsxFillStyle.DarkGray: return "darkGray";
                default: return "solid";
            }
        }

        /// <summary>
        /// Uses the enum member name with a lowercased first letter, so a member named Thin is
        /// written as thin. The file name of each style therefore depends on the member spelling.
        /// </summary>
        internal static string BorderName(XlsxBorderStyle style)
        {
            string value = style.ToString();
            return char.ToLowerInvariant(value[0]) + value.Substring(1);
        }

        internal static string HorizontalName(XlsxHorizontalAlignment alignment)
        {
            string value = alignment.ToString();
            return char.ToLowerInvariant(value[0]) + value.Substring(1);
        }

        internal static string VerticalName(XlsxVerticalAlignment alignment)
        {
            string value = alignment.ToString();
            return char.ToLowerInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// Writes one worksheet part. The elements follow the order SpreadsheetML requires:
        /// sheetPr, dimension, sheetViews, sheetFormatPr, cols, sheetData, autoFilter, mergeCells,
        /// printOptions, pageMargins, pageSetup, headerFooter and drawing. Columns, rows and cells
        /// register their formats and texts in the shared tables as they are written.
        /// </summary>
        private static void WriteSheet(XmlWriter xml, XlsxWorksheet sheet, Styles styles, SharedStrings strings, int drawing, bool first)
        {
            xml.WriteStartElement("worksheet", Main);
            xml.WriteAttributeString("xmlns", "r", null, RelationshipsNs);
            XlsxPrinterSettings printer = sheet.PrinterSettings;
            // sheetPr is written only for a tab color or fit-to-page. An empty
            // System.Drawing.Color means no tab color.
            if (!sheet.TabColor.IsEmpty || printer.FitToPage)
            {
                xml.WriteStartElement("sheetPr", Main);
                if (!sheet.TabColor.IsEmpty)
                    WriteColor(xml, "tabColor", XlsxColorValue.FromArgb(sheet.TabColor.A, sheet.TabColor.R, sheet.TabColor.G, sheet.TabColor.B));
                if (printer.FitToPage)
                {
                    xml.WriteStartElement("pageSetUpPr", Main);
                    xml.WriteAttributeString("fitToPage", "1");
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            XlsxAddress dimension = sheet.Dimension;
            xml.WriteStartElement("dimension", Main);
            // A sheet without content gets the dimension A1.
            xml.WriteAttributeString("ref", dimension == null ? "A1" : dimension.Address);
            xml.WriteEndElement();
            WriteView(xml, sheet.View, first);
            xml.WriteStartElement("sheetFormatPr", Main);
            xml.WriteAttributeString("defaultRowHeight", 15d.ToString("R", CultureInfo.InvariantCulture));
            xml.WriteEndElement();
            WriteColumns(xml, sheet, styles);
            WriteData(xml, sheet, styles, strings);
            if (sheet.AutoFilterAddress != null)
            {
                xml.WriteStartElement("autoFilter", Main);
                xml.WriteAttributeString("ref", sheet.AutoFilterAddress.Address);
                xml.WriteEndElement();
            }
            if (sheet.Merges.Count > 0)
            {
                xml.WriteStartElement("mergeCells", Main);
                xml.WriteAttributeString("count", sheet.Merges.Count.ToString(CultureInfo.InvariantCulture));
                foreach (XlsxAddress merge in sheet.Merges)
                {
                    xml.WriteStartElement("mergeCell", Main);
                    xml.WriteAttributeString("ref", merge.Address);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            if (printer.HorizontalCentered || printer.VerticalCentered || printer.ShowGridLines)
            {
                xml.WriteStartElement("printOptions", Main);
                if (printer.HorizontalCentered) xml.WriteAttributeString("horizontalCentered", "1");
                if (printer.VerticalCentered) xml.WriteAttributeString("verticalCentered", "1");
                if (printer.ShowGridLines) xml.WriteAttributeString("gridLines", "1");
                xml.WriteEndElement();
            }
            if (printer.HasMargins)
            {
                xml.WriteStartElement("pageMargins", Main);
                xml.WriteAttributeString("left", Inches(printer.LeftMargin));
                xml.WriteAttributeString("right", Inches(printer.RightMargin));
                xml.WriteAttributeString("top", Inches(printer.TopMargin));
                xml.WriteAttributeString("bottom", Inches(printer.BottomMargin));
                xml.WriteAttributeString("header", Inches(printer.HeaderMargin));
                xml.WriteAttributeString("footer", Inches(printer.FooterMargin));
                xml.WriteEndElement();
            }
            if (printer.HasPageSetup)
            {
                xml.WriteStartElement("pageSetup", Main);
                if (printer.PaperSize != null) xml.WriteAttributeString("paperSize", ((int)printer.PaperSize).ToString(CultureInfo.InvariantCulture));
                if (printer.Scale != null) xml.WriteAttributeString("scale", printer.Scale.Value.ToString(CultureInfo.InvariantCulture));
                // fitToWidth and fitToHeight are written only together with the fitToPage flag set
                // in sheetPr above.
                if (printer.FitToPage)
                {
                    xml.WriteAttributeString("fitToWidth", printer.FitToWidth.ToString(CultureInfo.InvariantCulture));
                    xml.WriteAttributeString("fitToHeight", printer.FitToHeight.ToString(CultureInfo.InvariantCulture));
                }
                // Default orientation is left out, so the reader's own default applies.
                if (printer.Orientation != XlsxOrientation.Default)
                    xml.WriteAttributeString("orientation", printer.Orientation == XlsxOrientation.Landscape ? "landscape" : "portrait");
                if (printer.BlackAndWhite) xml.WriteAttributeString("blackAndWhite", "1");
                xml.WriteEndElement();
            }
            XlsxHeaderFooter headerFooter = sheet.HeaderFooter;
            // Only the odd-page header and footer are written, each converted to its file text
            // form and cleaned.
            if (!headerFooter.OddHeader.IsEmpty || !headerFooter.OddFooter.IsEmpty)
            {
                xml.WriteStartElement("headerFooter", Main);
                if (!headerFooter.OddHeader.IsEmpty)
                    xml.WriteElementString("oddHeader", Main, Clean(headerFooter.OddHeader.ToFileText()));
                if (!headerFooter.OddFooter.IsEmpty)
                    xml.WriteElementString("oddFooter", Main, Clean(headerFooter.OddFooter.ToFileText()));
                xml.WriteEndElement();
            }
            // The fixed rId1 matches the single relationship Write creates in this sheet's .rels
            // when the sheet has a drawing.
            if (drawing > 0)
            {
                xml.WriteStartElement("drawing", Main);
                xml.WriteAttributeString("r", "id", RelationshipsNs, "rId1");
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Margins are written as plain invariant decimals, with no unit conversion.
        /// </summary>
        private static string Inches(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the single sheet view: selection state, gridlines, zoom and an optional frozen
        /// pane with its selection.
        /// </summary>
        private static void WriteView(XmlWriter xml, XlsxView view, bool first)
        {
            xml.WriteStartElement("sheetViews", Main);
            xml.WriteStartElement("sheetView", Main);
            // The first sheet is always tab-selected, even when another sheet also sets
            // TabSelected.
            if (first || view.TabSelected)
                xml.WriteAttributeString("tabSelected", "1");
            if (!view.ShowGridLines)
                xml.WriteAttributeString("showGridLines", "0");
            // Zoom is written only when it differs from 100 and lies within 10 to 400; other
            // values are dropped and the reader's default applies.
            if (view.ZoomScale != 100 && view.ZoomScale >= 10 && view.ZoomScale <= 400)
            {
                string zoom = view.ZoomScale.ToString(CultureInfo.InvariantCulture);
                xml.WriteAttributeString("zoomScale", zoom);
                xml.WriteAttributeString("zoomScaleNormal", zoom);
            }
            xml.WriteAttributeString("workbookViewId", "0");
            if (view.FrozenRow > 0)
            {
                // FrozenRow and FrozenColumn name the first unfrozen cell, so the split counts are
                // one less. FrozenRow 3 with FrozenColumn 2 freezes two rows and one column,
                // giving bottomRight with top-left cell at row 3, column 2.
                int ySplit = view.FrozenRow - 1;
                int xSplit = view.FrozenColumn - 1;
                // Both splits give bottomRight, rows only give bottomLeft and columns only give
                // topRight; the selection uses the same pane and its top-left cell.
                string active = ySplit > 0 && xSplit > 0 ? "bottomRight" : ySplit > 0 ? "bottomLeft" : "topRight";
                string topLeft = XlsxAddress.CellName(view.FrozenRow, view.FrozenColumn);
                xml.WriteStartElement("pane", Main);
                if (xSplit > 0) xml.WriteAttributeString("xSplit", xSplit.ToString(CultureInfo.InvariantCulture));
                if (ySplit > 0) xml.WriteAttributeString("ySplit", ySplit.ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("topLeftCell", topLeft);
                xml.WriteAttributeString("activePane", active);
                xml.WriteAttributeString("state", "frozen");
                xml.WriteEndElement();
                xml.WriteStartElement("selection", Main);
                xml.WriteAttributeString("pane", active);
                xml.WriteAttributeString("activeCell", topLeft);
                xml.WriteAttributeString("sqref", topLeft);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        /// <summary>
        /// Builds col ranges as arrays of min, max, width or null, hidden and format. With a sheet
        /// format set, gaps between listed columns and the tail up to column 16384 are filled with
        /// ranges using that format. This depends on ColumnMap.Values arriving in ascending Index
        /// order.
        /// </summary>
        private static void WriteColumns(XmlWriter xml, XlsxWorksheet sheet, Styles styles)
        {
            List<object[]> columns = new List<object[]>();
            int covered = 0;
            foreach (XlsxColumn column in sheet.ColumnMap.Values)
            {
                // Columns with no width, no hidden flag and no format add nothing and are skipped
                // without moving covered.
                if (!column.HasWidth && !column.Hidden && column.Format == null)
                    continue;
                // With a sheet format and listed columns 3 and 5, the ranges become 1-2 (sheet
                // format), 3, 4 (sheet format), 5 and finally 6-16384 (sheet format).
                if (sheet.SheetFormat != null && column.Index > covered + 1)
                    columns.Add(new object[] { covered + 1, column.Index - 1, null, false, sheet.SheetFormat });
                columns.Add(new object[] { column.Index, column.Index, column.HasWidth ? column.Width : (double?)null, column.Hidden, column.Format ?? sheet.SheetFormat });
                covered = column.Index;
            }
            if (sheet.SheetFormat != null && covered < XlsxAddress.MaxColumns)
                columns.Add(new object[] { covered + 1, XlsxAddress.MaxColumns, null, false, sheet.SheetFormat });
            if (columns.Count == 0)
                return;
            xml.WriteStartElement("cols", Main);
            foreach (object[] column in columns)
            {
                xml.WriteStartElement("col", Main);
                xml.WriteAttributeString("min", ((int)column[0]).ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("max", ((int)column[1]).ToString(CultureInfo.InvariantCulture));
                // A column without its own width is written with the fixed default and no
                // customWidth flag.
                xml.WriteAttributeString("width", ((double?)column[2] ?? 9.140625d).ToString("R", CultureInfo.InvariantCulture));
                if ((double?)column[2] != null) xml.WriteAttributeString("customWidth", "1");
                if ((bool)column[3]) xml.WriteAttributeString("hidden", "1");
                // styles.Index registers the column format here if no cell used it before.
                int style = styles.Index((XlsxCellFormat)column[4]);
                if (style != 0) xml.WriteAttributeString("style", style.ToString(CultureInfo.InvariantCulture));
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Groups cells by row in a SortedDictionary so rows come out in ascending order, adds rows
        /// that only carry height, hidden or format settings, and writes each row's cells in
        /// ascending column order.
        /// </summary>
        private static void WriteData(XmlWriter xml, XlsxWorksheet sheet, Styles styles, SharedStrings strings)
        {
            xml.WriteStartElement("sheetData", Main);
            SortedDictionary<int, List<KeyValuePair<int, XlsxCell>>> rows = new SortedDictionary<int, List<KeyValuePair<int, XlsxCell>>>();
            foreach (KeyValuePair<long, XlsxCell> item in sheet.CellMap)
            {
                // Cell keys pack the row above the low 15 bits and the column in those bits: row
                // 3, column 2 is 98306, and 98306 >> 15 is 3 while 98306 & 0x7FFF is 2.
                int row = (int)(item.Key >> 15);
                int column = (int)(item.Key & 0x7FFF);
                List<KeyValuePair<int, XlsxCell>> cells;
                if (!rows.TryGetValue(row, out cells))
                {
                    cells = new List<KeyValuePair<int, XlsxCell>>();
                    rows.Add(row, cells);
                }
                cells.Add(new KeyValuePair<int, XlsxCell>(column, item.Value));
            }
            // Rows without cells still need a row element when they have a custom height, hidden
            // state or format; rows already holding cells are not added twice.
            foreach (XlsxRow row in sheet.RowMap.Values)
            {
                if (row.CustomHeight || row.Hidden || row.Format != null)
                {
                    if (!rows.ContainsKey(row.Index))
                        rows.Add(row.Index, new List<KeyValuePair<int, XlsxCell>>());
                }
            }
            foreach (KeyValuePair<int, List<KeyValuePair<int, XlsxCell>>> rowCells in rows)
            {
                XlsxRow row;
                // A row that only has cells may have no entry in RowMap, in which case row stays
                // null and only r is written.
                sheet.RowMap.TryGetValue(rowCells.Key, out row);
                xml.WriteStartElement("row", Main);
                xml.WriteAttributeString("r", rowCells.Key.ToString(CultureInfo.InvariantCulture));
                if (row != null)
                {
                    if (row.Format != null)
                    {
                        xml.WriteAttributeString("s", styles.Index(row.Format).ToString(CultureInfo.InvariantCulture));
                        xml.WriteAttributeString("customFormat", "1");
                    }
                    if (row.CustomHeight)
                    {
                        xml.WriteAttributeString("ht", row.Height.ToString("R", CultureInfo.InvariantCulture));
                        xml.WriteAttributeString("customHeight", "1");
                    }
                    if (row.Hidden)
                        xml.WriteAttributeString("hidden", "1");
                }
                // Cells were gathered in map order, so they are sorted by column here;
                // SpreadsheetML expects them in ascending column order within a row.
                foreach (KeyValuePair<int, XlsxCell> item in rowCells.Value.OrderBy(x => x.Key))
                    WriteCell(xml, rowCells.Key, item.Key, item.Value, styles, strings);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes one cell. The checks run in a fixed order: a formula wins over the value, then
        /// null, bool, number and text. Every branch closes the c element itself.
        /// </summary>
        private static void WriteCell(XmlWriter xml, int row, int column, XlsxCell cell, Styles styles, SharedStrings strings)
        {
            // A null format gives style 0, the default, and the s attribute is left out.
            int style = styles.Index(cell.Format);
            object value = cell.Value;
            xml.WriteStartElement("c", Main);
            xml.WriteAttributeString("r", XlsxAddress.CellName(row, column));
            if (style != 0)
                xml.WriteAttributeString("s", style.ToString(CultureInfo.InvariantCulture));
            // A formula cell gets only its f element and no cached value, so any Value on the cell
            // is not written.
            if (cell.Formula != null)
            {
                xml.WriteElementString("f", Main, Clean(cell.Formula));
                xml.WriteEndElement();
                return;
            }
            // A null value gives an empty cell that still carries its style.
            if (value == null)
            {
                xml.WriteEndElement();
                return;
            }
            // Booleans are tested before numbers so they are written with t="b" as 1 or 0.
            if (value is bool)
            {
                xml.WriteAttributeString("t", "b");
                xml.WriteElementString("v", Main, ((bool)value) ? "1" : "0");
                xml.WriteEndElement();
                return;
            }
            double number;
            // Strings, chars and enums are kept out of numeric conversion so they always become
            // shared text, even when TryNumber could read a number from them.
            if (!(value is string) && !(value is char) && !(value is Enum) && XlsxText.TryNumber(value, out number))
            {
                // NaN and infinity cannot be stored, so such a cell is written without a value.
                // Decimals use their own formatting so every stored digit is kept rather than the
                // double approximation.
                if (!double.IsNaN(number) && !double.IsInfinity(number))
                    xml.WriteElementString("v", Main, value is decimal ? ((decimal)value).ToString(CultureInfo.InvariantCulture) : number.ToString("R", CultureInfo.InvariantCulture));
                xml.WriteEndElement();
                return;
            }
            // Anything else is converted with the invariant culture, stored once in the shared
            // table and referenced by its index with t="s".
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            xml.WriteAttributeString("t", "s");
            xml.WriteElementString("v", Main, strings.Index(text).ToString(CultureInfo.InvariantCulture));
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes one drawing part with a oneCellAnchor per picture. Each picture is anchored at
        /// its top-left cell plus pixel offsets and sized by width and height converted to EMU.
        /// </summary>
        private static void WriteDrawing(XmlWriter xml, List<XlsxPicture> pictures)
        {
            xml.WriteStartElement("xdr", "wsDr", DrawingNs);
            xml.WriteAttributeString("xmlns", "a", null, DrawingMainNs);
            xml.WriteAttributeString("xmlns", "r", null, RelationshipsNs);
            for (int i = 0; i < pictures.Count; i++)
            {
                XlsxPicture picture = pictures[i];
                string width = (picture.WidthPixels * EmuPerPixel).ToString(CultureInfo.InvariantCulture);
                string height = (picture.HeightPixels * EmuPerPixel).ToString(CultureInfo.InvariantCulture);
                // A oneCellAnchor fixes only the start cell, so the picture keeps its own size
                // when columns or rows around it change size.
                xml.WriteStartElement("xdr", "oneCellAnchor", DrawingNs);
                xml.WriteStartElement("xdr", "from", DrawingNs);
                xml.WriteElementString("xdr", "col", DrawingNs, picture.FromColumn.ToString(CultureInfo.InvariantCulture));
                xml.WriteElementString("xdr", "colOff", DrawingNs, (picture.FromColumnOffsetPixels * EmuPerPixel).ToString(CultureInfo.InvariantCulture));
                xml.WriteElementString("xdr", "row", DrawingNs, picture.FromRow.ToString(CultureInfo.InvariantCulture));
                xml.WriteElementString("xdr", "rowOff", DrawingNs, (picture.FromRowOffsetPixels * EmuPerPixel).ToString(CultureInfo.InvariantCulture));
                xml.WriteEndElement();
                xml.WriteStartElement("xdr", "ext", DrawingNs);
                xml.WriteAttributeString("cx", width);
                xml.WriteAttributeString("cy", height);
                xml.WriteEndElement();
                xml.WriteStartElement("xdr", "pic", DrawingNs);
                xml.WriteStartElement("xdr", "nvPicPr", DrawingNs);
                xml.WriteStartElement("xdr", "cNvPr", DrawingNs);
                // Shape ids start at 2, giving each picture in the drawing a distinct id.
                xml.WriteAttributeString("id", (i + 2).ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("name", Clean(picture.Name));
                xml.WriteEndElement();
                xml.WriteStartElement("xdr", "cNvPicPr", DrawingNs);
                xml.WriteStartElement("a", "picLocks", DrawingMainNs);
                xml.WriteAttributeString("noChangeAspect", "1");
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteStartElement("xdr", "blipFill", DrawingNs);
                xml.WriteStartElement("a", "blip", DrawingMainNs);
                // The picture at position i embeds rId(i+1), the relationship Write creates for
                // the same picture in the drawing's .rels.
                xml.WriteAttributeString("r", "embed", RelationshipsNs, "rId" + (i + 1).ToString(CultureInfo.InvariantCulture));
                xml.WriteEndElement();
                xml.WriteStartElement("a", "stretch", DrawingMainNs);
                xml.WriteStartElement("a", "fillRect", DrawingMainNs);
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteStartElement("xdr", "spPr", DrawingNs);
                xml.WriteStartElement("a", "xfrm", DrawingMainNs);
                xml.WriteStartElement("a", "off", DrawingMainNs);
                xml.WriteAttributeString("x", "0");
                xml.WriteAttributeString("y", "0");
                xml.WriteEndElement();
                xml.WriteStartElement("a", "ext", DrawingMainNs);
                xml.WriteAttributeString("cx", width);
                xml.WriteAttributeString("cy", height);
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteStartElement("a", "prstGeom", DrawingMainNs);
                xml.WriteAttributeString("prst", "rect");
                xml.WriteStartElement("a", "avLst", DrawingMainNs);
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteStartElement("xdr", "clientData", DrawingNs);
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Deduplicating style tables. Each list holds the first format seen for a key, and the id
        /// maps give the position of that entry. The ids are final once handed out, so WriteStyles
        /// can write the lists in order and refer to the same positions.
        /// </summary>
        private sealed class Styles
        {
            public readonly List<string> NumberFormats = new List<string>();
            public readonly List<XlsxCellFormat> Fonts = new List<XlsxCellFormat>();
            public readonly List<XlsxCellFormat> Fills = new List<XlsxCellFormat>();
            public readonly List<XlsxCellFormat> Borders = new List<XlsxCellFormat>();
            public readonly List<XlsxCellFormat> Formats = new List<XlsxCellFormat>();
            /// <summary>
            /// Maps keyed by the format's font, fill, border and full keys. NumberFormatIds holds
            /// only custom format codes, already offset to their written ids.
            /// </summary>
            public readonly Dictionary<string, int> FontIds = new Dictionary<string, int>();
            public readonly Dictionary<string, int> FillIds = new Dictionary<string, int>();
            public readonly Dictionary<string, int> BorderIds = new Dictionary<string, int>();
            public readonly Dictionary<string, int> FormatIds = new Dictionary<string, int>();
            public readonly Dictionary<string, int> NumberFormatIds = new Dictionary<string, int>();

            /// <summary>
            /// Registers the default format first, so the default font, border and cell format all
            /// get id 0.
            /// </summary>
            public Styles()
            {
                Index(XlsxCellFormat.Default);
            }

            /// <summary>
            /// Returns the cellXfs id for a format and registers it and its parts on first use;
            /// null maps to 0. Two formats with the same Key share one id, whatever their other
            /// differences.
            /// </summary>
            public int Index(XlsxCellFormat format)
            {
                if (format == null)
                    return 0;
                int id;
                if (FormatIds.TryGetValue(format.Key, out id))
                    return id;
                Add(FontIds, Fonts, format.FontKey, format);
                // A format without a fill pattern adds no fill and uses fill id 0, the built-in
                // none fill.
                if (format.FillPattern != XlsxFillStyle.None)
                    Add(FillIds, Fills, format.FillKey, format);
                Add(BorderIds, Borders, format.BorderKey, format);
                // Built-in number formats are referenced by their own ids. Each new custom code
                // gets the next id from 164, so the first code becomes 164 and the second 165.
                if (format.NumberFormat != null && XlsxText.BuiltInId(format.NumberFormat) < 0 && !NumberFormatIds.ContainsKey(format.NumberFormat))
                {
                    NumberFormatIds.Add(format.NumberFormat, 164 + NumberFormats.Count);
                    NumberFormats.Add(format.NumberFormat);
                }
                id = Formats.Count;
                Formats.Add(format);
                FormatIds.Add(format.Key, id);
                return id;
            }

            /// <summary>
            /// Adds the format under key only if the key is new, so the list keeps the first format
            /// seen for each key.
            /// </summary>
            private static void Add(Dictionary<string, int> ids, List<XlsxCellFormat> list, string key, XlsxCellFormat format)
            {
                if (!ids.ContainsKey(key))
                {
                    ids.Add(key, list.Count);
                    list.Add(format);
                }
            }

            /// <summary>
            /// Null means the General format, id 0. Otherwise the built-in id is used, or the
            /// custom id stored when the format was registered.
            /// </summary>
            public int NumberFormatId(string format)
            {
                if (format == null)
                    return 0;
                int built = XlsxText.BuiltInId(format);
                return built >= 0 ? built : NumberFormatIds[format];
            }

            /// <summary>
            /// Fill ids are shifted by two to skip the none and gray125 fills that WriteStyles
            /// always writes first.
            /// </summary>
            public int FillId(XlsxCellFormat format)
            {
                return format.FillPattern == XlsxFillStyle.None ? 0 : FillIds[format.FillKey] + 2;
            }
        }

        /// <summary>
        /// Deduplicating table of cell texts, compared ordinally so texts that differ only in case
        /// stay separate.
        /// </summary>
        private sealed class SharedStrings
        {
            public readonly List<string> Items = new List<string>();
            public readonly Dictionary<string, int> Ids = new Dictionary<string, int>(StringComparer.Ordinal);
            /// <summary>
            /// Counts every call to Index, duplicates included, and is written as the count
            /// attribute.
            /// </summary>
            public int References;

            /// <summary>
            /// Returns the id of the text, adding it on first sight. For texts A, B, A the ids are
            /// 0, 1, 0, leaving two items and three references.
            /// </summary>
            public int Index(string text)
            {
                References++;
                int id;
                if (!Ids.TryGetValue(text, out id))
                {
                    id = Items.Count;
                    Items.Add(text);
                    Ids.Add(text, id);
                }
                return id;
            }
        }
    }
}
