using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EldaDor;

namespace EldaDorView
{
    public partial class PdfMarkupOverlay : UserControl
    {
        /// <summary>
        /// Points placed so far in the current drawing, in document coordinates. A non-empty list
        /// means a drawing is in progress, and every point in it belongs to
        /// _activeDrawingPageNumber.
        /// </summary>
        private readonly List<PdfPointModel> _drawingPoints = new List<PdfPointModel>();
        /// <summary>
        /// Snap points fetched from the view model, per page. An entry holds an empty array while
        /// its fetch is outstanding or after a fetch that returned nothing, so each page is
        /// requested at most once until ClearPdfSnapCache empties the dictionary.
        /// </summary>
        private readonly Dictionary<int, IList<PdfPointModel>> _pageSnapCaches = new Dictionary<int, IList<PdfPointModel>>();
        /// <summary>
        /// Pages with a fetch in flight. HashSet.Add returning false stops a second concurrent
        /// request for the same page.
        /// </summary>
        private readonly HashSet<int> _pendingSnapCacheRequests = new HashSet<int>();
        /// <summary>
        /// One menu instance is reused for every right-click; ShowOverlayContextMenu clears and
        /// rebuilds its items each time.
        /// </summary>
        private readonly ContextMenu _contextMenu = new ContextMenu();
        /// <summary>
        /// Incremented on every cache clear. An asynchronous fetch that started under an older
        /// value discards its result instead of filling the new cache with stale points.
        /// </summary>
        private int _snapCacheVersion;
        /// <summary>
        /// Latest normalized pointer position, used as the rubber-band end of the drawing preview;
        /// null hides that end.
        /// </summary>
        private PdfPointModel _previewPoint;
        /// <summary>
        /// Snap target found by the last normalization. It is drawn as the snap marker and switches
        /// drawing tools to the cross cursor.
        /// </summary>
        private SnapHit _activeSnapHit;
        /// <summary>
        /// Markup pressed in Select mode that has not yet moved SelectionDragThreshold. It becomes
        /// _dragMarkup only after that distance, so a plain click never moves anything; a handle
        /// index of -1 means a body drag.
        /// </summary>
        private MarkupModel _pendingDragMarkup;
        private int _pendingDragHandleIndex = -1;
        private int _pendingDragPageNumber;
        private Point _pendingDragViewPoint;
        /// <summary>
        /// Markup being dragged. A _dragHandleIndex of 0 or more moves that one vertex; -1
        /// translates the whole markup, together with the rest of the page selection when the
        /// markup belongs to a multi-selection.
        /// </summary>
        private MarkupModel _dragMarkup;
        private int _dragHandleIndex = -1;
        /// <summary>
        /// Document position at the previous drag step. Each move applies only the difference from
        /// this point.
        /// </summary>
        private PdfPointModel _lastDragPoint;
        private int _dragPageNumber;
        /// <summary>
        /// True between the view model's BeginInteractiveMarkupEdit and
        /// CompleteInteractiveMarkupEdit calls. ClearDragState is the only place that ends the edit
        /// and resets it.
        /// </summary>
        private bool _isInteractiveMarkupEditActive;
        /// <summary>
        /// The selection window follows the same two-stage pattern as a drag. It is pending on a
        /// press over empty space and becomes active once the pointer moves SelectionDragThreshold,
        /// so a short click clears or keeps the selection instead of drawing a window.
        /// </summary>
        private bool _isSelectionWindowPending;
        private bool _isSelectionWindowActive;
        private int _selectionWindowPageNumber;
        private bool _selectionWindowIsAdditive;
        private Point _selectionWindowAnchorViewPoint;
        private Point _selectionWindowCurrentViewPoint;
        /// <summary>
        /// Page of the current drawing. 0 means no drawing has started, and the checks elsewhere
        /// treat 0 as matching any page.
        /// </summary>
        private int _activeDrawingPageNumber;
        /// <summary>
        /// Last pointer position in overlay coordinates. It is replayed after zoom, pan or fit to
        /// rebuild the preview and snap marker without waiting for a new mouse event.
        /// </summary>
        private Point _lastInteractiveOverlayPoint;
        private bool _hasLastInteractiveOverlayPoint;
        private bool _isTemporaryPanning;
        private bool _isRightButtonPending;
        /// <summary>
        /// Button that started the current pan. It is reset to Right whenever a pan ends, so
        /// IsPanButtonPressed falls back to checking the right button.
        /// </summary>
        private MouseButton _panButton = MouseButton.Right;
        private int _contextMenuPageNumber;
        /// <summary>
        /// Index of the count point under the cursor when the menu opened, or -1. It is captured at
        /// that moment so the remove-point command targets that exact point.
        /// </summary>
        private int _contextMenuCountPointIndex = -1;
        private PdfPointModel _contextMenuDocumentPoint;
        private Point _lastPanPoint;
        private Point _rightButtonDownPoint;
        /// <summary>
        /// Hardware path: render-transform offset accumulated during a pan. It is turned into one
        /// scroll when the pan ends.
        /// </summary>
        private Vector _panVisualOffset;
        /// <summary>
        /// Software path: pointer movement not yet applied as a scroll. CommitSoftwarePan applies
        /// it in throttled batches.
        /// </summary>
        private Vector _pendingPanScrollDelta;
        private DateTime _lastPanScrollCommit = DateTime.MinValue;
        /// <summary>
        /// Model and collections whose events are currently subscribed. They are kept so the same
        /// instances can be unsubscribed even after ViewModel or the model's collections point
        /// elsewhere.
        /// </summary>
        private QuantitiesStateModel _trackedModel;
        private ObservableCollection<MarkupModel> _trackedMarkups;
        private ObservableCollection<PageCalibrationModel> _trackedCalibrations;
        /// <summary>
        /// Viewer geometry from the last LayoutUpdated that led to a redraw. It is compared against
        /// each new pass to filter out the frequent layout passes that change nothing.
        /// </summary>
        private double _lastViewportWidth;
        private double _lastViewportHeight;
        private double _lastScaleFactor;
        private double _lastHorizontalOffset;
        private double _lastVerticalOffset;
        /// <summary>
        /// Set while a redraw is queued on the dispatcher, so a burst of requests collapses into a
        /// single redraw per layer.
        /// </summary>
        private bool _presentationRedrawPending;
        private bool _interactionRedrawPending;
        /// <summary>
        /// Viewport size of the current Clip. Starting at Size.Empty makes the first layout pass
        /// always install a clip.
        /// </summary>
        private Size _clipSize = Size.Empty;
        /// <summary>
        /// Frozen brushes shared by all overlay instances, keyed by a kind prefix plus the color
        /// text. The case-insensitive comparer makes the same hex in different letter case map to
        /// one brush.
        /// </summary>
        private static readonly Dictionary<string, Brush> BrushCache =
            new Dictionary<string, Brush>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Software panning scrolls the viewer at most once per this interval, and only after
        /// SoftwarePanCommitDistance has built up. The forced commit on release ignores both
        /// limits.
        /// </summary>
        private static readonly TimeSpan SoftwarePanCommitInterval = TimeSpan.FromMilliseconds(90);
        private const double MinScaleFactor = 0.1;
        private const double MaxScaleFactor = 8.0;
        private const double MinPanDelta = 0.5;
        /// <summary>
        /// Distances in view units. SelectionDragThreshold turns a left press into a drag or
        /// selection window; RightClickPanThreshold turns a right press into a pan instead of a
        /// context menu.
        /// </summary>
        private const double SelectionDragThreshold = 4;
        private const double RightClickPanThreshold = 6;
        private const double SoftwarePanCommitDistance = 24;
        private const double MinMouseWheelZoomStepPercent = 1;
        private const double MaxMouseWheelZoomStepPercent = 18;
        /// <summary>
        /// Snap radius in view units. GetSnapSearchRadiusInDocument converts it to document units
        /// and adds SnapSearchPaddingInDocument for a cheap pre-filter before exact view distances
        /// are measured.
        /// </summary>
        private const double SnapThresholdInView = 10;
        private const double SnapSearchPaddingInDocument = 2.0;
        private const double SnapMarkerRadius = 5;
        /// <summary>
        /// Directions allowed by ortho mode, in degrees: every 30 and 45 degree step around the
        /// full circle.
        /// </summary>
        private static readonly double[] AllowedOrthoAnglesDegrees = new[] { 0, 30, 45, 60, 90, 120, 135, 150, 180, 210, 225, 240, 270, 300, 315, 330.0 };
        public const string RebarWithSketchColor = "#FF1B5E20";
        public const string RebarWithoutSketchColor = "#FFC92A2A";

        /// <summary>
        /// All pointer input is taken on OverlayCanvas, the only hit-testable layer. Middle and
        /// right button presses arrive through the tunnelling Preview events, and keys through the
        /// control's PreviewKeyDown, which is why Focus is called on presses.
        /// </summary>
        public PdfMarkupOverlay()
        {
            InitializeComponent();
            OverlayCanvas.MouseLeftButtonDown += OverlayCanvas_MouseLeftButtonDown;
            OverlayCanvas.MouseLeftButtonUp += OverlayCanvas_MouseLeftButtonUp;
            OverlayCanvas.MouseMove += OverlayCanvas_MouseMove;
            OverlayCanvas.MouseWheel += OverlayCanvas_MouseWheel;
            OverlayCanvas.PreviewMouseDown += OverlayCanvas_PreviewMouseDown;
            OverlayCanvas.PreviewMouseUp += OverlayCanvas_PreviewMouseUp;
            OverlayCanvas.PreviewMouseRightButtonDown += OverlayCanvas_MouseRightButtonDown;
            OverlayCanvas.PreviewMouseRightButtonUp += OverlayCanvas_MouseRightButtonUp;
            OverlayCanvas.LostMouseCapture += OverlayCanvas_LostMouseCapture;
            OverlayCanvas.MouseLeave += delegate
            {
                // Leaving the canvas clears a leftover snap marker only when idle. During a pan or
                // a drawing the marker is left for the next move or viewport refresh to update.
                if (!_isTemporaryPanning && _drawingPoints.Count == 0 && _activeSnapHit != null) { _activeSnapHit = null; RequestInteractionRedraw(); }
            };
            PreviewKeyDown += Overlay_PreviewKeyDown;
        }

        /// <summary>
        /// Raised on a double-click of a single selected markup that is not text; text markups go
        /// to the view model's text editor instead.
        /// </summary>
        public event EventHandler MarkupEditRequested;

        public PdfViewport Viewer
        {
            get { return (PdfViewport)GetValue(ViewerProperty); }
            set { SetValue(ViewerProperty, value); }
        }

