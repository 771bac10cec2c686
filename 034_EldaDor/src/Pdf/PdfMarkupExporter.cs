/*
 * Builds a new PDF that copies each document page from its source and draws the visible markups
 * onto it as native path and text objects. Export holds the shared PDFium lock for the whole run.
 * It imports pages in page-number order, so target index i always matches pages[i], and passes
 * each page to DecoratePage, which draws geometry, then labels, then applies any trim crop. Labels
 * are drawn only when a font was loaded from the supplied bytes, which LoadSystemFont can provide.
 * The finished document is streamed through a native write callback into a byte array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace EldaDor.Pdf
{
    public static class PdfMarkupExporter
    {
        private const float LabelFontSize = 9f;
        private const double LabelPadding = 2.5;
        /// <summary>
        /// ARGB value: AddPath reads its top byte as the fill alpha and the low three bytes as the
        /// colour.
        /// </summary>
        private const uint LabelBackground = 0xDCFFFFFF;
        private const double CountRadius = 5;
        private const int CircleSegments = 16;

        /// <summary>
        /// Returns the bytes of the first of three font files found in the Windows fonts folder. It
        /// returns null when none exists, and Export then draws no labels.
        /// </summary>
        public static byte[] LoadSystemFont()
        {
            var fontsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            foreach (var name in new[] { "arial.ttf", "segoeui.ttf", "tahoma.ttf" })
            {
                var path = Path.Combine(fontsFolder, name);
                if (File.Exists(path)) return File.ReadAllBytes(path);
            }

            return null;
        }

        public static byte[] Export(QuantitiesDocumentModel document, PdfDocumentCache cache, byte[] fontBytes)
        {
            if (document == null) throw new ArgumentNullException("document");

            // Target page i is imported from pages[i], and DecoratePage relies on that when it
            // loads page i by index.
            var pages = document.Pages.OrderBy(x => x.PageNumber).ToList();
            if (pages.Count == 0) throw new InvalidOperationException("Документът няма страници.");

            // Hidden markups and markups with no points are dropped here, so the drawing code
            // never sees them. Pages with no entry get a null list.
            var markupsByPage = document.Markups
                .Where(x => x.IsVisible && x.Points.Count > 0)
                .GroupBy(x => x.PageNumber)
                .ToDictionary(x => x.Key, x => x.ToList());

            // The same lock guards every PDFium call in the renderer and the snap-point reader, so
            // those calls never run at the same time as an export.
            lock (PdfiumLibrary.SyncRoot)
            {
                PdfiumLibrary.EnsureInitialized();
                var target = PdfiumNative.FPDF_CreateNewDocument();
                if (target == IntPtr.Zero)
                    throw new InvalidOperationException("Новият PDF не може да бъде създаден.");

                var fontHandle = default(GCHandle);
                var fontHandleValue = IntPtr.Zero;
                try
                {
                    // With null or empty font bytes the handle stays zero, and DecoratePage skips
                    // every label.
                    if (fontBytes != null && fontBytes.Length > 0)
                    {
                        // The buffer stays pinned until after both the font and the target
                        // document are closed in finally.
                        fontHandle = GCHandle.Alloc(fontBytes, GCHandleType.Pinned);
                        // The last argument, 1, asks PDFium for a CID font, so label text is not
                        // limited to a single-byte encoding.
                        fontHandleValue = PdfiumNative.FPDFText_LoadFont(
                            target,
                            fontBytes,
                            (uint)fontBytes.Length,
                            PdfiumNative.FPDF_FONT_TRUETYPE,
                            1);
                    }

                    for (var i = 0; i < pages.Count; i++)
                    {
                        var page = pages[i];
                        var source = cache.Get(document, page);

                        // Inserts the one source page at index i of the target. Any failure aborts
                        // the whole export.
                        if (PdfiumNative.FPDF_ImportPagesByIndex(target, source.Handle, new[] { page.SourcePageIndex }, 1, i) == 0)
                            throw new InvalidOperationException("Страница " + page.PageNumber + " не може да бъде копирана.");

                        List<MarkupModel> pageMarkups;
                        markupsByPage.TryGetValue(page.PageNumber, out pageMarkups);
                        var calibration = document.FindCalibration(page.PageNumber);
                        // A page without calibration passes scale 0. Only Series markups use the
                        // scale, when their members are built.
                        DecoratePage(target, i, page, pageMarkups, fontHandleValue, calibration == null ? 0 : calibration.ScaleFactor);
                    }

                    return Save(target);
                }
                finally
                {
                    // The font is closed before the document, and the pinned buffer is released
                    // last.
                    if (fontHandleValue != IntPtr.Zero) PdfiumNative.FPDFFont_Close(fontHandleValue);
                    PdfiumNative.FPDF_CloseDocument(target);
                    if (fontHandle.IsAllocated) fontHandle.Free();
                }
            }
        }

        /// <summary>
        /// Adds markups to one page of the target. Geometry goes in first and labels after, because
        /// objects inserted later are painted over earlier ones. The list of placed label boxes is
        /// kept per page, so labels only avoid labels on the same page.
        /// </summary>
        private static void DecoratePage(IntPtr target, int index, QuantityPageModel page, List<MarkupModel> markups, IntPtr font, double scale)
        {
            var pdfPage = PdfiumNative.FPDF_LoadPage(target, index);
            if (pdfPage == IntPtr.Zero)
                throw new InvalidOperationException("Страница " + page.PageNumber + " не може да бъде отворена.");

            try
            {
                var info = PdfiumDocument.ReadPageInfo(pdfPage, index);
                var mapper = info.Mapper;
                var placedLabels = new List<PdfRectangleModel>();

                if (markups != null)
                {
                    foreach (var markup in markups) DrawMarkup(pdfPage, mapper, markup, scale);
                    // Space markups are drawn but never get a label.
                    if (font != IntPtr.Zero)
                        foreach (var markup in markups.Where(x => x.Type != MarkupType.Space))
                            AddLabel(pdfPage, mapper, markup, placedLabels, target, font);
                }

                // The crop is applied after drawing, so markups outside the visible rectangle stay
                // in the content but are cut off by the crop box.
                if (page.IsTrimmed) ApplyTrim(pdfPage, mapper, page.VisibleRectangle);
                // Writes the inserted objects into the page content stream. Without this step the
                // added paths and text would not be saved.
                PdfiumNative.FPDFPage_GenerateContent(pdfPage);
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(pdfPage);
            }
        }

        private static void ApplyTrim(IntPtr pdfPage, PageBoxMapper mapper, PdfRectangleModel visible)
        {
            double left, bottom;
            double right, top;
            // The two corners are mapped separately, and Min/Max reorder them because the mapper
            // may flip or rotate axes. For example, the model's top-left corner can map to the
            // PDF's bottom-left corner.
            mapper.ToPdf(new PdfPointModel(visible.X, visible.Y), out left, out bottom);
            mapper.ToPdf(new PdfPointModel(visible.Right, visible.Bottom), out right, out top);
            PdfiumNative.FPDFPage_SetCropBox(pdfPage, (float)Math.Min(left, right), (float)Math.Min(bottom, top), (float)Math.Max(left, right), (float)Math.Max(bottom, top));
        }

        private static void DrawMarkup(IntPtr pdfPage, PageBoxMapper mapper, MarkupModel markup, double scale)
        {
            // A missing or unparsable colour falls back to the default ARGB value.
            var stroke = ParseColor(markup.Style.StrokeColor, 0xFF0F6CBD);
            // Stroke widths below 1 are raised to 1.
            var width = (float)Math.Max(1, markup.Style.StrokeThickness);
            switch (markup.Type)
            {
                case MarkupType.Calibration:
                case MarkupType.Length:
                    // Calibration and Length markups draw only their first two points, even when
                    // more points are stored.
                    AddPath(pdfPage, mapper, markup.Points.Take(2).ToList(), false, stroke, width, 0, false);
                    break;
                case MarkupType.Polyline:
                    AddPath(pdfPage, mapper, markup.Points, false, stroke, width, 0, false);
                    break;
                case MarkupType.PolygonArea:
                    // The fill uses the stroke colour at alpha 90. Hole rings are added as
                    // subpaths of the same object.
                    AddPath(pdfPage, mapper, markup.Points, true, stroke, width, WithAlpha(stroke, 90), false, markup.HasHoles ? markup.Holes.Select(x => (IList<PdfPointModel>)x.Points).ToList() : null);
                    break;
                case MarkupType.Space:
                    // Space markups get a dashed outline and an alpha-70 fill, with no holes.
                    AddPath(pdfPage, mapper, markup.Points, true, stroke, width, WithAlpha(stroke, 70), true);
                    break;
                case MarkupType.Series:
                    // Series markups are drawn in three layers. The first is a thin dashed outline
                    // with a light fill. The second is each member as a line at 0.6 of the width,
                    // but never under 0.75. The third is the first two points as a baseline at 1.5
                    // times the width. For example, width 2 gives members of 1.2 and a baseline of
                    // 3.
                    AddPath(pdfPage, mapper, markup.Points, true, stroke, 0.75f, WithAlpha(stroke, 35), true,
                        markup.HasHoles ? markup.Holes.Select(x => (IList<PdfPointModel>)x.Points).ToList() : null);
                    foreach (var member in SeriesGeometry.BuildMembers(markup, scale))
                        AddPath(pdfPage, mapper, new[] { member.Start, member.End }, false, stroke, Math.Max(0.75f, width * 0.6f), 0, false);
                    AddPath(pdfPage, mapper, markup.Points.Take(2).ToList(), false, stroke, width * 1.5f, 0, false);
                    break;
                case MarkupType.Count:
                    // Each point becomes a 16-sided circle of radius 5 in model units.
                    foreach (var point in markup.Points) AddPath(pdfPage, mapper, Circle(point, CountRadius), true, stroke, width, WithAlpha(stroke, 110), false);
                    break;
                case MarkupType.Text:
                    // The symbol colour depends only on HasRebarSketch; the style's stroke colour
                    // is not used. Any type not listed here draws nothing.
                    var symbolColor = (uint)(markup.HasRebarSketch ? 0xFF1B5E20 : 0xFFC92A2A);
                    foreach (var point in markup.Points) AddPath(pdfPage, mapper, Circle(point, CountRadius), true, symbolColor, width, WithAlpha(symbolColor, 150), false);
                    break;
            }
        }

        private static uint WithAlpha(uint argb, uint alpha)
        {
            // Replaces only the top byte. For example, WithAlpha(0xFF336699, 90) gives 0x5A336699.
            return (alpha << 24) | (argb & 0x00FFFFFF);
        }

        /// <summary>
        /// Builds one PDFium path object from model points mapped into PDF space. Fewer than two
        /// outer points draw nothing. The outer ring comes first, and each hole ring with at least
        /// three points follows as its own closed subpath.
        /// </summary>
        private static void AddPath(IntPtr pdfPage, PageBoxMapper mapper, IList<PdfPointModel> points, bool closed, uint stroke, float width, uint fill, bool dashed, IList<IList<PdfPointModel>> holes = null)
        {
            if (points.Count < 2) return;
            double x, y;
            mapper.ToPdf(points[0], out x, out y);
            var path = PdfiumNative.FPDFPageObj_CreateNewPath((float)x, (float)y);
            for (var i = 1; i < points.Count; i++)
            {
                mapper.ToPdf(points[i], out x, out y);
                PdfiumNative.FPDFPath_LineTo(path, (float)x, (float)y);
            }
            if (closed) PdfiumNative.FPDFPath_Close(path);

            if (holes != null)
                foreach (var ring in holes.Where(ring => ring.Count >= 3))
                {
                    mapper.ToPdf(ring[0], out x, out y);
                    PdfiumNative.FPDFPath_MoveTo(path, (float)x, (float)y);
                    for (var i = 1; i < ring.Count; i++)
                    {
                        mapper.ToPdf(ring[i], out x, out y);
                        PdfiumNative.FPDFPath_LineTo(path, (float)x, (float)y);
                    }
                    PdfiumNative.FPDFPath_Close(path);
                }

            // Stroke alpha is fixed at 255. The stroke argument's top byte is ignored, so only the
            // fill carries transparency.
            PdfiumNative.FPDFPageObj_SetStrokeColor(path, (stroke >> 16) & 0xFF, (stroke >> 8) & 0xFF, stroke & 0xFF, 255);
            PdfiumNative.FPDFPageObj_SetStrokeWidth(path, width);
            PdfiumNative.FPDFPageObj_SetLineJoin(path, PdfiumNative.FPDF_LINEJOIN_ROUND);
            PdfiumNative.FPDFPageObj_SetLineCap(path, PdfiumNative.FPDF_LINECAP_ROUND);
            // Dash pattern of 4 units on and 2 off, starting at phase 0.
            if (dashed) PdfiumNative.FPDFPageObj_SetDashArray(path, new[] { 4f, 2f }, new UIntPtr(2), 0);
            // A fill of 0 means no fill, so only closed paths with a nonzero fill are filled. Draw
            // mode 1 is PDFium's alternate (even-odd) fill, which leaves the hole rings empty.
            // Mode 0 strokes only.
            if (closed && fill != 0)
            {
                PdfiumNative.FPDFPageObj_SetFillColor(path, (fill >> 16) & 0xFF, (fill >> 8) & 0xFF, fill & 0xFF, (fill >> 24) & 0xFF);
                PdfiumNative.FPDFPath_SetDrawMode(path, PdfiumNative.FPDF_FILLMODE_ALTERNATE, 1);
            }
            else PdfiumNative.FPDFPath_SetDrawMode(path, PdfiumNative.FPDF_FILLMODE_NONE, 1);
            PdfiumNative.FPDFPage_InsertObject(pdfPage, path);
        }

        /// <summary>
        /// Builds the label text and measures it, then places a box beside the markup's anchor that
        /// avoids labels already placed. It draws the box as a filled, bordered path and inserts
        /// the rotated text over it.
        /// </summary>
        private static void AddLabel(IntPtr pdfPage, PageBoxMapper mapper, MarkupModel markup, List<PdfRectangleModel> placed, IntPtr target, IntPtr font)
        {
            var text = BuildLabel(markup);
            if (string.IsNullOrWhiteSpace(text)) return;
            var textObject = PdfiumNative.FPDFPageObj_CreateTextObj(target, font, LabelFontSize);
            if (textObject == IntPtr.Zero) return;
            PdfiumNative.FPDFText_SetText(textObject, text);
            PdfiumNative.FPDFPageObj_SetFillColor(textObject, 20, 20, 20, 255);
            float left;
            float bottom;
            float right;
            float top;
            // The width comes from PDFium's bounds when they are valid. Otherwise it is estimated,
            // so 10 characters give 10 × 9 × 0.55 = 49.5.
            var width = PdfiumNative.FPDFPageObj_GetBounds(textObject, out left, out bottom, out right, out top) != 0 && right > left
                ? right - left
                : text.Length * LabelFontSize * 0.55;
            var anchor = MarkupOperations.GetAnchorPoint(markup);
            // The box starts 6 units from the anchor on both axes, and its height is 9 + 2 × 2.5 =
            // 14.
            var box = new PdfRectangleModel { X = anchor.X + 6, Y = anchor.Y + 6, Width = width + LabelPadding * 2, Height = LabelFontSize + LabelPadding * 2 };
            // On overlap the box moves to a larger Y by its height plus 2 (16 here), up to 30
            // times. After the 30th try it is placed even if it still overlaps.
            for (var attempt = 0; attempt < 30 && placed.Any(other => Overlaps(other, box)); attempt++) box.Y += box.Height + 2;
            // Recorded so that later labels on the same page steer around it.
            placed.Add(box);

            var color = ParseColor(markup.Style.StrokeColor, 0xFF0F6CBD);
            var background = new List<PdfPointModel> { new PdfPointModel(box.X, box.Y), new PdfPointModel(box.Right, box.Y), new PdfPointModel(box.Right, box.Bottom), new PdfPointModel(box.X, box.Bottom) };
            AddPath(pdfPage, mapper, background, true, color, 0.75f, LabelBackground, false);

            // Текстът трябва да се вижда четим при други завъртания.
            double textX, textY;
            // The text origin sits one padding in from the box's left edge and padding + 1.8
            // inside its Bottom edge, in model coordinates.
            mapper.ToPdf(new PdfPointModel(box.X + LabelPadding, box.Bottom - LabelPadding - 1.8), out textX, out textY);
            var radians = mapper.Rotation * Math.PI / 180;
            // Rounding to 6 digits turns near-zero results, such as the cosine of 90 degrees, into
            // exact 0. Right-angle rotations then give a clean matrix.
            var cos = Math.Round(Math.Cos(radians), 6);
            var sin = Math.Round(Math.Sin(radians), 6);
            PdfiumNative.FPDFPageObj_Transform(textObject, cos, sin, -sin, cos, textX, textY);
            // Inserted after the background path, so the text is painted on top of it.
            PdfiumNative.FPDFPage_InsertObject(pdfPage, textObject);
        }

        private static bool Overlaps(PdfRectangleModel first, PdfRectangleModel second)
        {
            // The comparisons are strict, so boxes that only share an edge do not count as
            // overlapping.
            return first.X < second.Right && second.X < first.Right && first.Y < second.Bottom && second.Y < first.Bottom;
        }

        private static string BuildLabel(MarkupModel markup)
        {
            var prefix = string.IsNullOrWhiteSpace(markup.Subject) ? string.Empty : markup.Subject + ": ";
            var value = markup.Measurement.DisplayValue ?? string.Empty;
            // Subject "Wall" with an empty value gives "Wall: ", which Trim turns into "Wall:" and
            // TrimEnd turns into "Wall". When both parts are empty the result is empty, and
            // AddLabel skips it.
            return (prefix + value).Trim().TrimEnd(':');
        }

        private static IList<PdfPointModel> Circle(PdfPointModel center, double radius)
        {
            // The first vertex is at angle 0, at (center.X + radius, center.Y). The ring is left
            // open, and AddPath closes it.
            var result = new List<PdfPointModel>(CircleSegments);
            for (var i = 0; i < CircleSegments; i++)
            {
                var angle = 2 * Math.PI * i / CircleSegments;
                result.Add(new PdfPointModel(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)));
            }
            return result;
        }

        internal static uint ParseColor(string value, uint fallback)
        {
            // A leading '#' is optional. Six hex digits get alpha FF, and eight are taken as ARGB.
            // For example, "#336699" gives 0xFF336699. Text that is not hex, or that has any other
            // length (such as "abc"), or that is more than eight digits and overflows, returns the
            // fallback.
            if (string.IsNullOrWhiteSpace(value)) return fallback;
            var normalized = value.Trim().TrimStart('#');
            uint parsed;
            if (!uint.TryParse(normalized, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) return fallback;
            if (normalized.Length == 6) return 0xFF000000 | parsed;
            return normalized.Length == 8 ? parsed : fallback;
        }

        private static byte[] Save(IntPtr target)
        {
            using (var stream = new MemoryStream())
            {
                // Copies each block PDFium hands over into the stream and reports success with 1.
                PdfiumNative.WriteBlockCallback callback = (self, data, size) =>
                {
                    var bytes = new byte[(int)size];
                    Marshal.Copy(data, bytes, 0, (int)size);
                    stream.Write(bytes, 0, bytes.Length);
                    return 1;
                };
                var fileWrite = new PdfiumNative.FPDF_FILEWRITE
                {
                    version = 1,
                    WriteBlock = Marshal.GetFunctionPointerForDelegate(callback)
                };
                var ok = PdfiumNative.FPDF_SaveAsCopy(target, ref fileWrite, PdfiumNative.FPDF_NO_INCREMENTAL);
                // Keeps the delegate reachable until the save returns. Otherwise it could be
                // collected while native code still calls through its function pointer.
                GC.KeepAlive(callback);
                // A zero result means the save failed, and the partial stream is discarded.
                if (ok == 0) throw new InvalidOperationException("PDF файлът не може да бъде записан.");
                return stream.ToArray();
            }
        }
    }
}
