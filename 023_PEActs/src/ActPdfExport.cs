/*
 * Exports acts to PDF. Each act is laid out by ActLayout using a measurer backed by the same PDF
 * fonts that later draw the text, so measured widths match the output. Every resulting page
 * becomes one PDF page, and each of its items is drawn according to its kind. Sketch items are
 * scaled from millimetres into the item's rectangle by one factor, clipped to that rectangle, and
 * drawn by SketchRenderer through a private canvas that turns its paths and text into PDF page
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PECore;
using PECore.Pdf;

namespace PEActs
{
    /// <summary>
    /// Измерва текст с шрифтовете на PDF, за да се подреди страницата
    /// чрез <see cref="ActLayout"/>.
    /// </summary>
    public sealed class PdfTextMeasurer : IActTextMeasurer
    {
        private readonly PdfFont _regular;
        private readonly PdfFont _bold;

        public PdfTextMeasurer(PdfFont regular, PdfFont bold)
        {
            _regular = regular;
            // If no bold font is given, the regular one is used, so a bold font is always
            // available for measuring and drawing.
            _bold = bold ?? regular;
        }

        public PdfFont Regular
        {
            get { return _regular; }
        }

        public PdfFont Bold
        {
            get { return _bold; }
        }

        public double Measure(string text, double size, bool bold)
        {
            PdfFont font = bold ? _bold : _regular;
            return font.Measure(text, size);
        }

        public double Ascent(double size, bool bold)
        {
            PdfFont font = bold ? _bold : _regular;
            // Converts the ascender from font units to the given size: an ascender of 800 with
            // 1000 UnitsPerEm at size 10 gives 8.
            return font.Ascender * size / font.UnitsPerEm;
        }
    }

    public static class ActsPdfExport
    {
        /// <summary>
        /// Page size in PDF points, the same for every page.
        /// </summary>
        private const double PageWidth = 595.28;
        private const double PageHeight = 841.89;
        /// <summary>
        /// 72 points per inch divided by 25.4 millimetres per inch.
        /// </summary>
        private const double PointsPerMillimeter = 2.834645669291339;

        private static readonly PdfColor Ink = new PdfColor(0, 0, 0);
        private static readonly PdfColor Muted = new PdfColor(85, 92, 102);

        public static void Save(string path, ActsDocumentModel document, IList<ActModel> acts,
            PdfFont regular, PdfFont bold, string title)
        {
            // File.Create creates or truncates the file, and the stream is disposed even if
            // writing throws.
            using (FileStream stream = File.Create(path))
            {
                Save(stream, document, acts, regular, bold, title);
            }
        }

        public static void Save(Stream output, ActsDocumentModel document, IList<ActModel> acts,
            PdfFont regular, PdfFont bold, string title)
        {
            PdfTextMeasurer measurer = new PdfTextMeasurer(regular, bold);
            PdfDocument pdf = new PdfDocument { Title = title ?? String.Empty };
            foreach (ActModel act in acts)
            {
                // Pages are added in the order of acts, then in the order ActLayout returns them.
                IList<ActPage> pages = ActLayout.Build(act, ActForms.Find(act.Form), measurer);
                foreach (ActPage page in pages)
                {
                    DrawPage(pdf.AddPage(PageWidth, PageHeight), page, measurer);
                }
            }

            // With no acts or no laid-out pages, a blank page is added, so the saved PDF always
            // has at least one page.
            if (pdf.Pages.Count == 0)
            {
                pdf.AddPage(PageWidth, PageHeight);
            }

            pdf.Save(output);
        }

        private static void DrawPage(PdfPage target, ActPage page, PdfTextMeasurer measurer)
        {
            foreach (ActPageItem item in page.Items)
            {
                // Item kinds without a case here are skipped.
                switch (item.Kind)
                {
                    case ActItemKind.Text:
                        bool bold = item.Bold;
                        // Only the Muted style changes the colour. Every other style is drawn in
                        // Ink.
                        target.Text(bold ? measurer.Bold : measurer.Regular, item.Size,
                            item.X, item.Y, item.Text, item.Style == ActTextStyle.Muted ? Muted : Ink);
                        break;

                    case ActItemKind.Line:
                        target.Line(item.X, item.Y, item.X2, item.Y2, item.Weight, Ink);
                        break;

                    case ActItemKind.Frame:
                        // A frame with zero or negative weight draws nothing. Otherwise its
                        // rectangle is traced corner by corner and stroked without a dash pattern.
                        if (item.Weight > 0)
                        {
                            target.BeginPath();
                            target.MoveTo(item.X, item.Y);
                            target.LineTo(item.X + item.Width, item.Y);
                            target.LineTo(item.X + item.Width, item.Y + item.Height);
                            target.LineTo(item.X, item.Y + item.Height);
                            target.ClosePath();
                            target.StrokePath(item.Weight, Ink, null);
                        }

                        break;

                    case ActItemKind.Sketch:
                        if (item.Sketch != null)
                        {
                            DrawSketch(target, item, measurer);
                        }

                        break;
                }
            }
        }

        private static void DrawSketch(PdfPage target, ActPageItem item, PdfTextMeasurer measurer)
        {
            // One factor serves both axes: a sketch 170 mm wide in an item 340 units wide draws at
            // 2 units per mm. Sketch Height does not affect the scale, so content past the item's
            // height is clipped, not squeezed.
            PdfSketchCanvas canvas = new PdfSketchCanvas(target, measurer,
                item.X, item.Y, item.Width / item.Sketch.Width);

            // The clip is set inside a saved state and removed by RestoreState, so it does not
            // affect later items on the page.
            target.SaveState();
            target.BeginPath();
            target.MoveTo(item.X, item.Y);
            target.LineTo(item.X + item.Width, item.Y);
            target.LineTo(item.X + item.Width, item.Y + item.Height);
            target.LineTo(item.X, item.Y + item.Height);
            target.ClosePath();
            target.ClipPath();
            SketchRenderer.Draw(canvas, item.Sketch);
            target.RestoreState();
        }

        private sealed class PdfSketchCanvas : ISketchCanvas
        {
            private readonly PdfPage _page;
            private readonly PdfTextMeasurer _measurer;
            private readonly double _left;
            private readonly double _top;
            private readonly double _scale;

            public PdfSketchCanvas(PdfPage page, PdfTextMeasurer measurer, double left, double top, double scale)
            {
                _page = page;
                _measurer = measurer;
                _left = left;
                _top = top;
                _scale = scale;
            }

            private double X(SketchPoint point)
            {
                // Places a sketch point in millimetres at the item's corner plus the point times
                // the scale. Y uses the same rule.
                return _left + point.X * _scale;
            }

            private double Y(SketchPoint point)
            {
                return _top + point.Y * _scale;
            }

            /// <summary>
            /// Starts a fresh path each time and skips figures with no segments. It returns false
            /// when nothing was added, so callers do not paint an empty path.
            /// </summary>
            private bool Build(SketchPath path)
            {
                _page.BeginPath();
                bool any = false;
                foreach (SketchFigure figure in path.Figures)
                {
                    if (figure.Segments.Count == 0)
                    {
                        continue;
                    }

                    any = true;
                    _page.MoveTo(X(figure.Start), Y(figure.Start));
                    foreach (SketchSegment segment in figure.Segments)
                    {
                        if (segment.IsCurve)
                        {
                            _page.CurveTo(X(segment.Control1), Y(segment.Control1),
                                X(segment.Control2), Y(segment.Control2),
                                X(segment.End), Y(segment.End));
                        }
                        else
                        {
                            _page.LineTo(X(segment.End), Y(segment.End));
                        }
                    }

                    if (figure.IsClosed)
                    {
                        _page.ClosePath();
                    }
                }

                return any;
            }

            public void DrawPath(SketchPath path, string stroke, double weight, SketchDash dash, string fill)
            {
                // Fill and stroke each build the path again, because a PDF painting operation ends
                // the current path. The fill goes first, so the stroke draws on top of it.
                if (!String.IsNullOrEmpty(fill) && Build(path))
                {
                    _page.FillPath(Color(fill));
                }

                if (!String.IsNullOrEmpty(stroke) && weight > 0 && Build(path))
                {
                    // The pattern is computed from the weight in sketch units, so it is scaled by
                    // the same factor as the weight. A null pattern draws a solid line.
                    double[] pattern = SketchRenderer.DashPattern(dash, weight);
                    if (pattern != null)
                    {
                        for (int i = 0; i < pattern.Length; i++)
                        {
                            pattern[i] *= _scale;
                        }
                    }

                    _page.StrokePath(weight * _scale, Color(stroke), pattern);
                }
            }

            public void DrawText(string text, SketchPoint origin, double emSize, double angle, bool bold, string color)
            {
                // The font size is scaled like the geometry, and the angle is passed through
                // unchanged.
                _page.TextAt(bold ? _measurer.Bold : _measurer.Regular, emSize * _scale,
                    X(origin), Y(origin), angle, text, Color(color));
            }

            public double MeasureText(string text, double emSize, bool bold)
            {
                // Converts millimetres to points and back: a 2.5 mm em is measured at about 7.09
                // pt, and the width is returned in millimetres.
                return _measurer.Measure(text, emSize * PointsPerMillimeter, bold)
                    / PointsPerMillimeter;
            }

            public void PushClip(SketchPath path)
            {
                // The state is saved even when the path is empty, so the RestoreState in PopClip
                // always has a match. In that case no clip is applied.
                _page.SaveState();
                if (Build(path))
                {
                    _page.ClipPath();
                }
            }

            public void PopClip()
            {
                _page.RestoreState();
            }

            private static PdfColor Color(string color)
            {
                byte red, green, blue;
                // Turns the colour string into RGB bytes for the PDF.
                SketchColors.ToRgb(color, out red, out green, out blue);
                return new PdfColor(red, green, blue);
            }
        }
    }
}
