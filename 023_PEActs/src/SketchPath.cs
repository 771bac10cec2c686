/*
 * Describes sketch outlines as figures made of straight and cubic Bezier segments, each segment
 * continuing from the end of the one before. SketchPath owns the figure list; Begin and Polyline
 * add figures, and LineTo and CurveTo append segments to a figure. Flatten turns every figure into
 * a plain point list, approximating each curve with fixed straight steps.
 */
using System.Collections.Generic;

namespace PEActs {
    /// <summary>
    /// A figure's segments store only their end points, and each segment starts where the previous
    /// one ends, beginning at Start.
    /// </summary>
    public sealed class SketchFigure {
        public SketchPoint Start;
        public readonly List<SketchSegment> Segments = new List<SketchSegment>();
        public bool IsClosed;

        public SketchFigure(SketchPoint start) { Start = start; }

        /// <summary>
        /// Returns the same figure, so calls can be chained.
        /// </summary>
        public SketchFigure LineTo(SketchPoint end) {
            Segments.Add(new SketchSegment { End = end });
            return this;
        }

        /// <summary>
        /// Appends a cubic Bezier segment from the current end through two control points; returns
        /// the same figure.
        /// </summary>
        public SketchFigure CurveTo(SketchPoint control1, SketchPoint control2, SketchPoint end) {
            Segments.Add(new SketchSegment { IsCurve = true, Control1 = control1, Control2 = control2, End = end });
            return this;
        }
    }

    /// <summary>
    /// Контуры чертежа. Фигура начинается в <see cref="SketchFigure.Start"/>,
    /// дальше идут прямые и кривые Безье.
    /// </summary>
    public sealed class SketchPath {
        public readonly List<SketchFigure> Figures = new List<SketchFigure>();

        public SketchFigure Begin(SketchPoint start) {
            var figure = new SketchFigure(start);
            Figures.Add(figure);
            return figure;
        }

        /// <summary>
        /// An empty list gives a path with no figures, and a single point gives a figure with no
        /// segments.
        /// </summary>
        public static SketchPath Polyline(IList<SketchPoint> points, bool closed) {
            var path = new SketchPath();
            if (points.Count == 0) return path;
            var figure = path.Begin(points[0]);
            for (int i = 1; i < points.Count; i++) figure.LineTo(points[i]);
            figure.IsClosed = closed;
            return path;
        }

        /// <summary>
        /// Раскладывает контуры в точки: кривую Безье делит прямыми.
        /// </summary>
        public List<List<SketchPoint>> Flatten() {
            // Every curve becomes exactly this many straight pieces, however long or bent it is.
            const int steps = 12;
            var result = new List<List<SketchPoint>>();
            foreach (var figure in Figures) {
                var points = new List<SketchPoint> { figure.Start };
                var current = figure.Start;
                foreach (var segment in figure.Segments) {
                    if (segment.IsCurve) {
                        // The loop starts at 1 because the curve's start point (t = 0) is already
                        // in the list as the previous segment's end.
                        for (int i = 1; i <= steps; i++) {
                            double t = (double)i / steps, u = 1 - t;
                            // These are the cubic Bezier weights, and they always sum to 1. For
                            // example, at t = 0.5 they are 0.125, 0.375, 0.375 and 0.125.
                            double a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, d = t * t * t;
                            points.Add(new SketchPoint(
                                a * current.X + b * segment.Control1.X + c * segment.Control2.X + d * segment.End.X,
                                a * current.Y + b * segment.Control1.Y + c * segment.Control2.Y + d * segment.End.Y));
                        }
                    } else {
                        points.Add(segment.End);
                    }
                    // The next curve starts from this end point.
                    current = segment.End;
                }
                // A closed figure repeats its start point to close the outline, but only when it
                // has more than one point.
                if (figure.IsClosed && points.Count > 1) points.Add(figure.Start);
                result.Add(points);
            }
            return result;
        }
    }
}
