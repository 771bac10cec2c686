/*
 * Draws the schedule views: progress markers, progress bars and milestone shapes for the Gantt
 * canvas, the bar drag and split gestures, and the daily workforce chart. A gesture starts when a
 * bar is pressed, which stores a shared BarGesture in _barGesture, subscribes the canvas move,
 * release and lost-capture handlers and captures the mouse. Moving only changes the bar or a split
 * preview on screen. On release the pixel positions become schedule day numbers through
 * DayNumberAt, and the result goes to the view model as a split or as a new gap. The static
 * drawing helpers take every input as a parameter, so the same code can draw onto any canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using PECore;
using PECommon;
using PEModel;
using PETheme;


namespace PESchedulingView
{
    public partial class SchedulingView : UserControl
    {
        /// <summary>
        /// Returns one status-date marker for Execution, one marker per act ordered by act number
        /// for Acting, and an empty list for any other kind or when there are no acts to read.
        /// </summary>
        internal static List<GanttProgressMarker> BuildProgressMarkers(SchedulingModel scheduling,
            EstimatingModel estimating, GanttProgressKind kind)
        {
            List<GanttProgressMarker> list = new List<GanttProgressMarker>();
            if (kind == GanttProgressKind.Execution)
            {
                list.Add(new GanttProgressMarker
                {
                    Date = scheduling.EffectiveStatusDate,
                    Label = string.Format("Статус дата {0:yyyy-MM-dd}", scheduling.EffectiveStatusDate),
                    IsStatus = true
                });
            }
            if (kind == GanttProgressKind.Acting && estimating != null && estimating.Acting != null)
            {
                foreach (ActModel actModel in estimating.Acting.Acts.OrderBy((ActModel act) => act.Number))
                {
                    list.Add(new GanttProgressMarker
                    {
                        Date = actModel.Date.Date,
                        Label = string.Format("Акт {0}", actModel.Number)
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// xOfDayEnd turns a date into a canvas x. top and bottom give the vertical extent of each
        /// marker line, and maxX is the right edge of the drawn area.
        /// </summary>
        internal static void DrawProgressMarkers(Canvas canvas, List<GanttProgressMarker> markers,
            Func<DateTime, double> xOfDayEnd, double top, double bottom, double maxX)
        {
            foreach (GanttProgressMarker marker in markers)
            {
                double x = xOfDayEnd(marker.Date);
                // A marker whose date falls left of the chart or past maxX is skipped, so no line
                // is drawn outside the timeline.
                if (x < 0d || x > maxX)
                {
                    continue;
                }
                // Status markers use a thicker, longer-dashed line than act markers so the two can
                // be told apart.
                Brush brush = marker.IsStatus ? StatusLineBrush : ActLineBrush;
                Line line = CreateLine(x, top, x, bottom, brush, marker.IsStatus ? 1.6 : 1.2);
                line.StrokeDashArray = new DoubleCollection(marker.IsStatus ? new double[] { 6d, 3d } : new double[] { 2d, 2d });
                line.IsHitTestVisible = false;
                canvas.Children.Add(line);
                TextBlock text = CreateText(marker.Label, x + 3d, top + 2d, brush, 9d, FontWeights.SemiBold);
                // The white background keeps the label readable where it crosses bars and grid
                // lines.
                text.Background = Brushes.White;
                // Markers ignore hit testing, so clicks pass through to the bars under them.
                text.IsHitTestVisible = false;
                canvas.Children.Add(text);
            }
        }

        /// <summary>
        /// doneDays is shared across an activity's segments in order: each call uses up to one
        /// segment's worth and subtracts it. For example, with doneDays 5 and segments of 3 and 4
        /// days, the first call fills all 3 days and leaves 2, and the second fills 2/4 of its
        /// width. Returns null when nothing is left or the segment has no days, so callers must
        /// check for null.
        /// </summary>
        internal static Rectangle CreateProgressDone(double segmentX, double segmentWidth, double segmentDays,
            ref double doneDays, double rowCenter, Brush fill, Brush border)
        {
            if (doneDays <= 0d || segmentDays <= 0d)
            {
                return null;
            }
            double d = Math.Min(doneDays, segmentDays);
            doneDays -= d;
            // The width is at least 1 pixel, so a very small done share still shows.
            Rectangle rect = CreateTaskBar(segmentX, Math.Max(segmentWidth * d / segmentDays, 1d), rowCenter, fill, border);
            rect.IsHitTestVisible = false;
            return rect;
        }

        /// <summary>
        /// The strip width is percent of barWidth, with at least 1 pixel. It sits slightly above
        /// the row center so it overlays the summary bar. A percent of zero or less gives null.
        /// </summary>
        internal static Rectangle CreateSummaryProgress(double barX, double barWidth, double percent, double rowCenter)
        {
            if (percent <= 0d)
            {
                return null;
            }
            Rectangle rect = new Rectangle
            {
                Width = Math.Max(barWidth * percent / 100d, 1d),
                Height = 6d,
                Fill = SchedulingView.SummaryProgressBrush,
                RadiusX = 1d,
                RadiusY = 1d,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(rect, barX);
            Canvas.SetTop(rect, rowCenter - 4d);
            return rect;
        }

        internal static Line CreateDelayLine(double progressEndX, double statusX, double rowCenter)
        {
            // A line is drawn only when the status date is at least half a pixel right of the
            // progress end. If progress reaches or passes the status date, null is returned.
            if (statusX - progressEndX < 0.5)
            {
                return null;
            }
            Line line = CreateLine(progressEndX, rowCenter, statusX, rowCenter, StatusLineBrush, 2d);
            line.IsHitTestVisible = false;
            return line;
        }

        internal static void DrawProgressText(Canvas canvas, double percent, double barRight, double rowCenter)
        {
            // The "0.#" format keeps at most one decimal, so 37.5 shows as "37.5" and 100 as
            // "100". Complete progress uses the summary progress colour.
            TextBlock text = CreateText(string.Format("{0:0.#}%", percent), barRight + 5d, rowCenter - 7d,
                percent >= 100d ? SummaryProgressBrush : TextBrush, 9d, FontWeights.SemiBold);
            text.IsHitTestVisible = false;
            canvas.Children.Add(text);
        }

        /// <summary>
        /// Uses doneDays the same way as CreateProgressDone, but draws a thin 4-pixel strip
        /// centered on the row and not a full task bar.
        /// </summary>
        internal static Rectangle CreateProgressOverlay(double segmentX, double segmentWidth, double segmentDays,
            ref double doneDays, double rowCenter)
        {
            if (doneDays <= 0d || segmentDays <= 0d)
            {
                return null;
            }
            double d = Math.Min(doneDays, segmentDays);
            doneDays -= d;
            Rectangle rect = new Rectangle
            {
                Width = Math.Max(segmentWidth * d / segmentDays, 1d),
                Height = 4d,
                Fill = ProgressLineBrush,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(rect, segmentX);
            Canvas.SetTop(rect, rowCenter - 2d);
            return rect;
        }

        internal static Polygon CreateMilestoneDiamond(double centerX, double centerY, double radius, Brush fill, Brush border)
        {
            Polygon diamond = new Polygon();
            diamond.Fill = fill;
            diamond.Stroke = border;
            diamond.StrokeThickness = 1d;
            // The points run top, right, bottom, left, so radius is half of each diagonal.
            diamond.Points = new PointCollection(new Point[]
            {
                new Point(centerX, centerY - radius),
                new Point(centerX + radius, centerY),
                new Point(centerX, centerY + radius),
                new Point(centerX - radius, centerY)
            });
            return diamond;
        }

        /// <summary>
        /// Turns a canvas x into a schedule day number. The x is first converted to days from the
        /// chart start, using pixels per day and the lead offset. Then the scan returns the highest
        /// index whose offset is at or before that day. For example, with _ganttPpd 20, _ganttLead
        /// 2 and offsets 0, 1 and 3 at indexes 1 to 3, x = 80 gives day 2 and returns index 2.
        /// Positions before the first offset return 1. The method returns 0 only before the chart
        /// has been laid out.
        /// </summary>
        private int DayNumberAt(double x)
        {
            if (_ganttOffsets == null || _ganttPpd <= 0d)
            {
                return 0;
            }
            double day = x / _ganttPpd - _ganttLead;
            for (int i = _ganttOffsets.Length - 1; i >= 1; i--)
            {
                if (_ganttOffsets[i] <= day)
                {
                    return i;
                }
            }
            return 1;
        }

        private void Bar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            GanttBarTag tag = element != null ? element.Tag as GanttBarTag : null;
            // A press with no tagged bar, no view model or no activity is ignored and not handled,
            // so other handlers still see it.
            if (tag == null || _viewModel == null || tag.Activity == null)
            {
                return;
            }
            bool splitMode = _viewModel.IsSplitMode;
            // Outside split mode only segments with index 1 or more can be dragged.
            if (!splitMode && tag.SegmentIndex < 1)
            {
                return;
            }
            _barGesture = new BarGesture
            {
                IsSplit = splitMode,
                Kind = tag.Kind,
                Activity = tag.Activity,
                SegmentIndex = tag.SegmentIndex,
                StartX = e.GetPosition(GanttCanvas).X,
                Bar = element,
                BarLeft = Canvas.GetLeft(element)
            };
            // The handlers are attached only for the length of one gesture. EndGesture removes
            // them again.
            GanttCanvas.MouseMove += this.GanttCanvas_GestureMove;
            GanttCanvas.MouseLeftButtonUp += this.GanttCanvas_GestureUp;
            GanttCanvas.LostMouseCapture += this.GanttCanvas_GestureLost;
            // Capturing the mouse keeps move and release events arriving while the pointer is off
            // the canvas.
            GanttCanvas.CaptureMouse();
            e.Handled = true;
        }

        private void GanttCanvas_GestureMove(object sender, MouseEventArgs e)
        {
            BarGesture gesture = _barGesture;
            if (gesture == null)
            {
                return;
            }
            double x = e.GetPosition(GanttCanvas).X;
            // A move under 4 pixels from the press point is still a click. Once past that,
            // IsDragging stays true even if the pointer comes back.
            if (!gesture.IsDragging && Math.Abs(x - gesture.StartX) < 4d)
            {
                return;
            }
            gesture.IsDragging = true;
            if (gesture.IsSplit)
            {
                // The split preview is made on the first real move and then reused. It spans from
                // the press point to the current x in either direction.
                if (gesture.Preview == null)
                {
                    gesture.Preview = new Rectangle
                    {
                        Height = SchedulingView.TaskBarHeight + 2d,
                        Fill = new SolidColorBrush(Color.FromArgb(64, 52, 152, 219)),
                        Stroke = new SolidColorBrush(Color.FromRgb(52, 152, 219)),
                        StrokeDashArray = new DoubleCollection(new double[] { 2d, 2d }),
                        IsHitTestVisible = false
                    };
                    Canvas.SetTop(gesture.Preview, Canvas.GetTop(gesture.Bar) - 2d);
                    GanttCanvas.Children.Add(gesture.Preview);
                }
                Canvas.SetLeft(gesture.Preview, Math.Min(x, gesture.StartX));
                gesture.Preview.Width = Math.Abs(x - gesture.StartX);
            }
            else
            {
                // In move mode only the bar's on-screen position changes. The model is updated on
                // release.
                Canvas.SetLeft(gesture.Bar, gesture.BarLeft + (x - gesture.StartX));
            }
        }

        private void GanttCanvas_GestureUp(object sender, MouseButtonEventArgs e)
        {
            BarGesture gesture = _barGesture;
            // EndGesture runs first, so the handlers are already detached when the capture is
            // released. Because of that, GanttCanvas_GestureLost does not also fire and redraw.
            EndGesture();
            if (gesture == null || _viewModel == null)
            {
                return;
            }
            double x = e.GetPosition(GanttCanvas).X;
            int startDay = DayNumberAt(gesture.StartX);
            int endDay = DayNumberAt(x);
            if (gesture.IsSplit)
            {
                // A click without dragging splits out one day. Dragging left, or staying within
                // one day, also gives a size of 1.
                int size = gesture.IsDragging ? Math.Max(endDay - startDay + 1, 1) : 1;
                if (!_viewModel.SplitActivity(gesture.Activity, startDay, size))
                {
                    // If the split is refused, the chart is redrawn to clear the gesture's
                    // on-screen changes.
                    this.RedrawDiagrams();
                }
                e.Handled = true;
                return;
            }
            if (!gesture.IsDragging)
            {
                // A plain click in move mode opens the bar style settings for the bar's kind.
                ShowBarStyles(gesture.Kind);
                return;
            }
            List<ScheduleSplitModel> valid = gesture.Activity.ValidSplits();
            int index = gesture.SegmentIndex;
            // An index outside the valid splits cannot be mapped to a gap, so the moved bar is put
            // back by a redraw.
            if (index < 1 || index > valid.Count)
            {
                this.RedrawDiagrams();
                return;
            }
            // The new gap is the gap that already came before this segment plus the day shift. For
            // example, gap 2 with a drag from day 5 to day 8 gives gap 5, and a drag left can
            // lower it.
            int gap = valid[index - 1].Gap + (endDay - startDay);
            _viewModel.SetGapBeforeSegment(gesture.Activity, index, gap);
            e.Handled = true;
        }

        private void GanttCanvas_GestureLost(object sender, MouseEventArgs e)
        {
            // Runs only when capture is lost while a gesture is still active, for example when
            // another element takes the mouse. The redraw then throws away the half-finished
            // on-screen changes.
            if (_barGesture == null)
            {
                return;
            }
            EndGesture();
            this.RedrawDiagrams();
        }

        private void EndGesture()
        {
            BarGesture gesture = _barGesture;
            GanttCanvas.MouseMove -= this.GanttCanvas_GestureMove;
            GanttCanvas.MouseLeftButtonUp -= this.GanttCanvas_GestureUp;
            GanttCanvas.LostMouseCapture -= this.GanttCanvas_GestureLost;
            if (gesture != null && gesture.Preview != null)
            {
                GanttCanvas.Children.Remove(gesture.Preview);
            }
            // _barGesture is cleared through the dispatcher at Input priority, not at once. Code
            // that runs before that queued callback still sees the finished gesture.
            Dispatcher.BeginInvoke(new Action(() => { _barGesture = null; }), DispatcherPriority.Input);
            if (GanttCanvas.IsMouseCaptured)
            {
                GanttCanvas.ReleaseMouseCapture();
            }
        }

        private void ApplySplitModeCursor()
        {
            // ForceCursor makes the cross cursor override child elements' cursors for the whole
            // time split mode is on.
            GanttCanvas.Cursor = _viewModel != null && _viewModel.IsSplitMode ? Cursors.Cross : null;
            GanttCanvas.ForceCursor = _viewModel != null && _viewModel.IsSplitMode;
        }

        private void SchedulingView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is handled only while split mode is on. Otherwise it passes on to other
            // handlers.
            if (e.Key == Key.Escape && _viewModel != null && _viewModel.IsSplitMode)
            {
                _viewModel.IsSplitMode = false;
                e.Handled = true;
            }
        }

        private void DrawLink(Rect from, Rect to, ScheduleLinkType linkType, bool isCritical, bool organizational)
        {
            AddLink(GanttCanvas, from, to, linkType, isCritical, organizational);
        }

        private void DrawWorkforceDiagram()
        {
            DrawWorkforceDiagramTo(WorkforceCanvas, _viewModel.Scheduling, this.AreDateColumnsVisible());
        }

        /// <summary>
        /// Rebuilds the workforce chart from scratch. It draws a daily step outline of worker
        /// counts, shading below the average and, in a second colour, above it, plus the average
        /// and peak lines. The title, statistics and totals are drawn as text. With an empty
        /// profile the canvas shrinks to zero size and nothing is drawn.
        /// </summary>
        internal static void DrawWorkforceDiagramTo(Canvas canvas, SchedulingModel scheduling, bool showDates)
        {
            canvas.Children.Clear();
            List<int> profile = SchedulingCalculator.BuildWorkforceProfile(scheduling);
            Brush fill = WorkforceFillOf(scheduling, false);
            Brush aboveFill = WorkforceFillOf(scheduling, true);
            Brush lineBrush = WorkforceLineOf(scheduling, false);
            Brush aboveLine = WorkforceLineOf(scheduling, true);
            if (profile.Count == 0)
            {
                canvas.Width = 0d;
                canvas.Height = 0d;
                return;
            }
            SchedulingCalculator.WorkforceStatistics stats = SchedulingCalculator.CalculateWorkforceStatistics(profile);
            int peak = stats.Peak;
            int count = profile.Count;
            int marginX = 50;
            int top = 80;
            // Pixels per worker aim for the peak to span about 320 pixels, clamped between 6 and
            // DayWidth. For example, peak 40 gives 8 when DayWidth is at least 8, while peak 100
            // gives 3.2, raised to 6, so the chart is 600 pixels tall. A peak of zero gives scale
            // 0, which puts every value on the bottom axis.
            double verticalScale = peak > 0 ? Math.Max(6d, Math.Min(DayWidth, 320d / peak)) : 0d;
            double bottom = top + peak * verticalScale + 20d;
            canvas.Width = marginX + count * DayWidth + NetworkMargin;
            canvas.Height = bottom + 70d;
            canvas.Children.Add(CreateText("Диаграма на работната ръка [брой работници]", marginX, 16d, TextBrush, 13d, FontWeights.SemiBold));
            canvas.Children.Add(CreateText(string.Format("Рср = {0:0.##}   ·   Рмакс = {1}   ·   К1 = Рср/Рмакс = {2:0.00}   ·   К2 = Тнад/Т = {3:0.00} " +
                                                          "(Тнад = {4} от {5} дни)   —   препоръчително К1, К2 ≥ 0,60",
                                                          stats.Average, stats.Peak, stats.K1, stats.K2,
                                                          stats.DaysAboveAverage, stats.TotalDays),
                                                          marginX, 40d, MutedTextBrush, 11d, FontWeights.Normal));
            double baselineY = bottom - stats.Average * verticalScale;
            // The loop runs count + 1 times so the last day also gets a closing grid line. Only
            // the first count iterations draw day labels.
            for (int dayIndex = 0; dayIndex <= count; dayIndex++)
            {
                double x = marginX + dayIndex * DayWidth;
                canvas.Children.Add(CreateLine(x, top, x, bottom, GridLineBrush, 1d));
                if (dayIndex < count)
                {
                    canvas.Children.Add(CreateCenteredText((dayIndex + 1).ToString(), x + DayWidth / 2d, bottom + 10d, TextBrush, 9d, FontWeights.Normal));
                    // Dates are shown under every fifth day (days 1, 6, 11 and so on), placed one
                    // DayWidth below the axis.
                    if (showDates && dayIndex % 5 == 0)
                    {
                        canvas.Children.Add(CreateCenteredText(DateOfScheduleDay(scheduling, dayIndex + 1).ToString("dd.MM"), x + DayWidth / 2d, bottom + DayWidth, MutedTextBrush, 9d, FontWeights.Normal));
                    }
                }
            }
            canvas.Children.Add(CreateLine(marginX, bottom, marginX + count * DayWidth, bottom, AxisBrush, 1.4));
            StreamGeometry belowLine = new StreamGeometry();
            StreamGeometry aboveLineGeometry = new StreamGeometry();
            using (StreamGeometryContext belowLineContext = belowLine.Open())
            {
                using (StreamGeometryContext aboveLineContext = aboveLineGeometry.Open())
                {
                    double previousLineY = bottom;
                    for (int dayIndex = 0; dayIndex < count; dayIndex++)
                    {
                        int labor = profile[dayIndex];
                        double topY = bottom - labor * verticalScale;
                        // The 0.01 tolerance stops a day exactly at the average from counting as
                        // above it.
                        bool above = topY < baselineY - 0.01;
                        double dayLeft = marginX + dayIndex * DayWidth;
                        double dayRight = marginX + (dayIndex + 1) * DayWidth;
                        if (labor > 0)
                        {
                            // The lower fill stops at the average line. The part above the average
                            // is drawn on top of it as a second rectangle in the above-average
                            // fill.
                            double partTop = Math.Max(topY, baselineY);
                            Rectangle part = new Rectangle
                            {
                                Width = DayWidth,
                                Height = Math.Max(bottom - partTop, 0d),
                                Fill = fill
                            };
                            Canvas.SetLeft(part, dayLeft);
                            Canvas.SetTop(part, partTop);
                            canvas.Children.Add(part);
                            if (above)
                            {
                                Rectangle part2 = new Rectangle
                                {
                                    Width = DayWidth,
                                    Height = baselineY - topY,
                                    Fill = aboveFill
                                };
                                Canvas.SetLeft(part2, dayLeft);
                                Canvas.SetTop(part2, topY);
                                canvas.Children.Add(part2);
                            }
                        }
                        // Each day's rising or falling edge and its top go into the geometry for
                        // that day's side of the average. This way the outline changes colour
                        // where it crosses the average.
                        StreamGeometryContext segmentContext = above ? aboveLineContext : belowLineContext;
                        AddLine(segmentContext, dayLeft, previousLineY, dayLeft, topY);
                        AddLine(segmentContext, dayLeft, topY, dayRight, topY);
                        previousLineY = topY;
                        // A count label is drawn only where the value differs from the previous
                        // day, so a run of equal days is labelled once.
                        bool first = dayIndex == 0 || profile[dayIndex - 1] != labor;
                        if (labor > 0 && first)
                        {
                            canvas.Children.Add(CreateCenteredText(labor.ToString(), dayLeft + DayWidth / 2d, topY - 9d, above ? aboveLine : lineBrush, 10d, FontWeights.SemiBold));
                        }
                    }
                    // This closing drop from the last day's level down to the axis ends the
                    // outline. It uses the colour of the last day's side of the average.
                    AddLine(previousLineY < baselineY - 0.01 ? aboveLineContext : belowLineContext, marginX + count * DayWidth, previousLineY, marginX + count * DayWidth, bottom);
                }
            }
            canvas.Children.Add(CreateGeometryPath(belowLine, lineBrush, 1.8d));
            canvas.Children.Add(CreateGeometryPath(aboveLineGeometry, aboveLine, 1.8d));
            canvas.Children.Add(CreateLine(marginX, baselineY, marginX + count * DayWidth, baselineY, AverageLineBrush, 1.6d));
            canvas.Children.Add(CreateText(string.Format("Рср = {0:0.##}", stats.Average), 2d, baselineY + 3d, AverageLineBrush, 9d, FontWeights.SemiBold));
            if (peak > 0)
            {
                double peakY = bottom - peak * verticalScale;
                Line peakLine = CreateLine(marginX, peakY, marginX + count * DayWidth, peakY, aboveLine, 1d);
                peakLine.StrokeDashArray = new DoubleCollection(new double[]
                {
                    4d,
                    3d
                });
                canvas.Children.Add(peakLine);
                canvas.Children.Add(CreateText(string.Format("Рмакс = {0}", peak), 2d, peakY - 13d, aboveLine, 9d, FontWeights.SemiBold));
            }
            // The footer shows the day count with the calendar type, the date range from day 1 to
            // the last day, and the total labour hours.
            canvas.Children.Add(CreateText(string.Format("Обща продължителност: {0} {1} ({2:yyyy-MM-dd} – {3:yyyy-MM-dd})   Обща трудоемкост: {4:N0} чч",
                                                          count, scheduling.CalendarType == ScheduleCalendarType.WorkingDays ? "работни дни" : "календарни дни",
                                                          DateOfScheduleDay(scheduling, 1), DateOfScheduleDay(scheduling, count), scheduling.TotalLaborHours),
                                                          marginX, bottom + 40d, TextBrush, 11d, FontWeights.SemiBold));
        }

        private void DrawMachineSchedule()
        {
            DrawMachineScheduleTo(MachineScheduleCanvas, _viewModel.Scheduling, this.AreDateColumnsVisible());
        }

        private void DrawMachineDiagrams()
        {
            DrawMachineDiagramsTo(MachineDiagramsCanvas, _viewModel.Scheduling, this.AreDateColumnsVisible());
        }

        internal static Color PaletteColorOf(int index)
        {
            // The index wraps around MachinePaletteOrder, so the colours repeat once every palette
            // entry has been used.
            return (Color)ColorConverter.ConvertFromString(BarStylesView.PaletteHex[SchedulingView.MachinePaletteOrder[index % SchedulingView.MachinePaletteOrder.Length]]);
        }

        /// <summary>
        /// Gives the canvas a fixed size, so the message stays visible even when there is nothing
        /// to draw.
        /// </summary>
        private static void DrawNoDataMessage(Canvas canvas, string message)
        {
            canvas.Children.Add(CreateText(message, 16d, 46d, MutedTextBrush, 11d, FontWeights.Normal));
            canvas.Width = 780d;
            canvas.Height = 110d;
        }

        /// <summary>Which progress the Gantt shows over the bars.</summary>
        public enum GanttProgressKind
        {
            None,
            Execution,
            Acting
        }

        /// <summary>A dated vertical line over the Gantt: the status date or an act.</summary>
        public class GanttProgressMarker
        {
            public DateTime Date { get; set; }
            public string Label { get; set; }
            public bool IsStatus { get; set; }
        }

        /// <summary>What a drawn task segment stands for; carried in the shape's Tag.</summary>
        private class GanttBarTag
        {
            public ScheduleBarKind Kind { get; set; }
            public ScheduleActivityModel Activity { get; set; }
            public int SegmentIndex { get; set; }
        }

        /// <summary>State of one press-drag-release on a bar, from Bar_MouseLeftButtonDown to EndGesture.</summary>
        private class BarGesture
        {
            public bool IsSplit { get; set; }
            public ScheduleBarKind Kind { get; set; }
            public ScheduleActivityModel Activity { get; set; }
            public int SegmentIndex { get; set; }
            public double StartX { get; set; }
            public FrameworkElement Bar { get; set; }
            public double BarLeft { get; set; }
            public bool IsDragging { get; set; }
            public Rectangle Preview { get; set; }
        }
    }
}
