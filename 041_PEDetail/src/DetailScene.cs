/*
 * Keeps the sheet as retained geometry so that picking, box selection and snapping work from what
 * was actually drawn, without repainting. Build runs the renderer into a private Recorder whose
 * current Item is switched before each draw call, so one recorder fills many items. Items are
 * stored in draw order, and ItemAt and ItemsIn read that order back to find what is on top.
 * SnapGeometry works apart from the scene: it collects snap targets directly from the document's
 * shapes for a view.
 */
using System;
using System.Collections.Generic;
using PEActs;

namespace PEDetail
{
    /// <summary>
    /// One retained item of the composed sheet: what the renderer drew for a shape or a frame, kept as
    /// sheet-space polylines and filled outlines so the editor can hit-test and grip a thing without repainting it.
    /// </summary>
    public sealed class DetailSceneItem
    {
        /// <summary>
        /// Kind decides how hit-tests treat the item; View is null for the title block and legend;
        /// Shape is set only for shape items; Locked is only ever set for shapes.
        /// </summary>
        public DetailSceneKind Kind;
        public DetailView View;
        public DetailShape Shape;
        public bool Locked;

        /// <summary>
        /// Starts empty and is widened point by point as the Recorder records, so an item that drew
        /// nothing keeps empty bounds.
        /// </summary>
        public SketchBounds Bounds = SketchBounds.Empty;
        /// <summary>
        /// Lines holds stroked or open polylines; Areas holds filled outlines of three or more
        /// points, plus text boxes and frames.
        /// </summary>
        public readonly List<List<SketchPoint>> Lines = new List<List<SketchPoint>>();
        public readonly List<List<SketchPoint>> Areas = new List<List<SketchPoint>>();

        /// <summary>Whether an edge of the item is within <paramref name="tolerance"/> of a point.</summary>
        public bool HitsLine(SketchPoint point, double tolerance)
        {
            foreach (List<SketchPoint> polyline in Lines)
            {
                // Any one polyline within tolerance is enough, so the loop stops at the first hit.
                if (DetailGeometry.DistanceToPolyline(polyline, point) <= tolerance) return true;
            }
            return false;
        }

