/*
 * Provides the WPF editing surface for a detail document: it draws the sheet, its views and their
 * shapes, and turns mouse and keyboard input into selection, dragging, drawing and geometric edits
 * on the document model. Rendering relies on two caches, a frozen DrawingGroup and a DetailScene
 * used for hit testing. EnsureCache rebuilds them on demand, and Refresh, BeginLive and EndLive
 * discard them, so every change to the model must end in RaiseEdited or Refresh to bring the
 * caches, the selection and the active view back in line. A left press picks a DragMode in
 * SelectDown, OnMouseMove applies it and OnMouseUp finishes it, raising Edited only if something
 * actually changed. Drawing tools collect points in the active view's own coordinates through
 * Resolve, which applies snapping, ortho, grid and whole-step rounding, until PointsNeeded or
 * Enter triggers Commit; the copy buffer is static and shared by every editor instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PEActs;
using PEDetail;

namespace PEDetailView
{
    /// <summary>
    /// Работната повърхност на детайл: лист с изгледи, в които се чертаят фигури, слоеве, размери и текстове,
    /// с привличане, мрежа, избор и редактиране с мишка и клавиатура.
    /// </summary>
    public sealed class DetailEditor : FrameworkElement
    {
        private const double MinZoom = 0.5;
        /// <summary>
        /// Upper bound of _zoom, which is measured in screen pixels per sheet unit; ZoomToFit,
        /// ZoomToView and ZoomAt clamp to it and use 0.5 as the lower bound.
        /// </summary>
        private const double MaxZoom = 120.0;
        private const double GripSize = 7.0;

        /// <summary>
        /// Brushes and pens are frozen once and shared by every instance; a frozen Freezable is
        /// immutable, so OnRender can reuse them on every frame without cloning.
        /// </summary>
        private static readonly Brush CanvasBrush = Frozen(Color.FromRgb(233, 237, 243));
        private static readonly Brush ShadowBrush = Frozen(Color.FromArgb(48, 28, 36, 51));
        private static readonly Brush AccentBrush = Frozen(Color.FromRgb(43, 87, 151));
        private static readonly Brush TipBrush = Frozen(Color.FromArgb(240, 28, 36, 51));
        private static readonly Brush BandFill = Frozen(Color.FromArgb(34, 43, 87, 151));
        private static readonly Brush CrossingFill = Frozen(Color.FromArgb(34, 46, 125, 50));
        /// <summary>
        /// Sheet outline pen, also used as the border of an unselected, inactive view label tab.
        /// </summary>
        private static readonly Pen SheetPen = FrozenPen(Color.FromRgb(176, 184, 196), 1.0, null);
        private static readonly Pen GridPen = FrozenPen(Color.FromRgb(236, 239, 243), 1.0, null);
        private static readonly Pen AccentPen = FrozenPen(Color.FromRgb(43, 87, 151), 1.0, null);
        private static readonly Pen SelectionPen = FrozenPen(Color.FromRgb(43, 123, 217), 1.6, null);
        private static readonly Pen SnapPen = FrozenPen(Color.FromRgb(217, 130, 43), 1.5, null);
        /// <summary>
        /// Dashed pen for tracking guides, drawn from a guide point to the cursor when the snap
        /// result carries HasGuideX or HasGuideY.
        /// </summary>
        private static readonly Pen GuidePen = FrozenPen(Color.FromRgb(217, 130, 43), 1.0, new[] { 4.0, 4.0 });
        private static readonly Pen FrameIdlePen = FrozenPen(Color.FromArgb(112, 122, 134, 150), 1.0, new[] { 3.0, 3.0 });
        private static readonly Pen FrameActivePen = FrozenPen(Color.FromArgb(176, 43, 87, 151), 1.0, new[] { 5.0, 3.0 });
        private static readonly Pen FrameSelectedPen = FrozenPen(Color.FromRgb(43, 87, 151), 1.5, null);
        private static readonly Brush FrameIdleBrush = Frozen(Color.FromRgb(107, 118, 132));
        private static readonly Pen ViewPen = FrozenPen(Color.FromArgb(144, 43, 87, 151), 1.0, new[] { 2.0, 3.0 });

        // Буфер на Копиране / Поставяне: Клипборд пази текст и изображения, а детайлът не е нито.
        private static readonly List<DetailShape> Copied = new List<DetailShape>();
        /// <summary>
        /// Together with Copied, which holds cloned shapes, this is the static copy buffer shared
        /// by all editors; materials are keyed by Id so a paste into a document that lacks a
        /// material can add a clone of it.
        /// </summary>
        private static readonly Dictionary<string, DetailMaterial> CopiedMaterials = new Dictionary<string, DetailMaterial>();

        /// <summary>
        /// A non-paper view picked by its frame or label; it is mutually exclusive with a shape
        /// selection in the paths that set it, and it drives the resize handles and the Delete key.
        /// </summary>
        private PEDetail.DetailView _selectedView;

        /// <summary>
        /// Index into the array returned by HandlesOf: 0 top-left, 1 top-middle, 2 top-right, 3
        /// right-middle, 4 bottom-right, 5 bottom-middle, 6 bottom-left, 7 left-middle.
        /// </summary>
        private int _resizeHandle;
        /// <summary>
        /// Frame of the selected view at the moment of the press; ResizeView always starts from it,
        /// so deltas never accumulate across mouse moves.
        /// </summary>
        private SketchBounds _resizeStart;

        private PEDetail.DetailDocumentModel _document;

        /// <summary>
        /// The view whose transform interprets draft points, grid, snapping and typed input; draft
        /// coordinates are local to it and are mapped to the sheet with ActiveTransform.
        /// </summary>
        private PEDetail.DetailView _activeView;

        private DetailTool _tool;

        /// <summary>
        /// Cached, frozen drawing of the whole document except the shapes in _live; null means it
        /// is stale and EnsureCache will rebuild it.
        /// </summary>
        private DrawingGroup _drawing;

        /// <summary>
        /// Hit-testing model built together with _drawing; both are cleared together, so a non-null
        /// _drawing normally implies a non-null _scene after EnsureCache.
        /// </summary>
        private DetailScene _scene;

        /// <summary>
        /// Sheet-space polylines of the active view used for snapping; null means it must be
        /// rebuilt, which happens after any cache rebuild or view switch.
        /// </summary>
        private List<List<SketchPoint>> _snapLines;

        /// <summary>
        /// Centre points offered to snapping, filled in the same call that fills _snapLines.
        /// </summary>
        private List<SketchPoint> _snapCenters;

        /// <summary>
        /// Currently selected shapes, possibly from several views; Refresh drops any that became
        /// hidden, locked or detached from all views.
        /// </summary>
        private readonly List<DetailShape> _selection = new List<DetailShape>();

        /// <summary>
        /// Points clicked so far for the current drawing tool, in the active view's local
        /// coordinates; cleared by Commit and CancelDraft.
        /// </summary>
        private readonly List<SketchPoint> _draft = new List<SketchPoint>();

        /// <summary>
        /// Shapes being dragged; they are left out of the cached drawing and scene and redrawn
        /// directly in OnRender so dragging does not rebuild the whole cache.
        /// </summary>
        private readonly HashSet<DetailShape> _live = new HashSet<DetailShape>();

        /// <summary>
        /// Pixel rectangles of the view label tabs from the last render, rebuilt by DrawViewFrames;
        /// hit tests therefore use what was last drawn.
        /// </summary>
        private readonly List<KeyValuePair<Rect, PEDetail.DetailView>> _viewTabs = new List<KeyValuePair<Rect, PEDetail.DetailView>>();

        /// <summary>
        /// Pixel rectangles of the view frames from the last render, paired with their views, used
        /// by FrameAt and HandleAt.
        /// </summary>
        private readonly List<KeyValuePair<Rect, PEDetail.DetailView>> _viewFrames = new List<KeyValuePair<Rect, PEDetail.DetailView>>();

        /// <summary>
        /// Pixel boxes of the size labels from the last render, checked first in SelectDown so a
        /// click on a label edits that size.
        /// </summary>
        private readonly List<KeyValuePair<Rect, DetailSize>> _sizeLabels = new List<KeyValuePair<Rect, DetailSize>>();

        private DragMode _drag = DragMode.None;

        /// <summary>
        /// Pixel position of the last press; used for the band rectangle, its crossing direction
        /// and the drag thresholds.
        /// </summary>
        private Point _downPixel;

        /// <summary>
        /// Previous mouse position; panning moves the origin by the difference to it, and the band
        /// rectangle and lifted size labels use it.
        /// </summary>
        private Point _lastPixel;

        /// <summary>
        /// Sheet position of the press, set only by SelectDown; view, title, legend, resize and
        /// move drags all measure their offsets from it.
        /// </summary>
        private SketchPoint _downPaper;

        /// <summary>
        /// Set once a drag actually changes something; OnMouseUp raises Edited only when it is
        /// true, so a plain click does not mark the document as edited.
        /// </summary>
        private bool _dragMoved;

        /// <summary>
        /// The shape, its view and the vertex index being dragged by a grip.
        /// </summary>
        private DetailShape _gripShape;

        private PEDetail.DetailView _gripView;

        private int _gripIndex;

        /// <summary>
        /// Snapshot of each selected shape's points at the start of a move, parallel to _selection;
        /// moves are recomputed from it so rounding errors do not build up.
        /// </summary>
        private List<List<SketchPoint>> _dragOriginals;

        /// <summary>
        /// View of each selected shape at the start of a move, parallel to _selection, used to
        /// convert the sheet delta into each view's local units.
        /// </summary>
        private List<PEDetail.DetailView> _dragViews;

        /// <summary>
        /// View whose position or title is being dragged.
        /// </summary>
        private PEDetail.DetailView _dragView;

        /// <summary>
        /// Starting position of the dragged view, title or legend, to which the rounded drag offset
        /// is added.
        /// </summary>
        private double _dragX, _dragY;

        /// <summary>
        /// Screen pixels per sheet unit; ZoomPercent relates it to 96 / 25.4 pixels per unit, so
        /// the initial 3.0 shows as about 79 %.
        /// </summary>
        private double _zoom = 3.0;

        /// <summary>
        /// Pixel position of the sheet's top-left corner; ToPixel and ToPaper pivot on it.
        /// </summary>
        private Point _origin = new Point(30, 30);

        /// <summary>
        /// While true, every size change refits the whole sheet; any pan, wheel zoom or ZoomToView
        /// clears it.
        /// </summary>
        private bool _autoFit = true;

        /// <summary>
        /// Cursor in sheet coordinates, used for the snap marker and the typed tooltip position.
        /// </summary>
        private SketchPoint _cursorPaper;

        /// <summary>
        /// Cursor in the active view's local coordinates after snapping; drafts preview to it and
        /// the status bar shows it.
        /// </summary>
        private SketchPoint _cursor;

        /// <summary>
        /// False until the mouse has moved over the control, and again after it leaves while idle;
        /// all cursor overlays depend on it.
        /// </summary>
        private bool _hasCursor;

        /// <summary>
        /// Result of the last snap; its Kind selects the marker in DrawSnap and the word in the
        /// status bar.
        /// </summary>
        private DetailSnap _snap;

        /// <summary>
        /// Characters typed for exact input, applied on Enter by ApplyTyped and shown next to the
        /// cursor.
        /// </summary>
        private string _typed = string.Empty;

        /// <summary>
        /// Set by FinishOpenShape for a dimension chain; the next point added is the dimension line
        /// location and commits the shape.
        /// </summary>
        private bool _awaitLocation;

        /// <summary>
        /// Keeps the last snap geometry even after Resolve drops _snapLines for a call with shapes
        /// to ignore, so grid candidates can still be checked against it.
        /// </summary>
        private List<List<SketchPoint>> _snapLinesForGrid = new List<List<SketchPoint>>();

        /// <summary>
        /// First shape picked by Offset, Fillet or Chamfer, waiting for the second click; null when
        /// nothing is picked.
        /// </summary>
        private DetailShape _picked;

        private PEDetail.DetailView _pickedView;

        /// <summary>
        /// Click position on _picked in its view's local coordinates, passed to Fillet and Chamfer
        /// to choose which part of the shape is kept.
        /// </summary>
        private SketchPoint _pickedPoint;

        /// <summary>
        /// What the current mouse drag does; set on press, applied on move and reset first thing on
        /// release.
        /// </summary>
        private enum DragMode
        {
            None,
            Move,
            Grip,
            Band,
            Pan,
            View,
            Title,
            Legend,
            ViewResize
        }

        /// <summary>
        /// Sets up a focusable, clipped surface with default settings, snapping and grid enabled.
        /// </summary>
        public DetailEditor()
        {
            Focusable = true;
            // No dashed focus rectangle is drawn, even though the control takes focus on every
            // press.
            FocusVisualStyle = null;
            ClipToBounds = true;
            SnapsToDevicePixels = true;
            Settings = new DetailDrawSettings();
            IsSnapEnabled = true;
            IsGridVisible = true;
            // Refits the sheet on resize only while no manual zoom or pan has happened since the
            // last fit.
            SizeChanged += (s, e) => { if (_autoFit) ZoomToFit(); };
        }

        /// <summary>
        /// Creates a frozen solid brush so it can be stored in a static field and shared.
        /// </summary>
        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Builds a frozen pen; a null dash array leaves it solid, otherwise the array is the dash
        /// pattern at offset 0.
        /// </summary>
        private static Pen FrozenPen(Color color, double thickness, double[] dashes)
        {
            var pen = new Pen(Frozen(color), thickness);
            if (dashes != null) pen.DashStyle = new DashStyle(dashes, 0);
            pen.Freeze();
            return pen;
        }

        #region Състояние

        /// <summary>
        /// Assigning the document never keeps the previous place; SetDocument with keepPlace true
        /// does.
        /// </summary>
        public PEDetail.DetailDocumentModel Document
        {
            get { return _document; }
            // Goes through SetDocument, which resets all transient editing state.
            set { SetDocument(value, false); }
        }

        /// <summary>keepPlace - изгледът на ново заместен документ се отваря пак: в кой се е работило и кой е избран.</summary>
        public void SetDocument(PEDetail.DetailDocumentModel value, bool keepPlace)
        {
            // Ids are captured before the swap so the same views can be found again in the new
            // model, which may hold different objects with the same Ids.
            string viewId = keepPlace && _selectedView != null ? _selectedView.Id : null;
            // The active view is carried over only when both the old and new documents exist.
            string activeId = keepPlace && _document != null && value != null && _activeView != null ? _activeView.Id : null;
            // First is true when no active view was carried over or the new document lacks it;
            // only then is the sheet refit, so reloading the same document keeps zoom and pan.
            bool first = activeId == null || value.FindView(activeId) == null;

            // Selection, draft, live shapes, drag, picks and typed input all refer to the old
            // model, so they are cleared before anything else is drawn.
            _document = value;
            _selection.Clear();
            _draft.Clear();
            _live.Clear();
            _drag = DragMode.None;
            _awaitLocation = false;
            _picked = null;
            _typed = string.Empty;
            _activeView = null;

            // The selected view survives only if the new document has a view with the same Id.
            _selectedView = value != null && viewId != null ? value.FindView(viewId) : null;

            if (value != null)
            {
                _activeView = activeId != null ? value.FindView(activeId) : null;
                // Fallback is the first non-paper view, or the paper view when all views are
                // paper.
                if (_activeView == null)
                    _activeView = value.Views.FirstOrDefault(delegate (PEDetail.DetailView view) { return !view.Paper; })
                        ?? value.PaperView;
            }

            // Refresh drops the old caches before ZoomToFit or any render touches the new
            // document.
            Refresh();
            // Null document leaves first true, but ZoomToFit then only repaints.
            if (first) { _autoFit = true; ZoomToFit(); }
            RaiseSelectionChanged();
            Raise(ActiveViewChanged);
        }

        /// <summary>Изгледът, в който се чертае.</summary>
        public PEDetail.DetailView ActiveView
        {
            get { return _activeView; }
            set
            {
                // Null is ignored, so the editor never loses its active view through this setter.
                if (ReferenceEquals(_activeView, value) || value == null) return;
                _activeView = value;
                // Draft points are local to the previous view, so they are discarded when the view
                // changes.
                CancelDraft();
                // Snap geometry is built per view and must be rebuilt for the new one.
                _snapLines = null;
                InvalidateVisual();
                RaiseStatus();
                Raise(ActiveViewChanged);
            }
        }

        public DetailTool Tool
        {
            get { return _tool; }
            set
            {
                // Setting the same tool does nothing, so the draft survives reselecting the
                // current tool.
                if (_tool == value) return;
                _tool = value;
                CancelDraft();
                // Every tool except Select shows a crosshair cursor.
                Cursor = value == DetailTool.Select ? Cursors.Arrow : Cursors.Cross;
                InvalidateVisual();
                RaiseStatus();
                Raise(ToolChanged);
            }
        }

        public DetailDrawSettings Settings { get; private set; }

        /// <summary>
        /// Toggled with F9; when off, Resolve skips geometry snapping and grid snapping, but still
        /// rounds to WholeStep.
        /// </summary>
        public bool IsSnapEnabled { get; set; }

        /// <summary>F8 включва; задържан Shift също изправя линиите хоризонтално или вертикално.</summary>
        public bool IsOrthoEnabled { get; set; }

        public bool IsGridVisible { get; set; }

        /// <summary>
        /// Returns the internal list itself, so callers see later changes to the selection.
        /// </summary>
        public IList<DetailShape> Selection { get { return _selection; } }

        /// <summary>Изгледът, избран чрез рамката или етикета му; null, когато са избрани фигури.</summary>
        public PEDetail.DetailView SelectedView { get { return _selectedView; } }

        /// <summary>Менюто на десен бутон върху изглед.</summary>
        public Func<PEDetail.DetailView, System.Windows.Controls.ContextMenu> ViewMenu { get; set; }

        public Action<PEDetail.DetailView> ViewDeleteRequested { get; set; }

        /// <summary>
        /// Selects a view by its frame; a paper view counts as null, so only shape-bearing views
        /// get handles.
        /// </summary>
        public void SelectView(PEDetail.DetailView view)
        {
            // Paper views cannot be selected, moved or resized as frames.
            if (view != null && view.Paper) view = null;

            _selectedView = view;
            if (view != null)
            {
                // Selecting a view clears the shape selection and makes the view active, which
                // also cancels any draft.
                _selection.Clear();
                ActiveView = view;
                Focus();
            }

            RaiseSelectionChanged();
            InvalidateVisual();
        }

        /// <summary>Рамката на изгледа върху листа - по нея той се мести и преоразмерява.</summary>
        public SketchBounds ViewFrameOf(PEDetail.DetailView view)
        {
            // EnsureCache builds the scene whose content bounds decide the frame; without a
            // document the frame is computed from empty bounds.
            EnsureCache();
            return DetailRenderer.ViewFrame(view, _scene == null ? SketchBounds.Empty : _scene.ContentBounds(view));
        }

        /// <summary>Пита за текст: заглавие, текуща стойност, многоредов; null - отказ.</summary>
        public Func<string, string, bool, string> AskText { get; set; }

        /// <summary>Посочената област от изгледа, от която да се направи фрагмент.</summary>
        public Action<PEDetail.DetailView, SketchPoint, SketchPoint> FragmentRequested { get; set; }

        /// <summary>Двоен клик върху изглед или друг елемент от листа.</summary>
        public Action<DetailSceneKind, PEDetail.DetailView> ItemActivated { get; set; }

        #endregion

        #region Събития

        /// <summary>
        /// Edited is raised after every model change, after Refresh has dropped the caches.
        /// </summary>
        public event EventHandler Edited;
        public event EventHandler SelectionChanged;
        public event EventHandler ToolChanged;
        public event EventHandler StatusChanged;
        public event EventHandler ActiveViewChanged;

        public string StatusText { get; private set; }

        /// <summary>
        /// Converts pixels per sheet unit into a percentage of 96 / 25.4 pixels per unit; for
        /// example a _zoom of 3.78 is 100 %.
        /// </summary>
        public double ZoomPercent { get { return _zoom / (96.0 / 25.4) * 100.0; } }

        /// <summary>
        /// Invokes the handler with this editor as sender and empty arguments; a null handler is
        /// skipped.
        /// </summary>
        private void Raise(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void RaiseEdited()
        {
            // Caches are dropped before Edited fires, so listeners that read the editor see
            // current state.
            Refresh();
            Raise(Edited);
        }

        private void RaiseSelectionChanged()
        {
            Raise(SelectionChanged);
            RaiseStatus();
        }

        /// <summary>Изчиства кешираното чертане и избора на скрити или заключени фигури.</summary>
        public void Refresh()
        {
            // All three caches are discarded; they are rebuilt lazily on the next render or hit
            // test.
            _drawing = null;
            _scene = null;
            _snapLines = null;
            if (_document != null)
            {
                int before = _selection.Count;
                // Shapes removed from every view, hidden or locked are dropped from the selection
                // so nothing acts on them.
                _selection.RemoveAll(delegate (DetailShape shape)
                {
                    return _document.ViewOf(shape) == null || !_document.IsVisible(shape) || _document.IsLocked(shape);
                });
                // Only SelectionChanged is raised here, not the status update, and only when the
                // count actually changed.
                if (_selection.Count != before) Raise(SelectionChanged);
                // If the active view was removed, the same fallback as in SetDocument picks a new
                // one.
                if (_activeView != null && !_document.Views.Contains(_activeView))
                    _activeView = _document.Views.FirstOrDefault(delegate (PEDetail.DetailView view) { return !view.Paper; })
                        ?? _document.PaperView;
                // A selected view that no longer exists is simply cleared.
                if (_selectedView != null && !_document.Views.Contains(_selectedView)) _selectedView = null;
            }
            InvalidateVisual();
        }
        #endregion

        #region Координати

        /// <summary>
        /// Pixel to sheet: subtract the origin and divide by the zoom; with origin (30, 30) and
        /// zoom 3, pixel (330, 180) gives sheet (100, 50).
        /// </summary>
        private SketchPoint ToPaper(Point pixel)
        {
            return new SketchPoint((pixel.X - _origin.X) / _zoom, (pixel.Y - _origin.Y) / _zoom);
        }

        /// <summary>
        /// Sheet to pixel, the exact inverse of ToPaper.
        /// </summary>
        private Point ToPixel(SketchPoint paper)
        {
            return new Point(_origin.X + paper.X * _zoom, _origin.Y + paper.Y * _zoom);
        }

        /// <summary>6 пиксела на всеки мащаб: толеранцията е в пиксели на екрана, не в мм на детайла.</summary>
        private double Tolerance { get { return 6.0 / _zoom; } }

        /// <summary>
        /// Maps between the active view's local coordinates and the sheet: Apply goes from local to
        /// sheet and Invert goes back.
        /// </summary>
        private DetailTransform ActiveTransform
        {
            get { return PEDetail.DetailTransform.ForView(_activeView); }
        }

        /// <summary>Стъпката на мрежата: от настройките или по мащаба на изгледа.</summary>
        private double GridStep
        {
            get
            {
                // A positive grid step in the settings overrides the automatic one.
                if (Settings.GridStep > 0) return Settings.GridStep;
                // The paper view and a missing view use a step of 1.
                if (_activeView == null || _activeView.Paper) return 1.0;
                // Twice the view scale is rounded onto a 1-2-5 series; for scale 50 the target 100
                // gives magnitude 100, normalized 1, step 100.
                double target = _activeView.Scale * 2.0;
                double magnitude = Math.Pow(10.0, Math.Floor(Math.Log10(target)));
                double normalized = target / magnitude;
                // For scale 15 the target 30 gives magnitude 10, normalized 3, so the step is 2 ×
                // 10 = 20 local units; for scale 20 it is 5 × 10 = 50.
                return (normalized < 1.5 ? 1 : normalized < 3.5 ? 2 : normalized < 7.5 ? 5 : 10) * magnitude;
            }
        }
        #endregion

        #region Изглед

        public void ZoomToFit()
        {
            // Below 80 pixels in either direction there is no room to fit, so the current view is
            // just repainted.
            if (_document == null || ActualWidth < 80 || ActualHeight < 80)
            {
                InvalidateVisual();
                return;
            }

            PEDetail.DetailSheet sheet = _document.Sheet;

            // Leaves 24 pixels on each side; for a 420 × 297 sheet in a 1000 × 700 control,
            // min(952 / 420, 652 / 297) gives a zoom of about 2.195.
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, Math.Min((ActualWidth - 48) / sheet.Width,
                (ActualHeight - 48) / sheet.Height)));
            // Centres the sheet; with the numbers above the origin is about (39, 24).
            _origin = new Point((ActualWidth - sheet.Width * _zoom) / 2, (ActualHeight - sheet.Height * _zoom) / 2);
            _autoFit = true;
            InvalidateVisual();
            RaiseStatus();
        }

        /// <summary>Мащабира до съдържанието на работния изглед; без съдържание - целият лист.</summary>
        public void ZoomToView()
        {
            // The scene supplies the sheet-space bounds of every item, so it must exist first.
            EnsureCache();
            if (_scene == null) { ZoomToFit(); return; }
            SketchBounds extents = SketchBounds.Empty;
            // Only shape items of the active view count, not its frame, title or other views.
            foreach (DetailSceneItem item in _scene.Items)
                if (ReferenceEquals(item.View, _activeView) && item.Kind == DetailSceneKind.Shape) extents.Include(item.Bounds);
            // Empty content, content under one unit wide or tall, or a narrow control fall back to
            // fitting the whole sheet.
            if (extents.IsEmpty || extents.Width < 1 || extents.Height < 1 || ActualWidth < 80)
            {
                ZoomToFit();
                return;
            }
            // Leaves 40 pixels on each side around the content.
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, Math.Min((ActualWidth - 80) / extents.Width, (ActualHeight - 80) / extents.Height)));
            // Places the content centre at the control centre; autofit is turned off so resizing
            // keeps this zoom.
            _origin = new Point(ActualWidth / 2 - extents.Center.X * _zoom, ActualHeight / 2 - extents.Center.Y * _zoom);
            _autoFit = false;
            InvalidateVisual();
            RaiseStatus();
        }

        public void ZoomBy(double factor)
        {
            // Zooms around the control centre.
            ZoomAt(new Point(ActualWidth / 2, ActualHeight / 2), factor);
        }

        private void ZoomAt(Point pixel, double factor)
        {
            // The sheet point under the pixel is kept fixed while the zoom changes.
            SketchPoint anchor = ToPaper(pixel);
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, _zoom * factor));
            // With origin (30, 30), zoom 3 and pixel (500, 300), the anchor is (156.7, 90); a
            // factor of 1.15 gives zoom 3.45 and origin (-40.5, -10.5), keeping the anchor under
            // the same pixel.
            _origin = new Point(pixel.X - anchor.X * _zoom, pixel.Y - anchor.Y * _zoom);
            _autoFit = false;
            InvalidateVisual();
            RaiseStatus();
        }

        private FontFamily TextFamily
        {
            // The text font comes from the resource PE.Font.Text, with Segoe UI as fallback when
            // no such font family resource is found.
            get { return TryFindResource("PE.Font.Text") as FontFamily ?? new FontFamily("Segoe UI"); }
        }

        private void EnsureCache()
        {
            // Returns early without a document or when both caches already exist; && binds tighter
            // than ||, so a missing drawing or scene forces a rebuild.
            if (_document == null || _drawing != null && _scene != null) return;
            FontFamily family = TextFamily;
            double ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            var group = new DrawingGroup();
            using (DrawingContext context = group.Open())
            {
                // Live shapes are passed so the cached drawing leaves them out; an empty set is
                // passed as null.
                DetailRenderer.Draw(new WpfDetailCanvas(context, family, ppd), _document,
                    _live.Count > 0 ? _live : null);
            }
            // Freezing lets OnRender replay the same drawing on every frame until something
            // invalidates it.
            group.Freeze();
            _drawing = group;

            // Text is measured for the scene with the same family and DPI as the drawing, so hit
            // areas of text line up with what is shown.
            var regular = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var bold = new Typeface(family, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
            _scene = DetailScene.Build(_document,
                delegate (string text, double em, bool isBold)
                {
                    return WpfDetailCanvas.Measure(text, em, isBold ? bold : regular, ppd);
                });
            // Snap geometry depends on the scene, so it is rebuilt after any cache rebuild.
            _snapLines = null;
        }

        /// <summary>Геометрията за привличане в работния изглед без пренесените фигури, плюс началото на изгледа.</summary>
        private void EnsureSnapGeometry(ICollection<DetailShape> ignore)
        {
            // Geometry without ignored shapes is cached; any call with shapes to ignore always
            // rebuilds, and callers drop that filtered result afterwards.
            if (_snapLines != null && ignore == null) return;
            _snapLines = new List<List<SketchPoint>>();
            _snapCenters = new List<SketchPoint>();
            // Fills both lists in sheet coordinates for the active view, skipping the ignored
            // shapes.
            DetailScene.SnapGeometry(_document, _activeView, ignore, _snapLines, _snapCenters);
            // A one-point polyline at the view's local origin makes that origin a snap target.
            if (_activeView != null)
                _snapLines.Add(new List<SketchPoint> { ActiveTransform.Apply(new SketchPoint(0, 0)) });
        }
        #endregion

        #region Чертане

        protected override void OnRender(DrawingContext context)
        {
            // The whole control is cleared to the canvas colour before anything else, even without
            // a document.
            context.DrawRectangle(CanvasBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (_document == null) return;

            EnsureCache();

            var sheetRect = new Rect(_origin.X, _origin.Y, _document.Sheet.Width * _zoom, _document.Sheet.Height * _zoom);
            // A drop shadow offset 3 pixels right and down sits under the white sheet.
            context.DrawRectangle(ShadowBrush, null,
                new Rect(sheetRect.X + 3, sheetRect.Y + 3, sheetRect.Width, sheetRect.Height));
            context.DrawRectangle(System.Windows.Media.Brushes.White, SheetPen, sheetRect);

            // The grid is drawn in pixel space before the transforms, so its lines stay one pixel
            // wide at every zoom.
            if (IsGridVisible) DrawGrid(context, sheetRect);

            // Translate then scale maps sheet units onto pixels exactly as ToPixel does.
            context.PushTransform(new TranslateTransform(_origin.X, _origin.Y));
            context.PushTransform(new ScaleTransform(_zoom, _zoom));

            context.DrawDrawing(_drawing);

            // Фигурите, които се влачат, се чертаят отделно от кеша.
            var canvas = new WpfDetailCanvas(context, TextFamily,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Dragged shapes are missing from the cache, so each is drawn here with its own view's
            // transform.
            foreach (DetailShape shape in _live)
            {
                PEDetail.DetailView view = _document.ViewOf(shape);
                if (view != null) DetailRenderer.DrawShape(canvas, _document, shape, PEDetail.DetailTransform.ForView(view), 0);
            }

            // The draft preview is built from the draft points plus the cursor and drawn in the
            // active view.
            DetailShape draft = BuildDraft();
            if (draft != null && _activeView != null)
                DetailRenderer.DrawShape(canvas, _document, draft, ActiveTransform, 0);

            // Both transforms are popped so the overlays below work in plain pixels.
            context.Pop();
            context.Pop();

            DrawActiveViewMark(context);
            DrawViewFrames(context);
            DrawSelection(context);
            DrawSizeLabels(context);
            DrawDraftPoints(context);

            // Dragging from right to left draws the crossing colour; OnMouseUp uses the same
            // direction test to pick crossing selection.
            if (_drag == DragMode.Band)
                context.DrawRectangle(_lastPixel.X < _downPixel.X ? CrossingFill : BandFill, AccentPen,
                    new Rect(_downPixel, _lastPixel));

            DrawSnap(context);
            DrawTyped(context);
        }

        private void DrawGrid(DrawingContext context, Rect sheet)
        {
            // The grid follows the active view's transform.
            if (_activeView == null) return;
            PEDetail.DetailTransform transform = ActiveTransform;
            // The local grid step is converted to sheet units, then multiplied by 5 until it spans
            // at least 9 pixels; at zoom 3 a step of 1 becomes 5, that is 15 pixels.
            double step = GridStep * transform.Factor;
            if (step <= 0) return;
            while (step * _zoom < 9) step *= 5;

            // Grid lines are aligned to the view's local origin, not to the sheet corner.
            SketchPoint origin = transform.Apply(new SketchPoint(0, 0));
            // The grid is clipped to the part of the sheet that lies inside the control; nothing
            // is drawn if that part is empty.
            var clip = new Rect(Math.Max(sheet.Left, 0), Math.Max(sheet.Top, 0), 0, 0);
            clip.Width = Math.Max(0, Math.Min(sheet.Right, ActualWidth) - clip.X);
            clip.Height = Math.Max(0, Math.Min(sheet.Bottom, ActualHeight) - clip.Y);
            if (clip.Width <= 0 || clip.Height <= 0) return;

            SketchPoint a = ToPaper(clip.TopLeft);
            SketchPoint b = ToPaper(clip.BottomRight);
            // First line at or after the left clip edge on the origin's lattice; with origin 20,
            // edge 33 and step 5, ceil(2.6) = 3 gives 35.
            double first = origin.X + Math.Ceiling((a.X - origin.X) / step) * step;
            for (double x = first; x <= b.X; x += step)
            {
                // Rounding and adding half a pixel puts the one-pixel line on a pixel centre so it
                // stays crisp.
                double px = Math.Round(_origin.X + x * _zoom) + 0.5;
                context.DrawLine(GridPen, new Point(px, clip.Top), new Point(px, clip.Bottom));
            }
            double firstY = origin.Y + Math.Ceiling((a.Y - origin.Y) / step) * step;
            for (double y = firstY; y <= b.Y; y += step)
            {
                double py = Math.Round(_origin.Y + y * _zoom) + 0.5;
                context.DrawLine(GridPen, new Point(clip.Left, py), new Point(clip.Right, py));
            }
        }

        /// <summary>Началото на работния изглед се отбелязва с кръстче.</summary>
        private void DrawActiveViewMark(DrawingContext context)
        {
            // No mark for the paper view or when there is no active view.
            if (_activeView == null || _activeView.Paper) return;
            PEDetail.DetailTransform transform = ActiveTransform;
            // При фрагмент началото е горният ляв ъгъл на изрязаната област.
            Point origin = ToPixel(transform.Apply(_activeView.IsFragment
                ? new SketchPoint(_activeView.ClipBounds.Left, _activeView.ClipBounds.Top) : new SketchPoint(0, 0)));
            // Crosshair arms are 14 pixels long on each side of the origin.
            context.DrawLine(ViewPen, new Point(origin.X - 14, origin.Y), new Point(origin.X + 14, origin.Y));
            context.DrawLine(ViewPen, new Point(origin.X, origin.Y - 14), new Point(origin.X, origin.Y + 14));
        }

        private void DrawSelection(DrawingContext context)
        {
            // The scene supplies the outlines, so without it nothing is drawn.
            if (_selection.Count == 0 || _scene == null) return;

            foreach (DetailShape shape in _selection)
            {
                PEDetail.DetailView view = _document.ViewOf(shape);
                if (view == null) continue;
                // Live shapes have no scene item; they get only their vertex squares, since they
                // are already drawn in place.
                DetailSceneItem item = _live.Contains(shape) ? null : _scene.Find(shape);
                if (item != null)
                    foreach (var groups in new[] { item.Lines, item.Areas })
                        foreach (List<SketchPoint> points in groups)
                        {
                            if (points.Count < 2) continue;
                            var geometry = new StreamGeometry();
                            using (StreamGeometryContext open = geometry.Open())
                            {
                                // Area outlines are closed figures, line geometry stays open.
                                open.BeginFigure(ToPixel(points[0]), false, ReferenceEquals(groups, item.Areas));
                                for (int i = 1; i < points.Count; i++) open.LineTo(ToPixel(points[i]), true, false);
                            }
                            context.DrawGeometry(null, SelectionPen, geometry);
                        }
                PEDetail.DetailTransform transform = PEDetail.DetailTransform.ForView(view);
                // A 7-pixel square marks each vertex; SelectDown grabs a vertex within 7 pixels
                // each way of it.
                foreach (SketchPoint vertex in shape.Points)
                {
                    Point pt = ToPixel(transform.Apply(vertex));
                    context.DrawRectangle(System.Windows.Media.Brushes.White, AccentPen,
                        new Rect(pt.X - 3.5, pt.Y - 3.5, 7, 7));
                }
            }
        }

        /// <summary>
        /// Returns the eight resize handle positions clockwise from the top-left corner, in the
        /// order ResizeView and _resizeHandle expect.
        /// </summary>
        private static Point[] HandlesOf(Rect rect)
        {
            double centerX = rect.Left + rect.Width / 2;
            double centerY = rect.Top + rect.Height / 2;
            return new[]
            {
                new Point(rect.Left, rect.Top), new Point(centerX, rect.Top), new Point(rect.Right, rect.Top),
                new Point(rect.Right, centerY), new Point(rect.Right, rect.Bottom), new Point(centerX, rect.Bottom),
                new Point(rect.Left, rect.Bottom), new Point(rect.Left, centerY)
            };
        }

        private void DrawViewFrames(DrawingContext context)
        {
            // The hit lists are rebuilt on every render so they always match what is on screen.
            _viewTabs.Clear();
            _viewFrames.Clear();
            if (_scene == null) return;

            var typeface = new Typeface(TextFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
            double ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            foreach (PEDetail.DetailView view in _document.Views)
            {
                if (view.Paper) continue;
                // The frame comes from the view's settings and its drawn content, the same as
                // ViewFrameOf.
                SketchBounds frame = DetailRenderer.ViewFrame(view, _scene.ContentBounds(view));
                Rect rect = new Rect(ToPixel(new SketchPoint(frame.Left, frame.Top)),
                    ToPixel(new SketchPoint(frame.Right, frame.Bottom)));
                bool selected = ReferenceEquals(view, _selectedView);
                bool active = ReferenceEquals(view, _activeView);
                // Selected wins over active, active over idle.
                Pen pen = selected ? FrameSelectedPen : active ? FrameActivePen : FrameIdlePen;
                context.DrawRectangle(null, pen, rect);

                string label = string.IsNullOrWhiteSpace(view.Name) ? "Изглед" : view.Name;
                // Names longer than 36 characters are cut to 35 plus an ellipsis, keeping the
                // label at 36 characters.
                if (label.Length > 36) label = label.Substring(0, 35) + "…";
                Brush textBrush = selected ? System.Windows.Media.Brushes.White
                    : active ? AccentBrush : FrameIdleBrush;
                var text = new FormattedText(label + "  ·  " + view.ScaleText, CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight, typeface, 11, textBrush, ppd);
                // Етикетът стои над рамката или над съдържанието, ако то излиза извън нея.
                SketchBounds content = _scene.ContentBounds(view);
                // The tab sits above the frame, or above the content's top-left corner when the
                // content extends beyond the frame.
                double topY = rect.Top;
                double leftX = rect.Left;
                if (!content.IsEmpty)
                {
                    Point inked = ToPixel(new SketchPoint(content.Left, content.Top));
                    topY = Math.Min(topY, inked.Y);
                    leftX = Math.Min(leftX, inked.X);
                }
                // The tab is text height plus 5 tall and ends 4 pixels above the top edge.
                var tab = new Rect(leftX, topY - text.Height - 9, text.Width + 16, text.Height + 5);
                context.DrawRoundedRectangle(selected ? AccentBrush : System.Windows.Media.Brushes.White,
                    selected ? null : active ? AccentPen : SheetPen, tab, 4, 4);
                context.DrawText(text, new Point(tab.X + 8, tab.Y + 2));
                // Tabs and frames are recorded in drawing order; later entries were drawn on top.
                _viewTabs.Add(new KeyValuePair<Rect, PEDetail.DetailView>(tab, view));
                _viewFrames.Add(new KeyValuePair<Rect, PEDetail.DetailView>(rect, view));

                // Only the selected view gets handles, matching HandleAt, which only checks the
                // selected view.
                if (selected)
                    foreach (Point handle in HandlesOf(rect))
                        context.DrawRectangle(System.Windows.Media.Brushes.White, FrameSelectedPen,
                            new Rect(handle.X - 4, handle.Y - 4, 8, 8));
            }
        }

        private PEDetail.DetailView TabAt(Point pixel)
        {
            // Searches from the last drawn tab so the one on top wins where tabs overlap.
            for (int i = _viewTabs.Count - 1; i >= 0; i--)
                if (_viewTabs[i].Key.Contains(pixel)) return _viewTabs[i].Value;
            return null;
        }

        private PEDetail.DetailView FrameAt(Point pixel)
        {
            // Searches from the last drawn frame, so the one on top wins.
            for (int i = _viewFrames.Count - 1; i >= 0; i--)
            {
                Rect rect = _viewFrames[i].Key;
                Rect inner = rect;
                // Only a band 4 pixels either side of the edge counts, so clicks inside the frame
                // reach the shapes.
                rect.Inflate(4, 4);
                if (rect.Contains(pixel))
                {
                    // Frames 10 pixels or smaller in either direction count as a hit anywhere
                    // inside the band, since there is no interior left to exclude.
                    if (inner.Width > 10 && inner.Height > 10)
                    {
                        inner.Inflate(-4, -4);
                        if (inner.Contains(pixel)) continue;
                    }
                    return _viewFrames[i].Value;
                }
            }
            return null;
        }

        /// <summary>Дръжката на избрания изглед под курсора; -1, ако няма.</summary>
        private int HandleAt(Point pixel)
        {
            // Only the selected view has handles.
            if (_selectedView == null) return -1;
            foreach (KeyValuePair<Rect, PEDetail.DetailView> pair in _viewFrames)
                if (ReferenceEquals(pair.Value, _selectedView))
                {
                    // A handle is hit within 6 pixels each way; the first match in HandlesOf order
                    // wins.
                    Point[] handles = HandlesOf(pair.Key);
                    for (int i = 0; i < handles.Length; i++)
                        if (Math.Abs(handles[i].X - pixel.X) <= 6 && Math.Abs(handles[i].Y - pixel.Y) <= 6) return i;
                }
            return -1;
        }

        private void BeginViewDrag(PEDetail.DetailView view)
        {
            // Remembers the view's starting position; OnMouseMove adds the rounded offset from
            // _downPaper.
            _dragView = view;
            _drag = DragMode.View;
            _dragX = view.X;
            _dragY = view.Y;
            CaptureMouse();
        }

        private void ResizeView(SketchPoint paper)
        {
            // Starts from the frame at the press, so every move recomputes from the same base.
            SketchBounds box = _resizeStart;
            // The offsets are rounded to whole sheet units.
            double deltaX = Math.Round(paper.X - _downPaper.X);
            double deltaY = Math.Round(paper.Y - _downPaper.Y);
            // Each edge stops 10 units short of the opposite one; dragging the right edge of a
            // 20..100 frame by -90 gives max(10, 30), so the right edge ends at 30.
            double minimum = 10.0;
            // Handles 0, 6 and 7 move the left edge, 2, 3 and 4 the right, 0, 1 and 2 the top, 4,
            // 5 and 6 the bottom; middle handles move a single edge.
            if (_resizeHandle == 0 || _resizeHandle == 6 || _resizeHandle == 7) box.Left = Math.Min(box.Left + deltaX, box.Right - minimum);
            if (_resizeHandle == 2 || _resizeHandle == 3 || _resizeHandle == 4) box.Right = Math.Max(box.Right + deltaX, box.Left + minimum);
            if (_resizeHandle == 0 || _resizeHandle == 1 || _resizeHandle == 2) box.Top = Math.Min(box.Top + deltaY, box.Bottom - minimum);
            if (_resizeHandle == 4 || _resizeHandle == 5 || _resizeHandle == 6) box.Bottom = Math.Max(box.Bottom + deltaY, box.Top + minimum);
            // The new frame is written to the view on every move, and Refresh redraws it
            // immediately.
            PEDetail.DetailRules.SetViewFrame(_selectedView, box);
            _dragMoved = true;
            Refresh();
        }
        #endregion

        #region Размерни текстове

        /// <summary>Размерите на единствената избрана фигура до нея; щракване върху размер го сменя.</summary>
        private void DrawSizeLabels(DrawingContext context)
        {
            // The list is cleared first so a stale label cannot be clicked when none are shown.
            _sizeLabels.Clear();
            if (_tool != DetailTool.Select || _selection.Count != 1
                || _drag != DragMode.None && _drag != DragMode.Grip && _drag != DragMode.Move) return;
            DetailShape shape = _selection[0];
            PEDetail.DetailView view = _document.ViewOf(shape);
            // Locked shapes get no labels, so their sizes cannot be changed by clicking.
            if (view == null || _document.IsLocked(shape)) return;

            PEDetail.DetailTransform transform = PEDetail.DetailTransform.ForView(view);
            var typeface = new Typeface(TextFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
            double ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            foreach (DetailSize size in DetailSizes.Of(shape))
            {
                // An optional prefix is followed by the value formatted by FormatNumber.
                string text = (size.Prefix.Length > 0 ? size.Prefix + " " : string.Empty) + FormatNumber(size.Value);
                var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    typeface, 11.5, AccentBrush, ppd);
                Point at = ToPixel(transform.Apply(size.Anchor));
                // Angle labels are moved 30 pixels right and 18 up from their anchor.
                if (size.Kind == DetailSizeKind.Angle) at.Offset(30, -18);
                var box = new Rect(at.X - formatted.Width / 2 - 7, at.Y - formatted.Height / 2 - 2,
                    formatted.Width + 14, formatted.Height + 4);
                // При влачене етикетът под курсора се вдига нагоре.
                if (_drag != DragMode.None && box.Contains(_lastPixel)) box.Offset(0, -box.Height - 14);
                context.DrawRoundedRectangle(System.Windows.Media.Brushes.White, AccentPen, box, 9, 9);
                context.DrawText(formatted, new Point(box.X + 7, box.Y + 2));
                // Boxes are stored after any lift so the click test in SelectDown matches what is
                // drawn.
                _sizeLabels.Add(new KeyValuePair<Rect, DetailSize>(box, size));
            }
        }

        /// <summary>Задава точна стойност на размер: в mm или ъгъл в градуси.</summary>
        private void EditSize(DetailSize size)
        {
            // Sizes apply only to a single selected shape.
            if (_selection.Count != 1) return;
            string title = size.Kind == DetailSizeKind.Angle ? "Ъгъл, °" : size.Name + ", mm";
            string text = Ask(title, FormatNumber(size.Value), false);
            double value;
            // A cancelled dialog or unparsable text changes nothing; commas are replaced by dots
            // so both "12,5" and "12.5" read as 12.5.
            if (text == null
                || !double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return;
            // DetailSizes.Set reports whether the shape changed, and only then is Edited raised.
            if (DetailSizes.Set(_selection[0], size.Kind, size.Index, value)) RaiseEdited();
        }

        /// <summary>Посочените точки и избраният за редакция елемент.</summary>
        private void DrawDraftPoints(DrawingContext context)
        {
            // Draft points are stored in local coordinates, so they go through the active
            // transform.
            if (_activeView == null) return;
            PEDetail.DetailTransform transform = ActiveTransform;
            foreach (SketchPoint point in _draft)
                context.DrawEllipse(AccentBrush, null, ToPixel(transform.Apply(point)), 3, 3);

            // The picked shape is outlined with the snap pen using its scene geometry, which is
            // already in sheet coordinates.
            if (_picked != null && _scene != null)
            {
                DetailSceneItem item = _scene.Find(_picked);
                if (item != null)
                    foreach (List<SketchPoint> geometry in item.Lines.Concat(item.Areas))
                        for (int i = 1; i < geometry.Count; i++)
                            context.DrawLine(SnapPen, ToPixel(geometry[i - 1]), ToPixel(geometry[i]));
            }
        }

        /// <summary>Знакът на привличането; при избор - само докато се влачи.</summary>
        private void DrawSnap(DrawingContext context)
        {
            // In Select mode the marker appears only during a grip or move drag, when snapping
            // applies.
            if (!_hasCursor || _tool == DetailTool.Select && _drag != DragMode.Grip && _drag != DragMode.Move) return;
            Point at = ToPixel(_cursorPaper);

            // Guide lines run from the guide point to the snapped cursor.
            if (_snap.HasGuideX) context.DrawLine(GuidePen, ToPixel(_snap.GuideX), at);
            if (_snap.HasGuideY) context.DrawLine(GuidePen, ToPixel(_snap.GuideY), at);

            // Each snap kind has its own marker shape so the user can tell which kind is active.
            switch (_snap.Kind)
            {
                case DetailSnapKind.End:
                    context.DrawRectangle(null, SnapPen, new Rect(at.X - 5, at.Y - 5, 10, 10));
                    break;
                case DetailSnapKind.Middle:
                {
                    var geometry = new StreamGeometry();
                    using (StreamGeometryContext open = geometry.Open())
                    {
                        open.BeginFigure(new Point(at.X, at.Y - 6), false, true);
                        open.LineTo(new Point(at.X + 6, at.Y + 5), true, false);
                        open.LineTo(new Point(at.X - 6, at.Y + 5), true, false);
                    }
                    context.DrawGeometry(null, SnapPen, geometry);
                    break;
                }
                case DetailSnapKind.Center:
                    context.DrawEllipse(null, SnapPen, at, 6, 6);
                    break;
                case DetailSnapKind.Intersection:
                    context.DrawLine(SnapPen, new Point(at.X - 6, at.Y - 6), new Point(at.X + 6, at.Y + 6));
                    context.DrawLine(SnapPen, new Point(at.X - 6, at.Y + 6), new Point(at.X + 6, at.Y - 6));
                    break;
                case DetailSnapKind.Perpendicular:
                    context.DrawLine(SnapPen, new Point(at.X - 6, at.Y - 6), new Point(at.X - 6, at.Y + 6));
                    context.DrawLine(SnapPen, new Point(at.X - 6, at.Y + 6), new Point(at.X + 6, at.Y + 6));
                    break;
                case DetailSnapKind.Nearest:
                    context.DrawLine(SnapPen, new Point(at.X - 5, at.Y - 5), new Point(at.X + 5, at.Y + 5));
                    context.DrawLine(SnapPen, new Point(at.X - 5, at.Y - 5), new Point(at.X + 5, at.Y - 5));
                    context.DrawLine(SnapPen, new Point(at.X - 5, at.Y + 5), new Point(at.X + 5, at.Y + 5));
                    break;
            }
        }

        /// <summary>До курсора: въведеното от клавиатурата или мярката на текущия сегмент -
        /// ширина и височина на правоъгълник, радиус и диаметър на окръжност, дължина и ъгъл на линия.</summary>
        private void DrawTyped(DrawingContext context)
        {
            // Nothing is shown for the Select tool.
            if (!_hasCursor || _tool == DetailTool.Select) return;

            string text = null;
            // Typed input takes priority over the live measurement.
            if (_typed.Length > 0)
            {
                text = _typed;
            }
            else if (_draft.Count > 0 && IsDrawingTool(_tool))
            {
                // Measures from the last draft point to the snapped cursor in local units.
                SketchPoint last = _draft[_draft.Count - 1];
                double deltaX = _cursor.X - last.X;
                // Y is taken as last minus cursor so that upward on screen is positive, matching
                // the status bar, which also negates Y.
                double deltaY = last.Y - _cursor.Y;
                double length = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                // From (0, 0) to a cursor at (30, -40) the length is 50 and the angle atan2(40,
                // 30) is about 53.1°; rectangles and fragments show absolute width × height,
                // circles radius and diameter.
                if (length <= 1e-6) text = null;
                else if (_tool == DetailTool.Rectangle || _tool == DetailTool.Fragment)
                    text = FormatNumber(Math.Abs(deltaX)) + " × " + FormatNumber(Math.Abs(deltaY));
                else if (_tool == DetailTool.Circle)
                    text = "R " + FormatNumber(length) + "   ø " + FormatNumber(length * 2);
                else
                    text = FormatNumber(length) + "  ∠ " + FormatNumber(Math.Atan2(deltaY, deltaX) * 180 / Math.PI) + "°";
            }
            if (text == null) return;

            var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(TextFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 12,
                System.Windows.Media.Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            Point cursor = ToPixel(_cursorPaper);
            var box = new Rect(cursor.X + 14, cursor.Y + 14, formatted.Width + 12, formatted.Height + 6);
            context.DrawRoundedRectangle(TipBrush, null, box, 4, 4);
            context.DrawText(formatted, new Point(box.X + 6, box.Y + 3));
        }

        private static string FormatNumber(double value)
        {
            // Rounds to one decimal and formats with the Bulgarian culture, so 12.34 shows as 12,3
            // and 12.0 as 12.
            return Math.Round(value, 1).ToString("0.#", CultureInfo.GetCultureInfo("bg-BG"));
        }
        #endregion

        #region Мишка

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Focus is taken on every press so keyboard shortcuts and typed input reach this
            // control.
            base.OnMouseDown(e);
            Focus();
            if (_document == null) return;

            EnsureCache();
            Point pixel = e.GetPosition(this);
            _downPixel = pixel;
            _lastPixel = pixel;
            _dragMoved = false;

            // Middle button pans, double middle click fits the sheet.
            if (e.ChangedButton == MouseButton.Middle)
            {
                // A double middle click ends before capture is taken, so no pan starts.
                if (e.ClickCount == 2)
                {
                    ZoomToFit();
                    return;
                }
                // Mouse capture keeps the pan going when the pointer leaves the control.
                _drag = DragMode.Pan;
                CaptureMouse();
                Cursor = Cursors.SizeAll;
                e.Handled = true;
                return;
            }

            // Right button: a view menu, else finishing or cancelling the current operation, else
            // back to Select.
            if (e.ChangedButton == MouseButton.Right)
            {
                // View menus open only in Select mode with no draft, on a label tab or frame edge.
                PEDetail.DetailView viewHit = _tool == DetailTool.Select && _draft.Count == 0
                    ? TabAt(pixel) ?? FrameAt(pixel) : null;
                if (viewHit != null)
                {
                    SelectView(viewHit);
                    System.Windows.Controls.ContextMenu menu = ViewMenu == null ? null : ViewMenu(viewHit);
                    if (menu != null)
                    {
                        menu.PlacementTarget = this;
                        menu.IsOpen = true;
                    }
                    e.Handled = true;
                    return;
                }

                // Right click first tries to finish an open shape; if that is not possible the
                // draft or pick is cancelled.
                if (_draft.Count > 0 || _picked != null || _awaitLocation)
                {
                    // FinishOpenShape returns false for fixed-point tools, so those are cancelled.
                    if (!FinishOpenShape()) CancelDraft();
                    e.Handled = true;
                }
                else if (_tool != DetailTool.Select)
                {
                    Tool = DetailTool.Select;
                    e.Handled = true;
                }
                return;
            }

            // Other buttons are left to the base handler.
            if (e.ChangedButton != MouseButton.Left) return;
            e.Handled = true;

            // Edit tools act on the clicked shape rather than collecting draft points.
            if (IsEditTool(_tool))
            {
                EditClick(ToPaper(pixel));
                return;
            }

            // Any remaining tool other than Select is a drawing tool.
            if (_tool != DetailTool.Select)
            {
                // On a double click the first click already added a point; the second tries to
                // finish, and if that fails the repeated point is ignored by AddDraftPoint.
                if (e.ClickCount == 2 && FinishOpenShape()) return;
                // Capture lets OnMouseUp see a release outside the control, which drag-drawn tools
                // use as their second point.
                CaptureMouse();
                AddDraftPoint(Resolve(pixel, null));
                return;
            }

            // Select mode: handles, tabs, grips, shapes and band selection.
            SelectDown(pixel, e.ClickCount);
        }

        private void SelectDown(Point pixel, int clicks)
        {
            // The sheet position of the press is stored for all drags that follow.
            SketchPoint paper = ToPaper(pixel);
            _downPaper = paper;

            // Size labels are tested first so they win over the shape beneath them.
            foreach (KeyValuePair<Rect, DetailSize> pair in _sizeLabels)
                if (pair.Key.Contains(pixel)) { EditSize(pair.Value); return; }

            // Resize handles of the selected view come before tabs and shapes.
            int handle = HandleAt(pixel);
            // Only a single click starts a resize, so a double click on a handle falls through to
            // the other tests.
            if (handle >= 0 && clicks == 1)
            {
                _drag = DragMode.ViewResize;
                _resizeHandle = handle;
                _resizeStart = ViewFrameOf(_selectedView);
                CaptureMouse();
                return;
            }
            // A tab selects its view; a double click activates it instead of starting a drag.
            PEDetail.DetailView tab = TabAt(pixel);
            if (tab != null)
            {
                SelectView(tab);
                // The first click of a double click already started a view drag; the second only
                // activates the view.
                if (clicks == 2)
                {
                    if (ItemActivated != null) ItemActivated(DetailSceneKind.ViewTitle, tab);
                    return;
                }
                BeginViewDrag(tab);
                return;
            }

            // The hit is computed once and used both for double click and for the single click
            // paths below.
            DetailSceneItem hit = _scene.ItemAt(paper, Tolerance, false);
            // A double click on a non-shape item activates it; on a shape with text it opens the
            // text editor.
            if (clicks == 2)
            {
                if (hit == null) return;
                if (hit.Kind != DetailSceneKind.Shape)
                {
                    if (ItemActivated != null) ItemActivated(hit.Kind, hit.View);
                    return;
                }
                if (hit.Shape.HasText) EditText(hit.Shape);
                return;
            }

            // Vertex grips of already selected shapes take precedence over picking a shape.
            foreach (DetailShape shape in _selection)
            {
                PEDetail.DetailView view = _document.ViewOf(shape);
                if (view == null) continue;
                PEDetail.DetailTransform transform = PEDetail.DetailTransform.ForView(view);
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    Point corner = ToPixel(transform.Apply(shape.Points[i]));
                    // A vertex within 7 pixels each way is grabbed; the first match wins.
                    if (Math.Abs(corner.X - pixel.X) > 7 || Math.Abs(corner.Y - pixel.Y) > 7) continue;
                    _drag = DragMode.Grip;
                    _gripShape = shape;
                    _gripView = view;
                    _gripIndex = i;
                    // The grip's view becomes active so Resolve snaps and rounds in that view's
                    // coordinates.
                    ActiveView = view;
                    // The dragged shape leaves the cache and is redrawn on every move.
                    BeginLive(new[] { shape });
                    CaptureMouse();
                    return;
                }
            }

            // Ctrl or Shift adds to or toggles the selection instead of replacing it.
            bool add = (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0;
            // A press on empty space grabs a frame edge or starts band selection.
            if (hit == null)
            {
                // Frame edges are checked only after shapes, so a shape on the edge wins.
                PEDetail.DetailView frame = FrameAt(pixel);
                if (frame != null)
                {
                    SelectView(frame);
                    BeginViewDrag(frame);
                    return;
                }
                // A selected view is cleared before the band starts.
                if (_selectedView != null) SelectView(null);
                // Without Ctrl or Shift the band replaces the current selection.
                if (!add && _selection.Count > 0) { _selection.Clear(); RaiseSelectionChanged(); }
                // Band selection is applied on release only if the mouse moved.
                _drag = DragMode.Band;
                CaptureMouse();
                InvalidateVisual();
                return;
            }
            // A view item hit selects the view; with Alt the drag moves its title instead of the
            // view.
            if (hit.Kind == DetailSceneKind.ViewTitle)
            {
                SelectView(hit.View);
                _dragView = hit.View;
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    _drag = DragMode.Title;
                    _dragX = hit.View.TitleX;
                    _dragY = hit.View.TitleY;
                }
                else
                {
                    _drag = DragMode.View;
                    _dragX = hit.View.X;
                    _dragY = hit.View.Y;
                }
                CaptureMouse();
                return;
            }
            // The legend is dragged by its own X and Y on the document.
            if (hit.Kind == DetailSceneKind.Legend)
            {
                _drag = DragMode.Legend;
                _dragX = _document.Legend.X;
                _dragY = _document.Legend.Y;
                CaptureMouse();
                return;
            }
            // Any other item kind is ignored.
            if (hit.Kind != DetailSceneKind.Shape) return;

            // Picking a shape drops a selected view.
            _selectedView = null;
            ActiveView = hit.View;

            // Clicking one member of a group acts on all members of that group in the same view.
            List<DetailShape> members = WithGroup(hit.Shape, hit.View);
            if (add)
            {
                // Toggle: if the clicked shape is already selected the whole group is removed,
                // otherwise missing members are added.
                if (_selection.Contains(hit.Shape)) _selection.RemoveAll(members.Contains);
                else _selection.AddRange(members.Where(delegate (DetailShape shape) { return !_selection.Contains(shape); }));
                RaiseSelectionChanged();
                InvalidateVisual();
                return;
            }

            // Pressing on a shape that is already selected keeps the whole selection, so several
            // shapes can be dragged together.
            if (!_selection.Contains(hit.Shape))
            {
                _selection.Clear();
                _selection.AddRange(members);
                RaiseSelectionChanged();
            }

            // A move starts in armed state; MoveSelection waits for 3 pixels of motion before
            // anything changes.
            _drag = DragMode.Move;
            // Views and original points are snapshotted in selection order; MoveSelection relies
            // on both lists lining up with _selection.
            _dragViews = _selection.Select(delegate (DetailShape shape) { return _document.ViewOf(shape); }).ToList();
            // Points are copied into new lists, so editing the shapes does not change the
            // snapshot.
            _dragOriginals = _selection.Select(delegate (DetailShape shape) { return new List<SketchPoint>(shape.Points); }).ToList();
            CaptureMouse();
            InvalidateVisual();
        }

        /// <summary>
        /// Returns the shape alone when it has no group (0), otherwise every shape in the same view
        /// with the same group number, in view order.
        /// </summary>
        private static List<DetailShape> WithGroup(DetailShape shape, PEDetail.DetailView view)
        {
            if (shape.Group == 0) return new List<DetailShape> { shape };
            return view.Shapes.Where(delegate (DetailShape other) { return other.Group == shape.Group; }).ToList();
        }

        /// <summary>Фигурите, които се влачат, излизат от кеша и се чертаят наново при всяко движение.</summary>
        private void BeginLive(IEnumerable<DetailShape> shapes)
        {
            // The cache is dropped so the next EnsureCache draws without these shapes and OnRender
            // draws them directly.
            _live.Clear();
            foreach (DetailShape shape in shapes) _live.Add(shape);
            // Both caches must go together, since EnsureCache only rebuilds when one of them is
            // null.
            _drawing = null;
            _scene = null;
        }

        private void EndLive()
        {
            // Skips the rebuild when nothing was live, for example a press that never moved.
            if (_live.Count == 0) return;
            _live.Clear();
            _drawing = null;
            _scene = null;
        }

        /// <summary>
        /// Applies the current drag, or tracks the cursor for hover and preview when no drag is
        /// active.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_document == null) return;

            Point pixel = e.GetPosition(this);
            SketchPoint paper = ToPaper(pixel);

            switch (_drag)
            {
                // Panning moves the sheet by the pixel difference since the previous move and ends
                // autofit.
                case DragMode.Pan:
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
                case DragMode.View:
                    _dragMoved = true;
                    // View positions move by the offset rounded to whole sheet units.
                    _dragView.X = _dragX + Math.Round(paper.X - _downPaper.X);
                    _dragView.Y = _dragY + Math.Round(paper.Y - _downPaper.Y);
                    Refresh();
                    break;
                case DragMode.ViewResize:
                    ResizeView(paper);
                    break;
                case DragMode.Title:
                    _dragMoved = true;
                    // Titles and the legend move by offsets rounded to 0.1 sheet units.
                    _dragView.TitleX = Math.Round(_dragX + paper.X - _downPaper.X, 1);
                    _dragView.TitleY = Math.Round(_dragY + paper.Y - _downPaper.Y, 1);
                    Refresh();
                    break;
                case DragMode.Legend:
                    _dragMoved = true;
                    _document.Legend.X = Math.Round(_dragX + paper.X - _downPaper.X, 1);
                    _document.Legend.Y = Math.Round(_dragY + paper.Y - _downPaper.Y, 1);
                    Refresh();
                    break;
                default:
                    // Select and edit tools track the cursor without snapping and clear the snap
                    // result.
                    if (_tool == DetailTool.Select || IsEditTool(_tool))
                    {
                        _cursorPaper = paper;
                        // The local cursor is still kept so the status bar and the offset preview
                        // can use it.
                        _cursor = ActiveTransform.Invert(paper);
                        _hasCursor = true;
                        // Clearing the snap hides the marker and the snap word from a previous
                        // drag.
                        _snap = default(DetailSnap);
                        if (_tool == DetailTool.Select)
                        {
                            EnsureCache();
                            DetailSceneItem hover = _scene.ItemAt(paper, Tolerance, false);
                            Cursor = hover != null && hover.Kind != DetailSceneKind.TitleBlock ? Cursors.SizeAll : Cursors.Arrow;
                        }
                    }
                    else
                        Resolve(pixel, null);
                    break;
            }

            // The position is stored after the switch, since panning needs the previous value.
            _lastPixel = pixel;
            InvalidateVisual();
            RaiseStatus();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (_document == null) return;

            Point pixel = e.GetPosition(this);
            // The mode is read and reset before handling, so nothing inside the switch sees a drag
            // in progress.
            DragMode mode = _drag;
            // Resetting the drag first lets CancelDraft and Commit release capture later.
            _drag = DragMode.None;
            if (IsMouseCaptured) ReleaseMouseCapture();

            switch (mode)
            {
                case DragMode.Pan:
                    Cursor = _tool == DetailTool.Select ? Cursors.Arrow : Cursors.Cross;
                    break;
                case DragMode.Move:
                case DragMode.Grip:
                    // Dragged shapes return to the cache.
                    EndLive();
                    _dragOriginals = null;
                    _dragViews = null;
                    _gripShape = null;
                    // A click with no motion raises no edit.
                    if (_dragMoved) RaiseEdited();
                    break;
                case DragMode.View:
                case DragMode.Title:
                case DragMode.Legend:
                case DragMode.ViewResize:
                    _dragView = null;
                    if (_dragMoved) RaiseEdited();
                    break;
                // Band selection applies only if the mouse moved; a plain click on empty space
                // just cleared the selection in SelectDown.
                case DragMode.Band:
                    if (_dragMoved)
                    {
                        EnsureCache();
                        SketchBounds box = SketchBounds.FromPoints(ToPaper(_downPixel), ToPaper(pixel));
                        // Right-to-left drags select by crossing, as the band colour shows.
                        bool crossing = pixel.X < _downPixel.X;
                        // Found shapes are appended without duplicates to whatever was kept at the
                        // press.
                        foreach (DetailSceneItem item in _scene.ItemsIn(box, crossing))
                            if (!_selection.Contains(item.Shape)) _selection.Add(item.Shape);
                        RaiseSelectionChanged();
                    }
                    break;
                default:
                    // Drag-drawn tools add their second point on release after a press-drag, so a
                    // line can be made either by two clicks or by one drag.
                    if (e.ChangedButton == MouseButton.Left && _draft.Count == 1 && IsDragDrawn(_tool))
                    {
                        // A release within 4 pixels counts as a click and waits for the next click
                        // instead.
                        if (Math.Abs(pixel.X - _downPixel.X) > 4 || Math.Abs(pixel.Y - _downPixel.Y) > 4)
                            AddDraftPoint(Resolve(pixel, null));
                    }
                    break;
            }
            InvalidateVisual();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_document == null) return;
            // Each wheel step zooms by 15 % around the pointer.
            ZoomAt(e.GetPosition(this), e.Delta > 0 ? 1.15 : 1.0 / 1.15);
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // The cursor overlay is kept while drawing or dragging so the preview does not vanish
            // at the edge.
            if (_drag == DragMode.None && _draft.Count == 0)
            {
                _hasCursor = false;
                InvalidateVisual();
            }
        }
        #endregion

        #region Чертане

        /// <summary>
        /// Tools whose second point can come from releasing a drag.
        /// </summary>
        private static bool IsDragDrawn(DetailTool tool)
        {
            return tool == DetailTool.Line || tool == DetailTool.Rectangle || tool == DetailTool.Circle || tool == DetailTool.Axis
                || tool == DetailTool.Fragment || tool == DetailTool.BreakLine || tool == DetailTool.Slope;
        }

        /// <summary>
        /// Tools that act on an existing shape through EditClick.
        /// </summary>
        private static bool IsEditTool(DetailTool tool)
        {
            return tool == DetailTool.Offset || tool == DetailTool.Trim || tool == DetailTool.Extend
                || tool == DetailTool.Fillet || tool == DetailTool.Chamfer;
        }

        /// <summary>
        /// Every tool other than Select and the edit tools collects draft points, including Mirror,
        /// Fragment and Insert.
        /// </summary>
        private static bool IsDrawingTool(DetailTool tool)
        {
            return tool != DetailTool.Select && !IsEditTool(tool);
        }

        /// <summary>
        /// Ortho is on when toggled with F8 or while Shift is held.
        /// </summary>
        private bool IsOrthoNow
        {
            get { return IsOrthoEnabled || (Keyboard.Modifiers & ModifierKeys.Shift) != 0; }
        }

        /// <summary>Сегашната точка след привличане към геометрия, мрежа и цели милиметри.</summary>
        private SketchPoint Resolve(Point pixel, ICollection<DetailShape> ignore)
        {
            // Returns the clicked or hovered point in the active view's local coordinates, and
            // sets _cursor, _cursorPaper, _hasCursor and _snap as side effects.
            SketchPoint paper = ToPaper(pixel);
            PEDetail.DetailTransform transform = ActiveTransform;
            // Ortho and tracking relative to a base point apply only while drawing with a previous
            // point; grip drags pass shapes to ignore and skip it.
            bool ortho = _draft.Count > 0 && ignore == null;

            // The base point is the last draft point in sheet coordinates, as snapping works on
            // the sheet.
            SketchPoint basePoint=ortho?transform.Apply(_draft[_draft.Count-1]):default(SketchPoint);
            // Without snapping the result starts as the raw sheet point.
            _snap=new DetailSnap{Point=paper};
            if (IsSnapEnabled && _activeView != null)
            {
                EnsureCache();
                EnsureSnapGeometry(ignore);
                // Snap tolerance is 1.6 times the pick tolerance, about 9.6 pixels at any zoom.
                _snap = DetailGeometry.Snap(_snapLines, _snapCenters, paper, Tolerance * 1.6, 0, ortho, basePoint);
                // The geometry is kept for the grid checks below, even if _snapLines is dropped
                // next.
                _snapLinesForGrid = _snapLines;
                // Geometry built without the ignored shapes must not be reused by later calls, so
                // it is dropped.
                if (ignore != null) _snapLines = null;
            }

            // Snapping happened on the sheet; the result goes back into local coordinates.
            SketchPoint result = transform.Invert(_snap.Point);
            // Geometric snaps keep their exact position and skip all grid and whole-step rounding
            // below.
            bool geometric = _snap.Kind == DetailSnapKind.End || _snap.Kind == DetailSnapKind.Middle
                || _snap.Kind == DetailSnapKind.Center || _snap.Kind == DetailSnapKind.Intersection
                || _snap.Kind == DetailSnapKind.Perpendicular;

            // Ortho overrides a non-geometric snap, except for arcs, whose points are not meant to
            // be axis-aligned.
            if (IsOrthoNow && ortho && !geometric && _tool != DetailTool.Arc)
            {
                // Ortho is applied to the raw cursor, not to the snapped point, relative to the
                // last draft point.
                result = DetailGeometry.Ortho(_draft[_draft.Count - 1], transform.Invert(paper));
                _snap = new DetailSnap { Kind = DetailSnapKind.None };
                double step = GridStep;
                // With a visible grid the ortho point is also rounded to the grid.
                if (IsGridVisible && step > 0) result = new SketchPoint(Math.Round(result.X / step) * step, Math.Round(result.Y / step) * step);
            }
            else if (IsSnapEnabled && IsGridVisible && GridStep > 0)
            {
                // Grid snapping applies only when snapping is on and the grid is visible.
                double step = GridStep;
                var snapped=new SketchPoint(Math.Round(result.X/step)*step,Math.Round(result.Y/step)*step);
                // No snap takes the grid point; a tracking snap keeps the guided axis and grids
                // only the other one.
                if(_snap.Kind==DetailSnapKind.None)result=snapped;
                else if(_snap.Kind==DetailSnapKind.Guide)result=new SketchPoint(_snap.HasGuideX?result.X:snapped.X,_snap.HasGuideY?result.Y:snapped.Y);
                else if(_snap.Kind==DetailSnapKind.Nearest)foreach(SketchPoint gridPoint in new[]{snapped,new SketchPoint(snapped.X,result.Y),new SketchPoint(result.X,snapped.Y)})
                {
                    // For a point on a line, the full grid point, then grid on X only, then grid
                    // on Y only are each checked against the snap geometry with a 0.02 tolerance.
                    var gridSnap=DetailGeometry.Snap(_snapLinesForGrid,null,transform.Apply(gridPoint),0.02,0,false,basePoint);
                    // The first candidate still on the geometry is used, so the point stays on the
                    // line while landing on the grid where possible.
                    if(gridSnap.Kind==DetailSnapKind.Nearest||gridSnap.Kind==DetailSnapKind.End||gridSnap.Kind==DetailSnapKind.Middle||gridSnap.Kind==DetailSnapKind.Intersection){result=gridPoint;break;}
                }
            }
            // Non-geometric results are rounded to WholeStep; for example (12.4, 7.6) becomes (12,
            // 8) in a view.
            if(!geometric)
            {
                // Tracking keeps its guided coordinates exactly and rounds only the free axis.
                double raster=WholeStep;
                var wholeMm=new SketchPoint(Math.Round(result.X/raster)*raster,Math.Round(result.Y/raster)*raster);
                result=_snap.Kind==DetailSnapKind.Guide?new SketchPoint(_snap.HasGuideX?result.X:wholeMm.X,
                    _snap.HasGuideY?result.Y:wholeMm.Y):wholeMm;
            }
            _cursor = result;
            _cursorPaper = transform.Apply(result);
            _hasCursor = true;
            return result;
        }

        /// <summary>Стъпката на закръгляне: 0,5 mm на листа, 1 mm в изгледите.</summary>
        private double WholeStep { get { return _activeView == null || !_activeView.Paper ? 1.0 : 0.5; } }

        /// <summary>
        /// The same set of snap kinds that Resolve treats as geometric; these positions are never
        /// rounded.
        /// </summary>
        private static bool IsStrongSnap(DetailSnapKind kind)
        {
            return kind == DetailSnapKind.End || kind == DetailSnapKind.Middle
                || kind == DetailSnapKind.Center || kind == DetailSnapKind.Intersection || kind == DetailSnapKind.Perpendicular;
        }

        private void MoveSelection(Point pixel)
        {
            // Nothing to move without a snapshot or a selection.
            if (_dragOriginals == null || _selection.Count == 0) return;
            // The move starts only after 3 pixels of motion, so a click on a selected shape does
            // not nudge it.
            if (!_dragMoved)
            {
                if (Math.Abs(pixel.X - _downPixel.X) < 3 && Math.Abs(pixel.Y - _downPixel.Y) < 3) return;
                _dragMoved = true;
                BeginLive(_selection);
            }

            SketchPoint paper = ToPaper(pixel);
            // The offset is measured on the sheet, from the press point.
            double deltaX = paper.X - _downPaper.X;
            double deltaY = paper.Y - _downPaper.Y;

            // Ortho keeps only the larger component; (5, 2) becomes (5, 0).
            if (IsOrthoNow)
            {
                if (Math.Abs(deltaX) >= Math.Abs(deltaY)) deltaY = 0;
                else deltaX = 0;
            }

            _snap = default(DetailSnap);
            _hasCursor = false;
            // Snapping applies only when the first selected shape lies in the active view, because
            // its first point is used as the grip.
            if (IsSnapEnabled && _dragOriginals[0].Count > 0 && ReferenceEquals(_dragViews[0], _activeView) && _activeView != null)
            {
                EnsureCache();
                // The moving shapes are excluded so they do not snap to themselves.
                EnsureSnapGeometry(_selection);
                PEDetail.DetailTransform transform = ActiveTransform;
                // The first original point of the first selected shape stands in for the whole
                // selection when snapping.
                SketchPoint grip = transform.Apply(_dragOriginals[0][0]);
                _snap = DetailGeometry.Snap(_snapLines, _snapCenters, grip.Offset(deltaX, deltaY), Tolerance * 1.6, 0, false, grip);
                // The filtered geometry is dropped so the next full snap rebuilds it.
                _snapLines = null;
                if (_snap.Kind != DetailSnapKind.None)
                {
                    deltaX = _snap.Point.X - grip.X;
                    deltaY = _snap.Point.Y - grip.Y;
                    _cursorPaper = _snap.Point;
                    _hasCursor = true;
                }
            }

            // Each shape moves in its own view, so the sheet offset is divided by that view's
            // factor.
            for (int s = 0; s < _selection.Count; s++)
            {
                PEDetail.DetailView view = _dragViews[s];
                // A missing view or a non-positive factor falls back to 1.
                double factor = view == null ? 1.0 : PEDetail.DetailTransform.ForView(view).Factor;
                if (factor <= 0) factor = 1.0;
                double dx = deltaX / factor, dy = deltaY / factor;
                // Without a strong snap the local offset is rounded to 0.5 on the paper view and
                // to 1 elsewhere; with factor 0.5 a sheet offset of 3.3 becomes 6.6 and then 7.
                if (!IsStrongSnap(_snap.Kind))
                {
                    double whole = view != null && view.Paper ? 0.5 : 1;
                    dx = Math.Round(dx / whole) * whole;
                    dy = Math.Round(dy / whole) * whole;
                }
                // Points are set from the snapshot each time, so repeated moves never accumulate.
                for (int i = 0; i < _selection[s].Points.Count; i++)
                    _selection[s].Points[i] = _dragOriginals[s][i].Offset(dx, dy);
            }
        }

        /// <summary>Мести върха на фигурата след курсора; при двуточкова линия дължината се закръгля до цяла стъпка.</summary>
        private void MoveGrip(Point pixel)
        {
            // Does nothing without a grabbed shape.
            if (_gripShape == null) return;
            _dragMoved = true;
            // The grabbed shape is ignored by snapping so the vertex does not snap to itself.
            SketchPoint target = Resolve(pixel, new[] { _gripShape });
            // Ortho on an open path aligns the vertex with its neighbour unless it snapped to an
            // end or intersection.
            if (IsOrthoNow && _gripShape.Points.Count > 1 && DetailGeometry.IsOpenPath(_gripShape)
                && _snap.Kind != DetailSnapKind.End && _snap.Kind != DetailSnapKind.Intersection)
            {
                // The neighbour is the previous vertex, or the second vertex when the first one is
                // dragged.
                target = DetailGeometry.Ortho(_gripShape.Points[_gripIndex > 0 ? _gripIndex - 1 : 1], target);
                _cursorPaper = ActiveTransform.Apply(target);
            }
            // Two-point lines, break lines and slopes get a whole-step length when no strong snap
            // is active.
            if (!IsStrongSnap(_snap.Kind) && _gripShape.Points.Count == 2 && (_gripShape.Kind == DetailShapeKind.Line
                || _gripShape.Kind == DetailShapeKind.BreakLine || _gripShape.Kind == DetailShapeKind.Slope))
            {
                // For a two-point shape, 1 - index gives the other end.
                SketchPoint other = _gripShape.Points[1 - _gripIndex];
                double measured = other.DistanceTo(target);
                double rounded = Math.Round(measured / WholeStep) * WholeStep;
                // Only slanted lines are rounded; with the other end at (0, 0) and a target of
                // (30.4, 40.3), the length 50.48 becomes 50 and the target about (30.11, 39.92),
                // keeping the direction.
                if (measured > 1e-6 && rounded > 0 && Math.Abs(target.X - other.X) > 1e-6 && Math.Abs(target.Y - other.Y) > 1e-6)
                {
                    target = new SketchPoint(other.X + (target.X - other.X) / measured * rounded,
                        other.Y + (target.Y - other.Y) / measured * rounded);
                    _cursorPaper = ActiveTransform.Apply(target);
                }
            }
            // The vertex is written in place; the shape is live, so OnRender shows the change.
            _gripShape.Points[_gripIndex] = target;
        }

        private void AddDraftPoint(SketchPoint point)
        {
            // Draft points need an active view for their coordinates.
            if (_activeView == null) return;
            // A point equal to the previous one is ignored, which absorbs the second press of a
            // double click.
            if (_draft.Count > 0 && _draft[_draft.Count - 1].DistanceTo(point) < 1e-6) return;
            _draft.Add(point);
            // Each accepted point clears the typed buffer.
            _typed = string.Empty;
            // In dimension chain location mode this point is the line location, so the shape is
            // committed at once.
            if (_awaitLocation) { Commit(); return; }
            int needed = PointsNeeded(_tool);
            // Tools with a fixed count commit as soon as they have enough points; tools with 0
            // wait for Enter, a double click or a right click.
            if (needed > 0 && _draft.Count >= needed) Commit();
            InvalidateVisual();
            RaiseStatus();
        }

        /// <summary>
        /// Returns 0 for tools with any number of points, otherwise the number of points after
        /// which Commit runs automatically.
        /// </summary>
        private static int PointsNeeded(DetailTool tool)
        {
            switch (tool)
            {
                case DetailTool.Band:
                case DetailTool.Polyline:
                case DetailTool.Polygon:
                case DetailTool.DimensionChain:
                    return 0;
                case DetailTool.Insert:
                case DetailTool.Level:
                case DetailTool.Text:
                case DetailTool.Notes:
                    return 1;
                case DetailTool.Arc:
                case DetailTool.Dimension:
                    return 3;
                default:
                    return 2;
            }
        }

        /// <summary>Завършва фигура с произволен брой точки; при верига размери след това се посочва мястото на линията.</summary>
        private bool FinishOpenShape()
        {
            // Only open-count tools can be finished, and not while already waiting for a location.
            if (PointsNeeded(_tool) != 0 || _awaitLocation) return false;
            // A polygon needs 3 points, other open shapes 2; with fewer nothing happens and false
            // is returned.
            int minimum = _tool == DetailTool.Polygon ? 3 : 2;
            if (_draft.Count < minimum) return false;
            // A dimension chain is not committed yet; the next click gives the dimension line
            // location.
            if (_tool == DetailTool.DimensionChain)
            {
                _awaitLocation = true;
                InvalidateVisual();
                RaiseStatus();
                return true;
            }
            Commit();
            return true;
        }

        private void CancelDraft()
        {
            _draft.Clear();
            _typed = string.Empty;
            _awaitLocation = false;
            _picked = null;
            // Capture is released only when no drag owns it.
            if (IsMouseCaptured && _drag == DragMode.None) ReleaseMouseCapture();
            InvalidateVisual();
            RaiseStatus();
        }

        private DetailShape BuildDraft()
        {
            // No preview without an active view or a known cursor position.
            if (_activeView == null || !_hasCursor) return null;

            // The offset preview follows the side of the picked shape where the cursor is.
            if (_tool == DetailTool.Offset && _picked != null)
                return DetailGeometry.OffsetCopy(_picked, Settings.OffsetDistance, _cursor);

            if (!IsDrawingTool(_tool)) return null;
            // Before the first click only Insert shows a preview, following the cursor.
            if (_draft.Count == 0)
            {
                if (_tool != DetailTool.Insert) return null;
                return BuildShape(new List<SketchPoint> { _cursor }, true);
            }
            // Otherwise the preview is the draft points plus the cursor as the next point.
            var points = new List<SketchPoint>(_draft) { _cursor };
            return BuildShape(points, true);
        }

        private DetailShape BuildShape(List<SketchPoint> points, bool preview)
        {
            // Stroke, weight, dash and size come from the settings; individual tools override some
            // of them below.
            var shape = new DetailShape
            {
                Stroke = Settings.Stroke, Weight = Settings.Weight, Dash = Settings.Dash,
                Size = Settings.Size, Points = points
            };

            switch (_tool)
            {
                case DetailTool.Line:
                    shape.Kind = DetailShapeKind.Line;
                    shape.StartArrow = Settings.StartArrow;
                    shape.EndArrow = Settings.EndArrow;
                    break;
                case DetailTool.Axis:
                    shape.Kind = DetailShapeKind.Line;
                    shape.Dash = SketchDash.DashDot;
                    shape.Stroke = "#C0392B";
                    shape.Weight = 0.18;
                    break;
                case DetailTool.Polyline:
                    // A polyline with only two points is stored as a plain line.
                    shape.Kind = points.Count == 2 ? DetailShapeKind.Line : DetailShapeKind.Polyline;
                    shape.StartArrow = Settings.StartArrow;
                    shape.EndArrow = Settings.EndArrow;
                    break;
                case DetailTool.Polygon:
                    shape.Kind = DetailShapeKind.Polyline;
                    // A polygon is closed only once it has 3 points, so the two-point preview
                    // stays open.
                    shape.Closed = points.Count >= 3;
                    shape.Fill = Settings.Fill;
                    shape.Pattern = Settings.Pattern;
                    break;
                case DetailTool.Rectangle:
                    shape.Kind = DetailShapeKind.Rectangle;
                    shape.Fill = Settings.Fill;
                    shape.Pattern = Settings.Pattern;
                    break;
                case DetailTool.Circle:
                {
                    // A circle is stored as its bounding box; centre (10, 10) with edge point (13,
                    // 14) gives radius 5 and corners (5, 5) and (15, 15).
                    double radius = points[0].DistanceTo(points[1]);
                    shape.Kind = DetailShapeKind.Ellipse;
                    shape.Fill = Settings.Fill;
                    shape.Pattern = Settings.Pattern;
                    shape.Points = new List<SketchPoint>
                    {
                        points[0].Offset(-radius, -radius), points[0].Offset(radius, radius)
                    };
                    break;
                }
                case DetailTool.Arc:
                    // Втората посочена точка е върху дъгата, третата е краят ѝ.
                    if (points.Count < 3) { shape.Kind = DetailShapeKind.Line; break; }
                    shape.Kind = DetailShapeKind.Arc;
                    // The stored order is start, end, then the point through which the arc passes.
                    shape.Points = new List<SketchPoint> { points[0], points[2], points[1] };
                    break;
                case DetailTool.Band:
                    shape.Kind = DetailShapeKind.Band;
                    shape.Material = Settings.Material;
                    shape.Thickness = Settings.Thickness;
                    shape.Side = Settings.Side;
                    break;
                case DetailTool.Insert:
                    shape.Kind = DetailShapeKind.Insert;
                    shape.Block = Settings.Block;
                    break;
                // Dimensions share colour and weight; until the third point, or while a chain
                // preview waits for its location, they show as a dashed line or polygon.
                case DetailTool.Dimension:
                case DetailTool.DimensionChain:
                    shape.Stroke = "#1F3A5F";
                    shape.Weight = 0.18;
                    shape.Aligned = Settings.AlignedDimensions;
                    // Докато мястото на размерната линия не е посочено, мерените точки се показват с пунктир.
                    if (points.Count < 3 || (_tool == DetailTool.DimensionChain && preview && !_awaitLocation))
                    {
                        // Two measured points preview as a line, more as a polygon.
                        shape.Kind = points.Count == 2 ? DetailShapeKind.Line : DetailShapeKind.Polyline;
                        shape.Dash = SketchDash.Dashed;
                    }
                    else
                        shape.Kind = DetailShapeKind.Dimension;
                    break;
                case DetailTool.Level:
                    shape.Kind = DetailShapeKind.Level;
                    // Preview text is shown only during drawing; the committed shape gets the text
                    // from the dialog in Commit.
                    shape.Text = preview ? "±0,00" : string.Empty;
                    break;
                case DetailTool.Position:
                    shape.Kind = DetailShapeKind.Position;
                    shape.Material = Settings.Material;
                    shape.Weight = 0.3;
                    break;
                case DetailTool.Leader:
                    shape.Kind = DetailShapeKind.Leader;
                    shape.Weight = 0.18;
                    break;
                case DetailTool.Slope:
                    shape.Kind = DetailShapeKind.Slope;
                    shape.Stroke = "#1F6FB5";
                    shape.Weight = 0.25;
                    shape.Text = preview ? "≥ 2 %" : string.Empty;
                    break;
                case DetailTool.BreakLine:
                    shape.Kind = DetailShapeKind.BreakLine;
                    shape.Weight = 0.25;
                    break;
                case DetailTool.Text:
                    shape.Kind = DetailShapeKind.Text;
                    shape.Text = preview ? "Текст" : string.Empty;
                    break;
                case DetailTool.Notes:
                    shape.Kind = DetailShapeKind.TextBlock;
                    shape.Text = preview ? "Забележки" : string.Empty;
                    shape.Size = 2.0;
                    break;
                case DetailTool.Fragment:
                    shape.Kind = DetailShapeKind.Rectangle;
                    shape.Stroke = "#C0392B";
                    shape.Dash = SketchDash.Dashed;
                    shape.Weight = 0.2;
                    break;
                case DetailTool.Mirror:
                    shape.Kind = DetailShapeKind.Line;
                    shape.Stroke = "#C0392B";
                    shape.Dash = SketchDash.DashDot;
                    shape.Weight = 0.2;
                    break;
                default:
                    return null;
            }

            // Shapes with fewer points than their kind needs are rejected, so both the preview and
            // Commit get null.
            if (shape.Points.Count < DetailGeometry.MinimumPoints(shape.Kind)) return null;
            // The settings layer wins; otherwise the default layer for the shape kind is used.
            shape.Layer = string.IsNullOrEmpty(Settings.Layer) ? DetailRules.DefaultLayer(shape.Kind) : Settings.Layer;
            // If FindLayer does not return a layer with exactly that Id, the first layer of the
            // document is used, or an empty Id when there are no layers.
            if (_document.FindLayer(shape.Layer) == null || _document.FindLayer(shape.Layer).Id != shape.Layer)
                shape.Layer = _document.Layers.Count > 0 ? _document.Layers[0].Id : string.Empty;
            return shape;
        }

        private string Ask(string title, string current, bool multiline)
        {
            // Without a dialog the current value is returned unchanged, so empty defaults cancel
            // text and notes in Commit.
            return AskText == null ? current : AskText(title, current, multiline);
        }

        private void Commit()
        {
            // The points are copied and the draft cleared first, so the dialogs below run with no
            // draft pending.
            var points = new List<SketchPoint>(_draft);
            DetailTool tool = _tool;
            // The tool is read before any dialog, because Fragment switches the tool.
            _draft.Clear();
            _awaitLocation = false;
            if (IsMouseCaptured && _drag == DragMode.None) ReleaseMouseCapture();

            // A fragment needs a rectangle with width and height; it is reported to
            // FragmentRequested and the tool returns to Select, adding no shape.
            if (tool == DetailTool.Fragment)
            {
                // A degenerate rectangle is silently ignored.
                if (FragmentRequested != null && points.Count >= 2
                    && Math.Abs(points[0].X - points[1].X) > 1e-6 && Math.Abs(points[0].Y - points[1].Y) > 1e-6)
                    FragmentRequested(_activeView, points[0], points[1]);
                // The tool switch happens even if the fragment was rejected.
                Tool = DetailTool.Select;
                return;
            }
            if (tool == DetailTool.Mirror)
            {
                MirrorSelection(points[0], points[1]);
                return;
            }

            // Committed shapes get empty placeholder texts, replaced by the dialog result below.
            DetailShape shape = BuildShape(points, false);
            if (shape == null) { InvalidateVisual(); return; }

            string text = null;
            // Text-bearing kinds ask for their text; a null result cancels the shape.
            switch (shape.Kind)
            {
                case DetailShapeKind.Text:
                    text = Ask("Текст", string.Empty, false);
                    break;
                case DetailShapeKind.TextBlock:
                    text = Ask("Забележки", string.Empty, true);
                    break;
                case DetailShapeKind.Level:
                    text = Ask("Кота", "±0,00", false);
                    break;
                case DetailShapeKind.Leader:
                    text = Ask("Изнесен надпис", string.Empty, true);
                    break;
                case DetailShapeKind.Slope:
                    text = Ask("Наклон", "≥ 2 %", false);
                    break;
                case DetailShapeKind.Position:
                    // A position whose material already has a number takes it from the material;
                    // otherwise the material is cleared and the next free number is suggested.
                    DetailMaterial material = _document.FindMaterial(shape.Material);
                    if (material == null || material.Number <= 0)
                    {
                        shape.Material = string.Empty;
                        text = Ask("Номер на позицията", DetailRules.NextNumber(_document).ToString(), false);
                    }
                    else text = string.Empty;
                    break;
                default:
                    text = string.Empty;
                    break;
            }
            // A cancelled dialog drops the shape, and so does empty text for Text or Notes.
            if (text == null || (text.Length == 0 && (shape.Kind == DetailShapeKind.Text || shape.Kind == DetailShapeKind.TextBlock)))
            { InvalidateVisual(); RaiseStatus(); return; }
            // Dimensions keep their text empty, which shows the measured length.
            if (shape.HasText && shape.Kind != DetailShapeKind.Dimension) shape.Text = text;
            // Notes get a default width of 90 when none is set.
            if (shape.Kind == DetailShapeKind.TextBlock && shape.Width <= 0) shape.Width = 90;

            // The shape goes at the end of the active view, so it is drawn on top.
            _activeView.Shapes.Add(shape);
            RaiseEdited();
            RaiseStatus();
        }

        /// <summary>Сменя текста на фигура в диалог. Празен надпис на размер показва измерената дължина.</summary>
        private void EditText(DetailShape shape)
        {
            // For dimensions and positions an empty text means the measured length or the material
            // number.
            string label = shape.Kind == DetailShapeKind.Dimension ? "Надпис на размера (празно - измерената дължина)"
                : shape.Kind == DetailShapeKind.Position ? "Номер на позицията (празно - от материала)" : "Текст";
            // Notes, leaders and text get a multi-line editor.
            string text = Ask(label, shape.Text,
                shape.Kind == DetailShapeKind.TextBlock || shape.Kind == DetailShapeKind.Leader || shape.Kind == DetailShapeKind.Text);
            // Cancelling or leaving the text unchanged raises no edit.
            if (text == null || text == shape.Text) return;
            shape.Text = text;
            RaiseEdited();
        }

        /// <summary>Геометрията на останалите видими фигури в изгледа - границите за отрязване и удължаване.</summary>
        private List<List<SketchPoint>> OtherGeometry(PEDetail.DetailView view, DetailShape except)
        {
            var lines = new List<List<SketchPoint>>();
            // Only visible geometry shapes other than the edited one serve as cut and extend
            // boundaries.
            foreach (DetailShape shape in view.Shapes)
                if (!ReferenceEquals(shape, except) && shape.IsGeometry && _document.IsVisible(shape))
                    lines.AddRange(DetailGeometry.Polylines(_document, shape, 0));
            return lines;
        }

        private void EditClick(SketchPoint paper)
        {
            EnsureCache();
            // Edit tools pick with 1.5 times the normal tolerance.
            DetailSceneItem hit = _scene.ItemAt(paper, Tolerance * 1.5, true);

            // The second Offset click places the copy on the clicked side of the picked shape, in
            // the picked shape's view.
            if (_tool == DetailTool.Offset && _picked != null)
            {
                DetailShape copy = DetailGeometry.OffsetCopy(_picked, Settings.OffsetDistance,
                    PEDetail.DetailTransform.ForView(_pickedView).Invert(paper));
                if (copy != null)
                {
                    // The copy is ungrouped so it does not join the original's group.
                    copy.Group = 0;
                    _pickedView.Shapes.Add(copy);
                    RaiseEdited();
                }
                _picked = null;
                InvalidateVisual();
                return;
            }

            // A miss, or a hit on something that is not geometry, clears any pick.
            if (hit == null || !hit.Shape.IsGeometry) { _picked = null; InvalidateVisual(); return; }
            PEDetail.DetailView view = hit.View;
            DetailShape shape = hit.Shape;
            SketchPoint local = PEDetail.DetailTransform.ForView(view).Invert(paper);
            // The hit view becomes active; this also cancels any draft.
            ActiveView = view;

            switch (_tool)
            {
                case DetailTool.Offset:
                    _picked = shape;
                    _pickedView = view;
                    break;
                case DetailTool.Trim:
                    // Trim returns the remaining pieces, or null when there is nothing to trim.
                    List<DetailShape> trimmed = DetailGeometry.Trim(shape, local, OtherGeometry(view, shape));
                    if (trimmed != null)
                    {
                        // Pieces take the original's place in the list, keeping its drawing order.
                        int at = view.Shapes.IndexOf(shape);
                        view.Shapes.RemoveAt(at);
                        view.Shapes.InsertRange(at, trimmed);
                        // The trimmed shape no longer exists in the view, so it leaves the
                        // selection.
                        _selection.Remove(shape);
                        RaiseEdited();
                    }
                    break;
                case DetailTool.Extend:
                    // Extend works in place and reports whether it changed the shape.
                    if (DetailGeometry.Extend(shape, local, OtherGeometry(view, shape))) RaiseEdited();
                    break;
                case DetailTool.Fillet:
                case DetailTool.Chamfer:
                    // A first click, a click in another view or a second click on the same shape
                    // only stores the pick.
                    if (_picked == null || !ReferenceEquals(_pickedView, view) || ReferenceEquals(_picked, shape))
                    {
                        _picked = shape;
                        _pickedView = view;
                        _pickedPoint = local;
                        break;
                    }
                    DetailShape added;
                    // Chamfer uses the same distance on both lines.
                    bool ok = _tool == DetailTool.Fillet
                        ? DetailGeometry.Fillet(_picked, _pickedPoint, shape, local, Settings.FilletRadius, out added)
                        : DetailGeometry.Chamfer(_picked, _pickedPoint, shape, local, Settings.ChamferDistance,
                            Settings.ChamferDistance, out added);
                    _picked = null;
                    if (ok)
                    {
                        // A connecting shape, when produced, is ungrouped and added to the view.
                        if (added != null) { added.Group = 0; view.Shapes.Add(added); }
                        RaiseEdited();
                    }
                    break;
            }
            InvalidateVisual();
            RaiseStatus();
        }

        private void MirrorSelection(SketchPoint axisStart, SketchPoint axisEnd)
        {
            // Only selected shapes of the active view are mirrored.
            var selected = _selection.Where(delegate (DetailShape shape) { return _activeView.Shapes.Contains(shape); }).ToList();
            // An empty selection or an axis of zero length does nothing.
            if (selected.Count == 0 || axisStart.DistanceTo(axisEnd) < 1e-6) { InvalidateVisual(); return; }

            // Mirrored shapes are clones; the originals stay unless Ctrl is held.
            var copies = selected.Select(delegate (DetailShape shape) { return shape.Clone(); }).ToList();
            int newGroup = DetailRules.NextGroup(_document);
            // Group numbers are offset so copied groups stay separate from the originals but
            // together among themselves; groups 1 and 2 with NextGroup 5 become 6 and 7.
            foreach (DetailShape copy in copies)
                if (copy.Group != 0) copy.Group += newGroup;
            DetailGeometry.Mirror(copies, axisStart, axisEnd);
            // Ctrl is read when the axis is committed; with it the originals are removed.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                foreach (DetailShape shape in selected) _activeView.Shapes.Remove(shape);
            _activeView.Shapes.AddRange(copies);
            _selection.Clear();
            // The mirrored copies become the selection.
            _selection.AddRange(copies);
            RaiseEdited();
            RaiseSelectionChanged();
        }
        #endregion

        #region Действия със селекцията

        /// <summary>Промените по избор: дебелина, линия, щриховка.</summary>
        public void ApplyToSelection(Action<DetailShape> change)
        {
            // The change runs once per selected shape, then the edit is raised once.
            if (_selection.Count == 0) return;
            foreach (DetailShape shape in _selection) change(shape);
            RaiseEdited();
        }

        public void DeleteSelection()
        {
            if (_selection.Count == 0) return;
            // Each shape is removed from whatever view holds it; shapes already detached are
            // skipped.
            foreach (DetailShape shape in _selection)
            {
                PEDetail.DetailView view = _document.ViewOf(shape);
                if (view != null) view.Shapes.Remove(shape);
            }
            _selection.Clear();
            RaiseEdited();
            RaiseSelectionChanged();
        }

        public void SelectAll()
        {
            if (_activeView == null) return;
            _selection.Clear();
            // Only visible, unlocked shapes of the active view are selected.
            _selection.AddRange(_activeView.Shapes.Where(delegate (DetailShape shape)
            {
                return _document.IsVisible(shape) && !_document.IsLocked(shape);
            }));
            RaiseSelectionChanged();
            InvalidateVisual();
        }

        public void Select(IEnumerable<DetailShape> shapes)
        {
            // Shapes are taken as given; Refresh later drops hidden or locked ones.
            _selection.Clear();
            _selection.AddRange(shapes);
            RaiseSelectionChanged();
            InvalidateVisual();
        }

        /// <summary>Копира избраните фигури и материалите им във вътрешния буфер.</summary>
        public void Copy()
        {
            if (_selection.Count == 0) return;
            // Copying replaces the buffer.
            Copied.Clear();
            // Clones keep the buffer independent of later edits to the originals.
            Copied.AddRange(_selection.Select(delegate (DetailShape shape) { return shape.Clone(); }));
            CopiedMaterials.Clear();
            foreach (DetailShape shape in _selection)
            {
                DetailMaterial material = _document.FindMaterial(shape.Material);
                // Materials used by the copied shapes are cloned by Id; a later shape with the
                // same Id overwrites the earlier entry.
                if (material != null) CopiedMaterials[material.Id] = material.Clone();
            }
        }

        public void Cut()
        {
            // Cut copies first, then deletes the same selection.
            Copy();
            DeleteSelection();
        }

        public void Paste()
        {
            // Needs a buffer and an active view.
            if (Copied.Count == 0 || _activeView == null) return;
            // Cloning again lets the same buffer be pasted many times.
            var pasted = Copied.Select(delegate (DetailShape shape) { return shape.Clone(); }).ToList();
            int newGroup = DetailRules.NextGroup(_document);
            // Each paste is offset by two grid steps.
            double offset = GridStep * 2;
            foreach (DetailShape shape in pasted)
            {
                // Groups are offset the same way as in MirrorSelection so pasted groups do not
                // merge with existing ones.
                if (shape.Group != 0) shape.Group += newGroup;
                DetailGeometry.Move(shape, offset, offset);
                // A material missing from this document is added from the buffer with its number
                // reset to 0; without a buffered copy, the shape's material is cleared.
                if (shape.Material.Length > 0 && _document.FindMaterial(shape.Material) == null)
                {
                    DetailMaterial source;
                    // After the first shape adds a material, later shapes using it find it and add
                    // nothing more.
                    if (CopiedMaterials.TryGetValue(shape.Material, out source))
                        { DetailMaterial copy = source.Clone(); copy.Number = 0; _document.Materials.Add(copy); }
                    else shape.Material = string.Empty;
                }
                // Inserts whose block is missing here are skipped.
                if (shape.Kind == DetailShapeKind.Insert && _document.FindBlock(shape.Block) == null) continue;
                _activeView.Shapes.Add(shape);
            }
            // The buffer is shifted as well, so the next paste lands another two grid steps away.
            foreach (DetailShape shape in Copied) DetailGeometry.Move(shape, offset, offset);
            _selection.Clear();
            // Only shapes actually added become selected, so skipped inserts are left out.
            _selection.AddRange(pasted.Where(_activeView.Shapes.Contains));
            RaiseEdited();
            RaiseSelectionChanged();
        }

        public void Duplicate()
        {
            // Duplicate goes through the shared buffer and overwrites it.
            Copy();
            Paste();
        }

        public void RotateSelection(double degrees)
        {
            if (_selection.Count == 0) return;
            // Rotation is about the centre of the bounding box of all selected points.
            SketchBounds box = SketchBounds.Empty;
            foreach (DetailShape shape in _selection)
                foreach (SketchPoint point in shape.Points) box.Include(point);
            // All selected shapes are rotated together about that centre.
            DetailGeometry.Rotate(_selection, box.Center, degrees);
            RaiseEdited();
        }

        public void GroupSelection()
        {
            // A group needs at least two shapes.
            if (_selection.Count < 2) return;
            // A fresh group number replaces any previous groups of the selected shapes.
            int group = DetailRules.NextGroup(_document);
            foreach (DetailShape shape in _selection) shape.Group = group;
            RaiseEdited();
        }

        public void UngroupSelection()
        {
            if (_selection.Count == 0) return;
            // Group 0 means ungrouped.
            foreach (DetailShape shape in _selection) shape.Group = 0;
            RaiseEdited();
        }

        public void Reorder(bool toFront)
        {
            if (_selection.Count == 0) return;
            // Reordering happens in each view separately.
            foreach (PEDetail.DetailView view in _document.Views)
            {
                // The relative order of the moved shapes is kept.
                List<DetailShape> mine = view.Shapes.Where(_selection.Contains).ToList();
                if (mine.Count == 0) continue;
                view.Shapes.RemoveAll(mine.Contains);
                // The end of the list is drawn last, that is in front.
                if (toFront) view.Shapes.AddRange(mine);
                else view.Shapes.InsertRange(0, mine);
            }
            RaiseEdited();
        }

        /// <summary>Нов слой върху последния избран слой, с материала и дебелината от настройките.</summary>
        public bool StackOnSelection()
        {
            // The last selected band is the base; without one nothing happens and false is
            // returned.
            DetailShape source = _selection.LastOrDefault(delegate (DetailShape candidate) { return candidate.Kind == DetailShapeKind.Band; });
            if (source == null) return false;
            PEDetail.DetailView view = _document.ViewOf(source);
            DetailShape added = DetailGeometry.StackOn(source, Settings.Material, Settings.Thickness);
            // The new band is inserted right after its base so it draws directly above it.
            view.Shapes.Insert(view.Shapes.IndexOf(source) + 1, added);
            _selection.Clear();
            _selection.Add(added);
            RaiseEdited();
            RaiseSelectionChanged();
            return true;
        }

        private void Nudge(double dx, double dy)
        {
            // Moves in local units by the grid step; the caller sets the step.
            if (_selection.Count == 0) return;
            foreach (DetailShape shape in _selection) DetailGeometry.Move(shape, dx, dy);
            RaiseEdited();
        }
        #endregion

        #region Клавиатура

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Typed input is only collected outside Select mode.
            if (_document == null || _tool == DetailTool.Select || string.IsNullOrEmpty(e.Text)) return;
            string added = e.Text;
            for (int i = 0; i < added.Length; i++)
            {
                char c = added[i];
                // Digits, separators, sign, angle and offset marks are accepted; space only after
                // something was typed; x or × and d or ø in Latin and Cyrillic for sizes and
                // diameters.
                if (char.IsDigit(c) || c == ',' || c == '.' || c == '-'
                    || c == '<' || c == ';' || c == '@' || c == ' ' && _typed.Length > 0 || "xXхХ×*dDдДø".IndexOf(c) >= 0)
                { _typed += c; e.Handled = true; }
            }
            if (e.Handled) { InvalidateVisual(); RaiseStatus(); }
        }

        /// <summary>Въведеното след Enter: при чертане - „800x600“ ширина и височина, „d100“ диаметър,
        /// „120<30“ дължина и ъгъл, „50;20“ отместване; иначе числото сменя параметъра на инструмента.</summary>
        private bool ApplyTyped()
        {
            // The buffer is emptied whether or not the input is valid.
            string text = _typed.Trim();
            _typed = string.Empty;
            // An empty buffer returns false so Enter can finish an open shape instead.
            if (text.Length == 0) return false;

            // While drawing, the input gives the next point.
            if (IsDrawingTool(_tool) && _draft.Count > 0)
            {
                SketchPoint last = _draft[_draft.Count - 1];
                // Without a cursor the direction defaults to right and up.
                SketchPoint toward = _hasCursor ? _cursor : last.Offset(1, -1);

                double width, height;
                // Width goes toward the cursor's side horizontally and height toward its side
                // vertically; with the default direction "800x600" goes from (0, 0) to (800,
                // -600).
                if (_tool == DetailTool.Rectangle && DetailSizes.ParseSize(text, out width, out height))
                {
                    // The new point is added like a click, so a rectangle commits right away.
                    AddDraftPoint(last.Offset(toward.X < last.X ? -width : width, toward.Y > last.Y ? height : -height));
                    return true;
                }
                double radius;
                if (_tool == DetailTool.Circle && DetailSizes.ParseRadius(text, out radius))
                {
                    // The circle edge point is placed to the right of the centre at the given
                    // radius.
                    AddDraftPoint(last.Offset(radius, 0));
                    return true;
                }

                SketchPoint point;
                // Length, angle or offset input is resolved relative to the last point, in the
                // cursor's direction, or along +X without one.
                if (DetailGeometry.ParseInput(text, _draft[_draft.Count - 1],
                    _hasCursor ? _cursor : _draft[_draft.Count - 1].Offset(1, 0), out point))
                    AddDraftPoint(point);
                // Returns true even when parsing fails, so Enter is consumed and does not also
                // finish the shape.
                return true;
            }

            double value;
            // Outside drawing a non-negative number sets the tool's parameter; invalid or negative
            // input is ignored.
            if (!double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < 0)
                return true;

            switch (_tool)
            {
                // Band thickness and offset distance must be positive; fillet radius and chamfer
                // size accept 0.
                case DetailTool.Band: if (value > 0) Settings.Thickness = value; break;
                case DetailTool.Offset: if (value > 0) Settings.OffsetDistance = value; break;
                // A fillet radius of 0 is allowed.
                case DetailTool.Fillet: Settings.FilletRadius = value; break;
                case DetailTool.Chamfer: Settings.ChamferDistance = value; break;
                case DetailTool.Trim:
                case DetailTool.Extend:
                    break;
            }
            // ToolChanged lets the settings panel show the new value.
            Raise(ToolChanged);
            InvalidateVisual();
            RaiseStatus();
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (_document == null) return;

            bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            // Arrow keys move by one grid step, or a tenth of it with Shift.
            double step = GridStep * (shift ? 0.1 : 1.0);
            // Keys are marked handled unless a case below resets it.
            e.Handled = true;

            switch (e.Key)
            {
                case Key.Escape:
                    // Escape undoes one level at a time: typed text, then the draft or pick, then
                    // the tool, then the shape selection, then the selected view.
                    if (_typed.Length > 0) { _typed = string.Empty; InvalidateVisual(); }
                    else if (_draft.Count > 0 || _picked != null || _awaitLocation) CancelDraft();
                    else if (_tool != DetailTool.Select) Tool = DetailTool.Select;
                    else if (_selection.Count > 0) { _selection.Clear(); RaiseSelectionChanged(); InvalidateVisual(); }
                    else if (_selectedView != null) SelectView(null);
                    break;
                case Key.Enter:
                    // Enter first applies typed input, then tries to finish an open shape, and
                    // only then edits the text of a single selected shape.
                    if (!ApplyTyped() && !FinishOpenShape() && _draft.Count == 0 && _tool == DetailTool.Select
                        && _selection.Count == 1 && _selection[0].HasText) EditText(_selection[0]);
                    break;
                case Key.Back:
                    // Backspace removes a typed character, or the last draft point.
                    if (_typed.Length > 0) _typed = _typed.Substring(0, _typed.Length - 1);
                    else if (_draft.Count > 0) _draft.RemoveAt(_draft.Count - 1);
                    InvalidateVisual();
                    break;
                case Key.Delete:
                    // With no shapes selected, Delete asks the host to remove the selected view.
                    if (_selection.Count == 0 && _selectedView != null && ViewDeleteRequested != null) ViewDeleteRequested(_selectedView);
                    else DeleteSelection();
                    break;
                case Key.Left: Nudge(-step, 0); break;
                case Key.Right: Nudge(step, 0); break;
                case Key.Up: Nudge(0, -step); break;
                case Key.Down: Nudge(0, step); break;
                // F8 and F9 raise ToolChanged so the toggles are reflected outside the editor.
                case Key.F8: IsOrthoEnabled = !IsOrthoEnabled; Raise(ToolChanged); break;
                case Key.F9: IsSnapEnabled = !IsSnapEnabled; Raise(ToolChanged); break;
                // Letters without Ctrl stay unhandled so they reach other handlers.
                case Key.A: if (control) SelectAll(); else e.Handled = false; break;
                case Key.C: if (control) Copy(); else e.Handled = false; break;
                case Key.X: if (control) Cut(); else e.Handled = false; break;
                case Key.V: if (control) Paste(); else e.Handled = false; break;
                case Key.D: if (control) Duplicate(); else e.Handled = false; break;
                case Key.G: if (control && shift) UngroupSelection(); else if (control) GroupSelection(); else e.Handled = false; break;
                // Unlisted keys are left unhandled.
                default: e.Handled = false; break;
            }
        }
        #endregion

        #region Състояние

        /// <summary>
        /// Rebuilds the status text and notifies listeners.
        /// </summary>
        private void RaiseStatus()
        {
            StatusText = BuildStatus();
            Raise(StatusChanged);
        }

        private string Hint()
        {
            switch (_tool)
            {
                case DetailTool.Select:
                    // The hint depends on what is selected; the size hint relies on labels from
                    // the last render.
                    if (_selection.Count == 0 && _selectedView != null)
                        return "Избрана площ: влачене я мести, дръжките я преоразмеряват, Delete я изтрива, десен бутон - меню";
                    // One shape with size labels gets a hint about clicking them; otherwise the
                    // count is shown.
                    if (_selection.Count > 0)
                        return _selection.Count == 1 && _sizeLabels.Count > 0
                            ? "Избран: 1 - щракнете размер върху чертежа, за да го зададете в mm"
                            : "Избрани: " + _selection.Count;
                    return "Клик избира; влачене мести; етикетът на площта я избира и мести";
                case DetailTool.Rectangle:
                    return "Първи ъгъл, после втори - или „600x160“ + Enter за точни ширина и височина (едно число - квадрат)";
                case DetailTool.Circle:
                    return "Център, после точка от окръжността - или радиус + Enter („d100“ - диаметър)";
                case DetailTool.Line:
                case DetailTool.Axis:
                    return "Две точки - или дължина + Enter по посоката на курсора; „120<30“ - дължина и ъгъл; „50;20“ - отместване";
                case DetailTool.Band:
                    return "Слой " + FormatNumber(Settings.Thickness)
                        + " mm: клик за всяка точка, Enter приключва; число + Enter преди първата точка задава дебелината";
                case DetailTool.Polyline:
                case DetailTool.Polygon:
                    return "Клик за всяка точка; Enter или десен бутон приключва; число + Enter - точна дължина";
                case DetailTool.Dimension: return "Две мерени точки и място на размерната линия";
                case DetailTool.DimensionChain:
                    return _awaitLocation ? "Посочете мястото на размерната линия"
                        : "Мерените точки една след друга; Enter - после мястото на линията";
                case DetailTool.Offset:
                    return "Отместване " + FormatNumber(Settings.OffsetDistance)
                        + " mm: изберете елемент, после страната; число + Enter сменя разстоянието";
                case DetailTool.Trim: return "Щракнете частта от линията, която да се отреже";
                case DetailTool.Extend: return "Щракнете края на линията, който да се удължи до следващата граница";
                case DetailTool.Fillet: return "Закръгляне R " + FormatNumber(Settings.FilletRadius)
                    + ": изберете двете линии; число + Enter сменя радиуса (0 - остър ъгъл)";
                case DetailTool.Chamfer: return "Скосяване " + FormatNumber(Settings.ChamferDistance)
                    + " mm: изберете двете линии; число + Enter сменя размера";
                case DetailTool.Mirror: return "Две точки от оста на огледалото; с Ctrl оригиналът не остава";
                case DetailTool.Fragment: return "Посочете участъка от изгледа, който да стане фрагмент";
                case DetailTool.Insert: return "Посочете мястото на блока";
                case DetailTool.Position: return "Точката, към която сочи позицията, после мястото на балончето";
                default: return "Посочете точките; число + Enter - точна дължина; „120<30“ - дължина и ъгъл; „50;20“ - отместване";
            }
        }

        private string BuildStatus()
        {
            // Without a document the status is empty.
            if (_document == null) return string.Empty;
            var parts = new List<string>();
            parts.Add(Hint());
            // Coordinates are shown in the active view's local units, with Y negated so upward is
            // positive.
            if (_hasCursor && _activeView != null)
                parts.Add("X " + FormatNumber(_cursor.X) + "  Y " + FormatNumber(-_cursor.Y));
            switch (_snap.Kind)
            {
                case DetailSnapKind.End: parts.Add("край"); break;
                case DetailSnapKind.Middle: parts.Add("среда"); break;
                case DetailSnapKind.Center: parts.Add("център"); break;
                case DetailSnapKind.Intersection: parts.Add("пресечка"); break;
                case DetailSnapKind.Perpendicular: parts.Add("перпендикуляр"); break;
                case DetailSnapKind.Nearest: parts.Add("върху линия"); break;
                case DetailSnapKind.Guide: parts.Add("водеща линия"); break;
            }
            // Hint, coordinates and snap kind are joined with a dot separator.
            return string.Join("   ·   ", parts.ToArray());
        }
        #endregion
    }
}
