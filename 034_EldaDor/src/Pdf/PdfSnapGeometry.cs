/*
 * Reads snap candidates from a page's vector drawing. Collect walks page objects and nested form
 * objects, combining each object's matrix with its parents', and hands path objects to
 * CollectPath. CollectPath converts segment end points to model coordinates and drops paths whose
 * extent is tiny. Deduplicate then merges points that fall on the same 0.1 grid and caps the
 * result, and the whole read runs under the shared PDFium lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EldaDor.Pdf
{
    public static class PdfSnapGeometry
    {
        /// <summary>
        /// In PDF units after transformation. A path is skipped only when both its width and its
        /// height are below this value.
        /// </summary>
        private const double MinGeometrySize = 8;
        /// <summary>
        /// Form nesting deeper than this is not visited, which also stops runaway recursion.
        /// </summary>
        private const int MaxFormDepth = 12;

        public static List<PdfPointModel> GetSnapPoints(PdfiumDocument document, int pageIndex, int maxPoints)
        {
            var points = new List<PdfPointModel>();
            lock (PdfiumLibrary.SyncRoot)
            {
                var info = document.GetPageInfo(pageIndex);
                var page = document.LoadPage(pageIndex);
                try
                {
                    var count = PdfiumNative.FPDFPage_CountObjects(page);
                    // Up to four times maxPoints raw points are gathered, because deduplication
                    // usually removes many of them.
                    for (var i = 0; i < count && points.Count < maxPoints * 4; i++)
                        Collect(PdfiumNative.FPDFPage_GetObject(page, i), Matrix2D.Identity, info.Mapper, points, maxPoints * 4, 0);
                }
                finally
                {
                    PdfiumNative.FPDF_ClosePage(page);
                }
            }

            return Deduplicate(points, maxPoints);
        }

        private static void Collect(IntPtr pageObject, Matrix2D parent, PageBoxMapper mapper, List<PdfPointModel> points, int limit, int depth)
        {
            // Only path and form objects produce points; text, images and other types are ignored.
            if (pageObject == IntPtr.Zero || points.Count >= limit) return;
            var type = PdfiumNative.FPDFPageObj_GetType(pageObject);
            switch (type)
            {
                case PdfiumNative.FPDF_PAGEOBJ_PATH:
                case PdfiumNative.FPDF_PAGEOBJ_FORM:
                    var native = default(PdfiumNative.FS_MATRIX);
                    var own = PdfiumNative.FPDFPageObj_GetMatrix(pageObject, ref native) != 0
                        ? new Matrix2D(native.a, native.b, native.c, native.d, native.e, native.f)
                        : Matrix2D.Identity;
                    // The object's own matrix is applied first and then the parent's, which gives
                    // the full transform into page space.
                    var combined = own.Then(parent);
                    if (type == PdfiumNative.FPDF_PAGEOBJ_FORM)
                    {
                        if (depth >= MaxFormDepth) return;
                        var count = PdfiumNative.FPDFFormObj_CountObjects(pageObject);
                        for (var i = 0; i < count && points.Count < limit; i++)
                            Collect(PdfiumNative.FPDFFormObj_GetObject(pageObject, (uint)i), combined, mapper, points, limit, depth + 1);
                    }
                    else
                    {
                        // CollectPath adds all of a path's points at once, so the raw list can
                        // exceed the limit by one path's worth.
                        CollectPath(pageObject, combined, mapper, points);
                    }
                    break;
            }
        }

        private static void CollectPath(IntPtr path, Matrix2D matrix, PageBoxMapper mapper, List<PdfPointModel> points)
        {
            var count = PdfiumNative.FPDFPath_CountSegments(path);
            if (count <= 0) return;
            var pathPoints = new List<PdfPointModel>(count);
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;
            var curveNodes = 0;
            for (var i = 0; i < count; i++)
            {
                var segment = PdfiumNative.FPDFPath_GetPathSegment(path, i);
                if (segment == IntPtr.Zero) continue;
                float x;
                float y;
                if (PdfiumNative.FPDFPathSegment_GetPoint(segment, out x, out y) == 0) continue;
                double mappedX;
                double mappedY;
                matrix.Transform(x, y, out mappedX, out mappedY);
                // The extent includes Bezier control points, even though only curve end points
                // become snap points.
                minX = Math.Min(minX, mappedX);
                minY = Math.Min(minY, mappedY);
                maxX = Math.Max(maxX, mappedX);
                maxY = Math.Max(maxY, mappedY);

                var segmentType = PdfiumNative.FPDFPathSegment_GetType(segment);
                // PDFium reports each cubic curve as three BEZIERTO segments, two control points
                // and then the end point. The counter keeps only every third one, and any other
                // segment type resets it.
                if (segmentType == PdfiumNative.FPDF_SEGMENT_BEZIERTO)
                {
                    curveNodes++;
                    if (curveNodes % 3 != 0) continue;
                }
                else curveNodes = 0;

                var modelPoint = mapper.ToModel(mappedX, mappedY);
                // Points that come out NaN or infinite after mapping are dropped.
                if (!double.IsNaN(modelPoint.X) && !double.IsNaN(modelPoint.Y) && !double.IsInfinity(modelPoint.X) && !double.IsInfinity(modelPoint.Y))
                    pathPoints.Add(modelPoint);
            }

            // For example, a 5 × 5 symbol is skipped, while a 5 × 20 line is kept.
            if (maxX - minX < MinGeometrySize && maxY - minY < MinGeometrySize) return;
            points.AddRange(pathPoints);
        }

        private static List<PdfPointModel> Deduplicate(IEnumerable<PdfPointModel> source, int maxPoints)
        {
            var result = new List<PdfPointModel>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var point in source)
            {
                // Points are keyed by their coordinates rounded to one decimal, in invariant
                // format. For example, (10.04, 5) and (9.96, 5) both become "10.0|5.0", and only
                // the first is kept. Input order is preserved.
                var key = Math.Round(point.X, 1).ToString("F1", CultureInfo.InvariantCulture)
                    + "|"
                    + Math.Round(point.Y, 1).ToString("F1", CultureInfo.InvariantCulture);
                if (!seen.Add(key)) continue;
                result.Add(point);
                if (result.Count >= maxPoints) break;
            }
            return result;
        }

        /// <summary>
        /// Affine matrix in PDF order (a b c d e f), which maps (x, y) to (a·x + c·y + e, b·x + d·y
        /// + f).
        /// </summary>
        private struct Matrix2D
        {
            public static readonly Matrix2D Identity = new Matrix2D(1, 0, 0, 1, 0, 0);
            private readonly double _a;
            private readonly double _b;
            private readonly double _c;
            private readonly double _d;
            private readonly double _e;
            private readonly double _f;

            public Matrix2D(double a, double b, double c, double d, double e, double f)
            {
                _a = a;
                _b = b;
                _c = c;
                _d = d;
                _e = e;
                _f = f;
            }

            /// <summary>
            /// Returns the transform that applies this matrix first and next second.
            /// </summary>
            public Matrix2D Then(Matrix2D next)
            {
                return new Matrix2D(
                    _a * next._a + _b * next._c,
                    _a * next._b + _b * next._d,
                    _c * next._a + _d * next._c,
                    _c * next._b + _d * next._d,
                    _e * next._a + _f * next._c + next._e,
                    _e * next._b + _f * next._d + next._f);
            }

            public void Transform(double x, double y, out double resultX, out double resultY)
            {
                resultX = _a * x + _c * y + _e;
                resultY = _b * x + _d * y + _f;
            }
        }
    }
}
