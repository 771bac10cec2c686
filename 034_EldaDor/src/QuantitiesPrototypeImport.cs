/*
 * Reads an older session package in XML and builds a new quantities document from it. Convert
 * parses the root and imports pages first, because ImportPages fills a map from each old page
 * number to a PageTransform holding the new page number and a coordinate mapping. Calibrations and
 * markups look their page up in that map and are dropped when it has none. Columns and tool
 * templates are copied with duplicates skipped, and totals are recalculated at the end. Fields are
 * read through tolerant helpers that return empty text or a fallback, so missing elements rarely
 * fail; corrupt XML, base64 or PDF data, or a package with no pages, raises InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EldaDor.Pdf;

namespace EldaDor
{
    // Преобразуване на формата на прототипа PE Quantities (TakeoffSessionPackage) в QuantitiesDocument:
    // страниците, вградените PDF-и, калибрациите, колоните, шаблоните и markup-ите.

    public static class QuantitiesPrototypeImport
    {
        /// <summary>
        /// Packages whose Version attribute is above this are refused; a missing or non-numeric
        /// Version reads as 0 and is accepted.
        /// </summary>
        public const int MaxSupportedVersion = 5;

        // 1 pt = 1/72 in, а WPF рендерира при 96 DIP на инч.
        private const double DipsPerPoint = 96d / 72d;

        /// <summary>
        /// Only the root element name is checked; bytes that are not XML make ReadRootName throw
        /// InvalidDataException instead of returning false.
        /// </summary>
        public static bool IsPrototypePackage(byte[] bytes)
        {
            return bytes != null && bytes.Length > 0 && QuantitiesSerializer.ReadRootName(bytes) == "TakeoffSessionPackage";
        }

        /// <summary>
        /// When title is blank, the stored DocumentName without its folder or extension becomes the
        /// title, or empty text if that is missing too.
        /// </summary>
        public static QuantitiesDocumentModel Convert(byte[] bytes, string title)
        {
            XElement root;
            try
            {
                using (var stream = new MemoryStream(bytes))
                {
                    root = XDocument.Load(stream).Root;
                }
            }
            catch (XmlException ex)
            {
                throw new InvalidDataException("Файлът от прототипа е повреден: " + ex.Message, ex);
            }

            if (root == null || root.Name.LocalName != "TakeoffSessionPackage")
                throw new InvalidDataException("Файлът не е от прототипа PE Quantities.");
            int fileVersion = ParseInteger((string)root.Attribute("Version"), 0);
            if (fileVersion > MaxSupportedVersion)
                throw new InvalidDataException(string.Format("Файлът е от непозната версия на прототипа ({0}).", fileVersion));

            // A package without Session is read as an empty session, so only embedded PDFs are
            // imported and every other section comes out empty.
            XElement session = root.Element("Session") ?? new XElement("Session");
            var document = QuantitiesImporter.CreateEmpty();
            document.Title = string.IsNullOrWhiteSpace(title) ? Path.GetFileNameWithoutExtension(Text(session, "DocumentName")) : title;

            // Старите номера на страници към новите страници и преобразуването на координатите им.
            var transforms = new Dictionary<int, PageTransform>();

            // Must run before calibrations and markups, because they take the new page number and
            // the coordinate mapping from transforms.
            ImportPages(root, session, document, transforms);
            if (document.Pages.Count == 0)
                throw new InvalidDataException("Във файла от прототипа няма страници.");

            ImportCustomColumns(session, document);
            ImportToolTemplates(session, document);
            ImportCalibrations(session, document, transforms);
            ImportMarkups(session, document, transforms);

            // The last used template is kept only when an imported template has that id;
            // ParseGuidOrNew gives every template a non-empty id, so a missing or malformed value
            // ends up as Guid.Empty.
            document.LastUsedToolTemplateId = document.ToolTemplates.Any(x => x.Id == ParseGuid(Text(session, "LastUsedToolTemplateId")))
                ? ParseGuid(Text(session, "LastUsedToolTemplateId"))
                : Guid.Empty;
            // Runs only after every markup and calibration is in place, and computed columns are
            // refreshed after it.
            TakeoffEngine.RecalculateAll(document);
            QuantitiesReports.RefreshComputedColumns(document);
            return document;
        }

        /// <summary>
        /// Carries an old page onto its new page: PageNumber is the new number, Scale converts old
        /// DIP values to points (1 or 0.75), From is the media-box mapper and To is the new page's
        /// mapper.
        /// </summary>
        private sealed class PageTransform
        {
            public int PageNumber;
            public PageBoxMapper From;
            public PageBoxMapper To;
            public double Scale;

            /// <summary>
            /// Old coordinates are scaled first, then turned into PDF space through the media box
            /// and back into model coordinates through the page mapper; e.g. (400, 300) with Scale
            /// 0.75 enters ToPdf as (300, 225).
            /// </summary>
            public PdfPointModel Map(double x, double y)
            {
                double pdfX, pdfY;
                From.ToPdf(new PdfPointModel(x * Scale, y * Scale), out pdfX, out pdfY);
                return To.ToModel(pdfX, pdfY);
            }
        }

        private static void ImportPages(XElement root, XElement session, QuantitiesDocumentModel document, Dictionary<int, PageTransform> transforms)
        {
            // Old page metadata is paired with pages by position after sorting on PageNumber;
            // entries with no readable number sort last.
            var oldMetadata = Children(session, "Pages", "Page").OrderBy(x => ParseInteger(Text(x, "PageNumber"), int.MaxValue)).ToList();
            // Embedded pages are sorted by their old number, with zero or negative numbers last
            // and ties broken by file name ignoring case.
            var embedded = Children(root, "EmbeddedPages", "EmbeddedPage")
                .Select(x => new { PageNumber = ParseInteger((string)x.Attribute("PageNumber"), 0), FileName = (string)x.Attribute("FileName") ?? string.Empty, Content = ParseBase64(Text(x, "PdfBytes")) })
                .OrderBy(x => x.PageNumber <= 0 ? int.MaxValue : x.PageNumber).ThenBy(x => x.FileName, StringComparer.OrdinalIgnoreCase).ToList();

            // When any embedded page exists, EmbeddedPdfBytes is never read, and metadata entries
            // beyond the embedded count go unused.
            if (embedded.Count > 0)
            {
                // Всеки вграден PDF е отделен файл; от него се взема първата страница.
                for (int i = 0; i < embedded.Count; i++)
                {
                    var meta = i < oldMetadata.Count ? oldMetadata[i] : null;
                    string fallbackName = meta != null ? Text(meta, "SourceDocumentName") : string.Empty;
                    if (string.IsNullOrWhiteSpace(fallbackName)) fallbackName = embedded[i].FileName;
                    // An embedded page without a positive number takes its position instead, e.g.
                    // the third one after sorting becomes old page 3.
                    int oldNumber = embedded[i].PageNumber > 0 ? embedded[i].PageNumber : i + 1;
                    AddPage(document, transforms, oldNumber, fallbackName, embedded[i].Content, 0, meta);
                }
                return;
            }

            // Single-PDF form: the whole document is stored as one file and every page refers to
            // it.
            var pdf = ParseBase64(Text(root, "EmbeddedPdfBytes"));
            if (pdf.Length == 0) return;
            string name = Text(session, "DocumentName");
            if (string.IsNullOrWhiteSpace(name)) name = "document.pdf";
            int count;
            // The PDF is opened here only to count pages and is disposed at once; AddPage opens it
            // again for each page.
            using (var source = OpenPdf(pdf, name)) count = source.PageCount;
            var file = AddFile(document, name, pdf);
            for (int i = 0; i < count; i++)
            {
                var meta = i < oldMetadata.Count ? oldMetadata[i] : null;
                // The old number comes from the paired metadata, falling back to position plus one
                // when it is missing or not numeric.
                int oldNumber = meta != null ? ParseInteger(Text(meta, "PageNumber"), i + 1) : i + 1;
                AddPage(document, transforms, oldNumber, file, i, meta);
            }
        }

        /// <summary>
        /// Each embedded page becomes its own file entry, even when two carry identical bytes.
        /// </summary>
        private static void AddPage(QuantitiesDocumentModel document, Dictionary<int, PageTransform> transforms, int oldNumber,
            string fileName, byte[] content, int pageIndex, XElement meta)
        {
            AddPage(document, transforms, oldNumber, AddFile(document, fileName, content), pageIndex, meta);
        }

        private static void AddPage(QuantitiesDocumentModel document, Dictionary<int, PageTransform> transforms, int oldNumber,
            PdfFileModel file, int pageIndex, XElement meta)
        {
            PdfPageInfo info;
            // The PDF stays open only while the page size, rotation and mappers are read; a page
            // index past the end fails the whole import.
            using (var pdf = OpenPdf(file.Content, file.Name))
            {
                if (pageIndex >= pdf.PageCount) throw new InvalidDataException(string.Format(
                    "Вграденият PDF „{0}“ е без страница {1}.", file.Name, pageIndex + 1));
                info = pdf.GetPageInfo(pageIndex);
            }

            // New pages are numbered 1, 2, 3 in the order they are added, whatever their old
            // numbers were.
            var page = new QuantityPageModel
            {
                PageNumber = document.Pages.Count + 1,
                FileId = file.Id,
                SourcePageIndex = pageIndex,
                SourceDocumentName = file.Name,
                Width = info.Width,
                Height = info.Height,
                Rotation = info.Rotation
            };
            // Само ръчно зададените заглавия; генерираните (с „ / page “) се пропускат.
            string name = meta != null ? Text(meta, "DisplayName") : string.Empty;
            if (!string.IsNullOrWhiteSpace(name) && name.IndexOf(" / page ", StringComparison.Ordinal) < 0)
                page.DisplayName = name.Trim();
            document.Pages.Add(page);
            // When two old pages share a number, the first keeps the transform, so all markups and
            // calibrations with that number go to the first new page.
            if (!transforms.ContainsKey(oldNumber)) transforms[oldNumber] = new PageTransform
            {
                PageNumber = page.PageNumber,
                From = info.MediaMapper,
                To = info.Mapper,
                Scale = DetectScale(meta, info)
            };
        }

        // Старите сесии записват размерите на страницата или в точки, или в DIP;
        // при DIP координатите се мащабират с 0.75 към точки.
        private static double DetectScale(XElement meta, PdfPageInfo info)
        {
            // Without usable stored width and height, the coordinates are taken as points.
            if (meta == null) return 1d;
            double width = ParseNumber(Text(meta, "Width"), 0d);
            double height = ParseNumber(Text(meta, "Height"), 0d);
            if (width <= 0d || height <= 0d) return 1d;
            // Stored sizes are compared with both the media-box size and the page size, since
            // either may have been recorded.
            double[][] oldSizes = { new[] { info.MediaMapper.VisualWidth, info.MediaMapper.VisualHeight },
                                    new[] { info.Width, info.Height } };
            // Point matches are tried on both sizes before any DIP match, so a size that fits in
            // points is never rescaled; an A4 page of 595 × 842 points stored as 793.3 × 1122.7
            // fails at factor 1 but matches at 96/72, giving 0.75.
            foreach (var size in oldSizes)
                if (SameSize(width, height, size[0], size[1], 1d)) return 1d;
            foreach (var size in oldSizes)
                if (SameSize(width, height, size[0], size[1], DipsPerPoint)) return 0.75d;
            // A size that matches neither unit keeps scale 1.
            return 1d;
        }

        private static bool SameSize(double width, double height, double pointsWidth, double pointsHeight, double factor)
        {
            // The tolerance is 1% of the larger side in the unit being compared, e.g. 0.01 × 842 ×
            // 96/72 ≈ 11.2 for A4 in DIP; both orientations are tried, so a rotated page still
            // matches.
            double tolerance = 0.01d * Math.Max(pointsWidth, pointsHeight) * factor;
            return Math.Abs(width - pointsWidth * factor) < tolerance && Math.Abs(height - pointsHeight * factor) < tolerance
                || Math.Abs(width - pointsHeight * factor) < tolerance && Math.Abs(height - pointsWidth * factor) < tolerance;
        }

        /// <summary>
        /// Size is taken from the byte count when the file is created.
        /// </summary>
        private static PdfFileModel AddFile(QuantitiesDocumentModel document, string fileName, byte[] content)
        {
            var file = new PdfFileModel { Name = fileName ?? string.Empty, Content = content, Size = content.Length };
            document.Files.Add(file);
            return file;
        }

        private static PdfiumDocument OpenPdf(byte[] content, string fileName)
        {
            // Only InvalidDataException is rewrapped with the file name; callers own the returned
            // document and dispose it.
            try { return PdfiumDocument.Open(content); }
            catch (InvalidDataException ex)
            {
                throw new InvalidDataException(string.Format("Вграденият PDF „{0}“ не може да бъде отворен: {1}",
                    fileName, ex.Message), ex);
            }
        }

        private static void ImportCustomColumns(XElement session, QuantitiesDocumentModel document)
        {
            foreach (var x in Children(session, "CustomColumns", "CustomColumn"))
            {
                string key = Text(x, "Key");
                // Keys are compared case-sensitively and the first column with a given key wins;
                // columns without a key are dropped.
                if (string.IsNullOrWhiteSpace(key) || document.CustomColumns.Any(c => c.Key == key)) continue;
                document.CustomColumns.Add(new CustomColumnModel
                {
                    Id = ParseGuidOrNew(Text(x, "Id")),
                    Key = key,
                    Header = Text(x, "Header"),
                    Kind = ParseEnum(Text(x, "Kind"), CustomColumnKind.Text),
                    Formula = Text(x, "Formula"),
                    IsVisible = ParseBoolean(Text(x, "IsVisible"), true)
                });
            }
        }

        private static void ImportToolTemplates(XElement session, QuantitiesDocumentModel document)
        {
            foreach (var x in Children(session, "ToolTemplates", "ToolTemplate"))
            {
                var id = ParseGuidOrNew(Text(x, "Id"));
                // Only ids actually present in the file can collide, since a missing id gets a new
                // Guid each time.
                if (document.ToolTemplates.Any(t => t.Id == id)) continue;
                var template = new ToolTemplateModel
                {
                    Id = id,
                    Name = Text(x, "Name"),
                    ToolType = ParseEnum(Text(x, "ToolType"), TakeoffToolType.Length),
                    Notes = Text(x, "Notes"),
                    Height = ParseNumber(Text(x, "Height"), 0d)
                };
                ReadStyle(x.Element("Style"), template.Style);
                document.ToolTemplates.Add(template);
            }
        }

        private static void ImportCalibrations(XElement session, QuantitiesDocumentModel document, Dictionary<int, PageTransform> transforms)
        {
            foreach (var x in Children(session, "PageCalibrations", "Calibration"))
            {
                PageTransform transform;
                // Calibrations for old pages that were not imported are skipped, as are later ones
                // for a page that already has a calibration.
                if (!transforms.TryGetValue(ParseInteger(Text(x, "PageNumber"), 0), out transform)) continue;
                if (document.FindCalibration(transform.PageNumber) != null) continue;
                string unit = Text(x, "Unit");
                document.Calibrations.Add(new PageCalibrationModel
                {
                    PageNumber = transform.PageNumber,
                    PdfDistance = ParseNumber(Text(x, "PdfDistance"), 0d) * transform.Scale,
                    RealDistance = ParseNumber(Text(x, "RealDistance"), 0d),
                    Unit = string.IsNullOrWhiteSpace(unit) ? "m" : unit
                });
            }
        }

        private static void ImportMarkups(XElement session, QuantitiesDocumentModel document, Dictionary<int, PageTransform> transforms)
        {
            // Ids seen so far in this import; a repeated id is replaced by a new one so markups
            // stay distinct.
            var ids = new HashSet<Guid>();
            foreach (var x in Children(session, "Markups", "Markup"))
            {
                PageTransform transform;
                MarkupType type;
                if (!transforms.TryGetValue(ParseInteger(Text(x, "PageNumber"), 0), out transform)) continue;
                // Enum.TryParse accepts numeric text, so IsDefined rejects numbers outside
                // MarkupType; names are matched case-sensitively.
                if (!Enum.TryParse(Text(x, "Type"), false, out type) || !Enum.IsDefined(typeof(MarkupType), type)) continue;

                var id = ParseGuidOrNew(Text(x, "Id"));
                if (!ids.Add(id)) id = Guid.NewGuid();
                // ToolTemplateId is copied as read and is not checked against the imported
                // templates.
                var markup = new MarkupModel
                {
                    Id = id,
                    PageNumber = transform.PageNumber,
                    Type = type,
                    Subject = Text(x, "Subject"),
                    Layer = Text(x, "Layer"),
                    Space = Text(x, "Space"),
                    DrawingName = Text(x, "DrawingName"),
                    Unit = Text(x, "Unit"),
                    UnitPrice = ParseNumber(Text(x, "UnitPrice"), 0d),
                    Notes = Text(x, "Notes"),
                    Height = ParseNumber(Text(x, "Height"), 0d),
                    IsVisible = ParseBoolean(Text(x, "IsVisible"), true),
                    ToolTemplateId = ParseGuid(Text(x, "ToolTemplateId")),
                    CreatedOn = ParseDate(Text(x, "CreatedOn"))
                };
                // Each point goes through the page transform; an unreadable X or Y counts as 0.
                foreach (var p in Children(x, "Points", "PdfPointModel"))
                    markup.Points.Add(transform.Map(ParseNumber(Text(p, "X"), 0d), ParseNumber(Text(p, "Y"), 0d)));
                // A markup with no points is dropped after its id has already been recorded in
                // ids.
                if (markup.Points.Count == 0) continue;
                ReadStyle(x.Element("Style"), markup.Style);
                // Custom values are kept by column key whether or not a matching column was
                // imported.
                foreach (var v in Children(x, "CustomValues", "CustomValue")) markup.SetCustomValue(Text(v, "ColumnKey"), Text(v, "Value"));
                document.Markups.Add(markup);
            }
        }

        /// <summary>
        /// Only values present in the file replace the style's existing ones; blank colours and
        /// unparseable numbers leave them unchanged.
        /// </summary>
        private static void ReadStyle(XElement element, MarkupStyleModel style)
        {
            if (element == null) return;
            string stroke = Text(element, "StrokeColor"), fill = Text(element, "FillColor");
            if (!string.IsNullOrWhiteSpace(stroke)) style.StrokeColor = stroke;
            if (!string.IsNullOrWhiteSpace(fill)) style.FillColor = fill;
            style.StrokeThickness = ParseNumber(Text(element, "StrokeThickness"), style.StrokeThickness);
            style.PointSize = ParseNumber(Text(element, "PointSize"), style.PointSize);
        }

        /// <summary>
        /// A missing parent or container yields an empty sequence, so callers can loop without null
        /// checks.
        /// </summary>
        private static IEnumerable<XElement> Children(XElement parent, string collection, string item)
        {
            var container = parent != null ? parent.Element(collection) : null;
            return container != null ? container.Elements(item) : Enumerable.Empty<XElement>();
        }

        /// <summary>
        /// Returns the element's text, or empty text when the parent or element is missing; the
        /// result is never null.
        /// </summary>
        private static string Text(XElement parent, string name)
        {
            var element = parent != null ? parent.Element(name) : null;
            return element != null ? element.Value : string.Empty;
        }

        /// <summary>
        /// Parsing uses the invariant culture, so a decimal point is required; NaN and infinity,
        /// which TryParse accepts, also give the fallback.
        /// </summary>
        private static double ParseNumber(string text, double fallback)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value) && !double.IsInfinity(value)
                ? value : fallback;
        }

        private static int ParseInteger(string text, int fallback)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static bool ParseBoolean(string text, bool fallback)
        {
            bool value;
            // Surrounding whitespace is trimmed and "true" or "false" match in any letter case;
            // anything else gives the fallback.
            return bool.TryParse((text ?? string.Empty).Trim(), out value) ? value : fallback;
        }

        private static Guid ParseGuid(string text)
        {
            Guid value;
            return Guid.TryParse(text, out value) ? value : Guid.Empty;
        }

        /// <summary>
        /// A missing, malformed or empty id gets a fresh Guid, so every imported object has a
        /// distinct non-empty id.
        /// </summary>
        private static Guid ParseGuidOrNew(string text)
        {
            var value = ParseGuid(text);
            return value == Guid.Empty ? Guid.NewGuid() : value;
        }

        private static DateTime ParseDate(string text)
        {
            DateTime value;
            // RoundtripKind keeps a UTC or offset marker from the text; unreadable dates become
            // the current UTC time.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value) ? value : DateTime.UtcNow;
        }

        private static T ParseEnum<T>(string text, T fallback) where T : struct
        {
            T value;
            // Same rule as for markup types: names are case-sensitive, and numbers are accepted
            // only when they match a defined member.
            return Enum.TryParse(text, false, out value) && Enum.IsDefined(typeof(T), value) ? value : fallback;
        }

        private static byte[] ParseBase64(string text)
        {
            // Blank text gives an empty array, which ImportPages treats as no PDF; invalid base64
            // aborts the import.
            if (string.IsNullOrWhiteSpace(text)) return new byte[0];
            try { return System.Convert.FromBase64String(text); }
            catch (FormatException ex) { throw new InvalidDataException("Вграденият PDF във файла от прототипа е повреден.", ex); }
        }
    }
}
