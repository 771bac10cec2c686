/*
 * One displayed page: the open PDF and the takeoff page that points into it. The region shown is
 * the page's visible rectangle (the trim, or the whole page) taken when the source is created; a
 * new trim makes the view model create a new source. Render draws that region at a given scale.
 */
using System;
using EldaDor;
using EldaDor.Pdf;

namespace EldaDorView
{
    /// <summary>The page shown by PdfViewport.</summary>
    public sealed class PdfPageSource
    {
        public PdfPageSource(PdfiumDocument document, QuantityPageModel page)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (page == null) throw new ArgumentNullException("page");
            Document = document;
            Page = page;
            Region = page.VisibleRectangle;
        }

        public PdfiumDocument Document { get; private set; }

        public QuantityPageModel Page { get; private set; }

        /// <summary>The shown part of the page in page units, top-left origin.</summary>
        public PdfRectangleModel Region { get; private set; }

        /// <summary>Renders the region; null when isObsolete reports the request as stale.</summary>
        public PdfBitmapData Render(double scale, Func<bool> isObsolete)
        {
            return PdfPageRenderer.Render(Document, Page.SourcePageIndex, Region, scale, isObsolete);
        }
    }
}