        public QuantitiesViewModel ViewModel
        {
            get { return (QuantitiesViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public bool IsTemporaryPanning
        {
            get { return _isTemporaryPanning; }
        }

        /// <summary>
        /// True from the first placed point until the drawing is finalized or cancelled.
        /// </summary>
        public bool IsDrawingInProgress
        {
            get { return _drawingPoints.Count > 0; }
        }

        /// <summary>
        /// Shortcut to ViewModel.Model. Many methods dereference it after checking only ViewModel,
        /// so they expect a view model to always carry a model.
        /// </summary>
        private QuantitiesStateModel Model
        {
            get { return ViewModel != null ? ViewModel.Model : null; }
        }

        /// <summary>
        /// Snapping applies to every drawing and placement tool, including Count and Text, and
        /// never to Select or Pan.
        /// </summary>
        private bool ShouldSnapToPdf(TakeoffToolType tool)
        {
            return Model != null && Model.IsSnapEnabled && tool != TakeoffToolType.Select && tool != TakeoffToolType.Pan;
        }

        /// <summary>
        /// Ortho only constrains tools that join consecutive points with lines. Count, Text and
        /// TrimRectangle are never constrained.
        /// </summary>
        private bool ShouldApplyOrtho(TakeoffToolType tool)
        {
            return Model != null && Model.IsOrthoEnabled && (tool == TakeoffToolType.Length || tool == TakeoffToolType.CalibrateScale || tool == TakeoffToolType.Polyline || tool == TakeoffToolType.PolygonArea || tool == TakeoffToolType.Space || tool == TakeoffToolType.Series);
        }

        /// <summary>
        /// The increment invalidates fetches already in flight; RequestPdfSnapPoints compares the
        /// version before storing its result.
        /// </summary>
        private void ClearPdfSnapCache()
        {
            _pageSnapCaches.Clear();
            _snapCacheVersion++;
        }

        /// <summary>
        /// Ortho runs first so snapping searches around the constrained point, and a snap hit then
        /// overrides the ortho result. The raw point is cloned so the caller's object is never
        /// mutated. When snapping does not apply, a leftover snap marker is cleared here.
        /// </summary>
        private PdfPointModel NormalizeInteractiveDocumentPoint(TakeoffToolType tool, int pageNumber, Point overlayPoint, PdfPointModel rawPoint)
        {
            PdfPointModel candidate = rawPoint.Clone();
            if (ShouldApplyOrtho(tool)) candidate = ApplyOrthoConstraint(pageNumber, candidate);
            if (ShouldSnapToPdf(tool)) return GetSnappedDocumentPoint(tool, pageNumber, overlayPoint, candidate);
            _activeSnapHit = null;
            return candidate;
        }

        /// <summary>
        /// Keeps the distance from the last placed point and rotates the direction to the nearest
        /// allowed angle. Example: last point (0,0), pointer (100,10): length is about 100.5, the
        /// angle of about 5.7 degrees rounds to 0, and the result is (100.5, 0).
        /// </summary>
        private PdfPointModel ApplyOrthoConstraint(int pageNumber, PdfPointModel rawPoint)
        {
            PdfPointModel origin = GetOrthoAnchorPoint(pageNumber);
            if (origin == null) return rawPoint;
            double dx = rawPoint.X - origin.X;
            double dy = rawPoint.Y - origin.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            // A pointer on top of the anchor has no direction, so it is returned unchanged instead
            // of being rotated with an undefined angle.
            if (length < 0.0001) return rawPoint;
            double angle = GetNearestAllowedOrthoAngle(Math.Atan2(dy, dx) * 180 / Math.PI) * Math.PI / 180;
            return new PdfPointModel(origin.X + length * Math.Cos(angle), origin.Y + length * Math.Sin(angle));
        }

        /// <summary>
        /// The anchor is the last placed point, and only while a drawing exists on this page.
        /// Before the first click, or during a markup drag, there is none and ortho has no effect.
        /// </summary>
        private PdfPointModel GetOrthoAnchorPoint(int pageNumber)
        {
            if (_drawingPoints.Count == 0 || (_activeDrawingPageNumber != 0 && _activeDrawingPageNumber != pageNumber)) return null;
            return _drawingPoints[_drawingPoints.Count - 1].Clone();
        }

        /// <summary>
        /// Normalizes into the 0 to 360 range and picks the closest allowed angle by circular
        /// distance. Example: -100 degrees becomes 260, whose nearest entry is 270; 350 is 10
        /// degrees from 0 across the wrap, closer than 330.
        /// </summary>
        private static double GetNearestAllowedOrthoAngle(double angle)
        {
            double normalized = angle % 360;
            if (normalized < 0) normalized += 360;
            double best = AllowedOrthoAnglesDegrees[0];
            double bestDelta = double.MaxValue;
            foreach (double candidate in AllowedOrthoAnglesDegrees)
            {
                double delta = Math.Abs(normalized - candidate);
                // Circular distance: comparing 350 with 0 gives 350 raw and 10 after this step.
                delta = Math.Min(delta, 360 - delta);
                // Strict less-than keeps the earlier table entry on ties, e.g. 15 degrees resolves
                // to 0 rather than 30.
                if (delta < bestDelta) { bestDelta = delta; best = candidate; }
            }
            return best;
        }

        /// <summary>
        /// Scans candidates inside a square document-space radius, converts the survivors to view
        /// coordinates and keeps the closest one within SnapThresholdInView. Returns a clone of the
        /// hit, or the input point unchanged when nothing is close enough, and records the hit for
        /// the snap marker.
        /// </summary>
        private PdfPointModel GetSnappedDocumentPoint(TakeoffToolType tool, int pageNumber, Point overlayPoint, PdfPointModel rawPoint)
        {
            if (!ShouldSnapToPdf(tool)) { _activeSnapHit = null; return rawPoint; }
            double searchRadius = GetSnapSearchRadiusInDocument();
            PdfPointModel anchor = ShouldApplyOrtho(tool) ? GetOrthoAnchorPoint(pageNumber) : null;
            Point activeOverlayPoint = overlayPoint;
            // With ortho active, distances are measured from the constrained point rather than the
            // raw cursor, so snaps are found near where the preview actually lies.
            if (anchor != null && TryGetViewPoint(pageNumber, rawPoint, out Point currentViewPoint)) activeOverlayPoint = currentViewPoint;
            SnapHit hit = null;
            foreach (var candidate in EnumerateSnapCandidates(pageNumber))
            {
                // Cheap rejection in document units before the more costly coordinate conversion.
                if (Math.Abs(candidate.X - rawPoint.X) > searchRadius || Math.Abs(candidate.Y - rawPoint.Y) > searchRadius) continue;
                // With an ortho anchor, a candidate is kept only if it is within the search radius
                // of the anchor on X or on Y, i.e. roughly aligned horizontally or vertically with
                // the last placed point.
                if (anchor != null && Math.Abs(candidate.X - anchor.X) > searchRadius && Math.Abs(candidate.Y - anchor.Y) > searchRadius) continue;
                if (!TryGetViewPoint(pageNumber, candidate, out var candidateViewPoint)) continue;
                double distance = (candidateViewPoint - activeOverlayPoint).Length;
                if (distance > SnapThresholdInView) continue;
                // A strictly closer candidate wins. On equal distance the first enumerated one
                // stays: drawing points, then markup points, then PDF points, then page corners.
                if (hit == null || distance < hit.Distance) hit = new SnapHit(candidate.Clone(), candidateViewPoint, distance);
            }
            _activeSnapHit = hit;
            return hit != null ? hit.DocumentPoint.Clone() : rawPoint;
        }

        /// <summary>
        /// Converts the view threshold to document units and pads it. Example: at scale 2 the
        /// radius is 10/2 + 2 = 7; a scale below 0.1 is treated as 0.1, giving 102.
        /// </summary>
        private double GetSnapSearchRadiusInDocument()
        {
            double scale = Viewer != null ? Viewer.ScaleFactor : 1;
            return (SnapThresholdInView / Math.Max(scale, MinScaleFactor)) + SnapSearchPaddingInDocument;
        }

        private IEnumerable<PdfPointModel> EnumerateSnapCandidates(int pageNumber)
        {
            // Points of the current drawing come first, so they win ties against other candidates.
            if (_drawingPoints.Count > 0 && (_activeDrawingPageNumber == 0 || _activeDrawingPageNumber == pageNumber)) foreach (var p in _drawingPoints) yield return p;
            if (Model != null)
            {
                // ToList snapshots the matching markups, so the suspended iterator does not read
                // the live collection between yields.
                foreach (MarkupModel markup in Model.Markups.Where(x => x.PageNumber == pageNumber && x.IsVisible).ToList())
                    foreach (PdfPointModel p in markup.Points) yield return p;
            }
            foreach (var p in GetPageSnapCache(pageNumber)) yield return p;
            foreach (var p in GetPageBoundarySnapPoints(pageNumber)) yield return p;
        }

        /// <summary>
        /// Returns cached points, or installs an empty placeholder and starts a fetch. The fetch is
        /// only started for the displayed page; other pages keep the empty placeholder until the
        /// cache is cleared.
        /// </summary>
        private IList<PdfPointModel> GetPageSnapCache(int pageNumber)
        {
            IList<PdfPointModel> points;
            if (_pageSnapCaches.TryGetValue(pageNumber, out points)) return points;
            points = new PdfPointModel[] { };
            _pageSnapCaches[pageNumber] = points;
            if (pageNumber == GetDisplayedPageNumber()) RequestPdfSnapPoints(pageNumber);
            return points;
        }

        /// <summary>
        /// Fire-and-forget fetch: callers keep using the empty placeholder, and when the points
        /// arrive they replace it and the interaction layer is redrawn so the snap marker can pick
        /// them up.
        /// </summary>
        private async void RequestPdfSnapPoints(int pageNumber)
        {
            // Add returns false when a fetch for this page is already running, so the method
            // leaves without a second request.
            if (ViewModel == null || !_pendingSnapCacheRequests.Add(pageNumber)) return;
            int version = _snapCacheVersion;
            try
            {
                var points = await ViewModel.GetSnapPointsForPageAsync(pageNumber);
                // The result is dropped if the cache was cleared meanwhile (the version changed)
                // or if it is empty. In both cases the placeholder stays, so the page is not
                // fetched again until the next clear.
                if (version == _snapCacheVersion && points.Count > 0)
                {
                    _pageSnapCaches[pageNumber] = points;
                    RequestInteractionRedraw();
                }
            }
            catch (Exception) { }
            finally { _pendingSnapCacheRequests.Remove(pageNumber); }
        }

        /// <summary>
        /// Corners of the page's visible rectangle, so page edges can be snapped to even without
        /// extracted PDF geometry. An unknown page yields no points.
        /// </summary>
        private IEnumerable<PdfPointModel> GetPageBoundarySnapPoints(int pageNumber)
        {
            var page = Model != null ? Model.Document.FindPage(pageNumber) : null;
            if (page == null) return new PdfPointModel[] { };
            var bounds = page.VisibleRectangle;
            return new[]
            {
                new PdfPointModel(bounds.X, bounds.Y),
                new PdfPointModel(bounds.Right, bounds.Y),
                new PdfPointModel(bounds.Right, bounds.Bottom),
                new PdfPointModel(bounds.X, bounds.Bottom)
            };
        }

        /// <summary>
        /// The first point fixes the drawing's page, and points on any other page are ignored.
        /// Two-point tools finalize as soon as the second point arrives; the others wait for a
        /// double-click, Enter, or TryFinalizeCurrentDrawing.
        /// </summary>
        private void AppendDrawingPoint(TakeoffToolType tool, int pageNumber, PdfPointModel documentPoint)
        {
            if (_drawingPoints.Count == 0) _activeDrawingPageNumber = pageNumber;
            if (_activeDrawingPageNumber != pageNumber) return;
            _drawingPoints.Add(documentPoint.Clone());
            // The preview starts at the new point, so the rubber band has zero length until the
            // pointer moves.
            _previewPoint = documentPoint.Clone();
            if (tool == TakeoffToolType.Length || tool == TakeoffToolType.CalibrateScale || tool == TakeoffToolType.TrimPage)
            {
                if (_drawingPoints.Count >= 2) { FinalizeDrawing(); return; }
            }
            RequestInteractionRedraw();
        }

        /// <summary>
        /// Copies the points and page before CancelCurrentDrawing resets them, then hands the shape
        /// to the view model according to the selected tool. Returns false and leaves the drawing
        /// untouched when there is no view model or too few points for the tool.
        /// </summary>
        private bool FinalizeDrawing()
        {
            if (ViewModel == null) return false;
            TakeoffToolType tool = Model.SelectedTool;
            var points = _drawingPoints.Select(x => x.Clone()).ToList();
            int targetPage = _activeDrawingPageNumber;
            if (!CanFinalizeDrawing(tool, points.Count)) return false;
            // Drawing state is cleared before dispatching, so the calibration dialog below runs
            // with no drawing in progress.
            CancelCurrentDrawing();
            switch (tool)
            {
                // Extra points are dropped; a segment stores exactly the first two.
                case TakeoffToolType.Length: ViewModel.AddMarkup(MarkupType.Length, targetPage, points.Take(2).ToList(), null); break;
                case TakeoffToolType.Polyline: ViewModel.AddMarkup(MarkupType.Polyline, targetPage, points, null); break;
                case TakeoffToolType.PolygonArea: ViewModel.AddMarkup(MarkupType.PolygonArea, targetPage, points, null); break;
                case TakeoffToolType.Space: ViewModel.CutAreas(targetPage, points); break;
                case TakeoffToolType.Series: ViewModel.AddMarkup(MarkupType.Series, targetPage, points, null); break;
                case TakeoffToolType.CalibrateScale:
                    // Asks for the real distance, passing the measured document length. A
                    // cancelled dialog returns null and no calibration is applied.
                    double? dist = ViewModel.Dialogs.AskCalibrationDistance(1, GeometryHelper.Distance(points[0], points[1]));
                    if (dist.HasValue) ViewModel.ApplyCalibrationFromUi(targetPage, points[0], points[1], dist.Value);
                    break;
                case TakeoffToolType.TrimPage: ViewModel.ApplyTrimFromUi(targetPage, points[0], points[1]); break;
            }
            RequestRedraw();
            return true;
        }

        /// <summary>
        /// Minimum point counts per tool. Count, Text, Select and Pan never build drawings and fall
        /// to the default, returning false.
        /// </summary>
        private static bool CanFinalizeDrawing(TakeoffToolType tool, int pointCount)
        {
            switch (tool)
            {
                case TakeoffToolType.CalibrateScale:
                case TakeoffToolType.Length:
                case TakeoffToolType.Polyline:
                case TakeoffToolType.TrimPage:
                    return pointCount >= 2;
                case TakeoffToolType.PolygonArea:
                case TakeoffToolType.Space:
                case TakeoffToolType.Series:
                    return pointCount >= 3;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Text for the live measurement readout: the placed points plus the current pointer,
        /// converted through the page calibration when one exists, otherwise shown in raw document
        /// points. Returns null when nothing can be measured yet, such as a multi-segment with no
        /// placed points.
        /// </summary>
        private string BuildPreviewMeasurement(int pageNumber, PdfPointModel currentPoint)
        {
            if (ViewModel == null || _drawingPoints.Count == 0) return null;
            // Without a calibration the scale is 0 and the unit falls back to the view model's
            // default; the scale is only used in the calibrated branches.
            var calibration = Model.Document.FindCalibration(pageNumber);
            double scale = calibration != null ? calibration.ScaleFactor : 0;
            string unit = calibration != null ? calibration.Unit : ViewModel.DefaultLengthUnit;
            var points = _drawingPoints.Select(x => x.Clone()).ToList();
            var tool = Model.SelectedTool;
            if (tool == TakeoffToolType.Length || tool == TakeoffToolType.CalibrateScale)
            {
                if (points.Count == 1) points.Add(currentPoint.Clone());
                double value = GeometryHelper.PolylineLength(points);
                // Calibration segments always show the raw length because they define the scale
                // themselves. Example: a 250-point segment at scale 0.02 shows 5.00 followed by
                // the calibration unit.
                if (calibration != null && tool != TakeoffToolType.CalibrateScale) return string.Format("{0:N2} {1}", value * scale, unit);
                return string.Format("Без калибрация: {0:N1} точки", value);
            }
            if (tool == TakeoffToolType.TrimPage)
            {
                if (points.Count == 1) points.Add(currentPoint.Clone());
                // Trim shows the absolute width and height of the rectangle spanned by the two
                // points, rounded to whole document units.
                return string.Format("Трим: {0:N0} × {1:N0} точки", Math.Abs(points[1].X - points[0].X), Math.Abs(points[1].Y - points[0].Y));
            }
            // From here on the current pointer is treated as the next vertex of the open shape.
            points.Add(currentPoint.Clone());
            if (tool == TakeoffToolType.Polyline && points.Count >= 2)
            {
                double value = GeometryHelper.PolylineLength(points);
                if (calibration != null) return string.Format("{0:N2} {1}", value * scale, unit);
                return string.Format("Без калибрация: {0:N1} точки", value);
            }
            // With one placed point plus the pointer, a rebar series shows only the length of its
            // first side.
            if (tool == TakeoffToolType.Series && points.Count == 2)
            {
                double length = GeometryHelper.Distance(points[0], points[1]);
                if (calibration != null) return string.Format("Опора (първа страна): {0:N2} {1}", length * scale, unit);
                return string.Format("Опора: {0:N1} точки", length);
            }
            if (tool == TakeoffToolType.PolygonArea || tool == TakeoffToolType.Space || tool == TakeoffToolType.Series)
            {
                // The perimeter closes the polygon with the last-to-first edge, and the area is
                // scaled by the square of the scale. Example: a 100-point square at scale 0.01
                // gives perimeter 4.00 and area 1.00 in the unit squared.
                if (points.Count >= 3)
                {
                    double perimeter = GeometryHelper.PolylineLength(points) + GeometryHelper.Distance(points[points.Count - 1], points[0]);
                    double area = GeometryHelper.PolygonArea(points);
                    if (calibration != null) return string.Format("Периметър {0:N2} {1} | Площ {2:N2} {1}²", perimeter * scale, unit, area * scale * scale);
                    return string.Format("Без калибрация: периметър {0:N1} точки, площ {1:N0} точки²", perimeter, area);
                }
            }
            return null;
        }


        /// <summary>
        /// Left press dispatch. The Pan tool starts a pan anywhere; every other tool needs a page
        /// position, normalized with ortho and snap before use. Select ignores that normalized
        /// point and hit-tests with the raw view point.
        /// </summary>
        private void OverlayCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Viewer == null || ViewModel == null || !Viewer.HasPage) return;
            Focus();
            TakeoffToolType tool = Model.SelectedTool;
            Point overlayPoint = e.GetPosition(OverlayCanvas);
            RememberInteractivePoint(overlayPoint);
            if (tool == TakeoffToolType.Pan) { StartTemporaryPan(overlayPoint, MouseButton.Left); e.Handled = true; return; }
            int pageNumber;
            PdfPointModel documentPoint;
            // A press outside the page only clears the snap marker and leaves the event unhandled.
            if (!TryGetDocumentLocation(overlayPoint, out pageNumber, out documentPoint)) { _activeSnapHit = null; return; }
            documentPoint = NormalizeInteractiveDocumentPoint(tool, pageNumber, overlayPoint, documentPoint);
            switch (tool)
            {
                case TakeoffToolType.Select: HandleSelectMouseDown(overlayPoint, pageNumber, e.ClickCount); break;
                case TakeoffToolType.Count: ViewModel.AddCountPoint(pageNumber, documentPoint); break;
                case TakeoffToolType.Text: ViewModel.AddTextMarkup(pageNumber, documentPoint); break;
                case TakeoffToolType.Length:
                case TakeoffToolType.CalibrateScale:
                case TakeoffToolType.TrimPage: AppendDrawingPoint(tool, pageNumber, documentPoint); break;
                case TakeoffToolType.Polyline:
                case TakeoffToolType.PolygonArea:
                case TakeoffToolType.Space:
                case TakeoffToolType.Series:
                    // The first press of a double-click adds a point; the second press, with
                    // ClickCount 2, finalizes without adding another.
                    if (e.ClickCount > 1) FinalizeDrawing(); else AppendDrawingPoint(tool, pageNumber, documentPoint);
                    break;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Handles a move in priority order: active pan, pending right press, selection window,
        /// then page-bound work (drag promotion, drag, drawing preview, snap preview), and finally
        /// the cursor. Each earlier stage returns once it has consumed the move.
        /// </summary>
        private void OverlayCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (Viewer == null || ViewModel == null || !Viewer.HasPage) return;
            if (_isTemporaryPanning)
            {
                // The button state is checked on every move, so a release that never reached the
                // button-up handlers still ends the pan here.
                if (!IsPanButtonPressed(e))
                {
                    EndTemporaryPan();
                    return;
                }
                Point currentPoint = e.GetPosition(OverlayCanvas);
                Vector delta = currentPoint - _lastPanPoint;
                // Movement under MinPanDelta on both axes is swallowed without updating
                // _lastPanPoint, so small moves accumulate until they count.
                if (Math.Abs(delta.X) < MinPanDelta && Math.Abs(delta.Y) < MinPanDelta)
                {
                    e.Handled = true;
                    return;
                }
                // Software rendering scrolls the viewer in throttled batches; otherwise the layers
                // are moved by a render transform and the scroll happens once at the end.
                if (IsSoftwareSafePan)
                {
                    _pendingPanScrollDelta += delta;
                    CommitSoftwarePan(false);
                }
                else
                {
                    _panVisualOffset += delta;
                    ApplyPanVisualOffset(_panVisualOffset);
                }
                _lastPanPoint = currentPoint;
                e.Handled = true;
                return;
            }
            if (_isRightButtonPending)
            {
                // The right button was released without a matching up event reaching this control,
                // so the pending state and capture are dropped.
                if (e.RightButton != MouseButtonState.Pressed)
                {
                    _isRightButtonPending = false;
                    EndMouseCapture();
                }
                else
                {
                    Point pendingPoint = e.GetPosition(OverlayCanvas);
                    // Moving RightClickPanThreshold with the right button held converts the press
                    // into a pan, so no context menu opens on release.
                    if ((_rightButtonDownPoint - pendingPoint).Length >= RightClickPanThreshold)
                    {
                        _isRightButtonPending = false;
                        StartTemporaryPan(pendingPoint, MouseButton.Right);
                        e.Handled = true;
                        return;
                    }
                }
            }
            Point overlayPoint = e.GetPosition(OverlayCanvas);
            RememberInteractivePoint(overlayPoint);
            if ((_isSelectionWindowPending || _isSelectionWindowActive) && e.LeftButton == MouseButtonState.Pressed)
            {
                // Crossing SelectionDragThreshold promotes the pending window to an active one and
                // captures the mouse, so the window keeps following the pointer outside the
                // canvas.
                if (_isSelectionWindowPending && (_selectionWindowAnchorViewPoint - overlayPoint).Length >= SelectionDragThreshold)
                {
                    _isSelectionWindowPending = false;
                    _isSelectionWindowActive = true;
                    _selectionWindowCurrentViewPoint = overlayPoint;
                    BeginMouseCapture();
                }
                if (_isSelectionWindowActive)
                {
                    _selectionWindowCurrentViewPoint = overlayPoint;
                    RequestInteractionRedraw();
                    e.Handled = true;
                    return;
                }
            }
            int pageNumber;
            PdfPointModel documentPoint;
            // Off the page: the preview end and snap marker are hidden and the cursor reset, while
            // a drag or drawing in progress keeps its state.
            if (!TryGetDocumentLocation(overlayPoint, out pageNumber, out documentPoint))
            {
                _previewPoint = null;
                _activeSnapHit = null;
                UpdateCursorState(null, null);
                RequestInteractionRedraw();
                return;
            }
            if (_pendingDragMarkup != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // The drag starts only after the threshold, and its origin is the current point,
                // so the movement made before promotion is not applied to the markup.
                if ((_pendingDragViewPoint - overlayPoint).Length >= SelectionDragThreshold)
                {
                    _dragMarkup = _pendingDragMarkup;
                    _dragHandleIndex = _pendingDragHandleIndex;
                    _lastDragPoint = documentPoint.Clone();
                    _dragPageNumber = _pendingDragPageNumber;
                    if (!_isInteractiveMarkupEditActive)
                    {
                        // Begin is called once per drag, guarded by the flag; ClearDragState calls
                        // the matching Complete when the drag ends.
                        ViewModel.BeginInteractiveMarkupEdit();
                        _isInteractiveMarkupEditActive = true;
                    }
                    _pendingDragMarkup = null;
                    _pendingDragHandleIndex = -1;
                    _pendingDragPageNumber = 0;
                    BeginMouseCapture();
                    RequestRedraw();
                }
            }
            if (_dragMarkup != null && _lastDragPoint != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // If the displayed page no longer matches the drag's page, the move is ignored and
                // the drag is frozen.
                if (_dragPageNumber != pageNumber) return;
                // Handle drags are normalized as a Segment to get snapping. The ortho step finds
                // no anchor because no drawing is in progress, so in practice only snapping
                // applies. Body drags use the raw point.
                if (_dragHandleIndex >= 0) documentPoint = NormalizeInteractiveDocumentPoint(TakeoffToolType.Length, pageNumber, overlayPoint, documentPoint);
                double dx = documentPoint.X - _lastDragPoint.X; double dy = documentPoint.Y - _lastDragPoint.Y;
                // A vertex drag sets the point absolutely. The range check keeps a stale index
                // from throwing when the point list is shorter than expected.
                if (_dragHandleIndex >= 0 && _dragHandleIndex < _dragMarkup.Points.Count)
                {
                    _dragMarkup.Points[_dragHandleIndex].X = documentPoint.X;
                    _dragMarkup.Points[_dragHandleIndex].Y = documentPoint.Y;
                    ViewModel.RefreshMarkupsInteractively(new[] { _dragMarkup });
                }
                else
                {
                    // A body drag moves the whole page selection together when the grabbed markup
                    // is part of a multi-selection, otherwise only the grabbed markup. Example: a
                    // move from (10,10) to (13,8) translates each by (3,-2).
                    var activeMarkups = Model.SelectedMarkups.Where(x => x.PageNumber == _dragPageNumber && x.IsVisible).ToList();
                    if (activeMarkups.Count > 1 && activeMarkups.Contains(_dragMarkup))
                    {
                        foreach (MarkupModel markup in activeMarkups) MarkupOperations.Translate(markup, dx, dy);
                        ViewModel.RefreshMarkupsInteractively(activeMarkups);
                    }
                    else
                    {
                        MarkupOperations.Translate(_dragMarkup, dx, dy);
                        ViewModel.RefreshMarkupsInteractively(new[] { _dragMarkup });
                    }
                }
                // The next move's delta is measured from here, so each step applies only the
                // incremental movement.
                _lastDragPoint = documentPoint.Clone();
                // Only the interaction layer redraws; dragged markups are drawn there and left out
                // of the presentation layer.
                RequestInteractionRedraw();
                return;
            }
            if (_drawingPoints.Count > 0)
            {
                // While drawing, only moves on the drawing's page update the preview end and the
                // readout.
                if (pageNumber == _activeDrawingPageNumber || _activeDrawingPageNumber == 0)
                {
                    documentPoint = NormalizeInteractiveDocumentPoint(Model.SelectedTool, pageNumber, overlayPoint, documentPoint);
                    _previewPoint = documentPoint;
                    Model.PreviewMeasurement = BuildPreviewMeasurement(pageNumber, documentPoint);
                    RequestInteractionRedraw();
                }
            }
            else if (ShouldSnapToPdf(Model.SelectedTool) || ShouldApplyOrtho(Model.SelectedTool))
            {
                NormalizeInteractiveDocumentPoint(Model.SelectedTool, pageNumber, overlayPoint, documentPoint);
                RequestInteractionRedraw();
            }
            else if (_activeSnapHit != null)
            {
                _activeSnapHit = null;
                RequestInteractionRedraw();
            }
            UpdateCursorState(overlayPoint, pageNumber);
        }

        /// <summary>
        /// Left release ends a left-button pan, completes a selection window, or ends a pending or
        /// active drag. Capture is kept while a pan with another button is still running.
        /// </summary>
        private void OverlayCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isTemporaryPanning && _panButton == MouseButton.Left)
            {
                EndTemporaryPan();
                e.Handled = true;
                return;
            }
            Point upPoint = e.GetPosition(OverlayCanvas);
            RememberInteractivePoint(upPoint);
            if (_isSelectionWindowPending || _isSelectionWindowActive)
            {
                CompleteSelectionWindow(upPoint);
                if (!_isTemporaryPanning) EndMouseCapture();
                UpdateCursorState(upPoint, null);
                e.Handled = true;
                return;
            }
            // Read before ClearDragState resets the fields it depends on.
            bool shouldRefresh = _dragMarkup != null || _pendingDragMarkup != null || _isInteractiveMarkupEditActive;
            ClearDragState();
            if (!_isTemporaryPanning) EndMouseCapture();
            if (shouldRefresh) RequestRedraw();
            UpdateCursorState(upPoint, null);
        }
        /// <summary>
        /// The middle button pans with any tool and is handled in the tunnelling phase before the
        /// tool handlers.
        /// </summary>
        private void OverlayCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Middle || Viewer == null || !Viewer.HasPage) return;
            Focus();
            Point overlayPoint = e.GetPosition(OverlayCanvas);
            RememberInteractivePoint(overlayPoint);
            StartTemporaryPan(overlayPoint, MouseButton.Middle);
            e.Handled = true;
        }

