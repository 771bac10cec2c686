/*
 * Maps drawing coordinates through a six-entry affine matrix. Apply sends points, point lists and
 * whole paths forward, Invert brings single points back, and Then chains two transforms into one.
 * ForView builds the sheet placement for a scaled, possibly clipped view, and ForInsert builds the
 * placement for a rotated, scaled or mirrored copy. Every operation returns a new value and leaves
 * the current one unchanged.
 */
using System;
using System.Collections.Generic;
using PEActs;

namespace PEDetail
{
    // 2D affine transform expressed as matrix entries. The 2x2 part maps sketch
    // coordinates into the transformed space; (Tx, Ty) is the translation. Used to
    // place a detail view's frozen copy of the model and to place an inserted copy.
    public struct DetailTransform
    {
        /// <summary>
        /// A and B give where the x unit vector lands and C and D where the y unit vector lands, so
        /// x' = A x + C y + Tx and y' = B x + D y + Ty.
        /// </summary>
        public double A, B, C, D, Tx, Ty;

        public static DetailTransform Identity
        {
            get { return new DetailTransform { A = 1, B = 0, C = 0, D = 1, Tx = 0, Ty = 0 }; }
        }

        public double Factor
        {
            // Square root of the absolute determinant: scaling by 3 gives determinant 9 and Factor
            // 3, and a mirror's negative determinant is hidden by Abs.
            get { return Math.Sqrt(Math.Abs(A * D - B * C)); }
        }

        public SketchPoint Apply(SketchPoint point)
        {
            return new SketchPoint(A * point.X + C * point.Y + Tx, B * point.X + D * point.Y + Ty);
        }

        public SketchPoint Invert(SketchPoint point)
        {
            double det = A * D - B * C;
            // A near-zero determinant means the matrix collapses the plane, so the point comes
            // back unchanged rather than dividing by almost zero.
            if (Math.Abs(det) < 1e-12)
            {
                return point;
            }
            double x = point.X - Tx;
            double y = point.Y - Ty;
            // Translation is removed first, then the 2x2 inverse (D, -C; -B, A) divided by det is
            // applied.
            return new SketchPoint((D * x - C * y) / det, (A * y - B * x) / det);
        }

        // The transform that applies inner first, then this.
        public DetailTransform Then(DetailTransform inner)
        {
            // Example: inner translating by Tx = 5 and this scaling by A = D = 2 gives Tx = 10, so
            // x = 0 lands at 10.
            return new DetailTransform
            {
                A = A * inner.A + C * inner.B,
                B = B * inner.A + D * inner.B,
                C = A * inner.C + C * inner.D,
                D = B * inner.C + D * inner.D,
                Tx = A * inner.Tx + C * inner.Ty + Tx,
                Ty = B * inner.Tx + D * inner.Ty + Ty,
            };
        }

        public List<SketchPoint> Apply(IList<SketchPoint> points)
        {
            List<SketchPoint> list = new List<SketchPoint>(points.Count);
            foreach (SketchPoint p in points)
            {
                list.Add(Apply(p));
            }
            return list;
        }

        public SketchPath Apply(SketchPath path)
        {
            SketchPath result = new SketchPath();
            foreach (SketchFigure figure in path.Figures)
            {
                // Each figure is rebuilt from its mapped start, and curves keep both mapped
                // control points, since mapping a cubic curve's controls maps the curve itself.
                SketchFigure copy = result.Begin(Apply(figure.Start));
                foreach (SketchSegment segment in figure.Segments)
                {
                    if (segment.IsCurve)
                    {
                        copy.CurveTo(Apply(segment.Control1), Apply(segment.Control2), Apply(segment.End));
                    }
                    else
                    {
                        copy.LineTo(Apply(segment.End));
                    }
                }
                copy.IsClosed = figure.IsClosed;
            }
            return result;
        }

        // Sheet-space mapping for a view's frozen copy: the model is scaled by
        // 1/Scale and placed at the view position; for a fragment the clip
        // rectangle's top-left is shifted to the view position.
        public static DetailTransform ForView(DetailView view)
        {
            if (view == null || view.Paper)
            {
                return DetailTransform.Identity;
            }
            // A zero or negative Scale falls back to 1, avoiding division by zero.
            double scale = view.Scale > 0 ? view.Scale : 1;
            double clipLeft = 0, clipTop = 0;
            if (view.IsFragment)
            {
                SketchBounds clip = view.ClipBounds;
                clipLeft = clip.Left;
                clipTop = clip.Top;
            }
            // Example: Scale 4, view X 100 and clip left 40 give Tx = 100 - 10 = 90, so model x 40
            // maps to 40/4 + 90 = 100, the view position.
            return new DetailTransform
            {
                A = 1 / scale, B = 0, C = 0, D = 1 / scale,
                Tx = view.X - clipLeft / scale, Ty = view.Y - clipTop / scale,
            };
        }

        public static DetailTransform ForInsert(DetailShape insert)
        {
            // A near-zero factor falls back to 1 so the copy never collapses to a point.
            double factor = Math.Abs(insert.Factor) < 1e-9 ? 1 : insert.Factor;
            double angle = insert.Angle * Math.PI / 180.0;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            // Mirroring negates only A and B, the image of the x axis.
            double mirror = insert.Mirror ? -1 : 1;
            // The first insert point supplies the translation, and the default value is used when
            // there are no points.
            SketchPoint origin = insert.Points.Count > 0 ? insert.Points[0] : default(SketchPoint);
            return new DetailTransform
            {
                A = c * factor * mirror, B = -s * factor * mirror,
                C = s * factor, D = c * factor,
                Tx = origin.X, Ty = origin.Y,
            };
        }
    }
}
