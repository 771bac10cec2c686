/*
 * Renders the schedule's Gantt diagram onto two canvases, the time-scale header and the body with
 * its grid, rows, bars and links. DrawGantt rebuilds both from scratch on every call. It computes
 * the visible rows and their layout, sizes the canvases from the calendar offsets, lead days and
 * pixels per day, and then adds layers back to front, so each later shape sits on top of the
 * earlier ones. The offsets, lead and scale are kept in fields so they can be reused without a
 * redraw, and the summary brush is kept in a field for DrawSummaryBar to read. A click on a bar or
 * diamond reaches Bar_MouseLeftButtonUp, which opens the bar-style dialog; that dialog triggers a
 * redraw only when confirmed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PECommon;
using PECore;
using PEModel;
using PETheme.Controls;

namespace PESchedulingView
{
    public partial class SchedulingView : UserControl
    {
        /// <summary>
        /// Full redraw of header and body; nothing from a previous call survives except the scroll
        /// position and the fields reassigned here, so the method can be called repeatedly after
        /// any model or view change.
        /// </summary>
        private void DrawGantt()
        {
            // Both canvases are cleared first, because every shape below is appended and would
            // otherwise pile up over the old drawing.
            TimeScaleCanvas.Children.Clear();
            GanttCanvas.Children.Clear();

            SchedulingModel s = _viewModel.Scheduling;

            // Видимите редове се изчисляват веднъж — и геометрията, и баровете идват от тях.
            List<ScheduleActivityModel> rows = BuildVisibleRows();
            // The row count is stored before the empty check, so an empty view also records zero.
            _visibleRowCount = rows.Count;

            // With no visible rows there is nothing to lay out, so the row arrays are nulled and
            // both canvases collapsed to zero size. Code that reads _rowTops must expect null in
            // this state.
            if (rows.Count == 0)
            {
                _rowTops = null;
                _rowHeights = null;
                TimeScaleCanvas.Width = 0;
                TimeScaleCanvas.Height = 0;
                GanttCanvas.Width = 0;
                GanttCanvas.Height = 0;
                return;
            }

            // Fills _rowTops with one entry per row plus one closing entry; _rowTops[rows.Count]
            // is the bottom of the last row and is used below for the canvas height and the last
            // row line.
            ComputeRowLayout(rows);

            // Цветовете на баровете се вадят веднъж на чертане; светлите варианти са за режимите на прогрес.
            Color normal = BarColorOf(s, ScheduleBarKind.Normal);
            Color critical = BarColorOf(s, ScheduleBarKind.Critical);
            Color custom = BarColorOf(s, ScheduleBarKind.Custom);
            Brush normalFill = CreateBarFill(normal);
            Brush normalBorder = CreateBarBorder(normal);
            Brush criticalFill = CreateBarFill(critical);
            Brush criticalBorder = CreateBarBorder(critical);
            Brush customFill = CreateBarFill(custom);
            Brush customBorder = CreateBarBorder(custom);
            // Stored in a field rather than a local because DrawSummaryBar reads it, so that
            // helper only works after this assignment in the current draw.
            _summaryBarBrush = CreateBarSolid(BarColorOf(s, ScheduleBarKind.Summary));
            GanttProgressKind progressKind = CurrentProgressKind();
            // The lighter variants are passed through Lighten with the same factor for all three
            // kinds, so the three bar kinds stay consistent with each other in progress modes.
            Brush normalBrightFill = CreateBarSolid(Lighten(normal, 0.62));
            Brush criticalBrightFill = CreateBarSolid(Lighten(critical, 0.62));
            Brush customBrightFill = CreateBarSolid(Lighten(custom, 0.62));

            // Текстовете на лентата — за нормални, критични, потребителски и групови.
            ScheduleBarTextType normalLeft = BarTextTypeOf(s, ScheduleBarKind.Normal, false);
            ScheduleBarTextType normalRight = BarTextTypeOf(s, ScheduleBarKind.Normal, true);
            ScheduleBarTextType criticalLeft = BarTextTypeOf(s, ScheduleBarKind.Critical, false);
            ScheduleBarTextType criticalRight = BarTextTypeOf(s, ScheduleBarKind.Critical, true);
            ScheduleBarTextType customLeft = BarTextTypeOf(s, ScheduleBarKind.Custom, false);
            ScheduleBarTextType customRight = BarTextTypeOf(s, ScheduleBarKind.Custom, true);
            ScheduleBarTextType summaryLeft = BarTextTypeOf(s, ScheduleBarKind.Summary, false);
            ScheduleBarTextType summaryRight = BarTextTypeOf(s, ScheduleBarKind.Summary, true);

            // Weekend shading is only drawn for the working-days calendar type and when a day is at
            // least 6 pixels wide; narrower days would give stripes too thin to read. The same
            // 6-pixel threshold gates bar texts further down.
            double ppd = PixelsPerDay();
            bool calendar = s.CalendarType == ScheduleCalendarType.WorkingDays && ppd >= 6;

            // Достатъчно календарни дни, за да се покрие целият план.
            int days = SchedulingCalculator.CeilingDays(s.TotalDurationDays) + 3;
            // A floor of 15 days keeps a very short or empty schedule from producing a tiny
            // diagram. For example, a total of 4.2 days gives ceiling 5 + 3 = 8, which is raised
            // to 15.
            if (days < 15)
            {
                days = 15;
            }

            // offsets is indexed by schedule day number from 1 to days, so it must hold at least
            // days + 1 entries. Its values are calendar-day positions relative to the first
            // schedule day.
            int[] offsets = BuildCalendarOffsets(s, days);
            int lead = LeadCalendarDays();

            // Геометрията се пази — живото влачене не чертае диаграмата наново.
            _ganttOffsets = offsets;
            _ganttLead = lead;
            _ganttPpd = ppd;

            DateTime horizonStart = s.StartDate.AddDays(-lead);
            // Total calendar columns: the lead before the start, the calendar position of the last
            // schedule day plus its own day, and the same lead again after it. With lead 3 and
            // offsets[days] = 20 this gives 3 + 20 + 1 + 3 = 27 days.
            int day = lead + offsets[days] + 1 + lead;

            // ViewportWidth is zero before the ScrollViewer has measured, so ActualWidth is used
            // as a fallback.
            double viewWidth = GanttScroll.ViewportWidth > 0 ? GanttScroll.ViewportWidth : GanttScroll.ActualWidth;
            double viewHeight = GanttScroll.ViewportHeight > 0 ? GanttScroll.ViewportHeight : GanttScroll.ActualHeight;
            if (viewWidth > 0)
            {
                // The number of days is widened so the grid fills the visible area. For example, a
                // 1000-pixel viewport at 10 pixels per day needs ceil(998 / 10) = 100 days even if
                // the schedule needs only 27.
                day = Math.Max(day, (int)Math.Ceiling((viewWidth - 2.0) / ppd));
            }

            double width = day * ppd;
            // The body is at least as tall as the rows plus 20 pixels, and at least the viewport
            // height, so grid lines reach the bottom of the visible area.
            double height = Math.Max(_rowTops[rows.Count] + 20, viewHeight - 2);

            // Височината на линейката е колкото заглавието на таблицата.
            DataGridColumnHeadersPresenter headers = FindDescendant<DataGridColumnHeadersPresenter>(ActivitiesTable);
            // A measured header shorter than 10 pixels is treated as not yet laid out, and the
            // fixed height of 28 is used instead.
            double headerHeight = headers != null && headers.ActualHeight > 10 ? headers.ActualHeight : 28;
            TimeScaleCanvas.Width = width;
            TimeScaleCanvas.Height = headerHeight;
            TimeScaleScroll.Height = headerHeight;
            GanttCanvas.Width = width;
            GanttCanvas.Height = height;

            double leadPixels = lead * ppd;
            // Scrolling happens only when the lead width actually changes by more than half a
            // pixel, so ordinary redraws keep the user's horizontal scroll. The 12-pixel margin
            // leaves a little of the lead visible before the start.
            if (Math.Abs(_appliedLeadPixels - leadPixels) > 0.5)
            {
                _appliedLeadPixels = leadPixels;
                GanttScroll.ScrollToHorizontalOffset(Math.Max(leadPixels - 12, 0));
            }

            if (calendar)
            {
                // All weekend rectangles go into one frozen geometry per canvas, so the whole
                // shading costs two Path elements rather than one per day.
                GeometryGroup weekGeometry = new GeometryGroup();
                GeometryGroup headerGeometry = new GeometryGroup();
                for (int i = 0; i < day; i++)
                {
                    DateTime date = horizonStart.AddDays(i);
                    // Day i of the horizon is horizonStart plus i days, so the rectangle at i *
                    // ppd matches the column of that calendar date.
                    if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        weekGeometry.Children.Add(new RectangleGeometry(new Rect(i * ppd, 0, ppd, height)));
                        headerGeometry.Children.Add(new RectangleGeometry(new Rect(i * ppd, 0, ppd, headerHeight)));
                    }
                }

                weekGeometry.Freeze();
                headerGeometry.Freeze();
                GanttCanvas.Children.Add(new Path { Data = weekGeometry, Fill = WeekendBrush });
                TimeScaleCanvas.Children.Add(new Path { Data = headerGeometry, Fill = WeekendBrush });
            }

            // Ивицата на груповите редове се чертае преди линиите.
            GeometryGroup branchRowGeometry = new GeometryGroup();
            // Only group rows get the stripe; the Path is not hit-testable, so clicks pass through
            // it to the bars drawn later.
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].IsBranch)
                {
                    branchRowGeometry.Children.Add(new RectangleGeometry(new Rect(0, _rowTops[i], width, _rowHeights[i])));
                }
            }

            if (branchRowGeometry.Children.Count > 0)
            {
                branchRowGeometry.Freeze();
                GanttCanvas.Children.Add(new Path { Data = branchRowGeometry, Fill = BranchRowBrush, IsHitTestVisible = false });
            }

            // Избраните редове се осветяват.
            HashSet<ScheduleActivityModel> selectedRows = new HashSet<ScheduleActivityModel>();
            // The single selection and the multi-selection are merged into a set, so an activity
            // present in both gets only one band. Null entries in the list are ignored.
            if (s.SelectedActivity != null)
            {
                selectedRows.Add(s.SelectedActivity);
            }

            if (_viewModel.SelectedActivities != null)
            {
                foreach (ScheduleActivityModel ra in _viewModel.SelectedActivities)
                {
                    if (ra != null)
                    {
                        selectedRows.Add(ra);
                    }
                }
            }

            foreach (ScheduleActivityModel ra in selectedRows)
            {
                // A selected activity that is not among the visible rows returns -1 and gets no
                // band.
                int raIndex = rows.IndexOf(ra);
                if (raIndex >= 0)
                {
                    Rectangle band = new Rectangle { Width = width, Height = _rowHeights[raIndex], Fill = SelectedRowBrush };
                    Canvas.SetLeft(band, 0);
                    Canvas.SetTop(band, _rowTops[raIndex]);
                    GanttCanvas.Children.Add(band);
                }
            }

            // Линиите на долния ред са бледи, тези на горния ред — по-силни.
            // Скали:
            //   Дни: горен ред седмици, долен ред дни.
            //   Седмици: горен ред месеци, долен ред седмици.
            //   Десетдневки: горен ред месеци, долен ред десетдневки.
            //   Месеци: горен ред години, долен ред месеци.
            //   Тримесечия: горен ред години, долен ред тримесечия.
            //   Години: само един ред.
            //
            // Геометрията се събира в `StreamGeometry` и влиза с един
            // `Path`, без да се заделя UIElement на всяка линия.
            bool hasTopTier = true;

            GanttTimeScaleType scale = _viewModel.TimeScale;
            TierUnitType lowerTier;
            TierUnitType upperTier;
            switch (scale)
            {
                case GanttTimeScaleType.Weeks:
                    lowerTier = TierUnitType.Week;
                    upperTier = TierUnitType.Month;
                    break;
                case GanttTimeScaleType.TenDays:
                    lowerTier = TierUnitType.TenDay;
                    upperTier = TierUnitType.Month;
                    break;
                case GanttTimeScaleType.Months:
                    lowerTier = TierUnitType.Month;
                    upperTier = TierUnitType.Year;
                    break;
                case GanttTimeScaleType.Quarters:
                    lowerTier = TierUnitType.Quarter;
                    upperTier = TierUnitType.Year;
                    break;
                case GanttTimeScaleType.Years:
                    lowerTier = TierUnitType.Year;
                    upperTier = TierUnitType.Year;
                    hasTopTier = false;
                    break;
                // The default branch covers the day scale: days in the lower tier and weeks in the
                // upper one.
                default:
                    lowerTier = TierUnitType.Day;
                    upperTier = TierUnitType.Week;
                    break;
            }

            // When the date columns are hidden, tier cells are built from the theoretical schedule
            // numbering rather than real calendar dates.
            bool theoretic = !AreDateColumnsVisible();
            List<TierCell> lowerCells = theoretic ? BuildTheoreticalTierCells(horizonStart, day, s, lowerTier) : BuildTierCells(horizonStart, day, lowerTier);
            // The upper tier is built only if the header is at least one row tall, so a short
            // header shows just the lower tier.
            List<TierCell> upperCells = hasTopTier && headerHeight >= RowHeight ? (theoretic ? BuildTheoreticalTierCells(horizonStart, day, s, upperTier) : BuildTierCells(horizonStart, day, upperTier)) : null;

            // Start days of upper cells are collected so that the faint lower line is skipped
            // where a strong upper line will be drawn at the same x.
            HashSet<int> upperStarts = new HashSet<int>();
            if (upperCells != null)
            {
                foreach (TierCell cell in upperCells)
                {
                    upperStarts.Add(cell.StartDay);
                }
            }

            // Five separate geometries, because each one is drawn with its own brush: faint lines,
            // strong lines, row lines, lower ticks and upper dividers.
            StreamGeometry smallGeometry = new StreamGeometry();
            StreamGeometry largeGeometry = new StreamGeometry();
            StreamGeometry rowBandGeometry = new StreamGeometry();
            StreamGeometry divisorGeometry = new StreamGeometry();
            StreamGeometry topDivisorGeometry = new StreamGeometry();
            using (StreamGeometryContext smallContext = smallGeometry.Open())
            using (StreamGeometryContext largeContext = largeGeometry.Open())
            using (StreamGeometryContext rowBandContext = rowBandGeometry.Open())
            using (StreamGeometryContext divisorContext = divisorGeometry.Open())
            using (StreamGeometryContext topDivisorContext = topDivisorGeometry.Open())
            {
                foreach (TierCell cell in lowerCells)
                {
                    double x = cell.StartDay * ppd;
                    double span = (cell.EndDay - cell.StartDay) * ppd;

                    // The lower tier gets only a short tick, 6 pixels high, at the bottom of the
                    // header; the full-height line goes into the body.
                    AddLine(divisorContext, x, headerHeight - 6, x, headerHeight);
                    if (!upperStarts.Contains(cell.StartDay))
                    {
                        AddLine(smallContext, x, 0, x, height);
                    }

                    // A label is drawn only if the cell is wider than its estimated text width
                    // plus 4 pixels, so labels drop out as the scale gets denser instead of
                    // overlapping.
                    if (span >= EstimateTextWidth(cell.Label, 10) + 4)
                    {
                        TimeScaleCanvas.Children.Add(CreateCenteredText(cell.Label, x + span / 2, headerHeight - 10, TextBrush, 10, FontWeights.Normal));
                    }
                }

                if (upperCells != null)
                {
                    foreach (TierCell cell in upperCells)
                    {
                        double x = cell.StartDay * ppd;
                        double span = (cell.EndDay - cell.StartDay) * ppd;

                        // No divider is drawn at day 0, because that is the left edge of the
                        // canvas.
                        if (cell.StartDay > 0)
                        {
                            AddLine(topDivisorContext, x, 0, x, headerHeight);
                            AddLine(largeContext, x, 0, x, height);
                        }

                        // In the theoretic numbering the cell's own label is used; otherwise the
                        // label is derived from the calendar date at the cell start.
                        string label = theoretic ? cell.Label : TopTierLabel(horizonStart.AddDays(cell.StartDay), upperTier);
                        // The extra 8 pixels cover the 6-pixel left inset of the label plus a
                        // small margin.
                        if (!string.IsNullOrEmpty(label) && span >= EstimateTextWidth(label, 10.5) + 8)
                        {
                            TimeScaleCanvas.Children.Add(CreateText(label, x + 6, 3, ScaleTopTextBrush, 10.5, FontWeights.SemiBold));
                        }
                    }
                }

                // The loop runs up to and including rows.Count, so there is a line above the first
                // row and a line below the last row.
                for (int row = 0; row <= rows.Count; row++)
                {
                    AddLine(rowBandContext, 0, _rowTops[row], width, _rowTops[row]);
                }

                // Below the last real row, lines continue every RowHeight pixels down to the
                // canvas height, so the empty area keeps the row pattern.
                for (double y = _rowTops[rows.Count] + RowHeight; y <= height; y += RowHeight)
                {
                    AddLine(rowBandContext, 0, y, width, y);
                }
            }

            // The order here sets the stacking: row lines first, then faint grid lines, then
            // strong lines on top.
            GanttCanvas.Children.Add(CreateGeometryPath(rowBandGeometry, RowLineBrush, 1));
            GanttCanvas.Children.Add(CreateGeometryPath(smallGeometry, GridLineBrush, 1));
            GanttCanvas.Children.Add(CreateGeometryPath(largeGeometry, GridLineStrongBrush, 1));

            TimeScaleCanvas.Children.Add(CreateGeometryPath(divisorGeometry, AxisBrush, 1));
            TimeScaleCanvas.Children.Add(CreateGeometryPath(topDivisorGeometry, AxisBrush, 1));
            // A full-width axis line sits one pixel above the bottom of the header.
            TimeScaleCanvas.Children.Add(CreateLine(0, headerHeight - 1, width, headerHeight - 1, AxisBrush, 1));

            // Пунктирна линия на началото на графика.
            double earliestWork = (offsets[1] + lead) * ppd;
            Line startLine = CreateLine(earliestWork, 0, earliestWork, height, StartLineBrush, 1.2);
            startLine.StrokeDashArray = new DoubleCollection { 4, 3 };
            GanttCanvas.Children.Add(startLine);

            // Маркерите за прогреса се чертаят само в режимите на прогрес.
            if (progressKind != GanttProgressKind.None)
            {
                // Markers map a date to x by its calendar distance from the start date, not
                // through offsets. With lead 3 and ppd 10, the start date itself maps to (0 + 1 +
                // 3) * 10 = 40.
                DateTime progressStartDate = s.StartDate.Date;

                DrawProgressMarkers(GanttCanvas, BuildProgressMarkers(s, _viewModel.EstimatingModel, progressKind), date => ((date.Date - progressStartDate).TotalDays + 1 + lead) * ppd, 0, height, width);
            }

            // Баровете на дейностите — по един на ред, центрирани вертикално в реда.
            Dictionary<string, Rect> ganttBarRects = new Dictionary<string, Rect>();
            for (int i = 0; i < rows.Count; i++)
            {
                ScheduleActivityModel activity = rows[i];
                // Activities whose day numbers fall outside 1..days are skipped, because indexing
                // offsets with them would go past the array.
                if (activity.StartDayNumber <= 0 || activity.StartDayNumber > days || activity.FinishDayNumber > days)
                {
                    continue;
                }

                // barX is the left edge of the start day and the width reaches the right edge of
                // the finish day, with a minimum of 2 pixels. For example, offsets[5] = 6 and
                // offsets[8] = 11 with lead 3 and ppd 10 give barX 90 and a right edge of (11 + 1
                // + 3) * 10 = 150, so the width is 60.
                double barX = (offsets[activity.StartDayNumber] + lead) * ppd;
                double barWidth = Math.Max((offsets[activity.FinishDayNumber] + 1 + lead) * ppd - barX, 2);
                double top = _rowTops[i];
                double barCenterY = top + _rowHeights[i] / 2;

                if (activity.IsBranch)
                {
                    // Групова дейност — обобщаваща лента; прогресът ѝ се показва само в режимите за прогрес.
                    DrawSummaryBar(barX, barCenterY, barWidth);

                    // In progress modes the right-hand slot belongs to the percentage text, so the
                    // right bar text is suppressed and only the left text is drawn.
                    if (progressKind != GanttProgressKind.None)
                    {
                        double progressPercent = ProgressPercentOf(activity, progressKind);
                        Rectangle progressPart = CreateSummaryProgress(barX, barWidth, progressPercent, barCenterY);
                        if (progressPart != null)
                            GanttCanvas.Children.Add(progressPart);

                        if (ppd >= 6)
                            DrawBarTexts(activity, summaryLeft, ScheduleBarTextType.None, barX, barWidth, barCenterY);

                        DrawProgressText(GanttCanvas, progressPercent, barX + barWidth, barCenterY);
                    }
                    else if (ppd >= 6)
                        DrawBarTexts(activity, summaryLeft, summaryRight, barX, barWidth, barCenterY);
                }
                else
                {
                    Brush fill;
                    Brush border;
                    ScheduleBarKind kind;
                    // Critical takes precedence over custom, and custom over normal. The chosen
                    // kind also decides the texts and the tag used by the style dialog.
                    if (activity.IsCritical)
                    {
                        fill = criticalFill;
                        border = criticalBorder;
                        kind = ScheduleBarKind.Critical;
                    }
                    else if (activity.ShowsAsCustom)
                    {
                        fill = customFill;
                        border = customBorder;
                        kind = ScheduleBarKind.Custom;
                    }
                    else
                    {
                        fill = normalFill;
                        border = normalBorder;
                        kind = ScheduleBarKind.Normal;
                    }

                    // barFill keeps the solid colour even after fill is switched to the light
                    // variant below; in progress modes the done part and completed milestones are
                    // drawn with it.
                    Brush barFill = fill;
                    double progressPercent = ProgressPercentOf(activity, progressKind);

                    // В режимите на прогрес барът е в светлия цвят, а изпълнената част — в плътния.
                    if (progressKind != GanttProgressKind.None)
                    {
                        switch (kind)
                        {
                            case ScheduleBarKind.Custom:
                                fill = customBrightFill;
                                break;
                            case ScheduleBarKind.Critical:
                                fill = criticalBrightFill;
                                break;
                            default:
                                fill = normalBrightFill;
                                break;
                        }
                    }

                    // Placeholder {7} inserts the split gap after the day count, and {9} adds a
                    // delay line for a positive DelayDays or an advance line for a negative one,
                    // with the sign flipped so the number shows as positive. A null or zero
                    // DelayDays adds nothing.
                    string tooltip = string.Format(
                        "{0}. {1}\nОт {2:yyyy-MM-dd} до {3:yyyy-MM-dd} ({4} дни{7})\nРаботници: {5}\nРезерв: {6} дни\nИзпълнение: {8:0.##}%{9}",
                        activity.Number,
                        activity.EditableName,
                        DateOfScheduleDay(s, activity.StartDayNumber),
                        DateOfScheduleDay(s, activity.FinishDayNumber),
                        FormatDays(activity.DurationDays),
                        activity.Workers,
                        FormatDays(activity.TotalFloat),
                        activity.HasSplits ? string.Format(", прекъсвания {0} дни", FormatDays(activity.GapDays)) : string.Empty,
                        activity.PercentComplete,
                        activity.DelayDays != null && activity.DelayDays > 0 ? string.Format("\nЗакъснение: {0:0.#} дни", activity.DelayDays) :
                            (activity.DelayDays != null && activity.DelayDays < 0 ? string.Format("\nИзпреварване: {0:0.#} дни", -activity.DelayDays) : string.Empty));

                    if (activity.IsMilestone)
                    {
                        // The diamond is placed from EarlyFinish rather than from the start day,
                        // so it sits at the end of its finish day.
                        double centerX = MilestoneX(activity.EarlyFinish, offsets, lead, ppd);
                        // В режимите на прогрес изпълненото събитие е в плътния цвят.
                        Polygon diamond = CreateMilestoneDiamond(centerX, barCenterY, 8, progressKind != GanttProgressKind.None && progressPercent >= 100 ? barFill : fill, border);
                        diamond.ToolTip = string.Format(
                            "{0}. {1}\nСъбитие на {2:yyyy-MM-dd}\nРезерв: {3} дни",
                            activity.Number,
                            activity.EditableName,
                            DateOfScheduleDay(s, activity.FinishDayNumber),
                            FormatDays(activity.TotalFloat));

                        diamond.Cursor = Cursors.Hand;
                        // The tag is the bare kind rather than a GanttBarTag, and no button-down
                        // handler is attached, so a click on a milestone only opens the style
                        // dialog.
                        diamond.Tag = kind;
                        diamond.MouseLeftButtonUp += Bar_MouseLeftButtonUp;
                        GanttCanvas.Children.Add(diamond);

                        if (ppd >= 6)
                        {
                            ScheduleBarTextType milestoneLeftBase;
                            switch (kind)
                            {
                                case ScheduleBarKind.Custom:
                                    milestoneLeftBase = customLeft;
                                    break;
                                case ScheduleBarKind.Critical:
                                    milestoneLeftBase = criticalLeft;
                                    break;
                                default:
                                    milestoneLeftBase = normalLeft;
                                    break;
                            }

                            ScheduleBarTextType milestoneLeft = milestoneLeftBase;
                            ScheduleBarTextType milestoneRightBase;
                            switch (kind)
                            {
                                case ScheduleBarKind.Custom:
                                    milestoneRightBase = customRight;
                                    break;
                                case ScheduleBarKind.Critical:
                                    milestoneRightBase = criticalRight;
                                    break;
                                default:
                                    milestoneRightBase = normalRight;
                                    break;
                            }

                            // Texts are placed as if the milestone were a bar TaskBarHeight wide
                            // centred on the diamond, so labels clear its points.
                            DrawBarTexts(activity, milestoneLeft, progressKind != GanttProgressKind.None ? ScheduleBarTextType.None : milestoneRightBase, centerX - TaskBarHeight / 2, TaskBarHeight, barCenterY);
                        }

                        if (progressKind != GanttProgressKind.None)
                            DrawProgressText(GanttCanvas, progressPercent, centerX + TaskBarHeight / 2, barCenterY);

                        if (progressKind == GanttProgressKind.Execution && activity.DelayDays != null && activity.DelayDays > 0)
                        {
                            // The delay line runs from the diamond's right tip to the status date
                            // at (StatusOffset + lead) * ppd. The helper may return null, and then
                            // nothing is added.
                            Line delayLine = CreateDelayLine(centerX + TaskBarHeight / 2, (s.StatusOffset + lead) * ppd, barCenterY);
                            if (delayLine != null)
                                GanttCanvas.Children.Add(delayLine);
                        }

                        // For links, the milestone is a TaskBarHeight-wide box around the diamond,
                        // spanning the full row height.
                        ganttBarRects[activity.Guid] = new Rect(centerX - TaskBarHeight / 2, top, TaskBarHeight, _rowHeights[i]);
                    }
                    else
                    {
                        // Сегментите се чертаят в календарните дни, в които се работят.
                        List<ScheduleSegment> segments = activity.GetSegments();
                        // segmentIndex travels in the tag so a handler can tell which split piece
                        // was hit. previousEnd starts as NaN so that no leader is drawn before the
                        // first segment.
                        int segmentIndex = 0;
                        double previousEnd = double.NaN;

                        // Изпълнената дължина се разпределя по сегментите подред.
                        double doneLength = activity.DurationDays * activity.PercentComplete / 100.0;
                        double planDoneLength = activity.DurationDays * progressPercent / 100.0;

                        foreach (ScheduleSegment segment in segments)
                        {
                            // Segment times count working days from the activity start. The 1e-9
                            // keeps a value such as 2.9999999 from flooring to 2.
                            int segmentStartDay = (int)Math.Floor(segment.Start + 1e-9);
                            int segmentStartNumber = activity.StartDayNumber + segmentStartDay;
                            // The segment covers at least one day. For example, StartDayNumber 10
                            // with Start 0 and Finish 2.5 gives day numbers 10 to 10 + 3 - 1 = 12.
                            int segmentEndNumber = activity.StartDayNumber + Math.Max(SchedulingCalculator.CeilingDays(segment.Finish), segmentStartDay + 1) - 1;
                            // Both ends are clamped into 1..days, and the end is never before the
                            // start, so offsets is always indexed in range.
                            segmentStartNumber = Math.Min(Math.Max(segmentStartNumber, 1), days);
                            segmentEndNumber = Math.Min(Math.Max(segmentEndNumber, segmentStartNumber), days);

                            double segmentX = (offsets[segmentStartNumber] + lead) * ppd;
                            double segmentWidth = Math.Max((offsets[segmentEndNumber] + 1 + lead) * ppd - segmentX, 2);

                            // A dotted leader bridges the gap only when this segment begins to the
                            // right of the previous one. It is not hit-testable, so it never
                            // captures clicks meant for bars.
                            if (!double.IsNaN(previousEnd) && segmentX > previousEnd)
                            {
                                Line leader = CreateLine(previousEnd, barCenterY, segmentX, barCenterY, border, 1.2);
                                leader.StrokeDashArray = new DoubleCollection { 1.5, 2 };
                                leader.IsHitTestVisible = false;
                                GanttCanvas.Children.Add(leader);
                            }

                            // The ring is added before the bar so that it sits underneath it.
                            if (selectedRows.Contains(activity))
                            {
                                GanttCanvas.Children.Add(CreateSelectionRing(segmentX, segmentWidth, barCenterY));
                            }

                            Rectangle taskRect = CreateTaskBar(segmentX, segmentWidth, barCenterY, fill, border);
                            taskRect.ToolTip = tooltip;
                            taskRect.Cursor = Cursors.Hand;
                            taskRect.Tag = new GanttBarTag { Kind = kind, Activity = activity, SegmentIndex = segmentIndex };
                            // Only task segments get the button-down handler; summary parts and
                            // milestones react to button-up alone.
                            taskRect.MouseLeftButtonDown += Bar_MouseLeftButtonDown;
                            taskRect.MouseLeftButtonUp += Bar_MouseLeftButtonUp;
                            GanttCanvas.Children.Add(taskRect);

                            // The remaining done length is passed by ref, so the segments share it
                            // in order: each call can take its part and leave the rest for the
                            // next. In progress modes the planned length is used with the solid
                            // fill; otherwise PercentComplete drives a plain overlay.
                            Rectangle progressRect = progressKind != GanttProgressKind.None ? CreateProgressDone(segmentX, segmentWidth, segment.Length, ref planDoneLength, barCenterY, barFill, border) : CreateProgressOverlay(segmentX, segmentWidth, segment.Length, ref doneLength, barCenterY);
                            if (progressRect != null)
                            {
                                GanttCanvas.Children.Add(progressRect);
                            }

                            previousEnd = segmentX + segmentWidth;
                            segmentIndex++;
                        }

                        if (ppd >= 6)
                        {
                            ScheduleBarTextType barLeftBase;
                            switch (kind)
                            {
                                case ScheduleBarKind.Custom:
                                    barLeftBase = customLeft;
                                    break;
                                case ScheduleBarKind.Critical:
                                    barLeftBase = criticalLeft;
                                    break;
                                default:
                                    barLeftBase = normalLeft;
                                    break;
                            }

                            ScheduleBarTextType barLeft = barLeftBase;
                            ScheduleBarTextType barRightBase;
                            switch (kind)
                            {
                                case ScheduleBarKind.Custom:
                                    barRightBase = customRight;
                                    break;
                                case ScheduleBarKind.Critical:
                                    barRightBase = criticalRight;
                                    break;
                                default:
                                    barRightBase = normalRight;
                                    break;
                            }
                            // Texts are positioned on the whole span from barX, not on a single
                            // segment, so split bars get one label on each side.
                            DrawBarTexts(activity, barLeft, progressKind != GanttProgressKind.None ? ScheduleBarTextType.None : barRightBase, barX, barWidth, barCenterY);
                        }

                        if (progressKind != GanttProgressKind.None)
                            DrawProgressText(GanttCanvas, progressPercent, barX + barWidth, barCenterY);

                        if (progressKind == GanttProgressKind.Execution && activity.DelayDays != null && activity.DelayDays > 0)
                        {
                            // The delay line needs ProgressEndOffset as its left end; without it
                            // no line is drawn, even when there is a delay.
                            if (activity.ProgressEndOffset != null)
                            {
                                Line delayLine = CreateDelayLine((activity.ProgressEndOffset.Value + lead) * ppd, (s.StatusOffset + lead) * ppd, barCenterY);
                                if (delayLine != null)
                                    GanttCanvas.Children.Add(delayLine);
                            }
                        }

                        // The link box spans the whole bar, including any gaps between segments.
                        ganttBarRects[activity.Guid] = new Rect(barX, top, barWidth, _rowHeights[i]);
                    }
                }
            }

            // Взаимовръзки между баровете.
            Dictionary<string, ScheduleActivityModel> orderedByGuid = new Dictionary<string, ScheduleActivityModel>();
            // Group rows are left out, so the lookup used for link colouring holds only tasks and
            // milestones.
            foreach (ScheduleActivityModel activity in rows)
            {
                if (!activity.IsBranch)
                {
                    orderedByGuid[activity.Guid] = activity;
                }
            }

            foreach (ScheduleActivityModel activity in rows)
            {
                Rect successorRect;
                // Group rows and activities without a drawn rectangle are skipped as successors.
                if (activity.IsBranch || !ganttBarRects.TryGetValue(activity.Guid, out successorRect))
                {
                    continue;
                }

                foreach (ScheduleLinkModel link in activity.Links)
                {
                    Rect predecessorRect;
                    // Links whose predecessor has no rectangle are dropped, for example when it is
                    // hidden or out of range.
                    if (!ganttBarRects.TryGetValue(link.PredecessorGuid, out predecessorRect))
                    {
                        continue;
                    }

                    ScheduleActivityModel predecessor;
                    orderedByGuid.TryGetValue(link.PredecessorGuid, out predecessor);
                    // A link is drawn as critical only if both ends are critical; a predecessor
                    // missing from the lookup makes it non-critical.
                    bool criticalLink = predecessor != null && predecessor.IsCritical && activity.IsCritical;

                    DrawLink(predecessorRect, successorRect, link.LinkType, criticalLink, link.IsOrganizational);
                }
            }
        }


    // ---- Помощни: обобщаваща лента на групова дейност.
    private void DrawSummaryBar(double barX, double rowCenter, double barWidth)
    {
        // Reads _summaryBarBrush, so it must run after DrawGantt has set the brush for the current
        // draw.
        AddSummaryPart(CreateSummaryBar(barX, rowCenter, barWidth, _summaryBarBrush));
    }




    // Текстовете вляво и вдясно от бара според избраното в настройките за външен вид.
    private void DrawBarTexts(ScheduleActivityModel activity, ScheduleBarTextType leftType, ScheduleBarTextType rightType, double barX, double barWidth, double rowCenter)
    {
        // An empty or null text value draws nothing, so a side set to show nothing adds no
        // element.
        string leftText = BarTextValue(activity, leftType);
        if (!string.IsNullOrEmpty(leftText))
        {
            // The left text is right-aligned to end 6 pixels before the bar, and the right text
            // starts 6 pixels after its end; both are raised 8 pixels from the row centre.
            GanttCanvas.Children.Add(CreateRightText(leftText, barX - 6, rowCenter - 8, MutedTextBrush, 11, FontWeights.Normal));
        }

        string rightText = BarTextValue(activity, rightType);
        if (!string.IsNullOrEmpty(rightText))
        {
            GanttCanvas.Children.Add(CreateText(rightText, barX + barWidth + 6, rowCenter - 8, MutedTextBrush, 11, FontWeights.Normal));
        }
    }

    // Клик върху бара показва диалога за външен вид за съответния вид бар.
    private void AddSummaryPart(Shape part)
    {
        // The part is tagged with the Summary kind, so a click opens the dialog for summary bars.
        part.Cursor = Cursors.Hand;
        part.Tag = ScheduleBarKind.Summary;
        part.MouseLeftButtonUp += Bar_MouseLeftButtonUp;
        GanttCanvas.Children.Add(part);
    }

    /// <summary>
    /// The handler serves task segments, milestones and summary parts alike; the kind is taken from
    /// whichever tag shape the element carries.
    /// </summary>
    private void Bar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement element = sender as FrameworkElement;
        if (element == null || _viewModel == null)
        {
            return;
        }

        // Край на влачене — без диалог.
        if (_barGesture != null)
        {
            e.Handled = true;
            return;
        }

        GanttBarTag tag = element.Tag as GanttBarTag;
        // A GanttBarTag gives its Kind and a bare ScheduleBarKind tag is used as it is; any other
        // tag falls back to Normal.
        ScheduleBarKind kind = tag != null ? tag.Kind : (element.Tag is ScheduleBarKind ? (ScheduleBarKind)element.Tag : ScheduleBarKind.Normal);
        ShowBarStyles(kind);
        e.Handled = true;
    }

    /// <summary>Отваря диалога за външен вид на баровете и при потвърждение прерисува диаграмите.</summary>
    private void ShowBarStyles(ScheduleBarKind kind)
    {
        BarStylesView view = new BarStylesView(_viewModel.Scheduling, kind);
        // The dialog is modal, so the code below runs only after it closes.
        view.ShowDialog();

        // Only an explicit confirmation redraws; cancelling or closing the window, which leaves
        // DialogResult false or null, changes nothing.
        if (view.DialogResult == true)
        {
            _viewModel.NotifyViewChanged();
            RedrawDiagrams();
        }
    }




    /// <summary>
    /// x-координатата на събитие в момент <paramref name="time"/> в диаграмата.
    /// </summary>
    internal static double MilestoneX(double time, int[] offsets, double lead, double ppd)
    {
        // The time is rounded to a whole day number. Zero or negative times sit at the left edge
        // of day 1; other times sit at the right edge of their day, clamped to the last offset.
        // For example, time 4.4 becomes 4, and with offsets[4] = 5, lead 3 and ppd 10 that gives
        // (5 + 1 + 3) * 10 = 90.
        int time0 = (int)Math.Round(time);
        if (time0 <= 0)
        {
            return (offsets[1] + lead) * ppd;
        }

        time0 = Math.Min(time0, offsets.Length - 1);
        return (offsets[time0] + 1 + lead) * ppd;
    }

    /// <summary>Парсва въведена дата; без година се взема текущата.</summary>
    internal static bool TryParseUserDate(string input, out DateTime date)
    {
        // Null is treated as empty. Surrounding whitespace and trailing dots are removed, so
        // "5.3." and "5.3" parse alike.
        string text = (input ?? string.Empty).Trim().TrimEnd('.');
        // The full formats are tried first. If none matches, the current year is appended and
        // "d.M.yyyy" is tried, so a day and month alone resolve within this year.
        if (DateTime.TryParseExact(text, StatusDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
            || DateTime.TryParseExact(text + "." + DateTime.Today.Year, "d.M.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            // Any time part is dropped, so callers always get midnight of the parsed day.
            date = date.Date;
            return true;
        }

        // On failure the out date holds the value TryParseExact left in it, so callers should rely
        // only on the return value.
        return false;
    }

    /// <summary>
    /// Текущият режим на прогрес в диаграмата.
    /// </summary>
    private SchedulingView.GanttProgressKind CurrentProgressKind()
    {
        // With no view model the mode is None. Execution is checked before Acting, so it wins if
        // both flags are set.
        if (_viewModel == null)
            return SchedulingView.GanttProgressKind.None;

        if (_viewModel.IsExecutionProgressMode)
            return SchedulingView.GanttProgressKind.Execution;
        if (_viewModel.IsActingProgressMode)
            return SchedulingView.GanttProgressKind.Acting;
        return SchedulingView.GanttProgressKind.None;
    }

    /// <summary>Процентът на изпълнение за режима на прогрес — от 0 до 100.</summary>
    internal static double ProgressPercentOf(ScheduleActivityModel activity, GanttProgressKind kind)
    {
        double value;
        switch (kind)
        {
            case GanttProgressKind.Acting:
                value = activity.ActedPercent;
                break;
            case GanttProgressKind.Execution:
                value = activity.ExecutedPercent;
                break;
            default:
                value = 0;
                break;
        }

        // Values are clamped into 0..100, so 120 gives 100 and -5 gives 0; the None mode always
        // yields 0.
        return Math.Max(0, Math.Min(100, value));
    }
}
}