        /// <summary>
        /// Only the middle release that ends a middle-button pan is consumed; other releases pass
        /// through.
        /// </summary>
        private void OverlayCanvas_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Middle || !_isTemporaryPanning || _panButton != MouseButton.Middle) return;
            EndTemporaryPan();
            e.Handled = true;
        }

        /// <summary>
        /// Each wheel event zooms by the configured step around the cursor; only the sign of Delta
        /// matters, not its size.
        /// </summary>
        private void OverlayCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Viewer == null || !Viewer.HasPage) return;
            Focus();
            Point overlayPoint = e.GetPosition(OverlayCanvas);
            double zoomDelta = GetMouseWheelZoomStepDelta();
            RememberInteractivePoint(overlayPoint);
            ZoomAroundPoint(overlayPoint, e.Delta > 0 ? zoomDelta : -zoomDelta);
            e.Handled = true;
        }

        /// <summary>
        /// A right press only arms a pending state. Movement turns it into a pan, and release turns
        /// it into a point or a context menu. Capture keeps the release and moves coming to this
        /// canvas.
        /// </summary>
        private void OverlayCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Viewer == null || !Viewer.HasPage) return;
            Focus();
            Point overlayPoint = e.GetPosition(OverlayCanvas);
            RememberInteractivePoint(overlayPoint);
            _isRightButtonPending = true;
            _rightButtonDownPoint = overlayPoint;
            BeginMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// Right release: ends a right-button pan, otherwise adds a vertex for multi-point tools or
        /// opens the context menu, selecting the markup under the cursor first.
        /// </summary>
        private void OverlayCanvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isTemporaryPanning && _panButton == MouseButton.Right)
            {
                EndTemporaryPan();
                _isRightButtonPending = false;
                e.Handled = true;
                return;
            }
            // Releases with no pending press, such as after the press already became a pan, are
            // ignored.
            if (!_isRightButtonPending || ViewModel == null || Viewer == null || !Viewer.HasPage) return;
            _isRightButtonPending = false;
            EndMouseCapture();
            Focus();
            Point overlayPoint = e.GetPosition(OverlayCanvas);
            RememberInteractivePoint(overlayPoint);
            int pageNumber;
            PdfPointModel documentPoint;
            bool hasDocumentPoint = TryGetDocumentLocation(overlayPoint, out pageNumber, out documentPoint);
            TakeoffToolType currentTool = Model.SelectedTool;
            if (hasDocumentPoint) documentPoint = NormalizeInteractiveDocumentPoint(currentTool, pageNumber, overlayPoint, documentPoint);
            // For multi-point drawing tools a right click on the page places a point instead of
            // opening the menu.
            if (hasDocumentPoint && (currentTool == TakeoffToolType.Polyline || currentTool == TakeoffToolType.PolygonArea || currentTool == TakeoffToolType.Space || currentTool == TakeoffToolType.Series))
            {
                AppendDrawingPoint(currentTool, pageNumber, documentPoint);
                e.Handled = true;
                return;
            }
            MarkupModel hitMarkup = hasDocumentPoint ? HitTestMarkup(overlayPoint, pageNumber) : null;
            if (hitMarkup != null)
            {
                // A markup already selected becomes the primary one without dropping the others;
                // an unselected one replaces the selection.
                if (ViewModel.IsMarkupSelected(hitMarkup)) ViewModel.PromoteSelectedMarkup(hitMarkup);
                else ViewModel.SelectMarkup(hitMarkup);
            }
            ShowOverlayContextMenu(overlayPoint, hasDocumentPoint ? pageNumber : 0, hasDocumentPoint ? documentPoint : null, hitMarkup);
            e.Handled = true;
        }

        /// <summary>
        /// Capture can be lost without a button release. Pan, drag and selection window state are
        /// reset here; pending pan offsets are discarded rather than scrolled, and an open
        /// interactive edit is completed through ClearDragState.
        /// </summary>
        private void OverlayCanvas_LostMouseCapture(object sender, MouseEventArgs e)
        {
            _isRightButtonPending = false;
            if (_isTemporaryPanning)
            {
                _isTemporaryPanning = false;
                _panButton = MouseButton.Right;
                Cursor = null;
                _activeSnapHit = null;
                _panVisualOffset = default(Vector);
                _pendingPanScrollDelta = default(Vector);
                ApplyPanVisualOffset(default(Vector));
                RestoreInteractionPreviewAfterViewportChange();
                UpdateCursorState(null, null);
            }
            if (_dragMarkup != null || _pendingDragMarkup != null || _isInteractiveMarkupEditActive) { ClearDragState(); RequestRedraw(); }
            if (_isSelectionWindowPending || _isSelectionWindowActive) { ClearSelectionWindowState(); RequestInteractionRedraw(); }
        }

        private void BeginMouseCapture()
        {
            Mouse.Capture(OverlayCanvas);
        }

        /// <summary>
        /// Releases only when this canvas holds capture, so capture owned by another element is
        /// left alone.
        /// </summary>
        private void EndMouseCapture()
        {
            if (Mouse.Captured == OverlayCanvas) Mouse.Capture(null);
            else if (OverlayCanvas.IsMouseCaptured) OverlayCanvas.ReleaseMouseCapture();
        }


        /// <summary>
        /// Select-tool press. Ctrl or Shift toggles the hit markup or starts an additive window; a
        /// press on empty space starts a replacing window; a press on a markup selects it and arms
        /// a handle or body drag. A double-click on a single selection opens an editor.
        /// </summary>
        private void HandleSelectMouseDown(Point viewPoint, int pageNumber, int clickCount)
        {
            MarkupModel hitMarkup = HitTestMarkup(viewPoint, pageNumber);
            bool additiveSelection = HasAdditiveSelectionModifier();
            // Pressing a markup already in a multi-selection keeps the selection, so a following
            // drag moves all of them together.
            bool preserveCurrentSelection = hitMarkup != null && Model.SelectedMarkups.Count > 1 && ViewModel.IsMarkupSelected(hitMarkup) && !additiveSelection;
            if (additiveSelection)
            {
                ClearDragState();
                if (hitMarkup != null) ViewModel.ToggleMarkupSelection(hitMarkup);
                else
                {
                    StartSelectionWindow(viewPoint, pageNumber, true);
                    BeginMouseCapture();
                }
                RequestInteractionRedraw();
                return;
            }
            if (hitMarkup == null)
            {
                ClearDragState();
                StartSelectionWindow(viewPoint, pageNumber, false);
                BeginMouseCapture();
                RequestInteractionRedraw();
                return;
            }
            if (preserveCurrentSelection) ViewModel.PromoteSelectedMarkup(hitMarkup);
            else ViewModel.SelectMarkup(hitMarkup);
            // ClickCount above 1 comes from the second press of a double-click; the first press
            // has already selected the markup.
            if (clickCount > 1 && Model.SelectedMarkups.Count == 1)
            {
                ClearDragState();
                if (Model.SelectedMarkup != null && Model.SelectedMarkup.Type == MarkupType.Text)
                {
                    ViewModel.EditMarkupText(Model.SelectedMarkup);
                    RequestInteractionRedraw();
                    return;
                }
                EventHandler handler = MarkupEditRequested;
                if (handler != null) handler(this, EventArgs.Empty);
                RequestInteractionRedraw();
                return;
            }
            MarkupModel selectedMarkup = Model.SelectedMarkup;
            // Handles are only hit-tested on a sole selection on this page, matching where
            // DrawSelection draws them. A handle hit takes precedence over a body drag.
            if (selectedMarkup != null && Model.SelectedMarkups.Count == 1 && selectedMarkup.PageNumber == pageNumber)
            {
                int handleIndex = HitTestHandle(selectedMarkup, viewPoint);
                if (handleIndex >= 0)
                {
                    _pendingDragMarkup = selectedMarkup;
                    _pendingDragHandleIndex = handleIndex;
                    _pendingDragPageNumber = pageNumber;
                    _pendingDragViewPoint = viewPoint;
                    return;
                }
            }
            _pendingDragMarkup = hitMarkup;
            _pendingDragHandleIndex = -1;
            _pendingDragPageNumber = pageNumber;
            _pendingDragViewPoint = viewPoint;
            RequestInteractionRedraw();
        }

        /// <summary>
        /// Completes any interactive edit in the view model, then resets pending and active drag
        /// fields and the selection window. New gestures call it first so they never inherit stale
        /// drag state.
        /// </summary>
        private void ClearDragState()
        {
            if (_isInteractiveMarkupEditActive && ViewModel != null)
            {
                ViewModel.CompleteInteractiveMarkupEdit();
                _isInteractiveMarkupEditActive = false;
            }
            _pendingDragMarkup = null; _pendingDragHandleIndex = -1; _pendingDragPageNumber = 0; _dragMarkup = null; _dragHandleIndex = -1; _lastDragPoint = null; _dragPageNumber = 0; ClearSelectionWindowState();
        }

        private static bool HasAdditiveSelectionModifier()
        {
            // Either Ctrl or Shift, or both, makes a selection additive.
            return (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None;
        }

        /// <summary>
        /// Cursor priority: active pan, Pan tool, drawing tools (cross when snapped, pen
        /// otherwise), then Select, which shows a cross over a handle of the sole selection, a hand
        /// over any markup, and the default elsewhere.
        /// </summary>
        private void UpdateCursorState(Point? overlayPoint, int? pageNumber)
        {
            if (_isTemporaryPanning || ViewModel == null) { Cursor = _isTemporaryPanning ? Cursors.ScrollAll : null; return; }
            if (Model.SelectedTool == TakeoffToolType.Pan) { Cursor = Cursors.Hand; return; }
            if (Model.SelectedTool != TakeoffToolType.Select) { Cursor = _activeSnapHit != null ? Cursors.Cross : Cursors.Pen; return; }
            if (!overlayPoint.HasValue || !pageNumber.HasValue) { Cursor = null; return; }
            MarkupModel selectedMarkup = Model.SelectedMarkup;
            if (selectedMarkup != null && Model.SelectedMarkups.Count == 1 && selectedMarkup.PageNumber == pageNumber.Value && HitTestHandle(selectedMarkup, overlayPoint.Value) >= 0) { Cursor = Cursors.Cross; return; }
            Cursor = HitTestMarkup(overlayPoint.Value, pageNumber.Value) != null ? Cursors.Hand : null;
        }

        private bool IsPanButtonPressed(MouseEventArgs e)
        {
            switch (_panButton)
            {
                case MouseButton.Left:
                    return e.LeftButton == MouseButtonState.Pressed;
                case MouseButton.Middle:
                    return e.MiddleButton == MouseButtonState.Pressed;
                default:
                    return e.RightButton == MouseButtonState.Pressed;
            }
        }

        /// <summary>
        /// Closes the menu and drops drag, preview and snap state so the pan starts clean. The
        /// commit timer starts now, so the first software scroll waits a full interval.
        /// </summary>
        private void StartTemporaryPan(Point viewPoint, MouseButton panButton)
        {
            _contextMenu.IsOpen = false;
            _isTemporaryPanning = true;
            _panButton = panButton;
            ClearDragState();
            _previewPoint = null;
            _activeSnapHit = null;
            _lastPanPoint = viewPoint;
            _panVisualOffset = default(Vector);
            _pendingPanScrollDelta = default(Vector);
            _lastPanScrollCommit = DateTime.UtcNow;
            // The hardware path resets the transform here; the software path never sets one.
            if (!IsSoftwareSafePan) ApplyPanVisualOffset(_panVisualOffset);
            Cursor = Cursors.ScrollAll;
            BeginMouseCapture();
        }

        /// <summary>
        /// The software path forces out any remaining delta; the hardware path removes the
        /// transform and scrolls once by the accumulated offset. Offsets are subtracted because
        /// content follows the pointer: dragging right by 50 lowers the horizontal scroll offset by
        /// 50.
        /// </summary>
        private void EndTemporaryPan()
        {
            if (IsSoftwareSafePan) CommitSoftwarePan(true);
            else
            {
                Vector deferredOffset = _panVisualOffset;
                _panVisualOffset = default(Vector);
                ApplyPanVisualOffset(_panVisualOffset);
                if (Viewer != null && (Math.Abs(deferredOffset.X) >= MinPanDelta || Math.Abs(deferredOffset.Y) >= MinPanDelta))
                {
                    Viewer.ScrollToHorizontalOffset(Viewer.HorizontalScrollOffset - deferredOffset.X);
                    Viewer.ScrollToVerticalOffset(Viewer.VerticalScrollOffset - deferredOffset.Y);
                }
            }
            _isTemporaryPanning = false;
            _panButton = MouseButton.Right;
            Cursor = null;
            EndMouseCapture();
            // After the scroll the stored pointer position maps to a different document point, so
            // preview and snap are recomputed.
            RestoreInteractionPreviewAfterViewportChange();
            UpdateCursorState(null, null);
        }

        private static bool IsSoftwareSafePan
        {
            // Tier 0 is the WPF software/reference path. Hardware tiers can promote the visual pan layers.
            get { return RenderCapability.Tier >> 16 == 0; }
        }

        /// <summary>
        /// The same translation on the viewer and both drawing layers keeps markups aligned with
        /// the page during a hardware pan. Near-zero offsets use the identity transform.
        /// </summary>
        private void ApplyPanVisualOffset(Vector offset)
        {
            Transform transform = Math.Abs(offset.X) < 0.001 && Math.Abs(offset.Y) < 0.001 ? Transform.Identity : new TranslateTransform(offset.X, offset.Y);
            if (Viewer != null) Viewer.RenderTransform = transform;
            PresentationCanvas.RenderTransform = transform;
            InteractionCanvas.RenderTransform = transform;
        }

        /// <summary>
        /// Throttled scroll for software rendering. Example: 30 units pending 100 ms after the last
        /// commit scrolls by 30; 20 units waits for more. With force, any pending total of at least
        /// MinPanDelta is scrolled.
        /// </summary>
        private void CommitSoftwarePan(bool force)
        {
            if (Viewer == null) return;
            double maxDelta = Math.Max(Math.Abs(_pendingPanScrollDelta.X), Math.Abs(_pendingPanScrollDelta.Y));
            if (!force && (maxDelta < SoftwarePanCommitDistance || DateTime.UtcNow - _lastPanScrollCommit < SoftwarePanCommitInterval)) return;
            if (maxDelta < MinPanDelta) return;
            Viewer.ScrollToHorizontalOffset(Viewer.HorizontalScrollOffset - _pendingPanScrollDelta.X);
            Viewer.ScrollToVerticalOffset(Viewer.VerticalScrollOffset - _pendingPanScrollDelta.Y);
            _pendingPanScrollDelta = default(Vector);
            _lastPanScrollCommit = DateTime.UtcNow;
        }

        /// <summary>
        /// Configured percent, 15 without a view model, clamped to 1..18 and returned as a
        /// fraction: 15 gives 0.15, 25 gives 0.18, 0 gives 0.01.
        /// </summary>
        private double GetMouseWheelZoomStepDelta()
        {
            double value = ViewModel != null ? ViewModel.MouseWheelZoomStepPercent : 15;
            value = Math.Max(MinMouseWheelZoomStepPercent, Math.Min(MaxMouseWheelZoomStepPercent, value));
            return value / 100.0;
        }

        /// <summary>
        /// Multiplicative zoom clamped to 0.1..8, then a scroll that puts the document point under
        /// the cursor back under it. Example: 1.0 with +0.15 gives 1.15; 7.5 with +0.15 clamps to
        /// 8; if the point then maps from (100,100) to (130,115), both scroll offsets grow by 30
        /// and 15.
        /// </summary>
        private void ZoomAroundPoint(Point overlayPoint, double zoomStepDelta)
        {
            if (Viewer == null) return;
            double oldScale = Viewer.ScaleFactor;
            double newScale = Math.Max(MinScaleFactor, Math.Min(MaxScaleFactor, oldScale * (1.0 + zoomStepDelta)));
            // At a limit the clamped scale equals the old one and nothing happens.
            if (Math.Abs(newScale - oldScale) < 0.0001) return;
            int pageNumber;
            PdfPointModel documentPoint;
            // The document point is captured before the scale changes; afterwards the same overlay
            // point maps elsewhere.
            bool hasDocumentPoint = TryGetDocumentLocation(overlayPoint, out pageNumber, out documentPoint);
            Viewer.ScaleFactor = newScale;
            // Layout is refreshed so the view point read next reflects the new scale.
            Viewer.UpdatePresenterLayout();
            Viewer.UpdateLayout();
            Point viewPoint;
            if (hasDocumentPoint && TryGetViewPoint(pageNumber, documentPoint, out viewPoint))
            {
                Viewer.ScrollToHorizontalOffset(Viewer.HorizontalScrollOffset + viewPoint.X - overlayPoint.X);
                Viewer.ScrollToVerticalOffset(Viewer.VerticalScrollOffset + viewPoint.Y - overlayPoint.Y);
            }
            RestoreInteractionPreviewAfterViewportChange();
        }

        private void RememberInteractivePoint(Point overlayPoint)
        {
            _lastInteractiveOverlayPoint = overlayPoint;
            _hasLastInteractiveOverlayPoint = true;
        }

        /// <summary>
        /// Replays the last pointer position after the viewport moved: rebuilds the drawing preview
        /// and readout, or the idle snap marker, then redraws both layers. Without a stored point
        /// or a page it only clears the marker and redraws.
        /// </summary>
        private void RestoreInteractionPreviewAfterViewportChange()
        {
            if (!_hasLastInteractiveOverlayPoint || ViewModel == null || Viewer == null || !Viewer.HasPage) { _activeSnapHit = null; RequestRedraw(); return; }
            int pageNumber;
            PdfPointModel documentPoint;
            if (!TryGetDocumentLocation(_lastInteractiveOverlayPoint, out pageNumber, out documentPoint)) { _previewPoint = null; _activeSnapHit = null; RequestRedraw(); return; }
            if (_drawingPoints.Count > 0)
            {
                if (pageNumber == _activeDrawingPageNumber || _activeDrawingPageNumber == 0)
                {
                    documentPoint = NormalizeInteractiveDocumentPoint(Model.SelectedTool, pageNumber, _lastInteractiveOverlayPoint, documentPoint);
                    _previewPoint = documentPoint;
                    Model.PreviewMeasurement = BuildPreviewMeasurement(pageNumber, documentPoint);
                    RequestRedraw();
                    return;
                }
            }
            _previewPoint = null;
            if (ShouldSnapToPdf(Model.SelectedTool) || ShouldApplyOrtho(Model.SelectedTool)) NormalizeInteractiveDocumentPoint(Model.SelectedTool, pageNumber, _lastInteractiveOverlayPoint, documentPoint);
            else _activeSnapHit = null;
            RequestRedraw();
        }

        /// <summary>
        /// Rebuilds the menu for what was clicked: markup commands when a markup was hit, otherwise
        /// fit and paste. The clicked page and point are copied into fields and locals, so the
        /// commands use the click position even if state changes before an item is chosen.
        /// </summary>
        private void ShowOverlayContextMenu(Point overlayPoint, int pageNumber, PdfPointModel documentPoint, MarkupModel hitMarkup)
        {
            _contextMenu.Items.Clear();
            _contextMenuPageNumber = pageNumber;
            _contextMenuDocumentPoint = documentPoint != null ? documentPoint.Clone() : null;
            // Only count markups get a per-point index here.
            _contextMenuCountPointIndex = hitMarkup != null && hitMarkup.Type == MarkupType.Count ? HitTestCountPointIndex(hitMarkup, overlayPoint) : -1;
            // Copy and cut require exactly one selected markup; delete acts on the whole
            // selection.
            bool hasSingleSelection = Model.SelectedMarkups.Count == 1;
            if (hitMarkup != null)
            {
                AddMenuItem("Копирай", () => ViewModel.CopySelectedMarkup(), hasSingleSelection);
                AddMenuItem("Изрежи", () => ViewModel.CutSelectedMarkup(), hasSingleSelection);
                AddMenuItem("Изтрий", () => ViewModel.RemoveSelectedMarkups(), true);
                AddArrangeMenu();
                AddAreaOperationsMenu();
                if (hitMarkup.Type == MarkupType.Text)
                {
                    _contextMenu.Items.Add(new Separator());
                    var textMarkup = hitMarkup;
                    AddMenuItem("Редактор на армировката…", () => ViewModel.EditMarkupText(textMarkup), true);
                }
                if (hitMarkup.Type == MarkupType.Series)
                {
                    _contextMenu.Items.Add(new Separator());
                    var series = hitMarkup;
                    AddMenuItem("Смени посоката на елементите", () => ViewModel.ToggleSeriesDirection(series), true);
                    AddMenuItem("Опора - следващата страна", () => ViewModel.RotateSeriesSupport(series), true);
                }
                if (hitMarkup.Type == MarkupType.Count)
                {
                    _contextMenu.Items.Add(new Separator());
                    // Continue and remove read the selected markup when the item is clicked, not
                    // when the menu was built.
                    AddMenuItem("Продължи броенето", () => ViewModel.ContinueCounting(Model.SelectedMarkup), true);
                    int pointIndex = _contextMenuCountPointIndex;
                    // Removal also checks that the selection is still a count markup at click
                    // time.
                    AddMenuItem("Махни тази точка", () => { MarkupModel selected = Model.SelectedMarkup; if (selected != null && selected.Type == MarkupType.Count) ViewModel.RemoveCountPoint(selected, pointIndex); }, pointIndex >= 0);
                }
                if (documentPoint != null && ViewModel.CanInsertPointIntoSelectedMarkup(pageNumber))
                {
                    // The stored point is cloned on every invocation, so the model never receives
                    // the field's instance.
                    PdfPointModel point = _contextMenuDocumentPoint;
                    AddMenuItem("Добави точка", () => ViewModel.InsertPointIntoSelectedMarkup(point.Clone()), true);
                }
                if (ViewModel.CanSaveSelectedMarkupAsToolTemplate)
                {
                    _contextMenu.Items.Add(new Separator());
                    AddMenuItem("Запази като шаблон", () => ViewModel.SaveSelectedMarkupAsToolTemplate(), true);
                }
            }
            else
            {
                int menuPageNumber = _contextMenuPageNumber;
                PdfPointModel menuPoint = _contextMenuDocumentPoint;
                AddMenuItem("Цял чертеж", () => FitCurrentPageToViewport(), true);
                // Paste is disabled without a document point, so the Clone in its action is not
                // reached with null.
                AddMenuItem("Вмъкни", () => ViewModel.PasteMarkup(menuPageNumber, menuPoint.Clone()), menuPoint != null && ViewModel.CanPasteMarkup(menuPageNumber));
            }
            if (_contextMenu.Items.Count == 0) return;
            // Closing first lets a menu still open from an earlier click reopen at the new
            // position.
            _contextMenu.IsOpen = false;
            _contextMenu.PlacementTarget = OverlayCanvas;
            _contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
            _contextMenu.HorizontalOffset = overlayPoint.X;
            _contextMenu.VerticalOffset = overlayPoint.Y;
            // Opening is deferred to Input priority so it happens after the current mouse event
            // finishes; the count check skips opening if the items were cleared meanwhile.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(delegate
            {
                if (_contextMenu.Items.Count > 0) _contextMenu.IsOpen = true;
            }));
        }

        /// <summary>
        /// The submenu is disabled as a whole when the selection cannot be arranged, and each entry
        /// also carries its own enable flag.
        /// </summary>
        private void AddArrangeMenu()
        {
            var arrangeMenu = new MenuItem { Header = "Подредба", IsEnabled = ViewModel.CanArrangeSelectedMarkup };
            arrangeMenu.Items.Add(CreateMenuItem("Изведи най-отпред", () => ViewModel.ArrangeSelectedMarkup(MarkupArrangeAction.BringToFront), ViewModel.CanBringSelectedMarkupToFront));
            arrangeMenu.Items.Add(CreateMenuItem("Премести напред", () => ViewModel.ArrangeSelectedMarkup(MarkupArrangeAction.BringForward), ViewModel.CanBringSelectedMarkupForward));
            arrangeMenu.Items.Add(CreateMenuItem("Премести назад", () => ViewModel.ArrangeSelectedMarkup(MarkupArrangeAction.SendBackward), ViewModel.CanSendSelectedMarkupBackward));
            arrangeMenu.Items.Add(CreateMenuItem("Изпрати най-отзад", () => ViewModel.ArrangeSelectedMarkup(MarkupArrangeAction.SendToBack), ViewModel.CanSendSelectedMarkupToBack));
            _contextMenu.Items.Add(new Separator());
            _contextMenu.Items.Add(arrangeMenu);
        }

        /// <summary>
        /// One entry per AreaBooleanOperation value, all sharing the group's enabled state.
        /// </summary>
        private void AddAreaOperationsMenu()
        {
            bool isEnabled = ViewModel.CanRunSelectedAreaBooleanOperations;
            var operationsMenu = new MenuItem { Header = "Векторни операции", IsEnabled = isEnabled };
            foreach (AreaBooleanOperation operation in Enum.GetValues(typeof(AreaBooleanOperation)))
            {
                // Local copy captured by the lambda for this entry.
                AreaBooleanOperation current = operation;
                operationsMenu.Items.Add(CreateMenuItem(QuantitiesText.Describe(current), () => ViewModel.ExecuteSelectedAreaBooleanOperation(current), isEnabled));
            }
            _contextMenu.Items.Add(operationsMenu);
        }

        private void AddMenuItem(string header, Action action, bool isEnabled)
        {
            _contextMenu.Items.Add(CreateMenuItem(header, action, isEnabled));
        }

        /// <summary>
        /// Each item skips its action if the view model is gone by click time, and redraws
        /// afterwards so changes to markups show immediately.
        /// </summary>
        private MenuItem CreateMenuItem(string header, Action action, bool isEnabled)
        {
            var item = new MenuItem { Header = header, IsEnabled = isEnabled };
            item.Click += delegate
            {
                if (ViewModel == null) return;
                action();
                RequestRedraw();
            };
            return item;
        }

        /// <summary>
        /// Translates the overlay point into presenter coordinates and asks the viewer for the
        /// document location. The page is always the displayed page, so a miss, no page, or page
        /// number 0 returns false.
        /// </summary>
        private bool TryGetDocumentLocation(Point overlayPoint, out int pageNumber, out PdfPointModel documentPoint)
        {
            pageNumber = 0;
            documentPoint = new PdfPointModel();
            if (Viewer == null || !Viewer.HasPage) return false;
            Point presenterPoint = OverlayCanvas.TranslatePoint(overlayPoint, Viewer.PresenterElement);
            if (!Viewer.GetLocationFromViewPoint(presenterPoint, out documentPoint)) return false;
            pageNumber = GetDisplayedPageNumber();
            return pageNumber > 0;
        }

        /// <summary>
        /// Reverse mapping, only for the displayed page. Returning false for other pages is how
        /// markups of other pages drop out of drawing and hit-testing.
        /// </summary>
        private bool TryGetViewPoint(int pageNumber, PdfPointModel point, out Point viewPoint)
        {
            viewPoint = default(Point);
            if (Viewer == null || !Viewer.HasPage || pageNumber != GetDisplayedPageNumber()) return false;
            Point presenterPoint;
            if (!Viewer.GetViewPointFromLocation(point, out presenterPoint)) return false;
            viewPoint = Viewer.PresenterElement.TranslatePoint(presenterPoint, OverlayCanvas);
            return true;
        }

        private int GetDisplayedPageNumber()
        {
            if (Model == null) return 0;
            // The selected page wins; CurrentPageNumber is the fallback, and 0 is returned without
            // a model.
            return Model.SelectedPage != null ? Model.SelectedPage.PageNumber : Model.CurrentPageNumber;
        }

        /// <summary>
        /// Hole outlines in view coordinates. Holes with fewer than three mappable points are
        /// skipped, so they cannot form a figure.
        /// </summary>
        private List<List<Point>> GetHoleViewPoints(MarkupModel markup)
        {
            var result = new List<List<Point>>();
            if (!markup.HasHoles || markup.PageNumber != GetDisplayedPageNumber()) return result;
            foreach (AreaHoleModel hole in markup.Holes)
            {
                var points = new List<Point>(hole.Points.Count);
                foreach (PdfPointModel point in hole.Points)
                {
                    Point viewPoint;
                    if (TryGetViewPoint(markup.PageNumber, point, out viewPoint)) points.Add(viewPoint);
                }
                if (points.Count >= 3) result.Add(points);
            }
            return result;
        }

        /// <summary>
        /// The even-odd fill rule makes hole contours cut out of the outer area. The outer list
        /// must be non-empty; callers pass at least three points.
        /// </summary>
        private Geometry CreateAreaViewGeometry(MarkupModel markup, IList<Point> outer)
        {
            var geometry = new PathGeometry { FillRule = FillRule.EvenOdd };
            foreach (List<Point> contour in new List<Point>[] { outer.ToList() }.Concat(GetHoleViewPoints(markup)))
            {
                var figure = new PathFigure { StartPoint = contour[0], IsClosed = true, IsFilled = true };
                figure.Segments.Add(new PolyLineSegment(contour.Skip(1), true));
                geometry.Figures.Add(figure);
            }
            return geometry;
        }

        /// <summary>
        /// Empty for markups on other pages; callers treat an empty list as not visible.
        /// </summary>
        private List<Point> GetViewPoints(MarkupModel markup)
        {
            var result = new List<Point>(markup.Points.Count);
            if (markup.PageNumber != GetDisplayedPageNumber()) return result;
            foreach (PdfPointModel point in markup.Points)
            {
                Point viewPoint;
                if (TryGetViewPoint(markup.PageNumber, point, out viewPoint)) result.Add(viewPoint);
            }
            return result;
        }

        /// <summary>
        /// The margin is a tenth of the viewport size, clamped to 12..72. Example: width 1000 gives
        /// 72, width 300 gives 30.
        /// </summary>
        private static bool IsPointComfortablyVisible(Point point, double viewportWidth, double viewportHeight)
        {
            double margin = Math.Min(72, Math.Max(12, viewportWidth * MinScaleFactor));
            double verticalMargin = Math.Min(72, Math.Max(12, viewportHeight * MinScaleFactor));
            return point.X >= margin && point.Y >= verticalMargin && point.X <= viewportWidth - margin && point.Y <= viewportHeight - verticalMargin;
        }

        /// <summary>
        /// Returns the first vertex within 8 view units, so on overlapping handles the lowest index
        /// wins.
        /// </summary>
        private int HitTestHandle(MarkupModel markup, Point mousePoint)
        {
            for (int index = 0; index < markup.Points.Count; index++)
            {
                Point viewPoint;
                if (!TryGetViewPoint(markup.PageNumber, markup.Points[index], out viewPoint)) continue;
                if ((viewPoint - mousePoint).Length <= 8) return index;
            }
            return -1;
        }

        /// <summary>
        /// Tests topmost first: the list is reversed because later markups are drawn on top. Count
        /// and text hit on their markers, lines within 6 view units of an edge, and closed shapes
        /// also anywhere inside except inside a hole.
        /// </summary>
        private MarkupModel HitTestMarkup(Point mousePoint, int pageNumber)
        {
            if (Model == null) return null;
            List<MarkupModel> candidates = Model.Markups
                .Where(x => x.PageNumber == pageNumber && x.IsVisible)
                .Reverse()
                .ToList();
            foreach (MarkupModel markup in candidates)
            {
                List<Point> points = GetViewPoints(markup);
                if (points.Count == 0) continue;
                if (markup.Type == MarkupType.Count || markup.Type == MarkupType.Text)
                {
                    if (HitTestCountPointIndex(markup, mousePoint) >= 0) return markup;
                    continue;
                }
                bool closed = markup.IsClosedShape;
                double polylineDistance = DistanceToPolyline(points, mousePoint, closed);
                if (polylineDistance <= 6) return markup;
                if (closed && IsPointInsidePolygon(points, mousePoint))
                {
                    bool insideHole = GetHoleViewPoints(markup).Any(hole => IsPointInsidePolygon(hole, mousePoint));
                    if (!insideHole) return markup;
                }
            }
            return null;
        }

        /// <summary>
        /// Index of the first marker within SnapThresholdInView of the pointer, or -1 for other
        /// types or no hit.
        /// </summary>
        private int HitTestCountPointIndex(MarkupModel markup, Point mousePoint)
        {
            if (markup.Type != MarkupType.Count && markup.Type != MarkupType.Text) return -1;
            List<Point> points = GetViewPoints(markup);
            for (int index = 0; index < points.Count; index++)
            {
                if ((points[index] - mousePoint).Length <= SnapThresholdInView) return index;
            }
            return -1;
        }

        /// <summary>
        /// Fewer than two points cannot form a segment, so MaxValue means never hit. Closed shapes
        /// include the closing edge through the modulo.
        /// </summary>
        private static double DistanceToPolyline(IList<Point> points, Point mousePoint, bool closed)
        {
            if (points.Count < 2) return double.MaxValue;
            int count = closed ? points.Count : points.Count - 1;
            double minDistance = double.MaxValue;
            for (int index = 0; index < count; index++)
                minDistance = Math.Min(minDistance, DistanceToSegment(mousePoint, points[index], points[(index + 1) % points.Count]));
            return minDistance;
        }

        /// <summary>
        /// Projects onto the segment and clamps to its ends. Example: segment (0,0)-(10,0) and
        /// point (15,3): t is 1.5, clamped to 1, distance to (10,0) is about 5.83. A degenerate
        /// segment uses the distance to its start.
        /// </summary>
        private static double DistanceToSegment(Point point, Point start, Point end)
        {
            double dx = end.X - start.X; double dy = end.Y - start.Y;
            if (Math.Abs(dx) < 0.0001 && Math.Abs(dy) < 0.0001) return (point - start).Length;
            double t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / (dx * dx + dy * dy);
            t = Math.Max(0, Math.Min(1, t));
            return (point - new Point(start.X + t * dx, start.Y + t * dy)).Length;
        }

        /// <summary>
        /// Even-odd ray cast towards positive X: the result toggles for every edge the horizontal
        /// ray crosses.
        /// </summary>
        private static bool IsPointInsidePolygon(IList<Point> polygon, Point point)
        {
            bool inside = false;
            int previous = polygon.Count - 1;
            for (int current = 0; current < polygon.Count; current++)
            {
                Point currentPoint = polygon[current];
                Point previousPoint = polygon[previous];
                // The crossing test only runs when the edge straddles the ray, so the two Y values
                // differ there.
                bool intersects = ((currentPoint.Y > point.Y) != (previousPoint.Y > point.Y)) && (point.X < (previousPoint.X - currentPoint.X) * (point.Y - currentPoint.Y) / ((previousPoint.Y - currentPoint.Y) + double.Epsilon) + currentPoint.X);
                // The assignment to previous runs on every iteration, not only on crossings.
                if (intersects) inside = !inside; previous = current;
            }
            return inside;
        }

        /// <summary>
        /// Starts pending; MouseMove promotes it after SelectionDragThreshold.
        /// </summary>
        private void StartSelectionWindow(Point anchorPoint, int pageNumber, bool isAdditive)
        {
            _isSelectionWindowPending = true;
            _isSelectionWindowActive = false;
            _selectionWindowPageNumber = pageNumber;
            _selectionWindowIsAdditive = isAdditive;
            _selectionWindowAnchorViewPoint = anchorPoint;
            _selectionWindowCurrentViewPoint = anchorPoint;
        }

        /// <summary>
        /// An active window replaces or extends the selection with its targets, the last target
        /// becoming primary; an additive window that matched nothing keeps the current primary. A
        /// pending window never dragged clears the selection when non-additive and changes nothing
        /// when additive.
        /// </summary>
        private void CompleteSelectionWindow(Point overlayPoint)
        {
            if (ViewModel == null) { ClearSelectionWindowState(); RequestInteractionRedraw(); return; }
            if (_isSelectionWindowActive)
            {
                _selectionWindowCurrentViewPoint = overlayPoint;
                List<MarkupModel> targets = ResolveSelectionWindowTargets();
                if (_selectionWindowIsAdditive)
                {
                    // Distinct removes markups that were already selected and also fall inside the
                    // window.
                    ViewModel.SetSelectedMarkups(Model.SelectedMarkups.Concat(targets).Distinct().ToList(), targets.LastOrDefault() ?? Model.SelectedMarkup);
                }
                else
                {
                    ViewModel.SetSelectedMarkups(targets, targets.LastOrDefault());
                }
            }
            else if (_isSelectionWindowPending && !_selectionWindowIsAdditive)
            {
                ViewModel.SelectMarkup(null);
            }
            ClearSelectionWindowState();
            RequestInteractionRedraw();
        }

        /// <summary>
        /// Only visible markups on the window's page are considered.
        /// </summary>
        private List<MarkupModel> ResolveSelectionWindowTargets()
        {
            Rect rect = GetSelectionWindowRect();
            bool isCrossing = IsCrossingSelectionWindow();
            return Model.Markups.Where(x => x.PageNumber == _selectionWindowPageNumber && x.IsVisible).Where(x => MatchesSelectionWindow(x, rect, isCrossing)).ToList();
        }

        /// <summary>
        /// Window mode needs every vertex inside the rectangle; crossing mode accepts any touch.
        /// </summary>
        private bool MatchesSelectionWindow(MarkupModel markup, Rect rect, bool isCrossing)
        {
            List<Point> points = GetViewPoints(markup);
            if (points.Count == 0) return false;
            if (!isCrossing) return points.All(point => rect.Contains(point));
            return IntersectsSelectionWindow(markup, points, rect);
        }

        /// <summary>
        /// Crossing test in increasing cost: any vertex inside; for closed shapes, any rectangle
        /// corner inside the shape, which catches a window lying fully within it; then any edge
        /// crossing any rectangle side. Count and text markups only use the vertex test.
        /// </summary>
        private static bool IntersectsSelectionWindow(MarkupModel markup, IList<Point> viewPoints, Rect rect)
        {
            if (viewPoints.Any(point => rect.Contains(point))) return true;
            if (markup.Type == MarkupType.Count || markup.Type == MarkupType.Text) return false;
            bool closed = markup.IsClosedShape;
            if (closed && GetRectCorners(rect).Any(corner => IsPointInsidePolygon(viewPoints, corner))) return true;
            if (viewPoints.Count < 2) return false;
            Point[] corners = GetRectCorners(rect);
            int segmentCount = closed ? viewPoints.Count : viewPoints.Count - 1;
            for (int index = 0; index < segmentCount; index++)
            {
                Point a1 = viewPoints[index]; Point a2 = viewPoints[(index + 1) % viewPoints.Count];
                if (SegmentsIntersect(a1, a2, corners[0], corners[1]) || SegmentsIntersect(a1, a2, corners[1], corners[2]) || SegmentsIntersect(a1, a2, corners[2], corners[3]) || SegmentsIntersect(a1, a2, corners[3], corners[0])) return true;
            }
            return false;
        }

        /// <summary>
        /// Orientation test with collinear special cases, so touching or overlapping segments count
        /// as intersecting.
        /// </summary>
        private static bool SegmentsIntersect(Point a1, Point a2, Point b1, Point b2)
        {
            int o1 = GetOrientation(a1, a2, b1); int o2 = GetOrientation(a1, a2, b2); int o3 = GetOrientation(b1, b2, a1); int o4 = GetOrientation(b1, b2, a2);
            if (o1 != o2 && o3 != o4) return true;
            if (o1 == 0 && IsPointOnSegment(b1, a1, a2)) return true;
            if (o2 == 0 && IsPointOnSegment(b2, a1, a2)) return true;
            if (o3 == 0 && IsPointOnSegment(a1, b1, b2)) return true;
            return o4 == 0 && IsPointOnSegment(a2, b1, b2);
        }

        private static int GetOrientation(Point start, Point end, Point test)
        {
            // Sign of the cross product; values within 0.001 count as collinear.
            double value = (end.X - start.X) * (test.Y - start.Y) - (end.Y - start.Y) * (test.X - start.X);
            if (Math.Abs(value) <= 0.001) return 0;
            return value > 0 ? 1 : -1;
        }

        /// <summary>
        /// Only a bounding-box test with 0.001 tolerance; it is called only for triples already
        /// found collinear.
        /// </summary>
        private static bool IsPointOnSegment(Point point, Point start, Point end)
        {
            return point.X <= Math.Max(start.X, end.X) + 0.001 && point.X >= Math.Min(start.X, end.X) - 0.001 && point.Y <= Math.Max(start.Y, end.Y) + 0.001 && point.Y >= Math.Min(start.Y, end.Y) - 0.001;
        }

        private static Point[] GetRectCorners(Rect rect)
        {
            return new[] { new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Top), new Point(rect.Right, rect.Bottom), new Point(rect.Left, rect.Bottom) };
        }

        private Rect GetSelectionWindowRect()
        {
            // Rect built from two corners normalizes, so any drag direction gives a non-negative
            // size.
            return new Rect(_selectionWindowAnchorViewPoint, _selectionWindowCurrentViewPoint);
        }

        /// <summary>
        /// Dragging right to left selects by crossing; left to right by full containment.
        /// </summary>
        private bool IsCrossingSelectionWindow()
        {
            return _selectionWindowCurrentViewPoint.X < _selectionWindowAnchorViewPoint.X;
        }

        private void ClearSelectionWindowState()
        {
            _isSelectionWindowPending = false;
            _isSelectionWindowActive = false;
            _selectionWindowPageNumber = 0;
            _selectionWindowIsAdditive = false;
            _selectionWindowAnchorViewPoint = default(Point);
            _selectionWindowCurrentViewPoint = default(Point);
        }

        /// <summary>
        /// Both layers; the separate requests let drags and previews redraw only the interaction
        /// layer.
        /// </summary>
        private void RequestRedraw()
        {
            RequestPresentationRedraw();
            RequestInteractionRedraw();
        }

        /// <summary>
        /// Queued at Render priority; the flag drops duplicates until the queued redraw runs and
        /// clears it.
        /// </summary>
        private void RequestPresentationRedraw()
        {
            if (_presentationRedrawPending) return;
            _presentationRedrawPending = true;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(RedrawPresentation));
        }

        private void RequestInteractionRedraw()
        {
            if (_interactionRedrawPending) return;
            _interactionRedrawPending = true;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(RedrawInteraction));
        }

        private void RedrawPresentation()
        {
            // The flag is reset first, so requests raised while drawing queue another pass.
            _presentationRedrawPending = false;
            PresentationCanvas.Children.Clear();
            if (Viewer == null || ViewModel == null) return;
            int pageNumber = GetDisplayedPageNumber();
            // Markups drawn on the interaction layer during a drag are skipped here, so they are
            // not drawn twice.
            var interactiveIds = new HashSet<Guid>(GetInteractiveMarkups().Select(x => x.Id));
            foreach (MarkupModel markup in Model.Markups)
            {
                if (!markup.IsVisible || markup.PageNumber != pageNumber || interactiveIds.Contains(markup.Id)) continue;
                DrawMarkup(markup, PresentationCanvas, true);
            }
        }

        /// <summary>
        /// Draw order sets stacking: dragged markups, preview, snap marker, selection highlights,
        /// then the selection window on top.
        /// </summary>
        private void RedrawInteraction()
        {
            _interactionRedrawPending = false;
            InteractionCanvas.Children.Clear();
            if (Viewer == null || ViewModel == null) return;
            foreach (MarkupModel markup in GetInteractiveMarkups()) DrawMarkup(markup, InteractionCanvas, false);
            DrawPreview(InteractionCanvas);
            DrawActiveSnapIndicator(InteractionCanvas);
            DrawSelection(InteractionCanvas);
            DrawSelectionWindow(InteractionCanvas);
        }

        /// <summary>
        /// Markups that follow the pointer during a drag: the one being reshaped, the whole page
        /// selection when the dragged markup is part of a multi-selection, or only the dragged one.
        /// Empty when no drag is active.
        /// </summary>
        private IList<MarkupModel> GetInteractiveMarkups()
        {
            if (_dragMarkup == null || ViewModel == null || _dragPageNumber <= 0) return new MarkupModel[] { };
            if (_dragHandleIndex >= 0) return new[] { _dragMarkup };
            List<MarkupModel> selectedOnPage = Model.SelectedMarkups.Where(x => x.IsVisible && x.PageNumber == _dragPageNumber).ToList();
            if (selectedOnPage.Count > 1 && selectedOnPage.Contains(_dragMarkup)) return selectedOnPage;
            return new[] { _dragMarkup };
        }

        private bool IsMarkupRenderedInteractively(MarkupModel markup)
        {
            return GetInteractiveMarkups().Any(x => x.Id == markup.Id);
        }

        /// <summary>
        /// Draws one markup. Labels appear only on the presentation layer, so dragged markups show
        /// no label.
        /// </summary>
        private void DrawMarkup(MarkupModel markup, System.Windows.Controls.Canvas canvas, bool drawLabel)
        {
            List<Point> points = GetViewPoints(markup);
            if (points.Count == 0) return;
            Brush stroke = GetBrush(markup.Style.StrokeColor, "#FF0F6CBD");
            Brush fill = GetBrush(markup.Style.FillColor, "#330F6CBD");
            if (markup.Type == MarkupType.Text)
            {
                // Text markups ignore their style; their color depends only on HasRebarSketch.
                string textColor = markup.HasRebarSketch ? RebarWithSketchColor : RebarWithoutSketchColor;
                stroke = GetBrush(textColor, textColor);
                // Replacing the opaque alpha prefix yields a translucent fill of the same color.
                fill = GetBrush(textColor.Replace("#FF", "#99"), textColor);
            }
            double thickness = Math.Max(1, markup.Style.StrokeThickness);
            UIElement element = null;
            switch (markup.Type)
            {
                case MarkupType.Length:
                case MarkupType.Calibration:
                    if (points.Count >= 2) element = new Line { X1 = points[0].X, Y1 = points[0].Y, X2 = points[1].X, Y2 = points[1].Y };
                    break;
                case MarkupType.Polyline:
                    if (points.Count >= 2) element = new Polyline { Points = new PointCollection(points) };
                    break;
                case MarkupType.PolygonArea:
                case MarkupType.Space:
                    if (points.Count >= 3)
                    {
                        // The fill uses the stroke color at half alpha; a Path is built only when
                        // there are holes to cut out.
                        Shape shape = markup.HasHoles
                            ? (Shape)new Path { Data = CreateAreaViewGeometry(markup, points), Fill = GetAreaFillBrush(markup.Style.StrokeColor, "#FF0F6CBD") }
                            : new Polygon { Points = new PointCollection(points), Fill = GetAreaFillBrush(markup.Style.StrokeColor, "#FF0F6CBD") };
                        element = shape;
                        // A dashed outline marks trim rectangles.
                        if (markup.Type == MarkupType.Space) shape.StrokeDashArray = new DoubleCollection { 4, 2 };
                    }
                    break;
                case MarkupType.Series:
                    if (points.Count >= 3) DrawSeries(markup, points, stroke, fill, thickness, canvas);
                    break;
                case MarkupType.Count:
                case MarkupType.Text:
                    // Marker diameter is PointSize + 5, and never below SnapThresholdInView.
                    double size = Math.Max(SnapThresholdInView, markup.Style.PointSize + 5);
                    foreach (Point point in points)
                    {
                        Shape ellipse = new Ellipse { Width = size, Height = size, Stroke = stroke, Fill = fill, StrokeThickness = thickness };
                        System.Windows.Controls.Canvas.SetLeft(ellipse, point.X - size / 2);
                        System.Windows.Controls.Canvas.SetTop(ellipse, point.Y - size / 2);
                        canvas.Children.Add(ellipse);
                    }
                    break;
            }
            if (element != null)
            {
                Shape shape = element as Shape;
                if (shape != null)
                {
                    shape.Stroke = stroke;
                    shape.StrokeThickness = thickness;
                }
                canvas.Children.Add(element);
            }
            // The label border uses the stroke brush chosen above, including the text override.
            if (drawLabel) DrawLabel(markup, points, stroke, canvas);
        }


        /// <summary>
        /// Draws a rebar series: dashed outline, one line per member from SeriesGeometry, and a
        /// thick first edge. Member thickness converts markup.Width into view units through the
        /// calibration and the first edge's view-to-document length ratio.
        /// </summary>
        private void DrawSeries(MarkupModel markup, IList<Point> points, Brush stroke, Brush fill, double thickness, System.Windows.Controls.Canvas canvas)
        {
            Shape outline = markup.HasHoles
                ? (Shape)new Path { Data = CreateAreaViewGeometry(markup, points), Fill = fill }
                : new Polygon { Points = new PointCollection(points), Fill = fill };
            outline.Stroke = stroke;
            outline.StrokeThickness = 1;
            outline.StrokeDashArray = new DoubleCollection { 6, 3 };
            canvas.Children.Add(outline);
            PageCalibrationModel calibration = Model.Document.FindCalibration(markup.PageNumber);
            double scale = calibration != null ? calibration.ScaleFactor : 0;
            // Both lengths come from the first edge: document length from the markup's points,
            // view length from the mapped points.
            double baseLength = GeometryHelper.Distance(markup.Points[0], markup.Points[1]);
            double viewBaseLength = (points[1] - points[0]).Length;
            double docToView = baseLength > 0 ? viewBaseLength / baseLength : 0;
            // Example: scale 0.01, Width 0.012, first edge 200 document units drawn as 400 view
            // units (ratio 2): 0.012 / 0.01 * 2 = 2.4. Without a calibration or width the value is
            // 0 and becomes the 1.5 minimum.
            double width = scale > 0 && markup.Width > 0 ? (markup.Width / scale) * docToView : 0;
            double memberThickness = Math.Max(1.5, Math.Min(60, width));
            foreach (SeriesMember member in SeriesGeometry.BuildMembers(markup, scale))
            {
                Point a, b;
                if (!TryGetViewPoint(markup.PageNumber, member.Start, out a) || !TryGetViewPoint(markup.PageNumber, member.End, out b)) continue;
                // Members 3 view units or wider are drawn at 0.75 opacity; thinner ones are
                // opaque.
                canvas.Children.Add(new Line { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y, Stroke = stroke, StrokeThickness = memberThickness, Opacity = width >= 3 ? 0.75 : 1 });
            }
            canvas.Children.Add(new Line { X1 = points[0].X, Y1 = points[0].Y, X2 = points[1].X, Y2 = points[1].Y, Stroke = stroke, StrokeThickness = Math.Max(3, thickness * 1.5) });
        }

        /// <summary>
        /// Draws a dashed highlight for each selected markup on the page, gold for the primary and
        /// orange for the others, then handles only when exactly one markup is selected.
        /// </summary>
        private void DrawSelection(System.Windows.Controls.Canvas canvas)
        {
            if (ViewModel == null || Model.SelectedMarkups.Count == 0) return;
            int pageNumber = GetDisplayedPageNumber();
            foreach (MarkupModel eachSelectedMarkup in Model.SelectedMarkups.Where(x => x.IsVisible && x.PageNumber == pageNumber))
            {
                List<Point> points = GetViewPoints(eachSelectedMarkup);
                if (points.Count == 0) continue;
                SolidColorBrush selectionBrush = eachSelectedMarkup == Model.SelectedMarkup ? Brushes.Gold : Brushes.Orange;
                Shape highlightShape = null;
                switch (eachSelectedMarkup.Type)
                {
                    case MarkupType.Length:
                    case MarkupType.Calibration:
                        if (points.Count >= 2) highlightShape = new Line { X1 = points[0].X, Y1 = points[0].Y, X2 = points[1].X, Y2 = points[1].Y };
                        break;
                    case MarkupType.Polyline:
                        if (points.Count >= 2) highlightShape = new Polyline { Points = new PointCollection(points) };
                        break;
                    case MarkupType.PolygonArea:
                    case MarkupType.Space:
                    case MarkupType.Series:
                        if (points.Count >= 3)
                        {
                            highlightShape = eachSelectedMarkup.HasHoles
                                ? (Shape)new Path { Data = CreateAreaViewGeometry(eachSelectedMarkup, points), Fill = new SolidColorBrush(Color.FromArgb(26, 255, 193, 7)) }
                                : new Polygon { Points = new PointCollection(points), Fill = new SolidColorBrush(Color.FromArgb(26, 255, 193, 7)) };
                        }
                        break;
                    case MarkupType.Count:
                    case MarkupType.Text:
                        foreach (Point markerPoint in points)
                        {
                            var marker = new Ellipse { Width = 18, Height = 18, Stroke = selectionBrush, Fill = Brushes.Transparent, StrokeThickness = 2 };
                            System.Windows.Controls.Canvas.SetLeft(marker, markerPoint.X - 9);
                            System.Windows.Controls.Canvas.SetTop(marker, markerPoint.Y - 9);
                            canvas.Children.Add(marker);
                        }
                        break;
                }
                if (highlightShape != null)
                {
                    highlightShape.Stroke = selectionBrush;
                    highlightShape.StrokeThickness = 2.5;
                    highlightShape.StrokeDashArray = new DoubleCollection { 5, 3 };
                    canvas.Children.Add(highlightShape);
                }
            }
            if (Model.SelectedMarkups.Count != 1 || Model.SelectedMarkup == null) return;
            foreach (Point handle in GetViewPoints(Model.SelectedMarkup))
            {
                var ellipse = new Ellipse { Width = 10, Height = 10, Fill = Brushes.White, Stroke = Brushes.Black, StrokeThickness = 1.5 };
                System.Windows.Controls.Canvas.SetLeft(ellipse, handle.X - 5);
                System.Windows.Controls.Canvas.SetTop(ellipse, handle.Y - 5);
                canvas.Children.Add(ellipse);
            }
        }

        /// <summary>
        /// Drawn only once the window is active; a rectangle under half a unit in both directions
        /// is skipped. Crossing and window modes differ in color and dash pattern.
        /// </summary>
        private void DrawSelectionWindow(System.Windows.Controls.Canvas canvas)
        {
            if (!_isSelectionWindowActive) return;
            Rect rect = GetSelectionWindowRect();
            if (rect.Width < 0.5 && rect.Height < 0.5) return;
            bool isCrossing = IsCrossingSelectionWindow();
            Color stroke = isCrossing ? Color.FromArgb(255, 34, 197, 94) : Color.FromArgb(255, 37, 99, 235);
            Color fill = isCrossing ? Color.FromArgb(36, 34, 197, 94) : Color.FromArgb(32, 37, 99, 235);
            var rectangle = new Rectangle { Width = rect.Width, Height = rect.Height, Stroke = new SolidColorBrush(stroke), Fill = new SolidColorBrush(fill), StrokeThickness = 1.5, StrokeDashArray = isCrossing ? new DoubleCollection { 6, 4 } : new DoubleCollection { 2, 2 } };
            System.Windows.Controls.Canvas.SetLeft(rectangle, rect.Left);
            System.Windows.Controls.Canvas.SetTop(rectangle, rect.Top);
            canvas.Children.Add(rectangle);
        }

        /// <summary>
        /// The preview maps placed points plus the preview point to view coordinates, draws the
        /// shape dashed in black, and puts dots only on placed points.
        /// </summary>
        private void DrawPreview(System.Windows.Controls.Canvas canvas)
        {
            if (_drawingPoints.Count == 0 || ViewModel == null) return;
            TakeoffToolType tool = Model.SelectedTool;
            var points = new List<Point>();
            foreach (PdfPointModel point in _drawingPoints)
            {
                Point viewPoint;
                if (TryGetViewPoint(_activeDrawingPageNumber, point, out viewPoint)) points.Add(viewPoint);
            }
            Point previewViewPoint;
            // The preview point is appended as the last vertex, so polygons preview as closed
            // through the cursor.
            if (_previewPoint != null && TryGetViewPoint(_activeDrawingPageNumber, _previewPoint, out previewViewPoint)) points.Add(previewViewPoint);
            UIElement element = null;
            if (tool == TakeoffToolType.Length || tool == TakeoffToolType.CalibrateScale)
            {
                if (points.Count >= 2) element = new Line { X1 = points[0].X, Y1 = points[0].Y, X2 = points[1].X, Y2 = points[1].Y };
            }
            else if (tool == TakeoffToolType.TrimPage)
            {
                if (points.Count >= 2)
                {
                    var rectangle = new Rectangle { Width = Math.Abs(points[1].X - points[0].X), Height = Math.Abs(points[1].Y - points[0].Y), Fill = new SolidColorBrush(Color.FromArgb(30, 217, 72, 15)) };
                    element = rectangle;
                    System.Windows.Controls.Canvas.SetLeft(rectangle, Math.Min(points[0].X, points[1].X));
                    System.Windows.Controls.Canvas.SetTop(rectangle, Math.Min(points[0].Y, points[1].Y));
                }
            }
            else if (tool == TakeoffToolType.Polyline)
            {
                if (points.Count >= 2) element = new Polyline { Points = new PointCollection(points) };
            }
            else if (tool == TakeoffToolType.PolygonArea)
            {
                if (points.Count >= 2) element = new Polygon { Points = new PointCollection(points), Fill = new SolidColorBrush(Color.FromArgb(30, 15, 108, 189)) };
            }
            else if (tool == TakeoffToolType.Series)
            {
                if (points.Count >= 2)
                {
                    element = new Polygon { Points = new PointCollection(points), Fill = new SolidColorBrush(Color.FromArgb(30, 139, 90, 43)) };
                    // A thick line on the first edge marks that side of a rebar series while
                    // drawing.
                    canvas.Children.Add(new Line { X1 = points[0].X, Y1 = points[0].Y, X2 = points[1].X, Y2 = points[1].Y, Stroke = new SolidColorBrush(Color.FromRgb(139, 90, 43)), StrokeThickness = 4 });
                }
            }
            else if (tool == TakeoffToolType.Space)
            {
                if (points.Count >= 2) element = new Polygon { Points = new PointCollection(points), Fill = new SolidColorBrush(Color.FromArgb(40, 201, 42, 42)) };
            }
            if (element != null)
            {
                Shape shape = element as Shape;
                if (shape != null)
                {
                    shape.Stroke = Brushes.Black;
                    shape.StrokeThickness = 1.5;
                    shape.StrokeDashArray = new DoubleCollection { 4, 4 };
                }
                canvas.Children.Add(element);
            }
            // Take leaves out the trailing preview point, so only placed points get dots.
            foreach (Point handle in points.Take(_drawingPoints.Count))
            {
                var ellipse = new Ellipse { Width = 6, Height = 6, Fill = Brushes.Black };
                System.Windows.Controls.Canvas.SetLeft(ellipse, handle.X - 3);
                System.Windows.Controls.Canvas.SetTop(ellipse, handle.Y - 3);
                canvas.Children.Add(ellipse);
            }
        }

        /// <summary>
        /// A circle of radius SnapMarkerRadius with a 16-unit crosshair centered on the snap
        /// position. It is hidden whenever snapping is off, even if a hit remains stored.
        /// </summary>
        private void DrawActiveSnapIndicator(System.Windows.Controls.Canvas canvas)
        {
            if (Model == null || !Model.IsSnapEnabled || _activeSnapHit == null) return;
            Point point = _activeSnapHit.ViewPoint;
            var marker = new Ellipse { Width = 10, Height = 10, Stroke = Brushes.OrangeRed, Fill = Brushes.Transparent, StrokeThickness = 1.5 };
            System.Windows.Controls.Canvas.SetLeft(marker, point.X - SnapMarkerRadius);
            System.Windows.Controls.Canvas.SetTop(marker, point.Y - SnapMarkerRadius);
            canvas.Children.Add(marker);
            canvas.Children.Add(new Line { X1 = point.X - 8, Y1 = point.Y, X2 = point.X + 8, Y2 = point.Y, Stroke = Brushes.OrangeRed, StrokeThickness = 1 });
            canvas.Children.Add(new Line { X1 = point.X, Y1 = point.Y - 8, X2 = point.X, Y2 = point.Y + 8, Stroke = Brushes.OrangeRed, StrokeThickness = 1 });
        }
        /// <summary>
        /// Places the label at the vertex average (or the single point), offset 6 units, prefixed
        /// with the subject when there is one. Markups with no display value get no label.
        /// </summary>
        private void DrawLabel(MarkupModel markup, IList<Point> points, Brush borderBrush, System.Windows.Controls.Canvas canvas)
        {
            if (string.IsNullOrWhiteSpace(markup.Measurement.DisplayValue)) return;
            Point anchor = points.Count == 1 ? points[0] : new Point(points.Average(x => x.X), points.Average(x => x.Y));
            string title = string.IsNullOrWhiteSpace(markup.Subject) ? string.Empty : markup.Subject + ": ";
            var border = new Border { Background = new SolidColorBrush(Color.FromArgb(220, 255, 255, 255)), BorderBrush = borderBrush, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3), Padding = new Thickness(6, 2, 6, 2), Child = new TextBlock { Text = title + markup.Measurement.DisplayValue, FontSize = 11, Foreground = Brushes.Black } };
            System.Windows.Controls.Canvas.SetLeft(border, anchor.X + 6);
            System.Windows.Controls.Canvas.SetTop(border, anchor.Y + 6);
            canvas.Children.Add(border);
        }
        /// <summary>
        /// An empty color falls back to the given default; stroke brushes are cached under
        /// "stroke:" keys.
        /// </summary>
        private static Brush GetBrush(string hex, string fallback)
        {
            string color = string.IsNullOrWhiteSpace(hex) ? fallback : hex;
            return GetOrCreateBrush("stroke:" + color, delegate { return ParseColor(color, fallback); });
        }

        /// <summary>
        /// Builds a half-transparent fill from the stroke color's RGB; a parsed brush that is not
        /// solid falls back to SteelBlue. The "area:" prefix keeps it separate from the stroke
        /// brush of the same color.
        /// </summary>
        private static Brush GetAreaFillBrush(string strokeHex, string fallback)
        {
            string color = string.IsNullOrWhiteSpace(strokeHex) ? fallback : strokeHex;
            return GetOrCreateBrush("area:" + color, delegate
            {
                var solid = ParseColor(color, fallback) as SolidColorBrush;
                Color rgb = solid != null ? solid.Color : Colors.SteelBlue;
                return new SolidColorBrush(Color.FromArgb(128, rgb.R, rgb.G, rgb.B));
            });
        }

        /// <summary>
        /// Only FormatException triggers the fallback parse, and the fallback string itself is
        /// parsed without a guard.
        /// </summary>
        private static Brush ParseColor(string color, string fallback)
        {
            try { return (Brush)new BrushConverter().ConvertFromString(color); }
            catch (FormatException) { return (Brush)new BrushConverter().ConvertFromString(fallback); }
        }

        /// <summary>
        /// Brushes are frozen before caching, so a shared instance cannot be changed through one of
        /// its users.
        /// </summary>
        private static Brush GetOrCreateBrush(string key, Func<Brush> factory)
        {
            Brush brush;
            if (BrushCache.TryGetValue(key, out brush)) return brush;
            brush = factory();
            if (brush.CanFreeze) brush.Freeze();
            BrushCache[key] = brush;
            return brush;
        }

        /// <summary>
        /// Change callbacks forward to the instance, which moves event subscriptions from the old
        /// object to the new one.
        /// </summary>
        public static readonly DependencyProperty ViewerProperty = DependencyProperty.Register("Viewer", typeof(PdfViewport), typeof(PdfMarkupOverlay), new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((PdfMarkupOverlay)d).HandleViewerChanged(e.OldValue as PdfViewport, e.NewValue as PdfViewport); }));
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(QuantitiesViewModel), typeof(PdfMarkupOverlay), new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((PdfMarkupOverlay)d).HandleViewModelChanged(e.OldValue as QuantitiesViewModel, e.NewValue as QuantitiesViewModel); }));

        /// <summary>
        /// Skipped during a pan; ending the pan redraws anyway.
        /// </summary>
        public void RefreshOverlay()
        {
            if (_isTemporaryPanning) return;
            RequestRedraw();
        }

        /// <summary>
        /// Also closes the menu, ends drag and selection window state and mouse capture, and clears
        /// the view model's preview readout. It runs on Escape, on page loads, and after every
        /// finalized drawing.
        /// </summary>
        public void CancelCurrentDrawing()
        {
            _contextMenu.IsOpen = false;
            _drawingPoints.Clear(); _previewPoint = null; _activeSnapHit = null; _activeDrawingPageNumber = 0; ClearDragState(); EndMouseCapture();
            RequestRedraw();
            if (ViewModel != null) ViewModel.ClearPreview();
        }

        public bool TryFinalizeCurrentDrawing()
        {
            return FinalizeDrawing();
        }

        /// <summary>
        /// Fits the page, refreshes layout so the new scale is in place, reports that scale to the
        /// view model and rebuilds the preview.
        /// </summary>
        public void FitCurrentPageToViewport()
        {
            if (Viewer == null) return;
            Viewer.FitToPage();
            Viewer.UpdatePresenterLayout();
            Viewer.UpdateLayout();
            if (ViewModel != null) ViewModel.UpdateViewerState(Viewer.ScaleFactor);
            RestoreInteractionPreviewAfterViewportChange();
        }

        public void ZoomAroundCenter(double zoomStepDelta)
        {
            ZoomAroundPoint(new Point(OverlayCanvas.ActualWidth / 2, OverlayCanvas.ActualHeight / 2), zoomStepDelta);
        }

        /// <summary>
        /// Navigates when needed, then scrolls only when the markup's anchor is off screen or near
        /// an edge, centering it. Navigation defers the scroll to Loaded priority so the new page
        /// is laid out first.
        /// </summary>
        public void BringMarkupIntoView(MarkupModel markup)
        {
            if (markup == null || Viewer == null || ViewModel == null) return;
            if (markup.PageNumber < 1 || markup.PageNumber > Model.Pages.Count) return;
            Action action = delegate
            {
                if (Viewer == null || !Viewer.HasPage) return;
                Viewer.UpdatePresenterLayout();
                Viewer.UpdateLayout();
                Point viewPoint;
                if (!TryGetViewPoint(markup.PageNumber, MarkupOperations.GetAnchorPoint(markup), out viewPoint))
                {
                    RequestRedraw();
                    return;
                }
                // Falls back to the control's own size before the canvas is measured, and gives up
                // when neither size is known.
                double viewportWidth = OverlayCanvas.ActualWidth > 1 ? OverlayCanvas.ActualWidth : ActualWidth;
                double viewportHeight = OverlayCanvas.ActualHeight > 1 ? OverlayCanvas.ActualHeight : ActualHeight;
                if (viewportWidth <= 1 || viewportHeight <= 1) return;
                if (GetDisplayedPageNumber() == markup.PageNumber && IsPointComfortablyVisible(viewPoint, viewportWidth, viewportHeight))
                {
                    RequestRedraw();
                    return;
                }
                // Centers the anchor: each offset grows by the anchor's distance from the viewport
                // center.
                Viewer.ScrollToHorizontalOffset(Viewer.HorizontalScrollOffset + viewPoint.X - viewportWidth / 2);
                Viewer.ScrollToVerticalOffset(Viewer.VerticalScrollOffset + viewPoint.Y - viewportHeight / 2);
                RequestRedraw();
            };
            if (GetDisplayedPageNumber() != markup.PageNumber)
            {
                ViewModel.NavigateToPage(markup.PageNumber);
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, action);
                return;
            }
            action();
        }

        /// <summary>
        /// Clips the overlay to the viewer's visible viewport size so nothing renders beyond it.
        /// Changes under MinPanDelta are ignored, so no new clip is allocated on every layout pass.
        /// </summary>
        private void UpdateClip()
        {
            Size viewportSize = Viewer.VisibleViewportSize;
            if (Math.Abs(viewportSize.Width - _clipSize.Width) < MinPanDelta && Math.Abs(viewportSize.Height - _clipSize.Height) < MinPanDelta) return;
            _clipSize = viewportSize;
            RectangleGeometry clip = new RectangleGeometry(new Rect(0, 0, Math.Max(0, viewportSize.Width), Math.Max(0, viewportSize.Height)));
            clip.Freeze();
            Clip = clip;
        }

        /// <summary>
        /// Moves viewer event handlers to the new viewer. Cached PDF snap points belong to the old
        /// one and are dropped.
        /// </summary>
        private void HandleViewerChanged(PdfViewport oldViewer, PdfViewport newViewer)
        {
            if (oldViewer != null)
            {
                oldViewer.LayoutUpdated -= Viewer_LayoutUpdated;
                oldViewer.PageLoaded -= Viewer_PageLoaded;
                oldViewer.ScaleFactorChanged -= Viewer_ScaleFactorChanged;
            }
            if (newViewer != null)
            {
                newViewer.LayoutUpdated += Viewer_LayoutUpdated;
                newViewer.PageLoaded += Viewer_PageLoaded;
                newViewer.ScaleFactorChanged += Viewer_ScaleFactorChanged;
            }
            ClearPdfSnapCache();
            _activeSnapHit = null;
            RequestRedraw();
        }

        /// <summary>
        /// Unsubscribes from the tracked model and collections rather than from oldViewModel, then
        /// subscribes to the new model and its collections.
        /// </summary>
        private void HandleViewModelChanged(QuantitiesViewModel oldViewModel, QuantitiesViewModel newViewModel)
        {
            if (_trackedModel != null)
            {
                _trackedModel.PropertyChanged -= Model_PropertyChanged;
                _trackedModel.SelectedMarkups.CollectionChanged -= SelectedMarkups_CollectionChanged;
                _trackedModel = null;
            }
            UnhookTrackedCollections();
            if (newViewModel != null)
            {
                _trackedModel = newViewModel.Model;
                _trackedModel.PropertyChanged += Model_PropertyChanged;
                _trackedModel.SelectedMarkups.CollectionChanged += SelectedMarkups_CollectionChanged;
                HookTrackedCollections();
            }
            ClearPdfSnapCache(); _activeSnapHit = null; RequestRedraw();
        }

        /// <summary>
        /// Subscribes to the current Markups and Calibrations and to each existing markup, after
        /// removing previous subscriptions so repeated calls do not double the handlers.
        /// </summary>
        private void HookTrackedCollections()
        {
            UnhookTrackedCollections();
            if (Model == null) return;
            _trackedMarkups = Model.Markups;
            _trackedCalibrations = Model.Calibrations;
            _trackedMarkups.CollectionChanged += Markups_CollectionChanged;
            _trackedCalibrations.CollectionChanged += Calibrations_CollectionChanged;
            foreach (MarkupModel markup in _trackedMarkups) markup.PropertyChanged += Markup_PropertyChanged;
        }

        private void UnhookTrackedCollections()
        {
            if (_trackedMarkups != null)
            {
                _trackedMarkups.CollectionChanged -= Markups_CollectionChanged;
                foreach (MarkupModel markup in _trackedMarkups) markup.PropertyChanged -= Markup_PropertyChanged;
            }
            if (_trackedCalibrations != null) _trackedCalibrations.CollectionChanged -= Calibrations_CollectionChanged;
            _trackedMarkups = null;
            _trackedCalibrations = null;
        }

        private void SelectedMarkups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RequestRedraw();
        }

        /// <summary>
        /// LayoutUpdated fires for many unrelated passes, so a redraw happens only when size or
        /// scroll moved by 0.1 or more, or scale by 0.0001 or more. During a pan no redraw is
        /// requested; the pan's end redraws.
        /// </summary>
        private void Viewer_LayoutUpdated(object sender, EventArgs e)
        {
            if (Viewer == null) return;
            UpdateClip();
            double viewportWidth = Viewer.ActualWidth;
            double viewportHeight = Viewer.ActualHeight;
            double scale = Viewer.ScaleFactor;
            double horizontalOffset = Viewer.HorizontalScrollOffset;
            double verticalOffset = Viewer.VerticalScrollOffset;
            if (Math.Abs(viewportWidth - _lastViewportWidth) < MinScaleFactor && Math.Abs(viewportHeight - _lastViewportHeight) < MinScaleFactor && Math.Abs(scale - _lastScaleFactor) < 0.0001 && Math.Abs(horizontalOffset - _lastHorizontalOffset) < MinScaleFactor && Math.Abs(verticalOffset - _lastVerticalOffset) < MinScaleFactor) return;
            _lastViewportWidth = viewportWidth; _lastViewportHeight = viewportHeight; _lastScaleFactor = scale; _lastHorizontalOffset = horizontalOffset; _lastVerticalOffset = verticalOffset;
            if (!_isTemporaryPanning) RequestRedraw();
        }

        /// <summary>
        /// Keeps the view model's zoom state in step with the viewer; the preview is rebuilt except
        /// during a pan.
        /// </summary>
        private void Viewer_ScaleFactorChanged(object sender, EventArgs e)
        {
            if (ViewModel != null && Viewer != null) ViewModel.UpdateViewerState(Viewer.ScaleFactor);
            if (!_isTemporaryPanning) RestoreInteractionPreviewAfterViewportChange();
        }

        /// <summary>
        /// A newly loaded page invalidates snap data and any drawing in progress.
        /// </summary>
        private void Viewer_PageLoaded(object sender, EventArgs e)
        {
            ClearPdfSnapCache(); CancelCurrentDrawing(); RequestRedraw();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            // Switching to Pan or Select cancels a drawing; switching between drawing tools keeps
            // placed points. A Document change re-reads Markups and Calibrations from the model
            // and rebinds their handlers.
            if (propertyName == "SelectedTool") { if (Model.SelectedTool == TakeoffToolType.Pan || Model.SelectedTool == TakeoffToolType.Select) { if (_drawingPoints.Count > 0) CancelCurrentDrawing(); } _activeSnapHit = null; UpdateCursorState(null, null); RequestInteractionRedraw(); }
            else if (propertyName == "Document") { HookTrackedCollections(); ClearPdfSnapCache(); RequestRedraw(); }
            else if (propertyName == "SelectedMarkup" || propertyName == "IsOrthoEnabled") { RequestInteractionRedraw(); }
            else if (propertyName == "IsSnapEnabled") { if (!Model.IsSnapEnabled) _activeSnapHit = null; RequestInteractionRedraw(); }
        }

        /// <summary>
        /// Subscribes added markups and unsubscribes removed ones. Move only reorders, so
        /// subscriptions are untouched, but stacking changed and a redraw follows; Reset always
        /// redraws.
        /// </summary>
        private void Markups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Move && e.NewItems != null) foreach (MarkupModel markup in e.NewItems) markup.PropertyChanged += Markup_PropertyChanged;
            if (e.Action != NotifyCollectionChangedAction.Move && e.OldItems != null) foreach (MarkupModel markup in e.OldItems) markup.PropertyChanged -= Markup_PropertyChanged;
            if (e.Action == NotifyCollectionChangedAction.Reset || e.Action == NotifyCollectionChangedAction.Move || CollectionAffectsDisplayedPage(e.NewItems) || CollectionAffectsDisplayedPage(e.OldItems)) RequestRedraw();
        }

        private void Calibrations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset || CollectionAffectsDisplayedPage(e.NewItems) || CollectionAffectsDisplayedPage(e.OldItems)) RequestRedraw();
        }

        private void Markup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MarkupModel markup = sender as MarkupModel;
            if (markup == null) return;
            // A PageNumber change always redraws, since the markup may have left or joined the
            // displayed page. Other changes matter only for the displayed page or the selection.
            if (e.PropertyName != "PageNumber" && !AffectsDisplayedPage(markup)) return;
            // During a drag, changes to dragged markups redraw only the interaction layer.
            if (_isInteractiveMarkupEditActive && IsMarkupRenderedInteractively(markup)) { RequestInteractionRedraw(); return; }
            RequestRedraw();
        }

        /// <summary>
        /// Items may be markups or calibrations; either one on the displayed page, or a selected
        /// markup, requests a redraw.
        /// </summary>
        private bool CollectionAffectsDisplayedPage(System.Collections.IList items)
        {
            if (items == null || items.Count == 0) return false;
            foreach (object item in items)
            {
                MarkupModel markup = item as MarkupModel;
                if (markup != null && AffectsDisplayedPage(markup)) return true;
                PageCalibrationModel calibration = item as PageCalibrationModel;
                if (calibration != null && calibration.PageNumber == GetDisplayedPageNumber()) return true;
            }
            return false;
        }

        /// <summary>
        /// Without a model everything counts. Selected markups count too, because their highlights
        /// depend on them.
        /// </summary>
        private bool AffectsDisplayedPage(MarkupModel markup)
        {
            if (Model == null) return true;
            return markup.PageNumber == GetDisplayedPageNumber() || Model.SelectedMarkups.Contains(markup);
        }
        /// <summary>
        /// Enter finalizes, Backspace removes the last point (cancelling when none remain), and
        /// Escape cancels a drawing, otherwise the tool, otherwise the selection. Keys already
        /// handled elsewhere are left alone.
        /// </summary>
        private void Overlay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ViewModel == null || e.Handled) return;
            switch (e.Key)
            {
                case Key.Enter:
                    if (_drawingPoints.Count > 0)
                    {
                        FinalizeDrawing();
                        e.Handled = true;
                    }
                    break;
                case Key.Back:
                    if (_drawingPoints.Count > 0)
                    {
                        _drawingPoints.RemoveAt(_drawingPoints.Count - 1);
                        // Removing the final point goes through CancelCurrentDrawing, which also
                        // resets the drawing page and clears the readout.
                        if (_drawingPoints.Count == 0) CancelCurrentDrawing(); else RequestInteractionRedraw();
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (_drawingPoints.Count > 0) CancelCurrentDrawing();
                    else if (Model.SelectedTool != TakeoffToolType.Select) ViewModel.CancelActiveTool();
                    else ViewModel.SelectMarkup(null);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Snap result: the document point to use, its view position for the marker, and the view
        /// distance used to pick the closest candidate.
        /// </summary>
        private sealed class SnapHit
        {
            public SnapHit(PdfPointModel documentPoint, Point viewPoint, double distance)
            {
                DocumentPoint = documentPoint;
                ViewPoint = viewPoint;
                Distance = distance;
            }

            public PdfPointModel DocumentPoint { get; private set; }
            public Point ViewPoint { get; private set; }
            public double Distance { get; private set; }
        }
    }
}
