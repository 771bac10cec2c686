/*
 * Rebuilds WPF canvases from a scheduling model with static routines: one draws a fixed-column
 * table beside a day timeline, with a month tier and run bars per machine type; the other stacks
 * one step diagram per type and then a bar summary. Both clear the canvas and call
 * SchedulingCalculator.BuildMachineUsage first, so each call redraws everything and keeps no state
 * between calls. Both take the timeline length from the longest Profile and total MachineDays,
 * NormShifts and ShortageShifts for a header line. Layout sizes such as DayWidth, RowHeight and
 * TaskBarHeight come from the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PECommon;
using PECore;
using PEModel;

namespace PESchedulingView
{
    public partial class SchedulingView : UserControl
    {
        /// <summary>
        /// Replaces the canvas content with the schedule table. When showDates is true, the upper
        /// header tier uses calendar month labels; otherwise it uses numbered theoretical months.
        /// Canvas Width and Height are set from the computed right and bottom edges.
        /// </summary>
        internal static void DrawMachineScheduleTo(Canvas canvas, SchedulingModel scheduling, bool showDates)
        {
            canvas.Children.Clear();
            List<SchedulingCalculator.MachineUsage> usage = SchedulingCalculator.BuildMachineUsage(scheduling);
            canvas.Children.Add(CreateText("График на механизацията", TaskBarHeight, TaskBarHeight, TextBrush, 13d, FontWeights.SemiBold));
            // With no usage entries only the title and a message are drawn, and the canvas size is
            // left unchanged.
            if (usage.Count == 0)
            {
                DrawNoDataMessage(canvas, "В графика няма механизация — машините на дейностите се задават от диалога „Задача“, раздел „Механизация“.");
                return;
            }
            // timelineDays ends as the largest Profile.Count and sets the width of the day grid;
            // the three totals feed the summary line.
            int timelineDays = 0;
            int totalMachineDays = 0;
            double totalNormShifts = 0d;
            double totalShortage = 0d;
            foreach (SchedulingCalculator.MachineUsage u in usage)
            {
                totalMachineDays += u.MachineDays;
                totalNormShifts += u.NormShifts;
                totalShortage += u.ShortageShifts;
                if (u.Profile.Count > timelineDays)
                {
                    timelineDays = u.Profile.Count;
                }
            }
            // Only the unit word depends on CalendarType; the numbers shown are always
            // schedule-day counts.
            string dayKind = ((scheduling.CalendarType == ScheduleCalendarType.WorkingDays) ? "работни дни" : "календарни дни");
            // The shortage part appears only when the total shortage is positive, and then the
            // whole line switches to CriticalBrush.
            canvas.Children.Add(CreateText(string.Format(
                "Видове механизация: {0}   ·   Машинодни на обекта: {1}   ·   Машиносмени по норма: {2:0.##}{3}   ·   Обща продължителност: {4} {5}",
                usage.Count, totalMachineDays, totalNormShifts,
                (totalShortage > 0d) ? string.Format("   ·   Недостиг: {0:0.##} маш.см.", totalShortage) : string.Empty,
                timelineDays, dayKind), TaskBarHeight, 40d, (totalShortage > 0d) ? CriticalBrush : MutedTextBrush, 11d, FontWeights.Normal));

            // Ten columns whose order must match columnHeaders and the eight data cells, because
            // the row loop reads columnWidths[cell + 2]. The start-day and end-day columns reuse
            // NetworkMargin as their width.
            double[] columnWidths = new double[10] { 34, 230, 46, 56, 70, 70, 66, NetworkMargin, NetworkMargin, 68 };
            string[] columnHeaders = new string[10] { "№", "Вид механизация", "Мярка", "Макс.\nбр.", "Маш.дни\nна обекта", "Маш.см.\nпо норма", "Недостиг\nмаш.см.", "Ден\nначало", "Ден\nкрай", "Дни в\nработа" };
            double tableLeft = TaskBarHeight;
            double columnsWidth = 0d;
            foreach (double width in columnWidths)
            {
                columnsWidth += width;
            }
            // The fixed widths add up to 640 + 2 × NetworkMargin, so day index 0 of the timeline
            // starts at TaskBarHeight plus that sum, and each day adds one DayWidth.
            double left = tableLeft + columnsWidth;
            double right = left + timelineDays * DayWidth;
            // The tier row is 22 px high at y 78 and the day-number row is 20 px high, so the body
            // starts at 120 with one RowHeight per machine type. The canvas keeps a 40 px right
            // margin and 70 px below the body for the legend.
            double headerTop = 78d;
            double tierHeight = 22d;
            double dayRowHeight = 20d;
            double bodyTop = headerTop + tierHeight + dayRowHeight;
            double bodyBottom = bodyTop + usage.Count * RowHeight;
            canvas.Width = right + 40d;
            canvas.Height = bodyBottom + 70d;

            // Each tier cell covers the zero-based half-open day range [StartDay, EndDay).
            // Neighbouring cells share an edge, and the last cell always ends at timelineDays.
            List<TierCell> tiers = new List<TierCell>();
            if (showDates)
            {
                // Day indices are zero-based while DateOfScheduleDay takes one-based day numbers,
                // hence the + 1. If schedule day 4 is the first day in a new month, day is 3, the
                // cell [0, 3) is closed and the next cell starts at 3.
                int tierStart = 0;
                DateTime tierDate = DateOfScheduleDay(scheduling, 1);
                for (int day = 1; day < timelineDays; day++)
                {
                    DateTime date = DateOfScheduleDay(scheduling, day + 1);
                    if (date.Year != tierDate.Year || date.Month != tierDate.Month)
                    {
                        tiers.Add(new TierCell
                        {
                            StartDay = tierStart,
                            EndDay = day,
                            Label = TopTierLabel(tierDate, TierUnitType.Month)
                        });
                        tierStart = day;
                        tierDate = date;
                    }
                }
                // The closing cell is always added, so even a one-day timeline gets one tier cell.
                tiers.Add(new TierCell
                {
                    StartDay = tierStart,
                    EndDay = timelineDays,
                    Label = TopTierLabel(tierDate, TierUnitType.Month)
                });
            }
            else
            {
                // Without dates, months are counted from the date of schedule day 1 by
                // TheoreticalPeriodIndex. Labels show periodIndex + 1, so the first cell is
                // labelled with 0 + 1.
                DateTime refStart = DateOfScheduleDay(scheduling, 1);
                int periodStart = 0;
                int periodIndex = 0;
                for (int day = 1; day < timelineDays; day++)
                {
                    int index = SchedulingCalculator.TheoreticalPeriodIndex(DateOfScheduleDay(scheduling, day + 1), refStart, FinancialPeriodType.Month);
                    if (index != periodIndex)
                    {
                        tiers.Add(new TierCell
                        {
                            StartDay = periodStart,
                            EndDay = day,
                            Label = TheoreticalLabel(periodIndex + 1, TierUnitType.Month)
                        });
                        periodStart = day;
                        periodIndex = index;
                    }
                }
                tiers.Add(new TierCell
                {
                    StartDay = periodStart,
                    EndDay = timelineDays,
                    Label = TheoreticalLabel(periodIndex + 1, TierUnitType.Month)
                });
            }
            // With dates, a label wider than the cell minus 8 px is replaced by TierLabel for the
            // cell's start date. Any label whose estimated width still exceeds the cell minus 4 px
            // is not drawn at all.
            foreach (TierCell tier in tiers)
            {
                double x0 = left + tier.StartDay * DayWidth;
                double x1 = left + tier.EndDay * DayWidth;
                string label = tier.Label;
                if (showDates && EstimateTextWidth(label, 9.5d) > x1 - x0 - 8d)
                {
                    label = TierLabel(DateOfScheduleDay(scheduling, tier.StartDay + 1), TierUnitType.Month);
                }
                if (EstimateTextWidth(label, 9.5d) <= x1 - x0 - 4d)
                {
                    canvas.Children.Add(CreateCenteredText(label, (x0 + x1) / 2d, headerTop + tierHeight / 2d, TextBrush, 9.5d, FontWeights.SemiBold));
                }
            }
            // Day numbers are one-based and centred in their DayWidth column.
            for (int day = 0; day < timelineDays; day++)
            {
                canvas.Children.Add(CreateCenteredText((day + 1).ToString(), left + (double)day * DayWidth + DayWidth / 2d, headerTop + tierHeight + dayRowHeight / 2d, TextBrush, 8.5d, FontWeights.Normal));
            }
            // Days that start or end a tier cell get a full-height strong line from headerTop. All
            // other days get a normal line that starts below the tier row.
            HashSet<int> tierBoundaries = new HashSet<int>();
            foreach (TierCell tier in tiers)
            {
                tierBoundaries.Add(tier.StartDay);
                tierBoundaries.Add(tier.EndDay);
            }
            // Only inner boundaries 1 to timelineDays − 1 are drawn here; the outer edges at left
            // and right are drawn as axes at the end.
            for (int day = 1; day < timelineDays; day++)
            {
                double x = left + (double)day * DayWidth;
                if (tierBoundaries.Contains(day))
                {
                    canvas.Children.Add(CreateLine(x, headerTop, x, bodyBottom, GridLineStrongBrush, 1d));
                }
                else
                {
                    canvas.Children.Add(CreateLine(x, headerTop + tierHeight, x, bodyBottom, GridLineBrush, 1d));
                }
            }
            // This line separates the tier row from the day-number row and spans only the
            // timeline.
            canvas.Children.Add(CreateLine(left, headerTop + tierHeight, right, headerTop + tierHeight, GridLineBrush, 1d));
            double columnX = tableLeft;
            // Column 0 gets no separator because the left axis covers it. Each header is centred
            // over both header rows (42 px), and TextAlignment centres the two lines of the
            // headers that contain a line break.
            for (int col = 0; col < columnWidths.Length; col++)
            {
                if (col > 0)
                {
                    canvas.Children.Add(CreateLine(columnX, headerTop, columnX, bodyBottom, GridLineBrush, 1d));
                }
                TextBlock header = CreateCenteredText(columnHeaders[col], columnX + columnWidths[col] / 2d, headerTop + (tierHeight + dayRowHeight) / 2d, TextBrush, 9.5d, FontWeights.SemiBold);
                header.TextAlignment = TextAlignment.Center;
                canvas.Children.Add(header);
                columnX += columnWidths[col];
            }
            for (int row = 0; row < usage.Count; row++)
            {
                SchedulingCalculator.MachineUsage u = usage[row];
                double rowTop = bodyTop + (double)row * RowHeight;
                // rowMid, 13 px below the row top, is the vertical centre used for every text in
                // the row.
                double rowMid = rowTop + 13d;
                if (row > 0)
                {
                    canvas.Children.Add(CreateLine(tableLeft, rowTop, right, rowTop, RowLineBrush, 1d));
                }
                canvas.Children.Add(CreateCenteredText((row + 1).ToString(), tableLeft + columnWidths[0] / 2d, rowMid, TextBrush, 10d, FontWeights.Normal));
                TextBlock nameText = CreateText(u.Name, tableLeft + columnWidths[0] + 6d, rowTop + 6d, TextBrush, 10.5d, FontWeights.Normal);
                nameText.Width = columnWidths[1] - 12d;
                nameText.TextTrimming = TextTrimming.CharacterEllipsis;
                canvas.Children.Add(nameText);
                // These eight cells fill columns 2 to 9. Cell 4 is the shortage column: it shows a
                // dash when the row has no shortage, and otherwise its value in CriticalBrush and
                // semi-bold.
                string[] cells = new string[8]
                {
                    "бр.",
                    u.Peak.ToString(),
                    u.MachineDays.ToString(),
                    u.NormShifts.ToString("0.##"),
                    (u.ShortageShifts > 0d) ? u.ShortageShifts.ToString("0.##") : "—",
                    u.FirstDay.ToString(),
                    u.LastDay.ToString(),
                    u.SpanDays.ToString()
                };
                double cellX = tableLeft + columnWidths[0] + columnWidths[1];
                for (int cell = 0; cell < cells.Length; cell++)
                {
                    bool highlight = cell == 4 && u.ShortageShifts > 0d;
                    canvas.Children.Add(CreateCenteredText(cells[cell], cellX + columnWidths[cell + 2] / 2d, rowMid, highlight ? CriticalBrush : TextBrush, 10d, highlight ? FontWeights.SemiBold : FontWeights.Normal));
                    cellX += columnWidths[cell + 2];
                }
                // Each row takes its colour from the palette by row index, with a border darkened
                // by 0.25.
                Color baseColor = PaletteColorOf(row);
                Brush border = CreateBarSolid(Darken(baseColor, 0.25));
                // Run-length pass over Profile: consecutive days with the same machine count
                // become one rectangle. The loop goes one step past the last day with the count
                // forced to 0, which flushes the final run. For the profile [0,2,2,1,0] this gives
                // a run at day 1, two days wide with count 2, and a run at day 3, one day wide
                // with count 1; zero runs are skipped.
                int runStart = 0;
                int runCount = 0;
                for (int day = 0; day <= timelineDays; day++)
                {
                    int count = ((day < timelineDays) ? u.Profile[day] : 0);
                    if (count != runCount)
                    {
                        if (runCount > 0)
                        {
                            canvas.Children.Add(CreateMachineRun(left + (double)runStart * DayWidth, rowTop, (double)(day - runStart) * DayWidth, baseColor, border, runCount, u.Peak));
                        }
                        runStart = day;
                        runCount = count;
                    }
                }
            }
            // The frame lines are added last, so they are drawn over the grid lines and bars,
            // since later canvas children render on top.
            canvas.Children.Add(CreateLine(tableLeft, headerTop, right, headerTop, AxisBrush, 1d));
            canvas.Children.Add(CreateLine(tableLeft, bodyTop, right, bodyTop, AxisBrush, 1d));
            canvas.Children.Add(CreateLine(tableLeft, bodyBottom, right, bodyBottom, AxisBrush, 1d));
            canvas.Children.Add(CreateLine(tableLeft, headerTop, tableLeft, bodyBottom, AxisBrush, 1d));
            canvas.Children.Add(CreateLine(left, headerTop, left, bodyBottom, AxisBrush, 1d));
            canvas.Children.Add(CreateLine(right, headerTop, right, bodyBottom, AxisBrush, 1d));
            canvas.Children.Add(CreateText("Наситеност на цвета = брой машини (по-тъмно = повече)", tableLeft, bodyBottom + 12d, MutedTextBrush, 10d, FontWeights.Normal));
        }

        /// <summary>
        /// Colour intensity is count / peak, and the fill is lightened by 0.45 × (1 − intensity).
        /// With peak 4, a count of 1 gives intensity 0.25 and lightens the colour by 0.3375, while
        /// a count of 4 keeps the base colour. A peak of 0 is treated as full intensity, the width
        /// is at least 1 px, and the bar sits 5 px below the row top.
        /// </summary>
        private static Rectangle CreateMachineRun(double x, double rowTop, double width, Color baseColor, Brush border, int count, int peak)
        {
            double intensity = ((peak > 0) ? ((double)count / (double)peak) : 1d);
            Rectangle rectangle = new Rectangle
            {
                Width = Math.Max(width, 1d),
                Height = TaskBarHeight,
                Fill = CreateBarSolid(Lighten(baseColor, 0.45 * (1d - intensity))),
                Stroke = border,
                StrokeThickness = 1d
            };
            Canvas.SetLeft(rectangle, x);
            Canvas.SetTop(rectangle, rowTop + 5d);
            return rectangle;
        }

        /// <summary>
        /// Replaces the canvas content with one step diagram per machine type and a horizontal bar
        /// summary. When showDates is true, a dd.MM label is added under each day label. Canvas
        /// width covers the wider of the widest diagram and the summary area.
        /// </summary>
        internal static void DrawMachineDiagramsTo(Canvas canvas, SchedulingModel scheduling, bool showDates)
        {
            canvas.Children.Clear();
            List<SchedulingCalculator.MachineUsage> usage = SchedulingCalculator.BuildMachineUsage(scheduling);
            canvas.Children.Add(CreateText("Диаграми на механизацията по видове", TaskBarHeight, TaskBarHeight, TextBrush, 13d, FontWeights.SemiBold));
            if (usage.Count == 0)
            {
                DrawNoDataMessage(canvas, "В графика няма механизация — машините на дейностите се задават от диалога „Задача“, раздел „Механизация“.");
                return;
            }

            int timelineDays = 0;
            int totalMachineDays = 0;
            double totalNormShifts = 0d;
            double totalShortage = 0d;
            foreach (SchedulingCalculator.MachineUsage u in usage)
            {
                totalMachineDays += u.MachineDays;
                totalNormShifts += u.NormShifts;
                totalShortage += u.ShortageShifts;
                if (u.Profile.Count > timelineDays)
                {
                    timelineDays = u.Profile.Count;
                }
            }
            canvas.Children.Add(CreateText(string.Format(
                "Видове механизация: {0}   ·   Машинодни на обекта: {1}   ·   Машиносмени по норма: {2:0.##}{3}",
                usage.Count, totalMachineDays, totalNormShifts,
                (totalShortage > 0d) ? string.Format("   ·   Недостиг: {0:0.##} маш.см.", totalShortage) : string.Empty),
                TaskBarHeight, 40d, (totalShortage > 0d) ? CriticalBrush : MutedTextBrush, 11d, FontWeights.Normal));

            // The false variants are used for the parts of a diagram at or below the average, and
            // the true variants for the parts above it.
            Brush workforceFill = WorkforceFillOf(scheduling, false);
            Brush pressureFill = WorkforceFillOf(scheduling, true);
            Brush workforceLine = WorkforceLineOf(scheduling, false);
            Brush pressureLine = WorkforceLineOf(scheduling, true);

            // A left edge of 50 px leaves room for the tick labels, which are right-aligned at
            // left − 5.
            const double left = 50d;
            const double top = 74d;
            double maxDiagramRight = 0d;
            double y = top;

            for (int i = 0; i < usage.Count; i++)
            {
                SchedulingCalculator.MachineUsage u = usage[i];
                // The slice starts at the one-based FirstDay and holds SpanDays entries, so the
                // statistics leave out idle days before the machine first works. GetRange throws
                // if this range falls outside Profile.
                List<int> active = u.Profile.GetRange(u.FirstDay - 1, u.SpanDays);
                SchedulingCalculator.WorkforceStatistics stat = SchedulingCalculator.CalculateWorkforceStatistics(active);

                canvas.Children.Add(CreateText(string.Format("{0}. {1}", i + 1, u.Name), TaskBarHeight, y, TextBrush, 11.5d, FontWeights.SemiBold));
                canvas.Children.Add(CreateText(string.Format(
                    "Макс: {0} бр   ·   Средно: {1:0.00} бр   ·   Машинодни на обекта: {2}   ·   Машиносмени по норма: {3:0.##}{4}   ·   Дни в работа: {5} (ден {6} – ден {7})",
                    u.Peak, stat.Average, u.MachineDays, u.NormShifts,
                    (u.ShortageShifts > 0d) ? string.Format("   ·   Недостиг: {0:0.##} маш.см.", u.ShortageShifts) : string.Empty,
                    u.SpanDays, u.FirstDay, u.LastDay),
                    TaskBarHeight, y + 19d, (u.ShortageShifts > 0d) ? CriticalBrush : MutedTextBrush, 10d, FontWeights.Normal));
                // 42 px makes room for the two header lines above the plot.
                y += 42d;

                // factor is pixels per machine: 90 / Peak, clamped to 9–18. A peak of 3 gives 18,
                // a peak of 20 gives 9, and a peak of 5 gives 18, so the plot is 90 px high and
                // the baseline is y + 104. A peak of 0 divides to infinity in double arithmetic
                // and clamps to 18.
                double factor = Math.Max(9d, Math.Min(18d, 90d / u.Peak));
                double baseline = y + 14d + u.Peak * factor;
                double avgY = baseline - stat.Average * factor;
                // gridTop is 8 px above the peak level and is the upper end of the vertical grid
                // lines.
                double gridTop = baseline - u.Peak * factor - 8d;

                // Дните на диаграмата започват с първия си работен ден — празните
                // дни от началото до датата на започване не се показват.
                int firstIdx = u.FirstDay - 1;
                // The diagram is SpanDays wide from left, and the widest one sets the final canvas
                // width.
                double rightEdge = left + u.SpanDays * DayWidth;
                if (rightEdge > maxDiagramRight)
                {
                    maxDiagramRight = rightEdge;
                }
                // dBoundary is a zero-based day edge counted from firstIdx. Lines are drawn at the
                // first edge, at the edge LastDay and at every edge divisible by 5.
                for (int dBoundary = firstIdx; dBoundary <= u.LastDay; dBoundary++)
                {
                    if (dBoundary == firstIdx || dBoundary == u.LastDay || dBoundary % 5 == 0)
                    {
                        canvas.Children.Add(CreateLine(left + (dBoundary - firstIdx) * DayWidth, gridTop, left + (dBoundary - firstIdx) * DayWidth, baseline, GridLineBrush, 1d));
                    }
                }
                // One tick label per whole machine, shifted 6 px up so the text is centred on its
                // level.
                for (int tick = 1; tick <= u.Peak; tick++)
                {
                    canvas.Children.Add(CreateRightText(tick.ToString(), left - 5d, baseline - tick * factor - 6d, MutedTextBrush, 8.5d, FontWeights.Normal));
                }

                // The outline is split into two geometries so each part can take its own line
                // brush; a day goes to overGeometry when its value lies above the average line,
                // that is, at a smaller y.
                StreamGeometry normalGeometry = new StreamGeometry();
                StreamGeometry overGeometry = new StreamGeometry();
                using (StreamGeometryContext normalContext = normalGeometry.Open())
                using (StreamGeometryContext overContext = overGeometry.Open())
                {
                    // prevPointY starts at the baseline, so the outline rises from the axis at the
                    // first day.
                    double prevPointY = baseline;
                    for (int d = firstIdx; d < u.LastDay; d++)
                    {
                        int needed = u.Profile[d];
                        double pointY = baseline - needed * factor;
                        bool overAverage = pointY < avgY - 0.01;
                        double x0 = left + (d - firstIdx) * DayWidth;
                        double x1 = left + (d - firstIdx + 1) * DayWidth;
                        if (needed > 0)
                        {
                            // The lower bar reaches from the baseline up to the lower of the value
                            // and the average; any part above the average is a separate
                            // pressureFill bar. With average 2.5, 4 machines and factor 18, the
                            // lower bar is 45 px and the upper bar 27 px.
                            double normalTop = Math.Max(pointY, avgY);
                            Rectangle lowerBar = new Rectangle
                            {
                                Width = DayWidth,
                                Height = Math.Max(baseline - normalTop, 0d),
                                Fill = workforceFill
                            };
                            Canvas.SetLeft(lowerBar, x0);
                            Canvas.SetTop(lowerBar, normalTop);
                            canvas.Children.Add(lowerBar);
                            if (overAverage)
                            {
                                Rectangle upperBar = new Rectangle
                                {
                                    Width = DayWidth,
                                    Height = avgY - pointY,
                                    Fill = pressureFill
                                };
                                Canvas.SetLeft(upperBar, x0);
                                Canvas.SetTop(upperBar, pointY);
                                canvas.Children.Add(upperBar);
                            }
                        }
                        // Each day adds a vertical riser from the previous level and a horizontal
                        // tread, both in the geometry for that day's side. The 0.01 px tolerance
                        // keeps a value that lies exactly on the average in the normal outline.
                        StreamGeometryContext ctx = overAverage ? overContext : normalContext;
                        AddLine(ctx, x0, prevPointY, x0, pointY);
                        AddLine(ctx, x0, pointY, x1, pointY);
                        prevPointY = pointY;

                        // A value label is drawn only on the first day and where the count
                        // changes, coloured by the side of the average it lies on.
                        if (needed > 0 && (d == firstIdx || u.Profile[d - 1] != needed))
                        {
                            canvas.Children.Add(CreateCenteredText(needed.ToString(), x0 + DayWidth / 2d, pointY - 8d, overAverage ? pressureLine : workforceLine, 9d, FontWeights.SemiBold));
                        }
                    }
                    // The closing drop from the last level to the baseline at rightEdge goes into
                    // the geometry that matches the last day.
                    StreamGeometryContext lastClosingCtx = (prevPointY < avgY - 0.01) ? overContext : normalContext;
                    AddLine(lastClosingCtx, rightEdge, prevPointY, rightEdge, baseline);
                }
                canvas.Children.Add(CreateGeometryPath(normalGeometry, workforceLine, 1.6d));
                canvas.Children.Add(CreateGeometryPath(overGeometry, pressureLine, 1.6d));
                canvas.Children.Add(CreateLine(left, baseline, rightEdge, baseline, AxisBrush, 1.2d));
                // Axis labels are one-based schedule days, shown on the first day and on multiples
                // of 5, positioned relative to FirstDay.
                for (int d = u.FirstDay; d <= u.LastDay; d++)
                {
                    if (d == u.FirstDay || d % 5 == 0)
                    {
                        canvas.Children.Add(CreateCenteredText(d.ToString(), left + (d - u.FirstDay) * DayWidth + DayWidth / 2d, baseline + 9d, MutedTextBrush, 8.5d, FontWeights.Normal));
                        if (showDates)
                        {
                            canvas.Children.Add(CreateCenteredText(DateOfScheduleDay(scheduling, d).ToString("dd.MM"), left + (d - u.FirstDay) * DayWidth + DayWidth / 2d, baseline + 21d, MutedTextBrush, 8.5d, FontWeights.Normal));
                        }
                    }
                }
                // The average line is added after the bars and outlines, so it is drawn on top of
                // them.
                canvas.Children.Add(CreateLine(left, avgY, rightEdge, avgY, AverageLineBrush, 1.5));
                // The next diagram starts 42 px below this baseline, or 54 px when the extra date
                // row is shown.
                y = baseline + (showDates ? 54d : 42d);
            }

            // --- обобщение: машинодни на обекта и машиносмени по норма ---
            y += 8d;
            canvas.Children.Add(CreateText("Обобщение — машинодни на обекта и машиносмени по норма", TaskBarHeight, y, TextBrush, 12d, FontWeights.SemiBold));
            y += RowHeight;
            // maxTotal is the largest MachineDays and maps to the full 420 px bar. With maxTotal
            // 40, a type with 10 machine-days gets a 105 px bar. Bars are never narrower than 2
            // px, including when every total is 0.
            int maxTotal = 0;
            foreach (SchedulingCalculator.MachineUsage u in usage)
            {
                if (u.MachineDays > maxTotal) maxTotal = u.MachineDays;
            }
            // Name labels are trimmed to fit left of x = 296, where all summary bars start; each
            // text after a bar begins 8 px past its end.
            const double labelWidth = 296d;
            const double maxBarWidth = 420d;
            for (int i = 0; i < usage.Count; i++)
            {
                SchedulingCalculator.MachineUsage u = usage[i];
                TextBlock label = CreateText(u.Name, TaskBarHeight, y + 1d, TextBrush, 10d, FontWeights.Normal);
                label.Width = labelWidth - TaskBarHeight - 10d;
                label.TextTrimming = TextTrimming.CharacterEllipsis;
                canvas.Children.Add(label);

                double barWidth = maxTotal > 0 ? Math.Max(maxBarWidth * u.MachineDays / maxTotal, 2d) : 2d;
                Color color = PaletteColorOf(i);
                Rectangle bar = new Rectangle
                {
                    Width = barWidth,
                    Height = 13d,
                    Fill = CreateBarSolid(color),
                    Stroke = CreateBarSolid(Darken(color, 0.25)),
                    StrokeThickness = 1d
                };
                Canvas.SetLeft(bar, labelWidth);
                Canvas.SetTop(bar, y);
                canvas.Children.Add(bar);
                canvas.Children.Add(CreateText(
                    string.Format("{0} маш.дни · {1:0.##} маш.см. по норма{2}", u.MachineDays, u.NormShifts,
                        (u.ShortageShifts > 0d) ? string.Format(" · недостиг {0:0.##}", u.ShortageShifts) : string.Empty),
                    labelWidth + barWidth + 8d, y, (u.ShortageShifts > 0d) ? CriticalBrush : TextBrush, 10d, FontWeights.Normal));
                y += 22d;
            }
            y += 6d;
            canvas.Children.Add(CreateText(
                string.Format("ОБЩО: {0} машинодни на обекта · {1:0.##} машиносмени по норма{2}", totalMachineDays, totalNormShifts,
                    (totalShortage > 0d) ? string.Format(" · недостиг {0:0.##}", totalShortage) : string.Empty),
                TaskBarHeight, y, (totalShortage > 0d) ? CriticalBrush : TextBrush, 11d, FontWeights.SemiBold));
            // The extra 300 px leaves room for the text after the longest summary bar.
            canvas.Width = Math.Max(maxDiagramRight + 40d, labelWidth + maxBarWidth + 300d);
            canvas.Height = y + 40d;
        }

        /// <summary>
        /// Draws on MaterialDiagramsCanvas with the view model's schedule and the current
        /// date-column visibility.
        /// </summary>
        private void DrawMaterialDiagrams()
        {
            DrawMaterialDiagramsTo(MaterialDiagramsCanvas, _viewModel.Scheduling, AreDateColumnsVisible());
        }
    }
}
