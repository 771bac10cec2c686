/*
 * Writes one or more detail drawings to a PDF, one page per sheet, each page sized to that sheet.
 * The drawing is produced by the same DetailRenderer.Draw call that draws on screen, aimed at a
 * private canvas that turns sheet millimetres into PDF points. Shapes therefore become PDF path,
 * fill, stroke, clip and text operations. Measurer gives the renderer text widths in millimetres
 * taken from the same PDF fonts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PECore.Pdf;
using PEActs;

namespace PEDetail
{
    /// <summary>Експорт на детайл в PDF — същият чертеж като екрана, без растеризация.</summary>
    public static class DetailPdfExport
    {
        /// <summary>Милиметър на лист → типографски точки.</summary>
        public const double PointsPerMm = 2.834645669291339;

        public static void Save(string path, DetailDocumentModel document, PdfFont regular, PdfFont bold)
        {
            // File.Create overwrites an existing file, and the stream is closed even when export
            // fails.
            using (var stream = File.Create(path))
            {
                Save(stream, document, regular, bold);
            }
        }

        public static void Save(Stream output, DetailDocumentModel document,
            PdfFont regular, PdfFont bold)
        {
            // A single drawing is exported as a list of one, and the drawing's title becomes the
            // PDF title.
            Save(output, new[] { document }, regular, bold, document.Title);
        }

        /// <summary>Няколко детайла — по един лист на страница.</summary>
        public static void Save(Stream output, IEnumerable<DetailDocumentModel> documents,
            PdfFont regular, PdfFont bold, string title)
        {
            // A null title becomes an empty string. All pages are collected first, and the PDF is
            // written only after the last drawing is drawn.
            var pdf = new PdfDocument { Title = title ?? string.Empty };
            foreach (var document in documents)
            {
                // Each page takes its own drawing's sheet size. An A3 landscape sheet of 420 × 297
                // mm gives a page of about 1190.6 × 841.9 points.
                var page = pdf.AddPage(document.Sheet.Width * PointsPerMm,
                    document.Sheet.Height * PointsPerMm);
                // When no bold font is given, the regular font is used for bold text, so the
                // canvas never receives a null bold font from this path.
                DetailRenderer.Draw(new PdfCanvas(page, regular, bold ?? regular), document,
                    (ICollection<DetailShape>)null, true);
            }
            pdf.Save(output);
        }

        public static void Save(string path, IEnumerable<DetailDocumentModel> documents,
            PdfFont regular, PdfFont bold, string title)
        {
            using (var stream = File.Create(path))
            {
                Save(stream, documents, regular, bold, title);
            }
        }

        /// <summary>Мерене на текст в милиметри чрез PDF шрифтовете.</summary>
        public static Func<string, double, bool, double> Measurer(PdfFont regular, PdfFont bold)
        {
            return (text, emSize, isBold) =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    return 0;
                }
                var font = isBold ? bold : regular;
                // Converts the em size to points, measures in points, and converts the width back
                // to millimetres. A 2.5 mm em becomes about 7.09 pt. A null bold font falls back
                // to regular.
                return (font ?? regular).Measure(text, emSize * PointsPerMm) / PointsPerMm;
            };
        }

        /// <summary>Платно върху PDF страница; милиметрите се превръщат в точки.</summary>
        private sealed class PdfCanvas : ISketchCanvas
        {
            private readonly PdfPage _page;
            private readonly PdfFont _regular;
            private readonly PdfFont _bold;

            public PdfCanvas(PdfPage page, PdfFont regular, PdfFont bold)
            {
                _page = page;
                _regular = regular;
                _bold = bold;
            }

            private static double Pt(double mm)
            {
                return mm * PointsPerMm;
            }

            /// <summary>
            /// Starts a new path and adds every figure that has at least one segment. It returns
            /// false when nothing was added, so callers can skip painting an empty path.
            /// </summary>
            private bool Build(SketchPath path)
            {
                _page.BeginPath();
                bool any = false;
                foreach (var figure in path.Figures)
                {
                    if (figure.Segments.Count == 0)
                    {
                        continue;
                    }
                    any = true;
                    // All coordinates are converted from sheet millimetres to points one by one as
                    // they are written.
                    _page.MoveTo(Pt(figure.Start.X), Pt(figure.Start.Y));
                    foreach (var segment in figure.Segments)
                    {
                        var s = segment;
                        if (s.IsCurve)
                        {
                            _page.CurveTo(Pt(s.Control1.X), Pt(s.Control1.Y),
                                Pt(s.Control2.X), Pt(s.Control2.Y), Pt(s.End.X), Pt(s.End.Y));
                        }
                        else
                        {
                            _page.LineTo(Pt(s.End.X), Pt(s.End.Y));
                        }
                    }
                    if (figure.IsClosed)
                    {
                        _page.ClosePath();
                    }
                }
                return any;
            }

            public void DrawPath(SketchPath path, string stroke, double weight,
                SketchDash dash, string fill)
            {
                // Fill comes first, so the stroke is painted over the fill's edge. The path is
                // built again for the stroke, so fill and stroke each start from their own
                // BeginPath.
                if (!string.IsNullOrEmpty(fill) && Build(path))
                {
                    _page.FillPath(Color(fill));
                }
                // A stroke needs a colour and a positive weight. A weight of 0 draws no outline at
                // all.
                if (!string.IsNullOrEmpty(stroke) && weight > 0 && Build(path))
                {
                    // The dash lengths come in millimetres for this weight and are converted to
                    // points here. A null pattern is passed on unchanged.
                    double[] dashes = SketchRenderer.DashPattern(dash, weight);
                    if (dashes != null)
                    {
                        for (int index = 0; index < dashes.Length; index++)
                        {
                            dashes[index] = Pt(dashes[index]);
                        }
                    }
                    _page.StrokePath(Pt(weight), Color(stroke), dashes);
                }
            }

            public void DrawText(string text, SketchPoint origin, double emSize,
                double angle, bool bold, string color)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                // The origin and em size are converted to points, and the angle is passed on
                // unchanged.
                _page.TextAt(bold ? _bold : _regular, Pt(emSize), Pt(origin.X), Pt(origin.Y),
                    angle, text, Color(color));
            }

            public double MeasureText(string text, double emSize, bool bold)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return 0;
                }
                // Uses the same font choice as DrawText. The point width is divided back into
                // millimetres for the renderer.
                return (bold ? _bold : _regular).Measure(text, Pt(emSize)) / PointsPerMm;
            }

            public void PushClip(SketchPath path)
            {
                // The graphics state is saved even when the path is empty, so each PopClip has a
                // matching SaveState. An empty path clips nothing.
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
                // Turns the colour string into RGB bytes through SketchColors.ToRgb for the PDF
                // colour.
                SketchColors.ToRgb(color, out red, out green, out blue);
                return new PdfColor(red, green, blue);
            }
        }
    }
}
