/*
 * Hosts an interactive sheet editor that turns mouse and keyboard input into edits of a
 * SketchModel, drawing it through SketchRenderer and asking SketchGeometry for hit tests, snapping
 * and transforms. Every position passes through ToSheet and ToPixel, which share _zoom (pixels per
 * millimetre) and _origin (pixel position of the sheet corner), so shapes live in millimetres
 * while grips, bands and hints are drawn in pixels. Drawing tools collect clicks in _draft until
 * PointsNeeded is reached or an open shape is finished, then Commit builds the shape with
 * BuildShape, the same method that builds the live preview. In select mode a press picks a
 * DragMode that OnMouseMove and OnMouseUp then carry out. Changes are reported through the Edited,
 * SelectionChanged, ToolChanged and StatusChanged events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PEActs;

namespace PEActsView {
    /// <summary>
    /// Keeps one sketch, one selection and one draft at a time; _drag records which gesture a mouse
    /// press started and is reset on mouse up, on Sketch replacement and when Commit releases
    /// capture.
    /// </summary>
    public sealed class SketchEditor : FrameworkElement {
        /// <summary>
        /// Bounds for _zoom in pixels per millimetre, enforced by both ZoomToFit and ZoomAt; at
        /// MinZoom a 5 mm grid step is only 3 px, which is why DrawGrid thins the grid.
        /// </summary>
        private const double MinZoom = 0.6;
        private const double MaxZoom = 60.0;
        /// <summary>
        /// Compared per axis, so a grip catches presses within 7 px horizontally and vertically, a
        /// 14 px square around the point.
        /// </summary>
        private const double GripSize = 7.0;     // пиксели, за доближаване до точка

        /// <summary>
        /// Move shifts the whole selection, Grip drags one point of one shape, Band draws a
        /// selection rectangle and Pan shifts _origin; None means presses go to the current tool or
        /// to simple selection.
        /// </summary>
        private enum DragMode {
            None,
            Move,
            Grip,
            Band,
            Pan
        }

        /// <summary>
        /// Static, so every editor instance shares one clipboard; it holds Clone results taken by
        /// Copy, and Paste shifts them after each use.
        /// </summary>
        private static readonly List<SketchShape> Copied = new List<SketchShape>();

        private SketchModel _sketch;
        public SketchEditor() {
            Focusable = true;
            FocusVisualStyle = null;
            ClipToBounds = true;
            SnapsToDevicePixels = true;
            DrawStyle = new SketchStyle();
            GridStep = 5.0;
            IsSnapEnabled = true;
            IsGridVisible = true;
            // The sheet is refitted on resize only while _autoFit is set; wheel zoom, ZoomBy and
            // panning clear it, so the user's own view survives later resizes.
            SizeChanged += delegate { if (_autoFit) ZoomToFit(); };
        }

        // ------------------------------------------------------------------
        //  външен вид

        private static readonly Brush CanvasBrush = Frozen(Color.FromRgb(233, 237, 243));
        private static readonly Brush ShadowBrush = Frozen(Color.FromArgb(48, 28, 36, 51));
        private static readonly Brush AccentBrush = Frozen(Color.FromRgb(43, 87, 151));
        private static readonly Brush SnapBrush = Frozen(Color.FromRgb(217, 130, 43));
        /// <summary>
        /// BandFill marks a left-to-right band and CrossingFill a right-to-left one; both are
        /// translucent so shapes under the band stay visible.
        /// </summary>
        private static readonly Brush BandFill = Frozen(Color.FromArgb(34, 43, 87, 151));
        private static readonly Brush CrossingFill = Frozen(Color.FromArgb(34, 46, 125, 50));

        private static readonly Pen SheetPen = FrozenPen(Color.FromRgb(176, 184, 196), 1.0);
        private static readonly Pen GridPen = FrozenPen(Color.FromRgb(228, 232, 238), 1.0);
        private static readonly Pen GridStrongPen = FrozenPen(Color.FromRgb(207, 214, 223), 1.0);
        private static readonly Pen AccentPen = FrozenPen(Color.FromRgb(43, 87, 151), 1.0);
        private static readonly Pen SnapPen = FrozenPen(Color.FromRgb(217, 130, 43), 1.5);

        /// <summary>
        /// Freezing the shared static brushes and pens makes them read-only, so WPF can reuse them
        /// on every render without change tracking.
        /// </summary>
        private static Brush Frozen(Color color) { var brush = new SolidColorBrush(color); brush.Freeze(); return brush; }
        private static Pen FrozenPen(Color color, double thickness) { var pen = new Pen(Frozen(color), thickness); pen.Freeze(); return pen; }

        public SketchModel Sketch {
            get { return _sketch; }
            // Replacing the sketch drops the selection, draft and any drag, since they refer to
            // shapes and points of the old model, then refits the view.
            set {
                _sketch = value;
                _selection.Clear();
                _draft.Clear();
                _drag = DragMode.None;
                _autoFit = true;
                ZoomToFit();
                RaiseSelectionChanged();
            }
        }

        // ------------------------------------------------------------------
        //  редактор го показва, режимът се задава отвън

        private SketchTool _tool;
        public SketchTool Tool {
            get { return _tool; }
            set {
                // Reassigning the same tool is ignored and keeps the draft; a real change discards
                // unfinished points, because they were collected for the previous tool.
                if (_tool == value) return;
                _tool = value;
                _draft.Clear();
                Cursor = value == SketchTool.Select ? Cursors.Arrow : Cursors.Cross;
                InvalidateVisual();
                RaiseStatus();
                if (ToolChanged != null) ToolChanged(this, EventArgs.Empty);
            }
        }
        public SketchStyle DrawStyle { get; set; }
        public double GridStep { get; set; }
        public bool IsSnapEnabled { get; set; }
        public bool IsOrthoEnabled { get; set; }
        public bool IsGridVisible { get; set; }
        public IList<SketchShape> Selection { get { return _selection; } }

        /// <summary>
        /// Искане за текст
        /// </summary>
        public Func<string, string, string> AskText { get; set; }
        /// <summary>
        /// Raised through RaiseEdited after changes to the model's shapes or their properties;
        /// zooming, panning and selection changes do not raise it.
        /// </summary>
        public event EventHandler Edited;
        public event EventHandler SelectionChanged;
        public event EventHandler ToolChanged;
        public event EventHandler StatusChanged;
        // ------------------------------------------------------------------
        //  колелцо увеличава, средния бутон мести, цяла рисунка

        public string StatusText { get; private set; }
        /// <summary>
        /// Reads 100 when _zoom equals DipToMillimetres; the default _zoom of 4 shows as about
        /// 105.8.
        /// </summary>
        public double ZoomPercent { get { return _zoom / DipToMillimetres * 100.0; } }

        /// <summary>
        /// Inverse of ToPixel: with _origin (30, 30) and _zoom 4, pixel (70, 50) maps to sheet
        /// point (10, 5) mm.
        /// </summary>
        private PEActs.SketchPoint ToSheet(Point pixel) {
            return new PEActs.SketchPoint((pixel.X - _origin.X) / _zoom, (pixel.Y - _origin.Y) / _zoom);
        }

        /// <summary>
        /// Sheet millimetres to control pixels; used for everything drawn outside the render
        /// transform, such as grips, draft dots and the snap hint.
        /// </summary>
        private Point ToPixel(PEActs.SketchPoint point) {
            return new Point(_origin.X + point.X * _zoom, _origin.Y + point.Y * _zoom);
        }

        // Допуска във милиметри, колкото и да е увеличен изгледът.
        private double Tolerance { get { return 6.0 / _zoom; } }

        /// Разтяга листа да се вижда цял.
        public void ZoomToFit() {
            // Below 80 px the 64 px margin would leave little or no room, so the view only
            // repaints and keeps its current zoom and origin.
            if (_sketch == null || ActualWidth < 80 || ActualHeight < 80) {
                InvalidateVisual();
                return;
            }
            // Fits the tighter of the two axes inside a 32 px margin on each side, then clamps.
            // For an 864 x 664 control and a 200 x 150 mm sheet both ratios are 4, giving _zoom 4
            // and _origin (32, 32), which centres the sheet.
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom,
                Math.Min((ActualWidth - 64) / _sketch.Width, (ActualHeight - 64) / _sketch.Height)));
            _origin = new Point((ActualWidth - _sketch.Width * _zoom) / 2.0,
                                (ActualHeight - _sketch.Height * _zoom) / 2.0);
            _autoFit = true;
            InvalidateVisual();
            RaiseStatus();
        }

        /// бутоните стъпка по стъпка.
        public void ZoomBy(double factor) {
            // Zooms about the control's centre, so whatever is in the middle of the view stays
            // there.
            ZoomAt(new Point(ActualWidth / 2.0, ActualHeight / 2.0), factor);
        }

        /// <summary>
        /// Keeps the sheet point under the pixel fixed: it is read before the zoom changes and
        /// _origin is rebuilt so ToPixel returns the same pixel. At _zoom 4, _origin (0, 0), pixel
        /// (100, 100) and factor 2, the point (25, 25) mm gives _origin (-100, -100) at _zoom 8.
        /// </summary>
        private void ZoomAt(Point pixel, double factor) {
            PEActs.SketchPoint sheet = ToSheet(pixel);
            // When the clamp cuts the factor short, the origin is still rebuilt from the clamped
            // zoom, so the point under the mouse still does not move.
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, _zoom * factor));
            _origin = new Point(pixel.X - sheet.X * _zoom, pixel.Y - sheet.Y * _zoom);
            _autoFit = false;
            InvalidateVisual();
            RaiseStatus();
        }

        /// <summary>
        /// Only ZoomPercent uses this, to express _zoom as a percentage.
        /// </summary>
        private const double DipToMillimetres = 3.7795275590551185;
        private double _zoom = 4.0;        // пиксела на милиметър, 4 е по 0,25 мм точно
        /// <summary>
        /// Pixel position of the sheet's (0, 0) corner; together with _zoom it defines both
        /// coordinate conversions.
        /// </summary>
        private Point _origin = new Point(30, 30);
        /// <summary>
        /// True while the view should follow the control size.
        /// </summary>
        private bool _autoFit = true;

        // ------------------------------------------------------------------
        //  селекция, рисуване, влачене, точка

        private readonly List<SketchShape> _selection = new List<SketchShape>();
        /// <summary>
        /// The clicks already placed for the shape being drawn, in millimetres; the live cursor is
        /// appended only when BuildDraft makes the preview.
        /// </summary>
        private readonly List<PEActs.SketchPoint> _draft = new List<PEActs.SketchPoint>();
        private DragMode _drag;
        /// <summary>
        /// Press positions: MoveSelection measures the drag from _downSheet, and the band and
        /// drag-drawing compare against _downPixel.
        /// </summary>
        private Point _downPixel;
        private Point _lastPixel;
        private PEActs.SketchPoint _downSheet;
        /// <summary>
        /// Separates a click from a drag; Move, Grip and Band only act on release when it is set.
        /// </summary>
        private bool _dragMoved;
        private SketchShape _gripShape;
        private int _gripIndex;
        /// <summary>
        /// One point list per selected shape, in the same order as _selection, copied at press time
        /// so MoveSelection can rebuild positions from them on every move.
        /// </summary>
        private List<List<PEActs.SketchPoint>> _dragOriginals;
        /// <summary>
        /// _cursor is the last mouse position in millimetres, snapped when drawing; _cursorSnapped
        /// says whether Snap found a target, which shows the snap hint and turns off ortho locking.
        /// </summary>
        private PEActs.SketchPoint _cursor;
        private bool _hasCursor;
        private bool _cursorSnapped;

        /// <summary>
        /// Draws in three layers: the sheet and grid in pixels, then shapes and the draft preview
        /// in millimetres under a clip, translate and scale, then grips, draft dots, the band and
        /// the snap hint in pixels again so they keep a fixed screen size at any zoom.
        /// </summary>
        protected override void OnRender(DrawingContext context) {
            context.DrawRectangle(CanvasBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (_sketch == null) return;

            var sheet = new Rect(_origin.X, _origin.Y, _sketch.Width * _zoom, _sketch.Height * _zoom);
            context.DrawRectangle(ShadowBrush, null, new Rect(sheet.X + 3, sheet.Y + 3, sheet.Width, sheet.Height));
            context.DrawRectangle(Brushes.White, SheetPen, sheet);
            if (IsGridVisible) DrawGrid(context, sheet);

            var typeface = TryFindResource("PE.Font.Text") as FontFamily ?? new FontFamily("Segoe UI");
            double ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            // Inner transforms apply first, so points are scaled and then translated: x mm lands
            // at _origin.X + x * _zoom, matching ToPixel. The three Pop calls below must match
            // these three pushes.
            context.PushClip(new RectangleGeometry(sheet));
            context.PushTransform(new TranslateTransform(_origin.X, _origin.Y));
            context.PushTransform(new ScaleTransform(_zoom, _zoom));
            var canvas = new PEDetailView.WpfDetailCanvas(context, typeface, ppd);
            SketchRenderer.Draw(canvas, _sketch);
            // BuildDraft returns null in select mode, before the first click or with no cursor, so
            // nothing extra is drawn then.
            SketchShape preview = BuildDraft();
            if (preview != null) SketchRenderer.Draw(canvas, preview, _sketch.Scale);
            context.Pop(); context.Pop(); context.Pop();

            DrawSelection(context);
            DrawDraftPoints(context);
            if (_drag == DragMode.Band) {
                var band = new Rect(_downPixel, _lastPixel);
                // Dragging right-to-left gives the crossing fill; OnMouseUp passes the same
                // direction test to ShapesIn.
                context.DrawRectangle(_lastPixel.X < _downPixel.X ? CrossingFill : BandFill, AccentPen, band);
            }
            // The snap hint appears only while drawing or while dragging a grip or the selection,
            // the cases where the cursor went through Snap.
            if (_hasCursor && _cursorSnapped && (_tool != SketchTool.Select || _drag == DragMode.Grip || _drag == DragMode.Move)) {
                Point hint = ToPixel(_cursor);
                context.DrawRectangle(null, SnapPen, new Rect(hint.X - 5, hint.Y - 5, 10, 10));
            }
        }

        private void DrawGrid(DrawingContext context, Rect sheet) {
            double step = GridStep;
            // A zero or negative step draws no grid; the doubling loop below would never end at
            // zero.
            if (step <= 0) return;
            while (step * _zoom < 7) step *= 2;      // нищо по-гъсто от 7 точки

            // Doubles the step until lines are at least 7 px apart: GridStep 5 at _zoom 0.6 goes 3
            // px, 6 px, 12 px, ending at 20 mm. Lines start one step in and stop just short of the
            // edges, which the sheet border already draws.
            for (double x = step; x < _sketch.Width - 1e-6; x += step) {
                // Rounding to a whole pixel and adding 0.5 centres the 1 px line on a device pixel
                // so it renders sharp instead of spread over two.
                double pixel = Math.Round(_origin.X + x * _zoom) + 0.5;
                context.DrawLine(IsStrong(x) ? GridStrongPen : GridPen,
                    new Point(pixel, sheet.Top), new Point(pixel, sheet.Bottom));
            }
            for (double y = step; y < _sketch.Height - 1e-6; y += step) {
                double pixel = Math.Round(_origin.Y + y * _zoom) + 0.5;
                context.DrawLine(IsStrong(y) ? GridStrongPen : GridPen,
                    new Point(sheet.Left, pixel), new Point(sheet.Right, pixel));
            }
        }

        /// <summary>
        /// Marks every tenth GridStep, measured against GridStep itself and not the doubled drawing
        /// step; with GridStep 5, lines at 50 and 100 mm are strong and 40 is not. The 1e-6 margin
        /// absorbs floating error from the repeated additions in DrawGrid.
        /// </summary>
        private bool IsStrong(double value) {
            double major = GridStep * 10.0;
            return Math.Abs(value / major - Math.Round(value / major)) < 1e-6;
        }

        /// <summary>
        /// A dashed bounding box is drawn only for shapes with text or when several shapes are
        /// selected; every point gets a 7 px white square, the same points OnMouseDown tests as
        /// grips.
        /// </summary>
        private void DrawSelection(DrawingContext context) {
            foreach (SketchShape shape in _selection) {
                PEActs.SketchBounds box = SketchGeometry.Bounds(shape);
                if (!box.IsEmpty && (shape.HasText || _selection.Count > 1)) {
                    Point p1 = ToPixel(new PEActs.SketchPoint(box.Left, box.Top));
                    Point p2 = ToPixel(new PEActs.SketchPoint(box.Right, box.Bottom));
                    var dash = new Pen(AccentBrush, 1.0) { DashStyle = DashStyles.Dash };
                    context.DrawRectangle(null, dash, new Rect(p1, p2));
                }
                foreach (PEActs.SketchPoint point in shape.Points) {
                    Point pixel = ToPixel(point);
                    context.DrawRectangle(Brushes.White, AccentPen,
                        new Rect(pixel.X - 3.5, pixel.Y - 3.5, 7, 7));
                }
            }
        }

        /// <summary>
        /// Marks the points already placed in the draft as 3 px dots in screen pixels.
        /// </summary>
        private void DrawDraftPoints(DrawingContext context) {
            foreach (PEActs.SketchPoint point in _draft) {
                Point pixel = ToPixel(point);
                context.DrawEllipse(AccentBrush, null, pixel, 3, 3);
            }
        }

        /// <summary>
        /// Appends the current cursor to the draft, so after one line click the preview runs from
        /// that click to the mouse; isPreview true lets Text show placeholder wording.
        /// </summary>
        private SketchShape BuildDraft() {
            if (_tool == SketchTool.Select || _draft.Count == 0 || !_hasCursor) return null;
            var points = new List<PEActs.SketchPoint>(_draft) { _cursor };
            return BuildShape(points, true);
        }

        /// <summary>
        /// Every press records its pixel and clears _dragMoved; the button, tool and click count
        /// then choose one gesture and return, so at most one of panning, draft handling, text
        /// editing, grip drag, band or move starts.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            base.OnMouseDown(e);
            // Takes keyboard focus so Escape, Enter, arrows and shortcuts reach OnKeyDown after
            // any click.
            Focus();
            if (_sketch == null) return;
            Point pixel = e.GetPosition(this);
            _downPixel = pixel;
            _lastPixel = pixel;
            _dragMoved = false;

            // The middle button pans in every tool and leaves the draft untouched.
            if (e.ChangedButton == MouseButton.Middle) {
                _drag = DragMode.Pan;
                CaptureMouse();
                Cursor = Cursors.SizeAll;
                e.Handled = true;
                return;
            }
            if (e.ChangedButton == MouseButton.Right) {
                // Right-click ends a polyline or polygon that has enough points and otherwise
                // discards the draft; with no draft the press is left unhandled.
                if (_draft.Count > 0) {
                    // контур с достатъчно точки се затваря.
                    if (!FinishOpenShape()) CancelDraft();
                    e.Handled = true;
                }
                return;
            }
            if (e.ChangedButton != MouseButton.Left) return;
            e.Handled = true;

            // The first click of a double click has already added a point, so the second finishes
            // an open shape; for other tools FinishOpenShape returns false and the click adds a
            // point as usual, which AddDraftPoint drops if it repeats the last one.
            if (_tool != SketchTool.Select) {
                if (e.ClickCount == 2 && FinishOpenShape()) return;
                // Capture lets OnMouseUp see the release even outside the control, which
                // drag-drawing relies on.
                CaptureMouse();
                AddDraftPoint(Resolve(pixel));
                return;
            }

            // режим "избор"
            PEActs.SketchPoint sheet = ToSheet(pixel);
            _downSheet = sheet;

            // A double click in select mode only opens text editing for a shape with text and
            // never starts a drag.
            if (e.ClickCount == 2) {
                SketchShape hit = SketchGeometry.ShapeAt(_sketch, sheet, Tolerance);
                if (hit != null && hit.HasText) EditText(hit);
                return;
            }

            // хващане на точка на вече избрана фигура
            foreach (SketchShape shape in _selection) {
                // Grips of selected shapes are tested before the hit test, so a press on a point
                // drags that point even when another shape lies on top; the first match wins.
                for (int i = 0; i < shape.Points.Count; i++) {
                    Point gripPixel = ToPixel(shape.Points[i]);
                    if (Math.Abs(gripPixel.X - pixel.X) <= GripSize && Math.Abs(gripPixel.Y - pixel.Y) <= GripSize) {
                        _drag = DragMode.Grip;
                        _gripShape = shape;
                        _gripIndex = i;
                        CaptureMouse();
                        return;
                    }
                }
            }

            SketchShape pressedShape = SketchGeometry.ShapeAt(_sketch, sheet, Tolerance);
            // Ctrl or Shift extends: a press on a shape toggles it, and a press on empty space
            // keeps the current selection while a band is drawn.
            bool extend = (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0;
            // Empty space starts a band; the selection itself is only updated on release if the
            // mouse moved.
            if (pressedShape == null) {
                if (!extend && _selection.Count > 0) { _selection.Clear(); RaiseSelectionChanged(); }
                _drag = DragMode.Band;
                CaptureMouse();
                InvalidateVisual();
                return;
            }
            if (extend) {
                if (!_selection.Remove(pressedShape)) _selection.Add(pressedShape);
                RaiseSelectionChanged();
                InvalidateVisual();
                return;
            }
            // Pressing a shape that is already selected keeps the whole selection, so all of it
            // can be dragged together.
            if (!_selection.Contains(pressedShape)) {
                _selection.Clear();
                _selection.Add(pressedShape);
                RaiseSelectionChanged();
            }
            _drag = DragMode.Move;
            // Snapshot of every selected shape's points, indexed like _selection, for
            // MoveSelection to offset.
            _dragOriginals = new List<List<PEActs.SketchPoint>>(
                System.Linq.Enumerable.Select(_selection, x => new List<PEActs.SketchPoint>(x.Points)));
            CaptureMouse();
            InvalidateVisual();
        }

        // ------------------------------------------------------------------
        //  рисуване

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if (_sketch == null) return;
            Point pixel = e.GetPosition(this);

            // Each drag mode updates its own state; with no drag, drawing tools resolve a snapped
            // cursor for the preview while select mode uses the raw position and only switches the
            // pointer over shapes.
            switch (_drag) {
                case DragMode.Pan:
                    // Pans by the mouse delta since the previous event, then stops auto fit so a
                    // resize does not undo the pan.
                    _origin = new Point(_origin.X + pixel.X - _lastPixel.X, _origin.Y + pixel.Y - _lastPixel.Y);
                    _autoFit = false;
                    break;
                case DragMode.Move:
                    MoveSelection(pixel);
                    break;
                case DragMode.Grip:
                    MoveGrip(pixel);
                    break;
                case DragMode.Band:
                    _dragMoved = true;
                    break;
                default:
                    if (_tool != SketchTool.Select) {
                        _cursor = Resolve(pixel);
                        _hasCursor = true;
                    } else {
                        _cursor = ToSheet(pixel);
                        _hasCursor = true;
                        _cursorSnapped = false;
                        Cursor = SketchGeometry.ShapeAt(_sketch, _cursor, Tolerance) != null ? Cursors.SizeAll : Cursors.Arrow;
                    }
                    break;
            }
            // Updated after the switch, since the pan step needs the previous position and the
            // band rectangle needs the current one.
            _lastPixel = pixel;
            InvalidateVisual();
            RaiseStatus();
        }

        private void MoveSelection(Point pixel) {
            if (_dragOriginals == null || _selection.Count == 0) return;
            // A 3 px dead zone before the first movement keeps a plain click from shifting the
            // selection.
            if (!_dragMoved && Math.Abs(pixel.X - _downPixel.X) < 3 && Math.Abs(pixel.Y - _downPixel.Y) < 3) return;
            _dragMoved = true;
            PEActs.SketchPoint to = ToSheet(pixel);
            // The offset is measured from the press and applied to the saved originals, so each
            // move replaces the previous one instead of adding to it.
            double dx = to.X - _downSheet.X;
            double dy = to.Y - _downSheet.Y;
            // Ortho keeps only the larger component: an offset of (7, 2) becomes (7, 0).
            if (IsOrthoNow) {
                if (Math.Abs(dx) >= Math.Abs(dy)) dy = 0; else dx = 0;
            }
            _cursorSnapped = false;
            // Snapping is judged for the first point of the first selected shape only; the whole
            // offset is then corrected by how far that point moved, so all shapes stay in step.
            // The snap radius is 1.5 times Tolerance, and the grid step is passed as 0 when the
            // grid is hidden.
            if (IsSnapEnabled && _dragOriginals[0].Count > 0) {
                PEActs.SketchPoint first = _dragOriginals[0][0];
                PEActs.SketchPoint snapped = SketchGeometry.Snap(_sketch, first.Offset(dx, dy), Tolerance * 1.5,
                    IsGridVisible ? GridStep : 0.0, _selection, out _cursorSnapped);
                dx = snapped.X - first.X; dy = snapped.Y - first.Y;
                _cursor = snapped; _hasCursor = true;
            }
            // Writes by index from _dragOriginals, which relies on _selection keeping the same
            // shapes and point counts during the drag.
            for (int s = 0; s < _selection.Count; s++)
                for (int p = 0; p < _selection[s].Points.Count; p++)
                    _selection[s].Points[p] = _dragOriginals[s][p].Offset(dx, dy);
        }

        /// <summary>
        /// Moves one point of _gripShape to the snapped mouse position; unlike MoveSelection it has
        /// no dead zone and keeps no originals.
        /// </summary>
        private void MoveGrip(Point pixel) {
            if (_gripShape == null) return;
            _dragMoved = true;
            PEActs.SketchPoint to = ToSheet(pixel);
            _cursorSnapped = false;
            if (IsSnapEnabled) {
                to = SketchGeometry.Snap(_sketch, to, Tolerance * 1.5, IsGridVisible ? GridStep : 0.0,
                    new[] { _gripShape }, out _cursorSnapped);
            }
            // Ortho applies only to line, polyline and leader shapes and only when no snap target
            // was found. The reference is the neighbouring point: dragging point 2 aligns it with
            // point 1, and dragging point 0 also aligns it with point 1.
            if (IsOrthoNow && !_cursorSnapped && _gripShape.Points.Count > 1
                && (_gripShape.Kind == SketchShapeKind.Line || _gripShape.Kind == SketchShapeKind.Polyline
                    || _gripShape.Kind == SketchShapeKind.Leader)) {
                int opposite = _gripIndex > 0 ? _gripIndex - 1 : 1;
                to = SketchGeometry.Ortho(_gripShape.Points[opposite], to);
            }
            _cursor = to; _hasCursor = true;
            _gripShape.Points[_gripIndex] = to;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e) {
            base.OnMouseUp(e);
            if (_sketch == null) return;
            Point pixel = e.GetPosition(this);
            // _drag is cleared first, so later mouse moves fall back to tool or hover handling
            // instead of continuing the gesture.
            DragMode finished = _drag;
            _drag = DragMode.None;
            if (IsMouseCaptured) ReleaseMouseCapture();

            switch (finished) {
                case DragMode.Pan:
                    Cursor = _tool == SketchTool.Select ? Cursors.Arrow : Cursors.Cross;
                    break;
                case DragMode.Move:
                case DragMode.Grip:
                    if (_dragMoved) RaiseEdited();      // без това щракване не е промяна
                    _dragOriginals = null;
                    _gripShape = null;
                    break;
                // A band adds the shapes it finds and never removes any; a press on empty space
                // without Ctrl or Shift has already cleared the selection. The area comes from the
                // press and release points converted to millimetres.
                case DragMode.Band:
                    if (_dragMoved) {
                        var area = PEActs.SketchBounds.FromPoints(ToSheet(_downPixel), ToSheet(pixel));
                        foreach (SketchShape hit in SketchGeometry.ShapesIn(_sketch, area, pixel.X < _downPixel.X)) {
                            if (!_selection.Contains(hit)) _selection.Add(hit);
                        }
                        RaiseSelectionChanged();
                    }
                    break;
                default:
                    // Drag-drawing: for line, rectangle, circle and ellipse the press placed the
                    // first point, and releasing more than 4 px away on either axis places the
                    // second, which completes the shape. A smaller move leaves the draft waiting
                    // for a second click.
                    if (e.ChangedButton == MouseButton.Left && _draft.Count == 1 && IsDragDrawn(_tool)) {
                        if (Math.Abs(pixel.X - _downPixel.X) > 4 || Math.Abs(pixel.Y - _downPixel.Y) > 4)
                            AddDraftPoint(Resolve(pixel));    // влачене рисува правоъгълник/окръжност
                    }
                    break;
            }
            InvalidateVisual();
        }

        private static bool IsDragDrawn(SketchTool tool) {
            return tool == SketchTool.Line || tool == SketchTool.Rectangle
                || tool == SketchTool.Circle || tool == SketchTool.Ellipse;
        }

        /// <summary>
        /// Each wheel event zooms by a fixed 1.15 about the mouse whatever the size of Delta; its
        /// sign only chooses zooming in or out.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e) {
            base.OnMouseWheel(e);
            if (_sketch == null) return;
            ZoomAt(e.GetPosition(this), e.Delta > 0 ? 1.15 : 1.0 / 1.15);
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            // The cursor is kept while drawing or dragging so the preview and snap hint stay
            // visible when the mouse leaves the control.
            if (_drag == DragMode.None && _draft.Count == 0) { _hasCursor = false; InvalidateVisual(); }
        }

        /// <summary>
        /// Shift turns ortho on temporarily; the same key also extends selection on press and gives
        /// 0.1 mm arrow steps.
        /// </summary>
        private bool IsOrthoNow { get { return IsOrthoEnabled || (Keyboard.Modifiers & ModifierKeys.Shift) != 0; } }

        /// <summary>
        /// Snaps first, then locks direction from the last draft point unless a snap target was
        /// found, so snapping to an object wins over ortho. Arc points are never locked.
        /// </summary>
        private PEActs.SketchPoint Resolve(Point pixel) {
            PEActs.SketchPoint zero = ToSheet(pixel);
            _cursorSnapped = false;
            if (IsSnapEnabled) {
                zero = SketchGeometry.Snap(_sketch, zero, Tolerance * 1.5,
                    IsGridVisible ? GridStep : 0.0, null, out _cursorSnapped);
            }
            if (IsOrthoNow && _draft.Count > 0 && !_cursorSnapped && _tool != SketchTool.Arc)
                zero = SketchGeometry.Ortho(_draft[_draft.Count - 1], zero);
            return zero;
        }

        private void AddDraftPoint(PEActs.SketchPoint point) {
            // A point equal to the last one is dropped, so a double click or a release in place
            // adds no duplicate vertex.
            if (_draft.Count > 0 && _draft[_draft.Count - 1].DistanceTo(point) < 1e-6) return;
            _draft.Add(point);
            int needed = PointsNeeded(_tool);
            // Reaching PointsNeeded commits at once; tools with 0 keep collecting until
            // FinishOpenShape.
            if (needed > 0 && _draft.Count >= needed) Commit();
            InvalidateVisual();
            RaiseStatus();
        }

        /// <summary>
        /// Clicks that complete a shape; the default of 2 covers line, rectangle, circle, ellipse
        /// and leader.
        /// </summary>
        private static int PointsNeeded(SketchTool tool) {
            switch (tool) {
                case SketchTool.Polyline:
                case SketchTool.Polygon: return 0;      // до Enter / двоен клик
                case SketchTool.Text:
                case SketchTool.Level:
                case SketchTool.Point:   return 1;
                case SketchTool.Arc:
                case SketchTool.Dimension: return 3;
                default: return 2;
            }
        }

        /// <summary>
        /// Returns true only when a polyline with at least two points or a polygon with at least
        /// three was committed; callers use false to fall back to cancelling, adding a point or
        /// editing text.
        /// </summary>
        private bool FinishOpenShape() {
            if (_tool != SketchTool.Polyline && _tool != SketchTool.Polygon) return false;
            if (_draft.Count < (_tool == SketchTool.Polygon ? 3 : 2)) return false;
            Commit();
            return true;
        }

        private void CancelDraft() {
            _draft.Clear();
            InvalidateVisual();
            RaiseStatus();
        }

        /// <summary>
        /// BuildShape gets a copy because it may change the list: Circle replaces it and Dimension
        /// can append a point. The draft is cleared before the text prompt, so cancelling the
        /// prompt leaves nothing half drawn.
        /// </summary>
        private void Commit() {
            SketchShape shape = BuildShape(new List<PEActs.SketchPoint>(_draft), false);
            _draft.Clear();
            if (shape == null) return;
            // Ends any capture and drag, since committing ends the gesture that drew the shape.
            if (ReleaseCaptureIfHeld()) _drag = DragMode.None;

            if (shape.Kind == SketchShapeKind.Text || shape.Kind == SketchShapeKind.Leader
                || shape.Kind == SketchShapeKind.Level || shape.Kind == SketchShapeKind.Point) {
                // Without AskText the text from BuildShape is kept, which is empty for Text, so
                // that tool then adds nothing. A null answer cancels every kind; an empty answer
                // cancels only plain Text, while leaders, level marks and point marks accept it.
                string entered = AskText != null ? AskText(TextCaption(shape.Kind), shape.Text) : shape.Text;
                if (entered == null || (entered.Trim().Length == 0 && shape.Kind == SketchShapeKind.Text)) {
                    InvalidateVisual();
                    return;
                }
                shape.Text = entered.Trim();
            }
            // The new shape goes on top of the drawing order and becomes the sole selection.
            _sketch.Shapes.Add(shape);
            _selection.Clear();
            _selection.Add(shape);
            RaiseSelectionChanged();
            RaiseEdited();
        }

        private bool ReleaseCaptureIfHeld() {
            if (!IsMouseCaptured) return false;
            ReleaseMouseCapture();
            return true;
        }

        private static string TextCaption(SketchShapeKind kind) {
            switch (kind) {
                case SketchShapeKind.Level: return "Кота (например +2,75):";
                case SketchShapeKind.Leader: return "Изнесен надпис:";
                case SketchShapeKind.Point: return "Номер или име на точката:";
                case SketchShapeKind.Dimension: return "Надпис на размера (празно - по мащаба):";
                default: return "Текст:";
            }
        }

        /// <summary>
        /// Shared by the preview and Commit: it copies the current DrawStyle, then sets the kind
        /// and kind-specific properties from the tool. A null result means too few points, and then
        /// neither a preview nor a shape is made.
        /// </summary>
        private SketchShape BuildShape(List<PEActs.SketchPoint> points, bool isPreview) {
            var shape = new SketchShape {
                Stroke = DrawStyle.Stroke, Weight = DrawStyle.Weight, Dash = DrawStyle.Dash,
                Size = DrawStyle.Size, Bold = DrawStyle.Bold
            };
            switch (_tool) {
                case SketchTool.Line:
                    if (points.Count < 2) return null;
                    shape.Kind = SketchShapeKind.Line;
                    shape.StartArrow = DrawStyle.StartArrow; shape.EndArrow = DrawStyle.EndArrow;
                    break;
                case SketchTool.Polyline:
                    if (points.Count < 2) return null;
                    shape.Kind = SketchShapeKind.Polyline;
                    shape.StartArrow = DrawStyle.StartArrow; shape.EndArrow = DrawStyle.EndArrow;
                    break;
                case SketchTool.Polygon:
                    // With two points the polygon stays open, which is what the preview shows
                    // after the first vertex; FinishOpenShape only commits from three points, so
                    // committed polygons are closed.
                    if (points.Count < 2) return null;
                    shape.Kind = SketchShapeKind.Polyline;
                    shape.Closed = points.Count >= 3;
                    shape.Fill = DrawStyle.Fill; shape.Hatch = DrawStyle.Hatch;
                    break;
                case SketchTool.Rectangle:
                case SketchTool.Ellipse:
                    if (points.Count < 2) return null;
                    shape.Kind = _tool == SketchTool.Rectangle ? SketchShapeKind.Rectangle : SketchShapeKind.Ellipse;
                    shape.Fill = DrawStyle.Fill; shape.Hatch = DrawStyle.Hatch;
                    break;
                case SketchTool.Circle:
                    if (points.Count < 2) return null;
                    // The two clicks are centre and rim; they become the corners of the enclosing
                    // square. Centre (10, 10) and rim (13, 14) give radius 5 and corners (5, 5)
                    // and (15, 15).
                    double radius = points[0].DistanceTo(points[1]);
                    PEActs.SketchPoint c = points[0];
                    points = new List<PEActs.SketchPoint> { c.Offset(-radius, -radius), c.Offset(radius, radius) };
                    shape.Kind = SketchShapeKind.Ellipse;
                    shape.Fill = DrawStyle.Fill; shape.Hatch = DrawStyle.Hatch;
                    break;
                case SketchTool.Arc:
                    if (points.Count < 2) return null;
                    // With two points the arc shows as a straight line from the start; the third
                    // point turns it into an arc.
                    shape.Kind = points.Count >= 3 ? SketchShapeKind.Arc : SketchShapeKind.Line;
                    break;
                case SketchTool.Dimension:
                    if (points.Count < 2) return null;
                    // With two points the second is repeated as the third so the preview has the
                    // three points a dimension uses.
                    if (points.Count == 2) points.Add(points[1]);
                    shape.Kind = SketchShapeKind.Dimension;
                    // Dimension lines are capped at weight 0.25 whatever the current style is.
                    shape.Weight = Math.Min(shape.Weight, 0.25);
                    break;
                case SketchTool.Text:
                    shape.Kind = SketchShapeKind.Text;
                    // The preview shows placeholder wording; the committed shape starts empty and
                    // gets its text from the prompt in Commit.
                    shape.Text = isPreview ? "Текст" : string.Empty;
                    break;
                case SketchTool.Level:
                    shape.Kind = SketchShapeKind.Level;
                    shape.Text = "±0,00";
                    break;
                case SketchTool.Point:
                    shape.Kind = SketchShapeKind.Point;
                    // Numbers the mark one past the count of existing point marks: with three
                    // already in the sketch the new one is labelled 4.
                    shape.Text = (_sketch.Shapes.Count(x => x.Kind == SketchShapeKind.Point) + 1).ToString();
                    break;
                case SketchTool.Leader:
                    if (points.Count < 2) return null;
                    shape.Kind = SketchShapeKind.Leader;
                    break;
                default:
                    return null;
            }
            shape.Points = points;
            return shape;
        }

        // ------------------------------------------------------------------
        //  избор, премахване, копиране, поставяне, подреждане, държане

        public bool HasSelection { get { return _selection.Count > 0; } }

        public void SelectAll() {
            if (_sketch == null) return;
            _selection.Clear();
            _selection.AddRange(_sketch.Shapes);
            RaiseSelectionChanged();
            InvalidateVisual();
        }

        public void DeleteSelection() {
            if (_sketch == null || _selection.Count == 0) return;
            // Removes each selected shape from the model, then empties the selection so it holds
            // no removed shapes.
            foreach (SketchShape shape in _selection) _sketch.Shapes.Remove(shape);
            _selection.Clear();
            RaiseSelectionChanged();
            RaiseEdited();
        }

        public void Copy() {
            if (_selection.Count == 0) return;
            // Walks the sketch rather than the selection so the clipboard keeps drawing order, not
            // click order, and stores Clone results rather than the shapes themselves.
            Copied.Clear();
            foreach (SketchShape shape in _sketch.Shapes)
                if (_selection.Contains(shape)) Copied.Add(shape.Clone());
        }

        /// <summary>
        /// Copy must run first, while the selection still holds the shapes.
        /// </summary>
        public void Cut() { Copy(); DeleteSelection(); }

        public bool CanPaste { get { return Copied.Count > 0; } }

        /// <summary>
        /// Each paste adds clones shifted by one grid step and then shifts the stored copies too,
        /// so repeated pastes step away: with GridStep 5 the first lands at +5 mm, the next at +10
        /// mm.
        /// </summary>
        public void Paste() {
            if (_sketch == null || Copied.Count == 0) return;
            _selection.Clear();
            foreach (SketchShape source in Copied) {
                SketchShape shape = source.Clone();
                SketchGeometry.Move(shape, GridStep, GridStep);   // поставя се съвсем леко изместено
                _sketch.Shapes.Add(shape);
                _selection.Add(shape);
            }
            // за следващото поставяне да не е точно върху предходното.
            foreach (SketchShape source in Copied) SketchGeometry.Move(source, GridStep, GridStep);
            RaiseSelectionChanged();
            RaiseEdited();
        }

        public void Duplicate() {
            if (_selection.Count == 0) return;
            var copies = new List<SketchShape>();
            // Iterates a ToList snapshot because clones are added to Shapes inside the loop; the
            // copies follow drawing order, are offset by one grid step and replace the selection.
            foreach (SketchShape shape in _sketch.Shapes.ToList()) {
                if (!_selection.Contains(shape)) continue;
                SketchShape clone = shape.Clone();
                SketchGeometry.Move(clone, GridStep, GridStep);
                _sketch.Shapes.Add(clone);
                copies.Add(clone);
            }
            _selection.Clear();
            _selection.AddRange(copies);
            RaiseSelectionChanged();
            RaiseEdited();
        }

        public void BringToFront() { Reorder(true); }
        public void SendToBack() { Reorder(false); }

        /// <summary>
        /// Selected shapes are taken in drawing order, removed and put back as a block at the end
        /// (front) or start (back), so their order among themselves is kept. With A B C D and B, D
        /// selected, front gives A C B D and back gives B D A C.
        /// </summary>
        private void Reorder(bool toFront) {
            if (_selection.Count == 0) return;
            List<SketchShape> picked = _sketch.Shapes.Where(x => _selection.Contains(x)).ToList();
            foreach (SketchShape shape in picked) _sketch.Shapes.Remove(shape);
            if (toFront) _sketch.Shapes.AddRange(picked);
            else _sketch.Shapes.InsertRange(0, picked);
            RaiseEdited();
        }

        public void RotateSelection() {
            if (_selection.Count == 0) return;
            SketchGeometry.RotateQuarter(_selection, SelectionCenter());
            RaiseEdited();
        }

        public void MirrorSelection(bool horizontally) {
            if (_selection.Count == 0) return;
            SketchGeometry.Mirror(_selection, SelectionCenter(), horizontally);
            RaiseEdited();
        }

        /// <summary>
        /// Centre of the box around every point of every selected shape, used as the pivot so
        /// rotation and mirroring keep the selection in place; points (0, 0) and (10, 4) give (5,
        /// 2).
        /// </summary>
        private PEActs.SketchPoint SelectionCenter() {
            PEActs.SketchBounds box = PEActs.SketchBounds.Empty;
            foreach (SketchShape shape in _selection)
                foreach (PEActs.SketchPoint point in shape.Points) box.Include(point);
            return box.Center;
        }

        /// Подходящи свойства дадени за избраното.
        public void ApplyToSelection(Action<SketchShape> change) {
            if (_selection.Count == 0) return;
            foreach (SketchShape shape in _selection) change(shape);
            RaiseEdited();
        }

        public void EditSelectedText() {
            // Picks the first selected shape that has text, in selection order.
            SketchShape shape = _selection.FirstOrDefault(x => x.HasText);
            if (shape != null) EditText(shape);
        }

        /// <summary>
        /// A null answer changes nothing; an empty answer deletes a plain Text shape and clears the
        /// text of other kinds. The selection is then reset to the edited shape, or left empty if
        /// it was deleted.
        /// </summary>
        private void EditText(SketchShape shape) {
            if (AskText == null) return;
            string text = AskText(TextCaption(shape.Kind), shape.Text);
            if (text == null) return;
            text = text.Trim();
            if (text.Length == 0 && shape.Kind == SketchShapeKind.Text)
                _sketch.Shapes.Remove(shape);
            else shape.Text = text;
            _selection.Clear();
            if (_sketch.Shapes.Contains(shape)) _selection.Add(shape);
            RaiseSelectionChanged();
            RaiseEdited();
        }

        /// <summary>
        /// Moves by exact millimetres with no snapping or ortho; OnKeyDown uses 1 mm steps, or 0.1
        /// mm with Shift.
        /// </summary>
        private void Nudge(double dx, double dy) {
            if (_selection.Count == 0) return;
            foreach (SketchShape shape in _selection) SketchGeometry.Move(shape, dx, dy);
            RaiseEdited();
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            if (_sketch == null) return;
            bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            double step = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 0.1 : 1.0;
            // Handled is set up front and cleared for keys that are not used, so other keys and
            // letters without Ctrl still reach other handlers.
            e.Handled = true;
            switch (e.Key) {
                case Key.Escape:
                    // Escape backs out one level per press: first the draft, then the drawing
                    // tool, then the selection.
                    if (_draft.Count > 0) CancelDraft();
                    else if (_tool != SketchTool.Select) Tool = SketchTool.Select;
                    else if (_selection.Count > 0) { _selection.Clear(); RaiseSelectionChanged(); InvalidateVisual(); }
                    break;
                case Key.Enter:
                    // Enter finishes an open shape, or with no draft edits the selected text; a
                    // draft too short to finish is left as it is.
                    if (!FinishOpenShape() && _draft.Count == 0) EditSelectedText();
                    break;
                case Key.Back:
                    // Removes only the last placed point, so the draft can be walked back one
                    // click at a time.
                    if (_draft.Count > 0) { _draft.RemoveAt(_draft.Count - 1); InvalidateVisual(); }
                    break;
                case Key.Delete: DeleteSelection(); break;
                case Key.Left: Nudge(-step, 0); break;
                case Key.Right: Nudge(step, 0); break;
                case Key.Up: Nudge(0, -step); break;
                case Key.Down: Nudge(0, step); break;
                case Key.A: if (control) SelectAll(); else e.Handled = false; break;
                case Key.C: if (control) Copy(); else e.Handled = false; break;
                case Key.X: if (control) Cut(); else e.Handled = false; break;
                case Key.V: if (control) Paste(); else e.Handled = false; break;
                case Key.D: if (control) Duplicate(); else e.Handled = false; break;
                default: e.Handled = false; break;
            }
        }

        /// <summary>
        /// Repaints before notifying, so handlers run after the view has been invalidated.
        /// </summary>
        private void RaiseEdited() { InvalidateVisual(); if (Edited != null) Edited(this, EventArgs.Empty); }
        private void RaiseSelectionChanged() { if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty); }

        /// <summary>
        /// Drops selected shapes that are no longer in the model, for use after the model was
        /// changed from outside, then repaints.
        /// </summary>
        public void Refresh() {
            if (_sketch != null) _selection.RemoveAll(x => !_sketch.Shapes.Contains(x));
            InvalidateVisual();
        }

        /// <summary>
        /// Prefixes the hint with the cursor position in millimetres, to one decimal, once a cursor
        /// is known.
        /// </summary>
        private void RaiseStatus() {
            string text = Hint();
            if (_hasCursor && _sketch != null)
                text = string.Format("X {0:0.0}  Y {1:0.0} mm    {2}", _cursor.X, _cursor.Y, text);
            StatusText = text;
            if (StatusChanged != null) StatusChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Chooses the hint from the tool and the number of draft points, so it moves on with each
        /// click.
        /// </summary>
        private string Hint() {
            switch (_tool) {
                case SketchTool.Select:
                    return _selection.Count > 0 ? "Избрани: " + _selection.Count
                        + " - влачене мести, квадратчетата местят точка, Delete трие"
                        : "Клик избира, влачене в празното избира с правоъгълник";
                case SketchTool.Line: return _draft.Count == 0 ? "Линия: първа точка (или влачене)" : "Линия: втора точка - Shift държи посоката";
                case SketchTool.Polyline: return _draft.Count == 0 ? "Полилиния: първа точка" : "Следваща точка - Enter или двоен клик приключва, Backspace връща";
                case SketchTool.Polygon: return _draft.Count == 0 ? "Контур: първа точка" : "Следващ връх - Enter или двоен клик затваря";
                case SketchTool.Rectangle: return _draft.Count == 0 ? "Правоъгълник: първи ъгъл (или влачене)" : "Срещуположен ъгъл";
                case SketchTool.Circle: return _draft.Count == 0 ? "Окръжност: център" : "Точка от окръжността";
                case SketchTool.Ellipse: return _draft.Count == 0 ? "Елипса: първи ъгъл" : "Срещуположен ъгъл";
                case SketchTool.Arc: return _draft.Count == 0 ? "Дъга: начало" : (_draft.Count == 1 ? "Точка от дъгата" : "Край на дъгата");
                case SketchTool.Text: return "Текст: мястото му";
                case SketchTool.Dimension: return _draft.Count == 0 ? "Размер: първа точка" : (_draft.Count == 1 ? "Втора точка" : "Място на размерната линия");
                case SketchTool.Level: return "Кота: върхът на знака";
                case SketchTool.Leader: return _draft.Count == 0 ? "Изнесен надпис: накъде сочи стрелката" : "Място на надписа";
                case SketchTool.Point: return "Точка: мястото ѝ";
                default: return string.Empty;
            }
        }
    }
}