        /// <summary>Whether a point falls inside one of the item's fills.</summary>
        public bool HitsArea(SketchPoint point)
        {
            foreach (List<SketchPoint> area in Areas)
            {
                // A point inside any one fill counts as a hit.
                if (DetailGeometry.IsInside(area, point)) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The painted sheet, retained. The renderer draws into a recorder instead of a screen, so selection, boxing,
    /// grips and dragging work from the same geometry that is on screen.
    /// </summary>
    public sealed class DetailScene
    {
        /// <summary>
        /// Order is draw order, so a later item lies above an earlier one.
        /// </summary>
        public readonly List<DetailSceneItem> Items = new List<DetailSceneItem>();

        /// <summary>Compose the renderer's drawing into scene items instead of painting them.</summary>
        public static DetailScene Build(DetailDocumentModel document, Func<string, double, bool, double> measure)
        {
            // Items are added as title block first, then each view's shapes and title, then the
            // legend, which is also their stacking order.
            DetailScene scene = new DetailScene();
            Recorder recorder = new Recorder(measure);

            if (document.Sheet.TitleBlock)
            {
                // The title block is not drawn through the recorder; its frame is added as a
                // single rectangular fill.
                DetailSceneItem item = new DetailSceneItem { Kind = DetailSceneKind.TitleBlock };
                SketchBounds frame = DetailRenderer.TitleBlockBounds(document.Sheet);
                item.Bounds = frame;
                item.Areas.Add(new List<SketchPoint>
                {
                    new SketchPoint(frame.Left, frame.Top), new SketchPoint(frame.Right, frame.Top),
                    new SketchPoint(frame.Right, frame.Bottom), new SketchPoint(frame.Left, frame.Bottom)
                });
                scene.Items.Add(item);
            }

            foreach (DetailView view in document.Views)
            {
                DetailTransform transform = DetailTransform.ForView(view);
                foreach (DetailShape shape in view.Shapes)
                {
                    if (!document.IsVisible(shape)) continue;

                    // The lock state is read once here, and hit-tests then skip locked items.
                    DetailSceneItem item = new DetailSceneItem { Kind = DetailSceneKind.Shape, View = view, Shape = shape, Locked = document.IsLocked(shape) };
                    // Every draw call below now records into this item until Item is switched
                    // again.
                    recorder.Item = item;
                    DetailRenderer.DrawShape(recorder, document, shape, transform, 0);
                    // A shape that recorded nothing, for example one drawn wholly inside a clip,
                    // is left out of the scene and cannot be picked.
                    if (!item.Bounds.IsEmpty) scene.Items.Add(item);
                }

                // Titles are recorded only for non-paper views that show a named title, and are
                // added even if their bounds stay empty.
                if (!view.Paper && view.ShowTitle && !string.IsNullOrEmpty(view.Name))
                {
                    DetailSceneItem item = new DetailSceneItem { Kind = DetailSceneKind.ViewTitle, View = view };
                    recorder.Item = item;
                    DetailRenderer.DrawViewTitle(recorder, view);
                    scene.Items.Add(item);
                }
            }

            DetailSceneItem legend = new DetailSceneItem { Kind = DetailSceneKind.Legend };
            // With no current item the recorder ignores the legend's own strokes and text; only
            // the frame that DrawLegend returns becomes the legend's single rectangular fill.
            recorder.Item = null;
            SketchBounds frameBounds = DetailRenderer.DrawLegend(recorder, document);
            if (!frameBounds.IsEmpty)
            {
                legend.Bounds = frameBounds;
                legend.Areas.Add(new List<SketchPoint>
                {
                    new SketchPoint(frameBounds.Left, frameBounds.Top), new SketchPoint(frameBounds.Right, frameBounds.Top),
                    new SketchPoint(frameBounds.Right, frameBounds.Bottom), new SketchPoint(frameBounds.Left, frameBounds.Bottom)
                });
                scene.Items.Add(legend);
            }

            return scene;
        }

        /// <summary>The items of one view, so fitting can wrap what is in it without the paper around it.</summary>
        public SketchBounds ContentBounds(DetailView view)
        {
            // Returns empty when the view has no shapes or title in the scene; the title block and
            // legend never match because their View is null.
            SketchBounds bounds = SketchBounds.Empty;
            foreach (DetailSceneItem item in Items)
            {
                if (item.View != view) continue;
                if (item.Kind == DetailSceneKind.Shape || item.Kind == DetailSceneKind.ViewTitle) bounds.Include(item.Bounds);
            }
            return bounds;
        }

        /// <summary>
        /// Returns the first item for the shape, or null when the shape was hidden or drew nothing
        /// and so never entered the scene.
        /// </summary>
        public DetailSceneItem Find(DetailShape shape)
        {
            foreach (DetailSceneItem item in Items)
            {
                if (item.Shape == shape) return item;
            }
            return null;
        }

        /// <summary>
        /// The top item under a sheet point. Drawn in order, the last one is on top; hairlines are hit with a
        /// tolerance and around their position so a thin line takes a click without demanding a pixel's accuracy.
        /// </summary>
        public DetailSceneItem ItemAt(SketchPoint point, double tolerance, bool shapesOnly)
        {
            // Lines first, anywhere they are, because a wall is more often meant than the filled paper it crosses.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                DetailSceneItem item = Items[i];
                // Locked items are never picked, and with shapesOnly set, titles, title blocks and
                // legends are skipped.
                if (item.Locked || (shapesOnly && item.Kind != DetailSceneKind.Shape)) continue;
                if (item.Kind == DetailSceneKind.Shape && item.HitsLine(point, tolerance)) return item;
            }

            DetailSceneItem best = null;
            double bestArea = double.MaxValue;
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                DetailSceneItem item = Items[i];
                if (item.Locked || (shapesOnly && item.Kind != DetailSceneKind.Shape)) continue;
                // The cheap bounds test runs first, so the polygon test only runs for items whose
                // box holds the point.
                if (!item.Bounds.Contains(point) || !item.HitsArea(point)) continue;

                // A filled label or a layer's paper is larger than the thing inside it; the smallest fill
                // under the point is the intended target, and equal fills prefer the later, drawn one.
                double weight = item.Bounds.Width * item.Bounds.Height * (item.Kind == DetailSceneKind.Shape ? 1 : 1e6);
                // Strict less-than keeps the first of equal weights, which in this backward loop
                // is the later one.
                if (weight < bestArea)
                {
                    bestArea = weight;
                    best = item;
                }
            }
            return best;
        }

        /// <summary>The lines that a boxed area takes. Window-select takes only what is wholly inside it;
        /// crossing-select takes what the frame touches — the two selections a draftsman knows.</summary>
        public List<DetailSceneItem> ItemsIn(SketchBounds area, bool crossing)
        {
            // Only unlocked shape items are considered; titles, the title block and the legend are
            // never boxed.
            List<DetailSceneItem> found = new List<DetailSceneItem>();
            foreach (DetailSceneItem item in Items)
            {
                if (item.Kind != DetailSceneKind.Shape || item.Locked) continue;
                // Containment alone satisfies both modes; for crossing, the bounds overlap test is
                // only a pre-check before the exact geometry test in Touches.
                if (area.Contains(item.Bounds) || (crossing && area.Intersects(item.Bounds) && Touches(item, area))) found.Add(item);
            }
            return found;
        }

        private static bool Touches(DetailSceneItem item, SketchBounds area)
        {
            // Five corner points close the box as a loop, giving its four edges as consecutive
            // pairs.
            SketchPoint[] edges = new[]
            {
                new SketchPoint(area.Left, area.Top), new SketchPoint(area.Right, area.Top),
                new SketchPoint(area.Right, area.Bottom), new SketchPoint(area.Left, area.Bottom), new SketchPoint(area.Left, area.Top)
            };
            foreach (List<List<SketchPoint>> shapes in new[] { item.Lines, item.Areas })
            {
                foreach (List<SketchPoint> polyline in shapes)
                {
                    for (int i = 0; i < polyline.Count; i++)
                    {
                        // A vertex inside the box is enough, which covers short segments that lie
                        // wholly inside it.
                        if (area.Contains(polyline[i])) return true;
                        if (i == 0) continue;
                        for (int edge = 1; edge < edges.Length; edge++)
                        {
                            SketchPoint cross;
                            // Each segment of the item is tested against each of the box's four
                            // edges.
                            if (DetailGeometry.IntersectSegments(polyline[i - 1], polyline[i], edges[edge - 1], edges[edge], out cross)) return true;
                        }
                    }
                }
            }
            // A fill can cover the whole box without its outline crossing it.
            foreach (List<SketchPoint> fill in item.Areas)
            {
                // Testing one box corner suffices here: when no outline vertex is inside the box
                // and no outline crosses its edges, a fill that holds one corner holds the whole
                // box.
                if (DetailGeometry.IsInside(fill, edges[0])) return true;
            }
            return false;
        }

        /// <summary>
        /// The geometry a sketch point can snap to, in sheet space: every line of the view and, for a fragment,
        /// of its source view; for an ellipse its centre and the four points at the ends of its axes; for an arc
        /// its end points and its centre when it has one. Shapes in <paramref name="ignore"/> are left out so a
        /// sketch never snaps to itself.
        /// </summary>
        public static void SnapGeometry(DetailDocumentModel document, DetailView view, ICollection<DetailShape> ignore, List<List<SketchPoint>> polylines, List<SketchPoint> centers)
        {
            // With no view, nothing is added to the caller's lists.
            if (view == null) return;
            DetailTransform transform = DetailTransform.ForView(view);
            // Results are appended to the caller's lists, which are not cleared, so several calls
            // accumulate.
            Collect(document, view.Shapes, transform, ignore, polylines, centers);
            if (view.IsFragment)
            {
                DetailView source = document.FindView(view.Source);
                // The source view's shapes are mapped with the fragment's own transform, so they
                // land where the fragment shows them on the sheet.
                if (source != null) Collect(document, source.Shapes, transform, ignore, polylines, centers);
            }
        }

        private static void Collect(DetailDocumentModel document, IEnumerable<DetailShape> shapes, DetailTransform transform, ICollection<DetailShape> ignore, List<List<SketchPoint>> polylines, List<SketchPoint> centers)
        {
            foreach (DetailShape shape in shapes)
            {
                // Only visible geometric shapes are snap targets; text and other non-geometry
                // kinds are skipped.
                if (!shape.IsGeometry || !document.IsVisible(shape)) continue;
                if (ignore != null && ignore.Contains(shape)) continue;
                // This skips shapes with too few points for their kind before the ellipse and arc
                // branches read Points by index.
                if (shape.Points.Count < DetailGeometry.MinimumPoints(shape.Kind)) continue;

                if (shape.Kind == DetailShapeKind.Ellipse)
                {
                    // Two opposite corners define the ellipse's frame, and its centre and axis
                    // ends come from that frame.
                    SketchBounds frame = SketchBounds.FromPoints(shape.Points[0], shape.Points[1]);
                    SketchPoint center = frame.Center;
                    centers.Add(transform.Apply(center));
                    // Each axis end is added as a one-point polyline, so it acts as a point target
                    // rather than an edge.
                    polylines.Add(transform.Apply(new List<SketchPoint> { new SketchPoint(frame.Left, center.Y) }));
                    polylines.Add(transform.Apply(new List<SketchPoint> { new SketchPoint(frame.Right, center.Y) }));
                    polylines.Add(transform.Apply(new List<SketchPoint> { new SketchPoint(center.X, frame.Top) }));
                    polylines.Add(transform.Apply(new List<SketchPoint> { new SketchPoint(center.X, frame.Bottom) }));
                    continue;
                }
                if (shape.Kind == DetailShapeKind.Arc)
                {
                    // The arc runs through three points; only the first and last are ends, and the
                    // centre is added only when the three points define a valid arc.
                    SketchArc arc = SketchGeometry.ArcThrough(shape.Points[0], shape.Points[1], shape.Points[2]);
                    if (arc.IsValid) centers.Add(transform.Apply(arc.Center));
                    polylines.Add(transform.Apply(new List<SketchPoint> { shape.Points[0] }));
                    polylines.Add(transform.Apply(new List<SketchPoint> { shape.Points[2] }));
                    continue;
                }

                // All other kinds snap to their full outline as the geometry layer flattens it.
                foreach (List<SketchPoint> polyline in DetailGeometry.Polylines(document, shape, 0))
                {
                    polylines.Add(transform.Apply(polyline));
                }
            }
        }

        /// <summary>
        /// Stands in for the screen canvas during Build, turning paths and text into lines and
        /// fills on the current Item.
        /// </summary>
        private sealed class Recorder : ISketchCanvas
        {
            private readonly Func<string, double, bool, double> _measure;
            public DetailSceneItem Item;
            /// <summary>
            /// Depth of nested clips; recording is off while it is above zero.
            /// </summary>
            private int _clip;

            public Recorder(Func<string, double, bool, double> measure)
            {
                _measure = measure;
            }

            public void DrawPath(SketchPath path, string stroke, double weight, SketchDash dash, string fill)
            {
                // Geometry drawn inside a clip is not recorded.
                if (_clip > 0 || Item == null) return;

                // A path counts as filled only when it has a fill colour; strokes alone go to
                // Lines.
                bool filled = !string.IsNullOrEmpty(fill);
                foreach (List<SketchPoint> polyline in path.Flatten())
                {
                    if (polyline.Count == 0) continue;
                    foreach (SketchPoint point in polyline) Item.Bounds.Include(point);
                    // A filled polyline with fewer than three points cannot enclose anything, so
                    // it is kept as a line for edge hits.
                    if (filled && polyline.Count >= 3) Item.Areas.Add(polyline);
                    else Item.Lines.Add(polyline);
                }
            }

            public void DrawText(string text, SketchPoint origin, double emSize, double angle, bool bold, string color)
            {
                if (_clip > 0 || Item == null || string.IsNullOrEmpty(text)) return;

                // A string is recorded as its box around the baseline, turned with the text.
                double width = _measure(text, emSize, bold);
                // The box spans 0.8 em on one side of the baseline and 0.25 em on the other; at
                // emSize 10 that is offsets of -8 and +2.5 from the origin.
                List<SketchPoint> box = new List<SketchPoint>
                {
                    origin.Offset(0, -emSize * 0.8), origin.Offset(width, -emSize * 0.8),
                    origin.Offset(width, emSize * 0.25), origin.Offset(0, emSize * 0.25)
                };
                for (int i = 0; i < box.Count; i++)
                {
                    // Each corner is rotated about the text origin, and bounds are widened from
                    // the turned corners.
                    box[i] = DetailGeometry.Rotate(box[i], origin, angle);
                    Item.Bounds.Include(box[i]);
                }
                Item.Areas.Add(box);
            }

            public double MeasureText(string text, double emSize, bool bold)
            {
                return _measure(text, emSize, bold);
            }

            public void PushClip(SketchPath path)
            {
                // The clip path is ignored; only the nesting depth matters, so each push needs a
                // matching pop.
                _clip++;
            }

            public void PopClip()
            {
                _clip--;
            }
        }
    }
}
