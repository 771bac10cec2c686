/*
 * Draws and wires the scheduling worksheet. It holds shared drawing helpers: frozen brushes, bar
 * colours taken from the schedule's bar styles, and bar, summary, selection-ring and link shapes.
 * When the DataContext changes, handlers move from the old view model to the new one. Column
 * visibility and saved column states are then applied, the table/Gantt split is set and the
 * diagrams are redrawn. Later view-model notifications go through the same steps: selection and
 * schedule changes redraw, progress mode swaps the columns, and turning on a diagram mode scrolls
 * that diagram home. Column edits by the user are recorded only when no preset is being applied
 * and no progress preset is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PECore;
using PEModel;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace PESchedulingView
{
    /// <summary>
    /// Scheduling worksheet with a table/Gantt view and a network view.
    /// </summary>
    public partial class SchedulingView : UserControl
    {
        /// <summary>
        /// Current view model. OnDataContextChanged attaches and removes every handler through this
        /// reference, so it must always be the object the handlers are attached to.
        /// </summary>
        private SchedulingViewModel _viewModel;
        private ScrollViewer _tableScrollViewer;
        private int _visibleRowCount;
        private double[] _rowTops;
        private double[] _rowHeights;

        /// <summary>
        /// Shared brushes used by all drawn elements. The static constructor freezes them, so one
        /// instance can serve every canvas.
        /// </summary>
        internal static readonly Brush NormalBrush = new SolidColorBrush(Color.FromRgb(43, 87, 151));
        internal static readonly Brush CustomBrush = new SolidColorBrush(Color.FromRgb(201, 138, 46));
        internal static readonly Brush CriticalBrush = new SolidColorBrush(Color.FromRgb(190, 62, 58));
        internal static readonly Brush SummaryBrush = new SolidColorBrush(Color.FromRgb(51, 56, 63));
        internal static readonly Brush LinkBrush = new SolidColorBrush(Color.FromRgb(127, 151, 184));
        internal static readonly Brush AverageLineBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        internal static readonly Brush GridLineBrush = new SolidColorBrush(Color.FromRgb(237, 240, 245));
        internal static readonly Brush GridLineStrongBrush = new SolidColorBrush(Color.FromRgb(214, 221, 232));
        internal static readonly Brush RowLineBrush = new SolidColorBrush(Color.FromRgb(237, 240, 245));
        internal static readonly Brush WeekendBrush = new SolidColorBrush(Color.FromRgb(244, 246, 249));
        internal static readonly Brush AxisBrush = new SolidColorBrush(Color.FromRgb(201, 210, 223));
        internal static readonly Brush TextBrush = new SolidColorBrush(Color.FromRgb(58, 69, 88));
        internal static readonly Brush MutedTextBrush = new SolidColorBrush(Color.FromRgb(86, 98, 122));
        internal static readonly Brush SelectedRowBrush = new SolidColorBrush(Color.FromRgb(227, 236, 248));
        /// <summary>
        /// The alpha of 15 out of 255 makes this a faint tint laid over the row, not an opaque
        /// fill.
        /// </summary>
        internal static readonly Brush BranchRowBrush = new SolidColorBrush(Color.FromArgb(15, 43, 87, 151));
        internal static readonly Brush ScaleTopTextBrush = new SolidColorBrush(Color.FromRgb(31, 68, 120));
        internal static readonly Brush SelectionRingBrush = new SolidColorBrush(Color.FromArgb(77, 43, 87, 151));
        internal static readonly Brush StartLineBrush = new SolidColorBrush(Color.FromRgb(112, 166, 67));
        internal static readonly Brush ProgressLineBrush = new SolidColorBrush(Color.FromRgb(42, 42, 39));
        internal static readonly Brush StatusLineBrush = new SolidColorBrush(Color.FromRgb(192, 80, 77));
        internal static readonly Brush ActLineBrush = new SolidColorBrush(Color.FromRgb(92, 122, 138));
        internal static readonly Brush SummaryProgressBrush = new SolidColorBrush(Color.FromRgb(112, 166, 67));
        /// <summary>
        /// Bars are centred on their row with top = rowCenter - TaskBarHeight / 2. For example,
        /// rowCenter 13 gives a top of 5, which fits inside a RowHeight of 26.
        /// </summary>
        internal const double TaskBarHeight = 16;
        internal const double TaskBarRadius = 5;
        internal const double MilestoneRadius = 8;
        private double _appliedLeadPixels = -1;
        /// <summary>
        /// Starts as a frozen solid brush in the current default summary colour.
        /// </summary>
        private Brush _summaryBarBrush = CreateBarSolid(DefaultBarColor(ScheduleBarKind.Summary));
        private const double DayWidth = 24;
        internal const double RowHeight = 26;
        private const double EventRadius = 27;
        private const double ColumnSpacing = 170;
        private const double RowSpacing = 120;
        private const double NetworkMargin = 60;
        private double _networkZoom = 1;

        private bool _tableColumnsHooked;
        /// <summary>
        /// While this is true, OnUserColumnsChanged does not record column states.
        /// </summary>
        private bool _applyingColumnStates;

        /// <summary>
        /// Keys are preset names. Each value lists column unique names, the same names that
        /// ColumnByName and ColumnOption.UniqueName use.
        /// </summary>
        private static readonly Dictionary<string, string[]> TablePresets = new Dictionary<string, string[]>
        {
            {
                "entry", new[]
                {
                    "Number", "Code", "EditableName", "EditableQuantity", "RowDimension", "LaborNormDisplay",
                    "EditableUnitPrice", "WorkersDisplay",
                    "MachinesText", "DurationSource", "DurationDisplay", "PredecessorsText"
                }
            },
            {
                "labor", new[]
                {
                    "Number", "EditableName", "EditableQuantity", "RowDimension", "LaborNormDisplay",
                    "LaborHoursDisplay", "LaborManDaysDisplay", "WorkersDisplay", "LaborDurationDisplay",
                    "MechanizationDurationDisplay", "DurationDisplay"
                }
            },
            {
                "schedule", new[]
                {
                    "Number", "EditableName", "DurationDisplay", "PredecessorsText", "StartDayDisplay",
                    "FinishDayDisplay", "StartDateDisplay", "FinishDateDisplay"
                }
            },
            {
                "network", new[]
                {
                    "Number", "EditableName", "DurationDisplay", "StartDayDisplay", "FinishDayDisplay",
                    "FloatDisplay", "FreeFloatDisplay", "LateStartDayDisplay", "LateStartDateDisplay",
                    "LateFinishDayDisplay", "LateFinishDateDisplay"
                }
            },
            {
                "executionprogress", new[]
                {
                    "Number", "EditableName", "ValueDisplay", "StartDayDisplay", "FinishDayDisplay",
                    "PlannedPercent", "ExecutedPercentDisplay", "DelayDays", "ScheduleVariancePercent",
                    "ExecutedValue", "RemainingExecutionValue"
                }
            },
            {
                "actingprogress", new[]
                {
                    "Number", "Code", "EditableName", "RowDimension", "EditableQuantity", "ValueDisplay",
                    "ActedQuantity", "ActedPercent", "ActedValue", "RemainingActingValue", "ExecutedNotActedValue"
                }
            }
        };

        /// <summary>
        /// Non-null while a progress preset is active. While it is set, a Scheduling change does
        /// not reapply column states and user column edits are not recorded.
        /// </summary>
        private string _progressPreset;
        private List<ScheduleColumnStateModel> _columnsBeforeProgress;
        private List<ScheduleColumnStateModel> _defaultColumnStates;

        private ScheduleActivityModel _editedActivity;
        private System.Reflection.PropertyInfo _editedProperty;
        private object _editedOldValue;
        private bool _redrawPending;

        internal static readonly System.Globalization.CultureInfo BgCulture = new System.Globalization.CultureInfo("bg-BG");

        private int[] _ganttOffsets;
        private double _ganttLead;
        private double _ganttPpd;
        private BarGesture _barGesture;

        /// <summary>
        /// Day/month/year layouts with and without leading zeros, with two- or four-digit years,
        /// and with dot, slash or dash separators, plus an ISO order.
        /// </summary>
        private static readonly string[] StatusDateFormats =
        {
            "d.M.yyyy", "d.M.yy", "dd.MM.yyyy", "yyyy-MM-dd", "yyyy-M-d", "d/M/yyyy", "d-M-yyyy", "d.M.yyyy 'г.'"
        };

        private static readonly int[] MachinePaletteOrder = { 13, 6, 11, 5, 14, 2, 8, 12, 1, 9, 10, 7, 18, 4, 17, 3, 15, 16, 19 };

        private const double FinancialColumnWidth = 86;
        private const double FinancialChartHeight = 190;

        private ScrollViewer _panScroll;
        private Canvas _panCanvas;
        private Point _panStart;
        private double _panStartHorizontal;
        private double _panStartVertical;
        private bool _birdDragging;

        /// <summary>
        /// Runs once per type and freezes each shared brush. A frozen brush cannot be changed
        /// afterwards and can be used from any thread.
        /// </summary>
        static SchedulingView()
        {
            foreach (Brush brush in new[]
                     {
                         NormalBrush, CustomBrush, CriticalBrush, SummaryBrush, LinkBrush, AverageLineBrush,
                         GridLineBrush, GridLineStrongBrush, RowLineBrush, WeekendBrush, AxisBrush, TextBrush,
                         MutedTextBrush, SelectedRowBrush, StartLineBrush, ProgressLineBrush, StatusLineBrush,
                         ActLineBrush, SummaryProgressBrush, BranchRowBrush, ScaleTopTextBrush, SelectionRingBrush
                     })
            {
                // Freeze throws on a brush that cannot be frozen, so this check guards the call.
                if (brush.CanFreeze)
                {
                    brush.Freeze();
                }
            }
        }

        /// <summary>
        /// Attaches the control's own handlers once for its lifetime. The view-model handlers are
        /// moved separately in OnDataContextChanged.
        /// </summary>
        public SchedulingView()
        {
            InitializeComponent();
            // The bird-view rectangle paints a live VisualBrush of the network canvas, scaled
            // uniformly and centred, so the preview follows whatever is drawn on that canvas.
            BirdViewImage.Fill = new VisualBrush(NetworkCanvas)
            {
                Stretch = Stretch.Uniform,
                AlignmentX = System.Windows.Media.AlignmentX.Center,
                AlignmentY = System.Windows.Media.AlignmentY.Center
            };
            DataContextChanged += OnDataContextChanged;
            IsVisibleChanged += OnIsVisibleChanged;
            PreviewKeyDown += SchedulingView_PreviewKeyDown;
            // AddHandler on the table receives Thumb.DragCompleted events bubbling up from any
            // thumb inside it, all through one handler.
            ActivitiesTable.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent,
                new System.Windows.Controls.Primitives.DragCompletedEventHandler(ActivitiesTable_ThumbDragCompleted));
        }

        /// <summary>
        /// Moves each channel toward 255 by the given fraction. For example, amount 0.1 on channel
        /// 43 gives 43 + 212 * 0.1 = 64.2, which is cast to 64. Amount must stay within 0 to 1,
        /// because the byte cast does not clamp.
        /// </summary>
        internal static Color Lighten(Color color, double amount)
        {
            return Color.FromRgb(
                (byte)(color.R + (255 - color.R) * amount),
                (byte)(color.G + (255 - color.G) * amount),
                (byte)(color.B + (255 - color.B) * amount));
        }

        /// <summary>
        /// Scales each channel by 1 - amount. For example, 0.25 on channel 151 gives 113.25, which
        /// is cast to 113. Amount must stay within 0 to 1.
        /// </summary>
        internal static Color Darken(Color color, double amount)
        {
            return Color.FromRgb(
                (byte)(color.R * (1 - amount)),
                (byte)(color.G * (1 - amount)),
                (byte)(color.B * (1 - amount)));
        }

        /// <summary>
        /// Current default fill for each bar kind. Normal and any kind not listed fall to the last
        /// case. These values match NormalBrush, CustomBrush, CriticalBrush and SummaryBrush above.
        /// </summary>
        internal static Color DefaultBarColor(ScheduleBarKind kind)
        {
            switch (kind)
            {
                case ScheduleBarKind.Critical:
                    return Color.FromRgb(190, 62, 58);
                case ScheduleBarKind.Custom:
                    return Color.FromRgb(201, 138, 46);
                case ScheduleBarKind.Summary:
                    return Color.FromRgb(51, 56, 63);
                default:
                    return Color.FromRgb(43, 87, 151);
            }
        }

        // True when every filled bar style still carries the colour of the earlier default palette.
        private static bool HasOnlyPreviousDefaults(SchedulingModel scheduling)
        {
            // Stays false when no style has a fill, so an empty list or a list of unfilled styles
            // does not count as old defaults.
            bool found = false;
            foreach (ScheduleBarStyleModel style in scheduling.BarStyles)
            {
                if (string.IsNullOrEmpty(style.FillColor))
                {
                    continue;
                }

                // Kinds with no earlier default get null here and fail the comparison below.
                Color? previous = PreviousDefaultBarColor(style.Kind);
                Color color;
                try
                {
                    // A fill that ColorConverter cannot parse means the styles are not all earlier
                    // defaults.
                    color = (Color)ColorConverter.ConvertFromString(style.FillColor);
                }
                catch (FormatException)
                {
                    return false;
                }

                // Only R, G and B are compared, so alpha in the stored fill is ignored.
                if (!previous.HasValue || previous.Value.R != color.R || previous.Value.G != color.G || previous.Value.B != color.B)
                {
                    return false;
                }
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Earlier default colours for the four known kinds, and null for any other kind.
        /// </summary>
        private static Color? PreviousDefaultBarColor(ScheduleBarKind kind)
        {
            switch (kind)
            {
                case ScheduleBarKind.Critical:
                    return Color.FromRgb(188, 95, 48);
                case ScheduleBarKind.Custom:
                    return Color.FromRgb(212, 162, 127);
                case ScheduleBarKind.Summary:
                    return Color.FromRgb(63, 62, 58);
                case ScheduleBarKind.Normal:
                    return Color.FromRgb(126, 153, 163);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the first style of the requested kind that has a fill. If every filled style still
        /// holds its earlier default, the current default for the kind is returned instead, so
        /// those styles draw in the current palette. A null schedule, no style of the kind, or only
        /// unparsable fills all end in DefaultBarColor.
        /// </summary>
        internal static Color BarColorOf(SchedulingModel scheduling, ScheduleBarKind kind)
        {
            if (scheduling != null && scheduling.BarStyles != null)
            {
                foreach (ScheduleBarStyleModel style in scheduling.BarStyles)
                {
                    if (style.Kind != kind || string.IsNullOrEmpty(style.FillColor))
                    {
                        continue;
                    }

                    // HasOnlyPreviousDefaults rescans all styles on each call and returns false on
                    // bad fills instead of throwing. The catch therefore covers only this style's
                    // own fill, and a bad fill moves the loop on to the next style of the same
                    // kind.
                    try
                    {
                        return HasOnlyPreviousDefaults(scheduling)
                            ? DefaultBarColor(kind)
                            : (Color)ColorConverter.ConvertFromString(style.FillColor);
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
            return DefaultBarColor(kind);
        }

        /// <summary>
        /// Vertical gradient at 90 degrees, running from a tone 10% lighter at the top to the base
        /// colour at the bottom. It is frozen so many bars can share it.
        /// </summary>
        internal static Brush CreateBarFill(Color color)
        {
            LinearGradientBrush brush = new LinearGradientBrush(Lighten(color, 0.1), color, 90);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The border colour is the fill colour darkened by 25%.
        /// </summary>
        internal static Brush CreateBarBorder(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(Darken(color, 0.25));
            brush.Freeze();
            return brush;
        }

        internal static Brush CreateBarSolid(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The horizontal corner radius is capped at half the width, so short bars keep valid
        /// corners. For example, width 6 gives RadiusX 3 while RadiusY stays 5.
        /// </summary>
        internal static Rectangle CreateTaskBar(double x, double width, double rowCenter, Brush fill, Brush border)
        {
            Rectangle bar = new Rectangle
            {
                Width = width,
                Height = TaskBarHeight,
                Fill = fill,
                Stroke = border,
                StrokeThickness = 1,
                RadiusX = Math.Min(TaskBarRadius, width / 2),
                RadiusY = TaskBarRadius
            };
            Canvas.SetLeft(bar, x);
            Canvas.SetTop(bar, rowCenter - TaskBarHeight / 2);
            return bar;
        }

        /// <summary>
        /// Extends 3 px beyond the bar on every side: width plus 6, and height 22 = TaskBarHeight
        /// 16 + 6. It is not hit-test visible, so clicks reach the bar underneath.
        /// </summary>
        internal static Rectangle CreateSelectionRing(double x, double width, double rowCenter)
        {
            Rectangle ring = new Rectangle
            {
                Width = width + 6,
                Height = 22,
                Fill = SelectionRingBrush,
                RadiusX = 8,
                RadiusY = 8,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(ring, x - 3);
            Canvas.SetTop(ring, rowCenter - TaskBarHeight / 2 - 3);
            return ring;
        }

        /// <summary>
        /// Builds a 6 px body starting at rowCenter - 4, plus an 11 px cap at each end that reaches
        /// below the body. Each cap is at most 4 px and at most half the bar, so barWidth 6 gives 3
        /// px caps. The Nonzero fill rule merges the overlapping rectangles into one filled shape.
        /// </summary>
        internal static Path CreateSummaryBar(double barX, double rowCenter, double barWidth, Brush fill)
        {
            double top = rowCenter - 4;
            double capWidth = Math.Min(4, barWidth / 2);
            GeometryGroup geometry = new GeometryGroup { FillRule = FillRule.Nonzero };
            geometry.Children.Add(new RectangleGeometry(new Rect(barX, top, barWidth, 6), 1, 1));
            geometry.Children.Add(new RectangleGeometry(new Rect(barX, top, capWidth, 11), 1.5, 2));
            geometry.Children.Add(new RectangleGeometry(new Rect(barX + barWidth - capWidth, top, capWidth, 11), 1.5, 2));
            geometry.Freeze();
            return new Path { Data = geometry, Fill = fill };
        }

        /// <summary>
        /// Draws a dependency arrow between two bar rectangles, with both ends at the vertical
        /// middle of their rectangles. FinishToStart and FinishToFinish leave from the right edge
        /// of the source, and FinishToStart and StartToStart arrive at the left edge of the target.
        /// The other link types use the opposite edges.
        /// </summary>
        internal static void AddLink(Canvas canvas, Rect from, Rect to, ScheduleLinkType linkType, bool isCritical, bool organizational)
        {
            Brush brush = isCritical ? CriticalBrush : LinkBrush;
            bool fromFinish = linkType == ScheduleLinkType.FS || linkType == ScheduleLinkType.FF;
            bool toStart = linkType == ScheduleLinkType.FS || linkType == ScheduleLinkType.SS;
            double startX = fromFinish ? from.X + from.Width : from.X;
            double startY = from.Y + from.Height / 2;
            double endX = toStart ? to.X : to.X + to.Width;
            double endY = to.Y + to.Height / 2;
            // +1 means heading right and -1 means heading left. The first elbow sits 6 px outward
            // from the source edge.
            int startDirection = fromFinish ? 1 : -1;
            int endDirection = toStart ? 1 : -1;
            double elbowX = startX + 6 * startDirection;

            // Links are not hit-test visible, so they never take clicks meant for bars beneath
            // them.
            Polyline line = new Polyline { Stroke = brush, StrokeThickness = 1.25, IsHitTestVisible = false };
            if (organizational)
            {
                // Organizational links are drawn dashed, 3 units on and 2 off, measured in
                // multiples of the stroke thickness.
                line.StrokeDashArray = new DoubleCollection(new double[] { 3, 2 });
            }

            // The line stops 5 px short of the target edge. The arrowhead, whose tip is at endX
            // and whose base is 6 px back, covers the gap.
            double lineEndX = endX - 5 * endDirection;
            // The simple three-segment route is used when the elbow lies at least 6 px before the
            // target edge in the approach direction. For example, a finish-to-start link from x =
            // 100 has elbowX 106: a target starting at 120 takes the simple route, and one
            // starting at 110 does not.
            if (toStart ? elbowX <= endX - 6 : elbowX >= endX + 6)
            {
                line.Points.Add(new Point(startX, startY));
                line.Points.Add(new Point(elbowX, startY));
                line.Points.Add(new Point(elbowX, endY));
                line.Points.Add(new Point(lineEndX, endY));
            }
            else
            {
                // Otherwise the line detours. It turns to 4 px inside the top of the target when
                // the target is lower, or 4 px inside its bottom when the target is higher. It
                // then runs to 10 px before the target edge and turns in, so the arrow still
                // enters from the side it points to.
                double detourY = endY > startY ? to.Y + 4 : to.Y + to.Height - 4;
                double approachX = endX - 10 * endDirection;
                line.Points.Add(new Point(startX, startY));
                line.Points.Add(new Point(elbowX, startY));
                line.Points.Add(new Point(elbowX, detourY));
                line.Points.Add(new Point(approachX, detourY));
                line.Points.Add(new Point(approachX, endY));
                line.Points.Add(new Point(lineEndX, endY));
            }

            canvas.Children.Add(line);
            canvas.Children.Add(new Polygon
            {
                Fill = brush,
                IsHitTestVisible = false,
                Points = new PointCollection
                {
                    new Point(endX, endY),
                    new Point(endX - 6 * endDirection, endY - 4),
                    new Point(endX - 6 * endDirection, endY + 4)
                }
            });
        }

        /// <summary>
        /// Uses the critical bar colour when isOver is true and the normal bar colour otherwise. An
        /// alpha of 89 out of 255 keeps the filled area translucent.
        /// </summary>
        internal static Brush WorkforceFillOf(SchedulingModel scheduling, bool isOver)
        {
            Color color = BarColorOf(scheduling, isOver ? ScheduleBarKind.Critical : ScheduleBarKind.Normal);
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(89, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Same colour choice as WorkforceFillOf, but fully opaque, for outlines.
        /// </summary>
        internal static Brush WorkforceLineOf(SchedulingModel scheduling, bool isOver)
        {
            return CreateBarSolid(BarColorOf(scheduling, isOver ? ScheduleBarKind.Critical : ScheduleBarKind.Normal));
        }

        /// <summary>
        /// The first style of the kind decides, even when its text is None. With no schedule or no
        /// matching style, the right side shows Workers for every kind except Summary, and the left
        /// side shows nothing.
        /// </summary>
        internal static ScheduleBarTextType BarTextTypeOf(SchedulingModel scheduling, ScheduleBarKind kind, bool rightSide)
        {
            if (scheduling != null && scheduling.BarStyles != null)
            {
                foreach (ScheduleBarStyleModel style in scheduling.BarStyles)
                {
                    if (style.Kind == kind)
                    {
                        return rightSide ? style.RightText : style.LeftText;
                    }
                }
            }

            if (rightSide && kind != ScheduleBarKind.Summary)
            {
                return ScheduleBarTextType.Workers;
            }
            return ScheduleBarTextType.None;
        }

        /// <summary>
        /// Null means no text. This happens for Workers on branch rows or with zero workers, for a
        /// missing duration or date, and for any unlisted type. Dates use a fixed year-month-day
        /// pattern whatever the culture.
        /// </summary>
        internal static string BarTextValue(ScheduleActivityModel activity, ScheduleBarTextType type)
        {
            switch (type)
            {
                case ScheduleBarTextType.Name:
                    return activity.EditableName;
                case ScheduleBarTextType.Number:
                    return activity.Number.ToString();
                case ScheduleBarTextType.Workers:
                    if (!activity.IsBranch && activity.Workers > 0)
                    {
                        return string.Format("{0} раб.", activity.Workers);
                    }
                    return null;
                case ScheduleBarTextType.Duration:
                    if (!activity.DurationDisplay.HasValue)
                    {
                        return null;
                    }
                    return string.Format("{0} дни", FormatDays(activity.DurationDisplay.Value));
                case ScheduleBarTextType.StartDate:
                    if (!activity.StartDateDisplay.HasValue)
                    {
                        return null;
                    }
                    return activity.StartDateDisplay.Value.ToString("yyyy-MM-dd");
                case ScheduleBarTextType.FinishDate:
                    if (!activity.FinishDateDisplay.HasValue)
                    {
                        return null;
                    }
                    return activity.FinishDateDisplay.Value.ToString("yyyy-MM-dd");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Measures the text with unlimited space to get its natural width, then places it so its
        /// right edge falls on rightX. For example, text 40 px wide at rightX 200 starts at x =
        /// 160.
        /// </summary>
        internal static TextBlock CreateRightText(string text, double rightX, double y, Brush brush, double size, FontWeight weight)
        {
            TextBlock block = new TextBlock { Text = text, Foreground = brush, FontSize = size, FontWeight = weight };
            block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(block, rightX - block.DesiredSize.Width);
            Canvas.SetTop(block, y);
            return block;
        }

        /// <summary>
        /// Removes every handler from the previous view model before attaching to the new one, so
        /// an old view model can no longer trigger redraws or presets here. Column options are
        /// walked on both sides so that each option gains and loses the same handler.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.ScheduleChanged -= RedrawDiagrams;
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PrintPreviewRequested -= OnPrintPreviewRequested;
                _viewModel.EditActivityRequested -= OnEditActivityRequested;
                _viewModel.TablePresetRequested -= ApplyTablePreset;
                foreach (ColumnOption option in _viewModel.ColumnOptions)
                {
                    option.PropertyChanged -= OnColumnOptionChanged;
                }
            }

            // A DataContext that is not a SchedulingViewModel leaves _viewModel null, and the view
            // then ignores notifications and visibility changes.
            _viewModel = DataContext as SchedulingViewModel;

            if (_viewModel != null)
            {
                _viewModel.ScheduleChanged += RedrawDiagrams;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
                _viewModel.PrintPreviewRequested += OnPrintPreviewRequested;
                _viewModel.EditActivityRequested += OnEditActivityRequested;
                _viewModel.TablePresetRequested += ApplyTablePreset;
                foreach (ColumnOption option in _viewModel.ColumnOptions)
                {
                    option.PropertyChanged += OnColumnOptionChanged;
                }

                // The pattern match skips this step when no column of that name is found or the
                // column is not a combo column.
                if (ColumnByName("DurationSource") is PETheme.Controls.GridComboBoxColumn durationSourceColumn)
                {
                    durationSourceColumn.ItemsSource = _viewModel.DurationSourceOptions;
                }

                // Options are applied first, then saved column states, then the table/Gantt split,
                // so the first redraw uses the settled layout.
                ApplyAllColumnVisibility();
                ApplyColumnStates();
                ApplyGanttVisibility();
                RedrawDiagrams();
            }
        }

        /// <summary>
        /// Each property name is tested on its own, and names not listed do nothing. Only
        /// IsGanttChartVisible, the selection names and Scheduling lead to a redraw.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsGanttChartVisible")
            {
                ApplyGanttVisibility();
                RedrawDiagrams();
            }
            if (e.PropertyName == "SelectedActivity" || e.PropertyName == "SelectedActivities")
            {
                RedrawDiagrams();
            }
            if (e.PropertyName == "IsSplitMode")
            {
                ApplySplitModeCursor();
            }
            if (e.PropertyName == "Scheduling")
            {
                // While a progress preset is shown, saved column states are not reapplied, so the
                // preset columns stay. The diagrams are redrawn either way.
                if (_progressPreset == null)
                {
                    ApplyColumnStates();
                }
                RedrawDiagrams();
            }
            if (e.PropertyName == "IsProgressMode")
            {
                ApplyProgressColumns();
            }
            // Scrolls a diagram to its top-left only when its mode turns on, not when it turns
            // off.
            if (e.PropertyName == "IsNetworkMode" && _viewModel.IsNetworkMode)
            {
                NetworkScroll.ScrollToHome();
            }
            if (e.PropertyName == "IsWorkforceMode" && _viewModel.IsWorkforceMode)
            {
                WorkforceScroll.ScrollToHome();
            }
            if (e.PropertyName == "IsMachineScheduleMode" && _viewModel.IsMachineScheduleMode)
            {
                MachineScheduleScroll.ScrollToHome();
            }
            if (e.PropertyName == "IsMachineDiagramsMode" && _viewModel.IsMachineDiagramsMode)
            {
                MachineDiagramsScroll.ScrollToHome();
            }
            if (e.PropertyName == "IsMaterialDiagramsMode" && _viewModel.IsMaterialDiagramsMode)
            {
                MaterialDiagramsScroll.ScrollToHome();
            }
            if (e.PropertyName == "IsFinancialMode" && _viewModel.IsFinancialMode)
            {
                FinancialScroll.ScrollToHome();
            }
        }

        /// <summary>
        /// With the chart shown, the table takes 5 of 12 star parts and the chart takes 7. With it
        /// hidden, the chart column collapses to zero and the table fills the width.
        /// </summary>
        private void ApplyGanttVisibility()
        {
            if (_viewModel == null)
            {
                return;
            }

            if (_viewModel.IsGanttChartVisible)
            {
                TableColumn.Width = new GridLength(5, GridUnitType.Star);
                GanttColumn.Width = new GridLength(7, GridUnitType.Star);
            }
            else
            {
                TableColumn.Width = new GridLength(1, GridUnitType.Star);
                GanttColumn.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Copies an option's IsVisible onto the table column with the same unique name, then
        /// records the user's column layout. Changes to other properties of the option are ignored.
        /// </summary>
        private void OnColumnOptionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ColumnOption option = sender as ColumnOption;

            if (option == null || e.PropertyName != "IsVisible")
            {
                return;
            }

            var column = ColumnByName(option.UniqueName);
            if (column != null)
            {
                column.IsVisible = option.IsVisible;
            }
            OnUserColumnsChanged();
        }

        // Changes made while a preset is being applied, or while a progress preset is active, are not captured.
        private void OnUserColumnsChanged()
        {
            if (!_applyingColumnStates && _progressPreset == null)
            {
                CaptureColumnStates();
            }
        }

        /// <summary>
        /// Copies every option's visibility to its column, then hides the acting columns the
        /// schedule cannot show. That step runs last, so it overrides options that ask for those
        /// columns. _viewModel must be set before this is called.
        /// </summary>
        private void ApplyAllColumnVisibility()
        {
            foreach (ColumnOption option in _viewModel.ColumnOptions)
            {
                var column = ColumnByName(option.UniqueName);
                if (column != null)
                {
                    column.IsVisible = option.IsVisible;
                }
            }

            HideUnavailableColumns();
        }

        // Columns of acted values: unavailable unless the schedule comes from an estimate.
        private static readonly string[] ActingColumnNames =
        {
            "ActedQuantity", "ActedPercent", "ActedValue", "RemainingActingValue", "ExecutedNotActedValue"
        };

        /// <summary>
        /// A column is unavailable only when a view model exists, its schedule is not an estimate
        /// schedule, and the name is one of the acting columns. With no view model, no column is
        /// unavailable.
        /// </summary>
        private bool IsUnavailableColumn(string uniqueName)
        {
            return _viewModel != null && !_viewModel.IsEstimateSchedule &&
                   Array.IndexOf(ActingColumnNames, uniqueName) >= 0;
        }

        /// <summary>
        /// Only hides columns and never shows them, so columns hidden here stay hidden until
        /// something else sets them visible. OfType skips columns that are not GridColumn.
        /// </summary>
        private void HideUnavailableColumns()
        {
            foreach (PETheme.Controls.GridColumn column in ActivitiesTable.Columns.OfType<PETheme.Controls.GridColumn>())
            {
                if (IsUnavailableColumn(column.UniqueName))
                {
                    column.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Only a change to visible does anything. Hiding the view, or having no view model, does
        /// nothing.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebuild from the estimate whenever the view is shown.
            if ((bool)e.NewValue && _viewModel != null)
            {
                _viewModel.RefreshFromEstimating();
            }
        }

        /// <summary>
        /// Names of the date columns: start and finish, and late start and late finish.
        /// </summary>
        private static readonly string[] DateColumnNames = { "StartDateDisplay", "FinishDateDisplay", "LateStartDateDisplay", "LateFinishDateDisplay" };
    }
}
