/*
 * Renders a rectangular region of a page into a managed BGRA buffer, four bytes per pixel on a
 * white background, and returns it with the scale actually used. ClampScale first limits the
 * scale, so neither side exceeds 8192 pixels and the area stays at most 16 million pixels.
 * RenderThumbnail derives a scale from a target height and then follows the same path.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaDor.Pdf
{
    public sealed class PdfBitmapData
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int Stride { get; internal set; }
        public byte[] Pixels { get; internal set; }
        /// <summary>
        /// The scale after clamping, which can be smaller than the one requested. Pixel positions
        /// divided by it give page units.
        /// </summary>
        public double Scale { get; internal set; }
    }

    public static class PdfPageRenderer
    {
        public const int MaxRenderDimension = 8192;
        public const double MaxRenderPixels = 16000000;

        public static PdfBitmapData Render(PdfiumDocument document, int pageIndex, PdfRectangleModel region, double scale)
        {
            return Render(document, pageIndex, region, scale, null);
        }

        public static PdfBitmapData Render(PdfiumDocument document, int pageIndex, PdfRectangleModel region, double scale, Func<bool> isObsolete)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (region == null || region.IsEmpty) throw new ArgumentException("Празна област за рендиране.", "region");

            scale = ClampScale(region, scale);
            // Sizes are rounded up and never fall below one pixel.
            var width = Math.Max(1, (int)Math.Ceiling(region.Width * scale));
            var height = Math.Max(1, (int)Math.Ceiling(region.Height * scale));
            var stride = width * 4;
            byte[] pixels;

            lock (PdfiumLibrary.SyncRoot)
            {
                // Checked after the lock is taken, so a request that became obsolete while waiting
                // returns null without rendering.
                if (isObsolete != null && isObsolete())
                    return null;
                pixels = new byte[stride * height];
                var info = document.GetPageInfo(pageIndex);
                var page = document.LoadPage(pageIndex);
                var pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                try
                {
                    // The PDFium bitmap wraps the pinned array, so rendering writes straight into
                    // pixels. It is destroyed before the array is unpinned.
                    var bitmap = PdfiumNative.FPDFBitmap_CreateEx(width, height, PdfiumNative.FPDFBitmap_BGRA, pinned.AddrOfPinnedObject(), stride);
                    if (bitmap == IntPtr.Zero) throw new OutOfMemoryException("Няма памет за рендиране на страницата.");
                    try
                    {
                        PdfiumNative.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF);
                        PdfiumNative.FPDF_RenderPageBitmap(
                            bitmap,
                            page,
                            -(int)Math.Round(region.X * scale),
                            -(int)Math.Round(region.Y * scale),
                            Math.Max(1, (int)Math.Round(info.Width * scale)),
                            Math.Max(1, (int)Math.Round(info.Height * scale)),
                            0,
                            PdfiumNative.FPDF_ANNOT);
                    }
                    finally
                    {
                        PdfiumNative.FPDFBitmap_Destroy(bitmap);
                    }
                }
                finally
                {
                    pinned.Free();
                    PdfiumNative.FPDF_ClosePage(page);
                }
            }

            return new PdfBitmapData { Width = width, Height = height, Stride = stride, Pixels = pixels, Scale = scale };
        }

        public static PdfBitmapData RenderThumbnail(PdfiumDocument document, int pageIndex, PdfRectangleModel visibleRegion, int maxHeightPixels)
        {
            // For example, 200 pixels over a region 800 high gives scale 0.25. The divisor is at
            // least 1, and the scale never falls below 0.01.
            var scale = Math.Max(0.01, maxHeightPixels / Math.Max(1, visibleRegion.Height));
            return Render(document, pageIndex, visibleRegion, scale);
        }

        public static double ClampScale(PdfRectangleModel region, double scale)
        {
            return ClampScale(region, scale, MaxRenderDimension, MaxRenderPixels);
        }

        public static double ClampScale(PdfRectangleModel region, double scale, int maxDimension, double maxPixels)
        {
            // Limits passed in can only tighten the built-in caps, never raise them.
            maxDimension = Math.Min(maxDimension, MaxRenderDimension);
            maxPixels = Math.Min(maxPixels, MaxRenderPixels);
            if (double.IsNaN(scale) || scale <= 0) scale = 1;
            if (region.Width * scale > maxDimension) scale = maxDimension / region.Width;
            if (region.Height * scale > maxDimension) scale = maxDimension / region.Height;
            var pixels = (region.Width * scale) * (region.Height * scale);
            // For example, a 1000 × 1000 region at scale 10 is first cut to 8.192 by the side
            // limit. That still makes about 67.1 million pixels, so the scale is multiplied by
            // about 0.488, giving about 4.0 and 4000 × 4000 pixels.
            if (pixels > maxPixels) scale *= Math.Sqrt(maxPixels / pixels);
            return scale;
        }
    }
}
