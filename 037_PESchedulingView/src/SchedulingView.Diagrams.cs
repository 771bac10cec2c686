/*
 * Draws per-material usage diagrams and a financial schedule onto canvases, and handles
 * drag-panning, Ctrl+wheel zoom and overview-map sizing for the view's scroll viewers. Each
 * drawing method clears its target canvas and pulls aggregated data from SchedulingCalculator. It
 * places shapes and text at absolute positions through shared helpers, then sets the canvas Width
 * and Height so the enclosing ScrollViewer gets a scroll range. Pan state lives in the _pan
 * fields: BeginPan sets them, DiagramCanvas_PanMove reads them and DiagramCanvas_PanEnd clears
 * them, so the handlers run in that order. Zooming changes _networkZoom and the network canvas's
 * layout transform, and zoom, scroll and size changes all refresh the overview map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
        /// Lays out one chart per material from top to bottom, with y as a running cursor, followed
        /// by a summary of totals as horizontal bars. The canvas is then sized explicitly, because
        /// a WPF Canvas reports no size from its children. showDates adds a calendar-date row under
        /// each day axis and makes each block 12 px taller.
        /// </summary>
        internal static void DrawMaterialDiagramsTo(Canvas canvas, SchedulingModel scheduling, bool showDates)
        {
            canvas.Children.Clear();
            List<SchedulingCalculator.MaterialUsage> materials = SchedulingCalculator.BuildMaterialUsage(scheduling);
            canvas.Children.Add(CreateText("Диаграми на материалите по видове", 16, 16, TextBrush, 13, FontWeights.SemiBold));
            // With no materials, only the title and a message are drawn, and the canvas keeps
            // whatever size it already had.
            if (materials.Count == 0)
            {
                DrawNoDataMessage(canvas, "В графика няма материали — попълват се от анализите на позициите при преизчисляване.");
                return;
            }
            canvas.Children.Add(CreateText(string.Format("Видове материали: {0}", materials.Count), 16, 40, MutedTextBrush, 11, FontWeights.Normal));

            // Fills and outlines come in two pairs: one for usage at or below the material's
            // average, one for the part above it.
            Brush normalFill = WorkforceFillOf(scheduling, false);
            Brush overFill = WorkforceFillOf(scheduling, true);
            Brush normalLine = WorkforceLineOf(scheduling, false);
            Brush overLine = WorkforceLineOf(scheduling, true);
            double chartLeft = 60;
            double chartHeight = 76;
            double y = 74;
            double maxRight = 0;

            for (int i = 0; i < materials.Count; i++)
            {
                SchedulingCalculator.MaterialUsage material = materials[i];
                string unit = string.IsNullOrEmpty(material.Dimension) ? "ед." : material.Dimension;
                canvas.Children.Add(CreateText(string.Format("{0}. {1}", i + 1, material.Name), 16, y, TextBrush, 11.5, FontWeights.SemiBold));
                canvas.Children.Add(CreateText(
                    string.Format("Макс: {0:0.##} {1}/ден   ·   Средно: {2:0.##} {1}/ден   ·   Σ общо: {3:0.##} {1}   ·   Дни в работа: {4} (ден {5} – ден {6})",
                        material.Peak, unit, material.Average, material.Total, material.SpanDays, material.FirstDay, material.LastDay),
                    16, y + 19, MutedTextBrush, 10, FontWeights.Normal));
                y += 42;

                // This is the number of pixels per unit, chosen so the peak day reaches the top of
                // the 76 px chart. For example, a peak of 19 gives 4 px per unit, so a day using
                // 10 units rises 40 px above the baseline and an average of 5 sits 20 px above it.
                double scale = chartHeight / material.Peak;
                double baseline = y + 14 + chartHeight;
                double averageY = baseline - material.Average * scale;
                double gridTop = baseline - chartHeight - 8;
                // Profile is indexed from zero, so schedule day FirstDay is Profile[FirstDay - 1].
                // Every x position is measured from that index, which puts day FirstDay at
                // chartLeft.
                int startIndex = material.FirstDay - 1;
                double chartRight = chartLeft + material.SpanDays * DayWidth;
                if (chartRight > maxRight)
                    maxRight = chartRight;

                // The loop runs one past the last drawn day so the closing boundary also gets a
                // line. Lines fall on the first and last boundaries and on every zero-based index
                // divisible by 5, that is, the end of days 5, 10 and so on.
                for (int day = startIndex; day <= material.LastDay; day++)
                {
                    if (day == startIndex || day == material.LastDay || day % 5 == 0)
                        canvas.Children.Add(CreateLine(chartLeft + (day - startIndex) * DayWidth, gridTop, chartLeft + (day - startIndex) * DayWidth, baseline, GridLineBrush, 1));
                }
                // Two horizontal guides mark the peak and half of it, matching the two
                // right-aligned scale labels to the left of the chart.
                canvas.Children.Add(CreateLine(chartLeft, baseline - chartHeight, chartRight, baseline - chartHeight, GridLineBrush, 1));
                canvas.Children.Add(CreateLine(chartLeft, baseline - chartHeight / 2, chartRight, baseline - chartHeight / 2, GridLineBrush, 1));
                canvas.Children.Add(CreateRightText(material.Peak.ToString("0.##"), chartLeft - 5, baseline - chartHeight - 6, MutedTextBrush, 8.5, FontWeights.Normal));
                canvas.Children.Add(CreateRightText((material.Peak / 2).ToString("0.##"), chartLeft - 5, baseline - chartHeight / 2 - 6, MutedTextBrush, 8.5, FontWeights.Normal));

                StreamGeometry normalGeometry = new StreamGeometry();
                StreamGeometry overGeometry = new StreamGeometry();
                // Both geometries stay open while the step outline is traced, because each day's
                // segment goes into one or the other depending on whether that day is above
                // average. Both are closed before being wrapped in paths.
                using (StreamGeometryContext normalContext = normalGeometry.Open())
                using (StreamGeometryContext overContext = overGeometry.Open())
                {
                    // The outline starts on the baseline, so the first day draws a rise from the
                    // axis up to its level.
                    double previousY = baseline;
                    for (int day = startIndex; day < material.LastDay; day++)
                    {
                        double value = material.Profile[day];
                        double valueY = baseline - value * scale;
                        // Screen y grows downward, so above average means a smaller y. The 0.01 px
                        // margin keeps a day that sits exactly on the average in the normal
                        // colour.
                        bool overAverage = valueY < averageY - 0.01;
                        double left = chartLeft + (day - startIndex) * DayWidth;
                        double right = chartLeft + (day - startIndex + 1) * DayWidth;
                        if (value > 0)
                        {
                            // The lower part of the bar stops at the average line. For example,
                            // with the baseline at 200, the average line at 170 and the value at
                            // 150, the normal bar spans 170–200 (30 px) and the over bar spans
                            // 150–170 (20 px). Below average, the whole bar is normal.
                            double normalTop = Math.Max(valueY, averageY);
                            Rectangle normalBar = new Rectangle { Width = DayWidth, Height = Math.Max(baseline - normalTop, 0), Fill = normalFill };
                            Canvas.SetLeft(normalBar, left);
                            Canvas.SetTop(normalBar, normalTop);
                            canvas.Children.Add(normalBar);
                            if (overAverage)
                            {
                                Rectangle overBar = new Rectangle { Width = DayWidth, Height = averageY - valueY, Fill = overFill };
                                Canvas.SetLeft(overBar, left);
                                Canvas.SetTop(overBar, valueY);
                                canvas.Children.Add(overBar);
                            }
                        }
                        // Each day adds a vertical step from the previous level at its left edge,
                        // then a flat run across the day. The outline therefore follows the tops
                        // of the bars and changes colour day by day.
                        StreamGeometryContext context = overAverage ? overContext : normalContext;
                        AddLine(context, left, previousY, left, valueY);
                        AddLine(context, left, valueY, right, valueY);
                        previousY = valueY;
                        // The day == startIndex test comes first, so Profile[day - 1] is never
                        // read before the first day. A value label is placed only where usage
                        // changes, so a flat run shows one number.
                        bool changed = day == startIndex || material.Profile[day - 1] != value;
                        if (value > 0 && changed)
                            canvas.Children.Add(CreateCenteredText(value.ToString("0.##"), left + 12, valueY - 8, overAverage ? overLine : normalLine, 8.5, FontWeights.SemiBold));
                    }
                    // The outline closes with a drop to the baseline at the right edge, coloured
                    // by the last day's state.
                    AddLine(previousY < averageY - 0.01 ? overContext : normalContext, chartRight, previousY, chartRight, baseline);
                }
                canvas.Children.Add(CreateGeometryPath(normalGeometry, normalLine, 1.6));
                canvas.Children.Add(CreateGeometryPath(overGeometry, overLine, 1.6));
                canvas.Children.Add(CreateLine(chartLeft, baseline, chartRight, baseline, AxisBrush, 1.2));

                // Day labels use one-based schedule days: the first day and every day divisible by
                // 5, each placed 12 px into that day's column.
                for (int day = material.FirstDay; day <= material.LastDay; day++)
                {
                    if (day == material.FirstDay || day % 5 == 0)
                    {
                        double center = chartLeft + (day - material.FirstDay) * DayWidth + 12;
                        canvas.Children.Add(CreateCenteredText(day.ToString(), center, baseline + 9, MutedTextBrush, 8.5, FontWeights.Normal));
                        if (showDates)
                            canvas.Children.Add(CreateCenteredText(DateOfScheduleDay(scheduling, day).ToString("dd.MM"), center, baseline + 21, MutedTextBrush, 8.5, FontWeights.Normal));
                    }
                }
                // Canvas stacks children in the order they are added, so adding the average line
                // last draws it over this chart's bars and outlines.
                canvas.Children.Add(CreateLine(chartLeft, averageY, chartRight, averageY, AverageLineBrush, 1.5));
                // Moves the cursor past the axis labels, 12 px further when the date row is shown.
                y = baseline + (showDates ? 54 : 42);
            }

            y += 8;
            canvas.Children.Add(CreateText("Обобщение — общи количества по видове", 16, y, TextBrush, 12, FontWeights.SemiBold));
            y += 26;
            // The largest total sets the scale for every summary bar.
            double maxTotal = 0;
            foreach (SchedulingCalculator.MaterialUsage material in materials)
            {
                if (material.Total > maxTotal)
                    maxTotal = material.Total;
            }
            double barLeft = 296;
            double barMaxWidth = 420;
            for (int i = 0; i < materials.Count; i++)
            {
                SchedulingCalculator.MaterialUsage material = materials[i];
                string unit = string.IsNullOrEmpty(material.Dimension) ? "ед." : material.Dimension;
                TextBlock label = CreateText(material.Name, 16, y + 1, TextBrush, 10, FontWeights.Normal);
                // Names are clipped with an ellipsis at 270 px so long ones end before the bars,
                // which start at x = 296.
                label.Width = barLeft - 16 - 10;
                label.TextTrimming = TextTrimming.CharacterEllipsis;
                canvas.Children.Add(label);
                // Bars scale linearly to the largest total, with a 2 px floor so a zero total
                // still shows. For example, totals of 125 and 500 give bars of 105 and 420 px.
                double barWidth = maxTotal > 0 ? Math.Max(barMaxWidth * material.Total / maxTotal, 2) : 2;
                // Colours are taken from the palette by position, so the order returned by
                // BuildMaterialUsage decides each material's colour.
                Color color = PaletteColorOf(i);
                Rectangle bar = new Rectangle
                {
                    Width = barWidth,
                    Height = 13,
                    Fill = CreateBarSolid(color),
                    Stroke = CreateBarSolid(Darken(color, 0.25)),
                    StrokeThickness = 1
                };
                Canvas.SetLeft(bar, barLeft);
                Canvas.SetTop(bar, y);
                canvas.Children.Add(bar);
                canvas.Children.Add(CreateText(string.Format("{0:0.##} {1}", material.Total, unit), barLeft + barWidth + 8, y, TextBrush, 10, FontWeights.Normal));
                y += 22;
            }
            // The width covers both the widest daily chart and the summary bars, with room for the
            // value text after the bars.
            canvas.Width = Math.Max(maxRight + 40, barLeft + barMaxWidth + 160);
            canvas.Height = y + 40;
        }

        /// <summary>
        /// Redraws the view's financial canvas using the current model, the chosen period type and
        /// the date-column setting.
        /// </summary>
        private void DrawFinancialSchedule()
        {
            DrawFinancialScheduleTo(FinancialCanvas, _viewModel.Scheduling, _viewModel.FinancialPeriod, AreDateColumnsVisible());
        }

        /// <summary>
        /// Returns the plural period name for the subtitle. Month and any unlisted value fall
        /// through to the default.
        /// </summary>
        private static string FinancialPeriodName(FinancialPeriodType period)
        {
            switch (period)
            {
                case FinancialPeriodType.Week:
                    return "седмици";
                case FinancialPeriodType.TenDay:
                    return "десетдневки";
                case FinancialPeriodType.Quarter:
                    return "тримесечия";
                case FinancialPeriodType.Year:
                    return "години";
                default:
                    return "месеци";
            }
        }

        /// <summary>
        /// Without dates, periods are numbered by ordinal from the start of construction. With
        /// dates, the label comes from the period's start date. For a quarter the number is (month
        /// − 1) / 3 + 1 with integer division, so a start in August gives 7 / 3 + 1 = Q3.
        /// </summary>
        private static string FinancialPeriodLabel(SchedulingCalculator.FinancialPeriod period, FinancialPeriodType type, bool showDates)
        {
            if (!showDates)
            {
                switch (type)
                {
                    case FinancialPeriodType.Week:
                        return TheoreticalLabel(period.Ordinal, TierUnitType.Week);
                    case FinancialPeriodType.TenDay:
                        return TheoreticalLabel(period.Ordinal, TierUnitType.TenDay);
                    case FinancialPeriodType.Quarter:
                        return TheoreticalLabel(period.Ordinal, TierUnitType.Quarter);
                    case FinancialPeriodType.Year:
                        return TheoreticalLabel(period.Ordinal, TierUnitType.Year);
                    default:
                        return TheoreticalLabel(period.Ordinal, TierUnitType.Month);
                }
            }
            switch (type)
            {
                case FinancialPeriodType.Week:
                case FinancialPeriodType.TenDay:
                    return period.Start.ToString("dd.MM.yy");
                case FinancialPeriodType.Quarter:
                    return string.Format("Q{0} {1}", (period.Start.Month - 1) / 3 + 1, period.Start.Year);
                case FinancialPeriodType.Year:
                    return period.Start.Year.ToString();
                default:
                    return period.Start.ToString("MMM yyyy", BgCulture);
            }
        }

        /// <summary>
        /// Picks a gridline step for a value range. It tries 1, 2, 2.5 and 5 times the range's
        /// power of ten, each also scaled by 0.1 and 0.01. Among candidates that need 4 to 8
        /// intervals, the one with the smallest covered span wins, with the first tried kept on
        /// ties. For a range of 37,000 the power of ten is 10,000: step 10,000 needs 4 intervals
        /// and step 5,000 needs 8, both spanning 40,000, so 10,000 is kept. If no candidate fits,
        /// the power of ten itself is returned.
        /// </summary>
        private static double NiceStep(double range)
        {
            if (range <= 0)
                return 1;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(range)));
            double bestStep = magnitude;
            double bestSpan = double.MaxValue;
            foreach (double factor in new[] { 0.01, 0.1, 1.0 })
            {
                foreach (double multiplier in new[] { 1.0, 2.0, 2.5, 5.0 })
                {
                    double step = multiplier * magnitude * factor;
                    // The tiny subtraction stops an exact multiple, such as 40,000 / 10,000, from
                    // rounding up to an extra interval through floating-point error.
                    double count = Math.Ceiling(range / step - 1e-09);
                    if (count >= 4 && count <= 8 && count * step < bestSpan)
                    {
                        bestSpan = count * step;
                        bestStep = step;
                    }
                }
            }
            return bestStep;
        }

        /// <summary>
        /// Draws labelled horizontal gridlines and returns the value-to-y mapping. The caller must
        /// place its bars with this same mapping so they agree with the scale.
        /// </summary>
        private static Func<double, double> DrawFinancialValueAxis(Canvas canvas, double chartLeft, double chartRight, double top, double height, double minValue, double maxValue)
        {
            // The 0.01 floor keeps the range positive when all values are equal, so NiceStep gets
            // a usable logarithm.
            double step = NiceStep(Math.Max(maxValue - minValue, 0.01));
            // The bounds are widened outward to whole steps. For example, values from 0 to 37,000
            // with a step of 10,000 give an axis from 0 to 40,000, and 20,000 maps to the middle
            // of the chart. If both bounds round to the same value, one step is added on top so
            // the divisor in valueToY is never zero.
            double axisMax = Math.Ceiling(maxValue / step) * step;
            double axisMin = Math.Floor(minValue / step) * step;
            if (axisMax <= axisMin)
                axisMax = axisMin + step;
            // Larger values map higher on screen: axisMax goes to top and axisMin to top + height.
            Func<double, double> valueToY = value => top + (axisMax - value) / (axisMax - axisMin) * height;
            // The half-step margin keeps the top gridline when repeated addition drifts slightly
            // past axisMax.
            for (double value = axisMin; value <= axisMax + step / 2; value += step)
            {
                double lineY = valueToY(value);
                // The line nearest zero is drawn as the axis; the tolerance absorbs drift from
                // adding steps.
                bool isZero = Math.Abs(value) < step / 2;
                canvas.Children.Add(CreateLine(chartLeft, lineY, chartRight, lineY, isZero ? AxisBrush : GridLineBrush, isZero ? 1.2 : 1));
                canvas.Children.Add(CreateRightText(value.ToString("N0"), chartLeft - 6, lineY - 7, MutedTextBrush, 9, FontWeights.Normal));
            }
            return valueToY;
        }

        /// <summary>
        /// Builds the schedule for the chosen period type and draws three blocks on the same period
        /// columns. The first is a chart of each period's value, the second a cumulative chart with
        /// a line, and the third a table of values and percentages. Each block's top follows from
        /// the one above it, and the canvas is sized to the table at the end.
        /// </summary>
        internal static void DrawFinancialScheduleTo(Canvas canvas, SchedulingModel scheduling, FinancialPeriodType periodType, bool showDates)
        {
            canvas.Children.Clear();
            canvas.Children.Add(CreateText("Финансов график", 16, 16, TextBrush, 13, FontWeights.SemiBold));
            SchedulingCalculator.FinancialSchedule schedule = SchedulingCalculator.BuildFinancialSchedule(scheduling, periodType, showDates);
            // A schedule that has periods but no valued activities counts as empty. The message
            // shown differs for a standalone schedule.
            if (schedule.Periods.Count == 0 || schedule.ValuedActivities == 0)
            {
                DrawNoDataMessage(canvas, scheduling.IsStandalone
                    ? "Задачите нямат стойност — въведете единичните им цени в колоната „Ед. ц.“ или в диалога „Задача“."
                    : "Дейностите в графика нямат стойност — тя идва от единичните цени на позициите в КСС-то по количествата им.");
                return;
            }
            List<SchedulingCalculator.FinancialPeriod> periods = schedule.Periods;
            canvas.Children.Add(CreateText(
                string.Format("Обща стойност: {0:N2}   ·   Период: {1}{2}   ·   Периоди: {3}   ·   Дейности със стойност: {4}",
                    schedule.Total, FinancialPeriodName(periodType), showDates ? "" : " от началото на строителството", periods.Count, schedule.ValuedActivities),
                16, 40, MutedTextBrush, 11, FontWeights.Normal));

            Color barColor = BarColorOf(scheduling, ScheduleBarKind.Normal);
            Brush lineBrush = CreateBarSolid(BarColorOf(scheduling, ScheduleBarKind.Critical));
            double chartLeft = 116;
            double chartRight = chartLeft + periods.Count * FinancialColumnWidth;
            double barWidth = 51.6;
            // Period i occupies the column starting at chartLeft + i * FinancialColumnWidth. Bars,
            // labels and table headers are centred on the middle of that column.
            Func<int, double> columnCenter = index => chartLeft + (index + 0.5) * FinancialColumnWidth;
            // Draws two header lines under a chart: the period label and its day range, or a
            // single day when the period covers only one.
            Action<double> drawPeriodLabels = y =>
            {
                for (int i = 0; i < periods.Count; i++)
                {
                    canvas.Children.Add(CreateCenteredText(FinancialPeriodLabel(periods[i], periodType, showDates), columnCenter(i), y + 9, TextBrush, 9.5, FontWeights.SemiBold));
                    string days = periods[i].FirstDay == periods[i].LastDay
                        ? string.Format("ден {0}", periods[i].FirstDay)
                        : string.Format("дни {0}–{1}", periods[i].FirstDay, periods[i].LastDay);
                    canvas.Children.Add(CreateCenteredText(days, columnCenter(i), y + 22, MutedTextBrush, 8.5, FontWeights.Normal));
                }
            };
            // Draws one more line than there are periods, so both outer edges of the columns
            // appear.
            Action<double, double> drawColumnLines = (top, bottom) =>
            {
                for (int i = 0; i <= periods.Count; i++)
                    canvas.Children.Add(CreateLine(chartLeft + i * FinancialColumnWidth, top, chartLeft + i * FinancialColumnWidth, bottom, GridLineBrush, 1));
            };

            double sectionTop = 72;
            canvas.Children.Add(CreateText("1. Без натрупване — стойност на изпълненото по периоди", 16, sectionTop, TextBrush, 11.5, FontWeights.SemiBold));
            double chartTop = sectionTop + 34;
            // Starting both bounds at 0 keeps zero on the axis, so bars always grow from a zero
            // line even when every value is positive.
            double minValue = 0;
            double maxValue = 0;
            foreach (SchedulingCalculator.FinancialPeriod period in periods)
            {
                minValue = Math.Min(minValue, period.Value);
                maxValue = Math.Max(maxValue, period.Value);
            }
            drawColumnLines(chartTop, chartTop + FinancialChartHeight);
            Func<double, double> valueToY = DrawFinancialValueAxis(canvas, chartLeft, chartRight, chartTop, FinancialChartHeight, minValue, maxValue);
            double zeroY = valueToY(0);
            for (int i = 0; i < periods.Count; i++)
            {
                double value = periods[i].Value;
                // Values that would show as 0 at two decimals get no bar and no label.
                if (Math.Abs(value) < 0.005)
                    continue;
                double valueY = valueToY(value);
                Rectangle bar = new Rectangle
                {
                    Width = barWidth,
                    Height = Math.Max(Math.Abs(zeroY - valueY), 1),
                    Fill = CreateBarFill(barColor),
                    Stroke = CreateBarBorder(barColor),
                    StrokeThickness = 1
                };
                Canvas.SetLeft(bar, columnCenter(i) - barWidth / 2);
                // The bar's top is whichever end is higher on screen, so positive bars rise from
                // the zero line and negative ones hang below it. The 1 px minimum height keeps
                // tiny values visible.
                Canvas.SetTop(bar, Math.Min(valueY, zeroY));
                canvas.Children.Add(bar);
                // Positive values are labelled above the bar, and negative ones below its end.
                canvas.Children.Add(CreateCenteredText(value.ToString("N0"), columnCenter(i), value >= 0 ? valueY - 8 : valueY + 8, TextBrush, 8.5, FontWeights.SemiBold));
            }
            canvas.Children.Add(CreateLine(chartLeft, chartTop, chartLeft, chartTop + FinancialChartHeight, AxisBrush, 1.2));
            drawPeriodLabels(chartTop + FinancialChartHeight);

            sectionTop = chartTop + FinancialChartHeight + 48;
            canvas.Children.Add(CreateText("2. С натрупване — натрупана стойност до края на периода", 16, sectionTop, TextBrush, 11.5, FontWeights.SemiBold));
            double cumulativeTop = sectionTop + 34;
            double minCumulative = 0;
            double maxCumulative = 0;
            foreach (SchedulingCalculator.FinancialPeriod period in periods)
            {
                minCumulative = Math.Min(minCumulative, period.Cumulative);
                maxCumulative = Math.Max(maxCumulative, period.Cumulative);
            }
            drawColumnLines(cumulativeTop, cumulativeTop + FinancialChartHeight);
            Func<double, double> cumulativeToY = DrawFinancialValueAxis(canvas, chartLeft, chartRight, cumulativeTop, FinancialChartHeight, minCumulative, maxCumulative);
            double cumulativeZeroY = cumulativeToY(0);
            Brush cumulativeFill = CreateBarSolid(Lighten(barColor, 0.6));
            Brush cumulativeStroke = CreateBarSolid(Lighten(barColor, 0.25));
            Polyline cumulativeLine = new Polyline { Stroke = lineBrush, StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round };
            // The line starts at zero on the chart's left edge. Each later point sits on the right
            // edge of its period column, because a cumulative value is reached at the end of the
            // period.
            cumulativeLine.Points.Add(new Point(chartLeft, cumulativeZeroY));
            for (int i = 0; i < periods.Count; i++)
            {
                double valueY = cumulativeToY(periods[i].Cumulative);
                Rectangle bar = new Rectangle
                {
                    Width = barWidth,
                    Height = Math.Max(Math.Abs(cumulativeZeroY - valueY), 1),
                    Fill = cumulativeFill,
                    Stroke = cumulativeStroke,
                    StrokeThickness = 1
                };
                Canvas.SetLeft(bar, columnCenter(i) - barWidth / 2);
                Canvas.SetTop(bar, Math.Min(valueY, cumulativeZeroY));
                canvas.Children.Add(bar);
                cumulativeLine.Points.Add(new Point(chartLeft + (i + 1) * FinancialColumnWidth, valueY));
            }
            canvas.Children.Add(cumulativeLine);
            // Markers and percent labels are added after the line so they are drawn on top of it.
            for (int i = 0; i < periods.Count; i++)
            {
                double pointX = chartLeft + (i + 1) * FinancialColumnWidth;
                double pointY = cumulativeToY(periods[i].Cumulative);
                Ellipse marker = new Ellipse { Width = 7, Height = 7, Fill = Brushes.White, Stroke = lineBrush, StrokeThickness = 1.6 };
                Canvas.SetLeft(marker, pointX - 3.5);
                Canvas.SetTop(marker, pointY - 3.5);
                canvas.Children.Add(marker);
                canvas.Children.Add(CreateRightText(string.Format("{0:0.#}%", periods[i].CumulativePercent), pointX - 6, pointY - 17, lineBrush, 8.5, FontWeights.SemiBold));
            }
            canvas.Children.Add(CreateLine(chartLeft, cumulativeTop, chartLeft, cumulativeTop + FinancialChartHeight, AxisBrush, 1.2));
            drawPeriodLabels(cumulativeTop + FinancialChartHeight);

            sectionTop = cumulativeTop + FinancialChartHeight + 50;
            canvas.Children.Add(CreateText("Стойности по периоди", 16, sectionTop, TextBrush, 11.5, FontWeights.SemiBold));
            double tableTop = sectionTop + 24;
            double rowHeight = 20;
            // The table gets one extra column to the right of the charts for the totals.
            double tableRight = chartRight + FinancialColumnWidth;
            string[] rowTitles = { "Период", "Стойност", "% от общата", "Натрупано", "% натрупано" };
            // rowTitles.Length + 1 horizontal lines bound the five rows. The top line, the line
            // under the header row and the bottom line use the axis brush.
            for (int row = 0; row <= rowTitles.Length; row++)
            {
                Brush brush = row == 0 || row == 1 || row == rowTitles.Length ? AxisBrush : RowLineBrush;
                canvas.Children.Add(CreateLine(16, tableTop + row * rowHeight, tableRight, tableTop + row * rowHeight, brush, 1));
            }
            canvas.Children.Add(CreateLine(16, tableTop, 16, tableTop + rowTitles.Length * rowHeight, AxisBrush, 1));
            // Draws periods.Count + 2 vertical lines. Three use the axis brush: the one at
            // chartLeft that separates the row titles, the one between the last period and the
            // totals column, and the right edge.
            for (int column = 0; column <= periods.Count + 1; column++)
            {
                Brush brush = column == 0 || column == periods.Count || column == periods.Count + 1 ? AxisBrush : RowLineBrush;
                canvas.Children.Add(CreateLine(chartLeft + column * FinancialColumnWidth, tableTop, chartLeft + column * FinancialColumnWidth, tableTop + rowTitles.Length * rowHeight, brush, 1));
            }
            for (int row = 0; row < rowTitles.Length; row++)
                canvas.Children.Add(CreateText(rowTitles[row], 22, tableTop + row * rowHeight + 3, TextBrush, 9.5, row == 0 ? FontWeights.SemiBold : FontWeights.Normal));
            // Cell (column, row) is right-aligned 5 px inside the right edge of that period's
            // column.
            Action<int, int, string, bool> addCell = (column, row, text, bold) =>
                canvas.Children.Add(CreateRightText(text, chartLeft + (column + 1) * FinancialColumnWidth - 5, tableTop + row * rowHeight + 3, TextBrush, 9, bold ? FontWeights.SemiBold : FontWeights.Normal));
            for (int i = 0; i < periods.Count; i++)
            {
                canvas.Children.Add(CreateCenteredText(FinancialPeriodLabel(periods[i], periodType, showDates), columnCenter(i), tableTop + rowHeight / 2, TextBrush, 9.5, FontWeights.SemiBold));
                addCell(i, 1, periods[i].Value.ToString("N2"), false);
                addCell(i, 2, periods[i].Percent.ToString("0.##") + "%", false);
                addCell(i, 3, periods[i].Cumulative.ToString("N2"), false);
                addCell(i, 4, periods[i].CumulativePercent.ToString("0.##") + "%", false);
            }
            // The totals column fills only the value and share rows; its cumulative rows stay
            // empty.
            canvas.Children.Add(CreateCenteredText("Общо", columnCenter(periods.Count), tableTop + rowHeight / 2, TextBrush, 9.5, FontWeights.SemiBold));
            addCell(periods.Count, 1, schedule.Total.ToString("N2"), true);
            addCell(periods.Count, 2, "100%", true);
            // A minimum width of 780 px applies when there are few periods.
            canvas.Width = Math.Max(tableRight + 40, 780);
            canvas.Height = tableTop + rowTitles.Length * rowHeight + 40;
        }

        /// <summary>
        /// When a redraw shrinks a canvas, a scroll offset past the new scrollable range (with 1 px
        /// tolerance) would leave empty space in view, so the viewer returns to the top-left
        /// corner. The check uses the canvas's explicit Width and Height, as set by the drawing
        /// methods.
        /// </summary>
        private static void EnsureDiagramViewport(ScrollViewer scroll, Canvas canvas)
        {
            if (scroll.HorizontalOffset > Math.Max(canvas.Width - scroll.ViewportWidth, 0) + 1
                || scroll.VerticalOffset > Math.Max(canvas.Height - scroll.ViewportHeight, 0) + 1)
            {
                scroll.ScrollToHome();
            }
        }

        /// <summary>
        /// Each diagram canvas starts a pan in its own scroll viewer; the move and end handlers are
        /// shared by all of them.
        /// </summary>
        private void NetworkCanvas_PanStart(object sender, MouseButtonEventArgs e)
        {
            BeginPan(NetworkScroll, NetworkCanvas, e);
        }

        private void WorkforceCanvas_PanStart(object sender, MouseButtonEventArgs e)
        {
            BeginPan(WorkforceScroll, WorkforceCanvas, e);
        }

        private void MachineScheduleCanvas_PanStart(object sender, MouseButtonEventArgs e)
        {
            BeginPan(MachineScheduleScroll, MachineScheduleCanvas, e);
        }

        private void MachineDiagramsCanvas_PanStart(object sender, MouseButtonEventArgs e)
        {
            BeginPan(MachineDiagramsScroll, MachineDiagramsCanvas, e);
        }

        private void MaterialDiagramsCanvas_PanStart(object sender, MouseButtonEventArgs e)
        {
            BeginPan(MaterialDiagramsScroll, MaterialDiagramsCanvas, e);
        }

        private void FinancialCanvas_PanStart(object sender, MouseButtonEventArgs e)
        {
            BeginPan(FinancialScroll, FinancialCanvas, e);
        }

        /// <summary>
        /// The start point is measured relative to the scroll viewer, not the canvas, because the
        /// canvas moves as it scrolls and positions taken on it would shift under the pointer.
        /// Capturing the mouse keeps move and release events arriving at the canvas even after the
        /// pointer leaves it.
        /// </summary>
        private void BeginPan(ScrollViewer scroll, Canvas canvas, MouseButtonEventArgs e)
        {
            _panScroll = scroll;
            _panCanvas = canvas;
            _panStart = e.GetPosition(scroll);
            _panStartHorizontal = scroll.HorizontalOffset;
            _panStartVertical = scroll.VerticalOffset;
            canvas.Cursor = Cursors.SizeAll;
            canvas.CaptureMouse();
        }

        private void DiagramCanvas_PanMove(object sender, MouseEventArgs e)
        {
            // _panScroll is set only between BeginPan and DiagramCanvas_PanEnd, so ordinary mouse
            // moves do nothing.
            if (_panScroll == null)
                return;
            Point position = e.GetPosition(_panScroll);
            // Offsets move against the drag so the content follows the pointer. For example,
            // dragging 50 px right from offset 300 scrolls to 250.
            _panScroll.ScrollToHorizontalOffset(_panStartHorizontal - (position.X - _panStart.X));
            _panScroll.ScrollToVerticalOffset(_panStartVertical - (position.Y - _panStart.Y));
        }

        private void DiagramCanvas_PanEnd(object sender, MouseButtonEventArgs e)
        {
            if (_panCanvas != null)
            {
                // Clearing the cursor restores the inherited one.
                _panCanvas.Cursor = null;
                _panCanvas.ReleaseMouseCapture();
            }
            // Clearing the state stops later mouse moves from panning.
            _panScroll = null;
            _panCanvas = null;
        }

        private void NetworkScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl the event passes on, and the wheel scrolls as usual.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return;
            e.Handled = true;
            // Each wheel event zooms by 10% in or out, whatever the size of Delta, within 0.3 to
            // 2.5. At a limit the clamped zoom equals the current one, and nothing changes.
            double factor = e.Delta > 0 ? 1.1 : 1 / 1.1;
            double zoom = Math.Max(0.3, Math.Min(2.5, _networkZoom * factor));
            if (Math.Abs(zoom - _networkZoom) < 0.001)
                return;
            Point mouse = e.GetPosition(NetworkScroll);
            // The point under the pointer is converted to unzoomed canvas coordinates using the
            // old zoom, so the new offsets can put the same point back under the pointer. For
            // example, at zoom 1 with offset 200 and the pointer at 100, content x is 300; at zoom
            // 1.1 the offset becomes 330 − 100 = 230.
            double contentX = (NetworkScroll.HorizontalOffset + mouse.X) / _networkZoom;
            double contentY = (NetworkScroll.VerticalOffset + mouse.Y) / _networkZoom;
            _networkZoom = zoom;
            // A layout transform, unlike a render transform, changes the size the scroll viewer
            // sees, so the scroll range grows with the zoom.
            NetworkCanvas.LayoutTransform = new ScaleTransform(_networkZoom, _networkZoom);
            // Layout is updated first so the viewer's extent already reflects the new scale when
            // the offsets are set. Otherwise the offsets would be limited by the old extent.
            NetworkCanvas.UpdateLayout();
            NetworkScroll.ScrollToHorizontalOffset(contentX * _networkZoom - mouse.X);
            NetworkScroll.ScrollToVerticalOffset(contentY * _networkZoom - mouse.Y);
            UpdateBirdView();
        }

        /// <summary>
        /// Scrolling and resizing both change the visible region, so the overview map is refreshed
        /// on each.
        /// </summary>
        private void NetworkScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateBirdView();
        }

        private void NetworkScroll_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBirdView();
        }

        /// <summary>
        /// Fits the whole network canvas into the overview overlay at one uniform scale and centres
        /// it, returning the scale and the margins. For example, a 200 × 100 overlay and a 2000 ×
        /// 500 canvas give scale min(0.1, 0.2) = 0.1, a 200 × 50 drawing and offsetY 25. It uses
        /// the canvas's own Width and Height, so the mapping is in unzoomed canvas units.
        /// </summary>
        private bool TryGetBirdViewMetrics(out double scale, out double offsetX, out double offsetY)
        {
            scale = 0;
            offsetX = 0;
            offsetY = 0;
            double width = BirdViewOverlay.ActualWidth;
            double height = BirdViewOverlay.ActualHeight;
            // Returns false before the overlay has been laid out or while the canvas has no size,
            // which also keeps the divisions below from dividing by zero.
            if (width < 1 || height < 1 || NetworkCanvas.Width < 1 || NetworkCanvas.Height < 1)
                return false;
            scale = Math.Min(width / NetworkCanvas.Width, height / NetworkCanvas.Height);
            offsetX = (width - NetworkCanvas.Width * scale) / 2;
            offsetY = (height - NetworkCanvas.Height * scale) / 2;
            return true;
        }

        /// <summary>
        /// Moves the overview map's window over the part of the network canvas that the scroll
        /// viewer shows. Offsets and viewport are in zoomed pixels, so they are divided by the zoom
        /// to get canvas units before the map's scale is applied.
        /// </summary>
        private void UpdateBirdView()
        {
            double scale;
            double offsetX;
            double offsetY;
            if (!TryGetBirdViewMetrics(out scale, out offsetX, out offsetY))
            {
                BirdViewWindow.Visibility = Visibility.Collapsed;
                return;
            }
            double left = NetworkScroll.HorizontalOffset / _networkZoom;
            double top = NetworkScroll.VerticalOffset / _networkZoom;
            double width = Math.Min(NetworkScroll.ViewportWidth / _networkZoom, NetworkCanvas.Width - left);
            double height = Math.Min(NetworkScroll.ViewportHeight / _networkZoom, NetworkCanvas.Height - top);
            BirdViewWindow.Visibility = Visibility.Visible;
            Canvas.SetLeft(BirdViewWindow, offsetX + left * scale);
            Canvas.SetTop(BirdViewWindow, offsetY + top * scale);
            BirdViewWindow.Width = Math.Max(width * scale, 0);
            BirdViewWindow.Height = Math.Max(height * scale, 0);
        }

        private void DrawNetworkDiagram()
        {
            DrawNetworkDiagramTo(NetworkCanvas, _viewModel.Scheduling);
            UpdateBirdView();
        }

        /// <summary>
        /// Draws the event network of SchedulingCalculator.BuildEventNetwork: each event is a
        /// circle split into four sectors (number on top, early time left, late time right,
        /// reserve below), placed in a column by its rank and, within the column, by its number.
        /// Activities are solid arrows labelled with number, name and duration; links are dashed
        /// dummy arrows, labelled with their lag when it is not zero. Critical events and arrows
        /// use the critical colour. Several arrows between the same two events are bent apart.
        /// </summary>
        internal static void DrawNetworkDiagramTo(Canvas canvas, SchedulingModel scheduling)
        {
            canvas.Children.Clear();
            ScheduleNetworkModel network = SchedulingCalculator.BuildEventNetwork(scheduling);
            canvas.Children.Add(CreateText("Мрежов график по събития", 16, 16, TextBrush, 13, FontWeights.SemiBold));
            if (network.Arrows.Count == 0)
            {
                DrawNoDataMessage(canvas, "В графика няма дейности — мрежовият график се построява от дейностите и връзките между тях.");
                return;
            }
            int activityCount = network.Arrows.Count(arrow => !arrow.IsDummy);
            canvas.Children.Add(CreateText(string.Format("Събития: {0}   ·   Дейности: {1}   ·   Обща продължителност: {2} дни",
                network.Events.Count, activityCount, FormatDays(network.TotalDuration)), 16, 40, MutedTextBrush, 11, FontWeights.Normal));

            // Columns by rank; inside a column the events follow their numbers from the top.
            double top = 74 + NetworkMargin;
            var centers = new Dictionary<ScheduleEventModel, Point>();
            int maxRank = 0;
            int maxRows = 0;
            foreach (IGrouping<int, ScheduleEventModel> column in network.Events.GroupBy(item => item.Rank))
            {
                int row = 0;
                foreach (ScheduleEventModel evt in column.OrderBy(item => item.Number))
                {
                    centers[evt] = new Point(NetworkMargin + EventRadius + column.Key * ColumnSpacing, top + EventRadius + row * RowSpacing);
                    row++;
                }
                maxRank = Math.Max(maxRank, column.Key);
                maxRows = Math.Max(maxRows, row);
            }
            canvas.Width = 2 * NetworkMargin + 2 * EventRadius + maxRank * ColumnSpacing;
            canvas.Height = top + 2 * EventRadius + (maxRows - 1) * RowSpacing + NetworkMargin;

            // Arrows first, so the event circles cover their ends.
            foreach (IGrouping<Tuple<ScheduleEventModel, ScheduleEventModel>, ScheduleArrowModel> pair in
                network.Arrows.GroupBy(arrow => Tuple.Create(arrow.From, arrow.To)))
            {
                List<ScheduleArrowModel> parallel = pair.ToList();
                for (int i = 0; i < parallel.Count; i++)
                {
                    // Parallel arrows bend 40 px apart on both sides of the straight line.
                    DrawNetworkArrow(canvas, parallel[i], centers[pair.Key.Item1], centers[pair.Key.Item2], (i - (parallel.Count - 1) / 2.0) * 40);
                }
            }

            foreach (ScheduleEventModel evt in network.Events)
            {
                Point center = centers[evt];
                Brush border = evt.IsCritical ? CriticalBrush : NormalBrush;
                Ellipse circle = new Ellipse { Width = 2 * EventRadius, Height = 2 * EventRadius, Fill = Brushes.White, Stroke = border, StrokeThickness = evt.IsCritical ? 2 : 1.4 };
                Canvas.SetLeft(circle, center.X - EventRadius);
                Canvas.SetTop(circle, center.Y - EventRadius);
                canvas.Children.Add(circle);
                // The two diagonals split the circle into the four sectors.
                double diagonal = EventRadius / Math.Sqrt(2);
                canvas.Children.Add(CreateLine(center.X - diagonal, center.Y - diagonal, center.X + diagonal, center.Y + diagonal, border, 1));
                canvas.Children.Add(CreateLine(center.X - diagonal, center.Y + diagonal, center.X + diagonal, center.Y - diagonal, border, 1));
                canvas.Children.Add(CreateCenteredText(evt.Number.ToString(), center.X, center.Y - EventRadius / 2, TextBrush, 10, FontWeights.SemiBold));
                canvas.Children.Add(CreateCenteredText(FormatDays(evt.EarlyTime), center.X - EventRadius / 2, center.Y, TextBrush, 9.5, FontWeights.Normal));
                canvas.Children.Add(CreateCenteredText(FormatDays(evt.LateTime), center.X + EventRadius / 2, center.Y, TextBrush, 9.5, FontWeights.Normal));
                canvas.Children.Add(CreateCenteredText(FormatDays(evt.Reserve), center.X, center.Y + EventRadius / 2, evt.IsCritical ? CriticalBrush : MutedTextBrush, 9.5, FontWeights.Normal));
            }
        }

        /// <summary>
        /// One arrow from the edge of the start circle to the edge of the end circle, as a
        /// quadratic curve whose control point lies bend pixels off the middle of the straight line.
        /// </summary>
        private static void DrawNetworkArrow(Canvas canvas, ScheduleArrowModel arrow, Point from, Point to, double bend)
        {
            Vector direction = to - from;
            direction.Normalize();
            Vector normal = new Vector(-direction.Y, direction.X);
            Point control = from + (to - from) / 2 + normal * bend;
            Vector startDirection = control - from;
            startDirection.Normalize();
            Vector endDirection = to - control;
            endDirection.Normalize();
            Point start = from + startDirection * EventRadius;
            Point end = to - endDirection * EventRadius;

            Brush brush = arrow.IsCritical ? CriticalBrush : (arrow.IsDummy ? LinkBrush : NormalBrush);
            PathFigure figure = new PathFigure { StartPoint = start };
            figure.Segments.Add(new QuadraticBezierSegment(control, end - endDirection * 5, true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            geometry.Freeze();
            Path line = new Path { Data = geometry, Stroke = brush, StrokeThickness = arrow.IsCritical ? 2 : 1.4 };
            if (arrow.IsDummy)
                line.StrokeDashArray = new DoubleCollection(new double[] { 4, 3 });
            canvas.Children.Add(line);

            // The arrowhead's tip touches the end circle; its base is 9 px back along the curve.
            Vector side = new Vector(-endDirection.Y, endDirection.X);
            canvas.Children.Add(new Polygon
            {
                Fill = brush,
                Points = new PointCollection
                {
                    end,
                    end - endDirection * 9 + side * 4,
                    end - endDirection * 9 - side * 4
                }
            });

            // Labels sit at the middle of the curve: B(0.5) = (start + 2 control + end) / 4.
            Point middle = new Point((start.X + 2 * control.X + end.X) / 4, (start.Y + 2 * control.Y + end.Y) / 4);
            if (arrow.IsDummy)
            {
                if (arrow.LinkLag != 0)
                    canvas.Children.Add(CreateCenteredText(string.Format("{0:+0.#;-0.#} дни", arrow.LinkLag), middle.X, middle.Y - 9, MutedTextBrush, 9, FontWeights.Normal));
                return;
            }
            ScheduleActivityModel activity = arrow.Activity;
            string name = string.Format("{0}. {1}", activity.Number, activity.EditableName);
            line.ToolTip = string.Format("{0}\nПродължителност: {1} дни", name, FormatDays(arrow.Duration));
            TextBlock label = CreateCenteredText(name, middle.X, middle.Y - 9, arrow.IsCritical ? CriticalBrush : TextBrush, 9.5, FontWeights.Normal);
            // Long names are cut to the column spacing less the circle, so they stay between the
            // events.
            double maxWidth = ColumnSpacing - EventRadius;
            if (label.DesiredSize.Width > maxWidth)
            {
                label.Width = maxWidth;
                label.TextTrimming = TextTrimming.CharacterEllipsis;
                Canvas.SetLeft(label, middle.X - maxWidth / 2);
            }
            canvas.Children.Add(label);
            canvas.Children.Add(CreateCenteredText(string.Format("{0} дни", FormatDays(arrow.Duration)), middle.X, middle.Y + 9, MutedTextBrush, 9, FontWeights.Normal));
        }
    }
}
