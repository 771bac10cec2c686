/*
 * Computes a print layout for a schedule once, at construction, and then draws any page of it onto
 * a WPF Canvas. ComputeLayout measures the rows and fixes the pixels per calendar day. It then
 * cuts the time axis into horizontal windows and the rows into vertical bands, and builds the tier
 * cells and brushes that every page shares. Pages are numbered window by window, each window going
 * through all bands, so BuildPage turns a page index into a window and a band. DrawContent lays
 * out a scaled content canvas with the table on the first window only. DrawGanttWindow draws grid,
 * bars, progress and links there, and on one band DrawWorkforceBand adds the workforce chart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PECore;
using PEModel;

namespace PESchedulingView
{
    /// <summary>Изчислява оформлението и изчертава страниците за печат или експорт.</summary>
    public class SchedulePrintRenderer : ISchedulePageRenderer
    {
        /// <summary>
        /// Layout sizes in WPF device-independent units. MarginSize is kept on every side, and
        /// TitleZone and FooterZone are taken off the usable height. ScaleHeight is the minimum
        /// height of the header strip above the rows, and RowHeight is the minimum row height.
        /// WorkforceGap separates the last row from the workforce chart and also lifts the footer
        /// text above the bottom margin.
        /// </summary>
        private const double MarginSize = 40;
        private const double TitleZone = 46;
        private const double FooterZone = 22;
        private const double ScaleHeight = 36;
        private const double RowHeight = 26;
        private const double WorkforceGap = 14;

        private readonly SchedulingModel _scheduling;
        private readonly SchedulePrintOptions _options;
        private readonly List<ScheduleActivityModel> _rows = new List<ScheduleActivityModel>();

        /// <summary>
        /// Maps a 1-based schedule day number to a calendar day index counted from the start date.
        /// Index _totalScheduleDays is the highest entry read, and bar, segment and workforce
        /// positions all go through it.
        /// </summary>
        private int[] _offsets;
        private int _totalScheduleDays;
        /// <summary>
        /// Days on the time axis before windowing: the last schedule day's calendar offset plus
        /// one, plus two more days.
        /// </summary>
        private int _totalCalendarDays;
        /// <summary>
        /// Length of the axis actually drawn: the larger of _totalCalendarDays and the end of the
        /// last window. Tier cells are built over this length, so the last page's window is fully
        /// covered.
        /// </summary>
        private int _axisDays;
        /// <summary>
        /// Pixels per calendar day in unscaled content units; every x position on the gantt is
        /// (calendar day - window start) * _ppd.
        /// </summary>
        private double _ppd;
        private double _headerHeight = ScaleHeight;
        /// <summary>
        /// Parallel lists holding the first calendar day and the day count of each horizontal page
        /// window.
        /// </summary>
        private List<int> _windowStarts;
        private List<int> _windowDays;
        /// <summary>
        /// Parallel lists holding the first row index and row count of each vertical band. A band
        /// may have zero rows when it exists only to hold the workforce chart.
        /// </summary>
        private List<int> _bandFirstRows = new List<int>();
        private List<int> _bandRowCounts = new List<int>();
        private int _bandCount;
        /// <summary>
        /// Band whose pages carry the workforce chart, or -1 when no chart is drawn.
        /// </summary>
        private int _workforceBandIndex = -1;
        /// <summary>
        /// Prefix sums of row heights, one entry longer than the row list, so the height of rows a
        /// up to b is _rowTops[b] - _rowTops[a].
        /// </summary>
        private double[] _rowTops;
        private double[] _rowHeights;
        private double _workforceBandHeight;
        private int _peakWorkers;
        /// <summary>
        /// Content is laid out at page size divided by _scale and brought back by a ScaleTransform,
        /// so all drawing code uses unscaled numbers.
        /// </summary>
        private double _scale = 1;
        private double _tableWidth;
        /// <summary>
        /// Multiplier applied to every PrintColumn.Width so the table fills its share of the
        /// content width.
        /// </summary>
        private double _columnFactor = 1;
        private List<int> _workforce = new List<int>();
        private SchedulingCalculator.WorkforceStatistics _workforceStatistics = new SchedulingCalculator.WorkforceStatistics();
        private SchedulingView.TierUnitType _bottomUnit;
        private SchedulingView.TierUnitType _topUnit;
        private bool _hasTopTier;
        private List<SchedulingView.TierCell> _bottomCells;
        private List<SchedulingView.TierCell> _topCells;
        /// <summary>
        /// Start days of the top tier cells. Bottom tier body lines are skipped on these days
        /// because the strong top tier line is drawn there.
        /// </summary>
        private HashSet<int> _topBoundaryDays = new HashSet<int>();
        /// <summary>
        /// Brushes built once in ComputeLayout and shared by all pages. The Remain brushes are
        /// lighter versions used for the unfinished part of a bar when progress is shown.
        /// </summary>
        private Brush _normalFill;
        private Brush _normalBorder;
        private Brush _criticalFill;
        private Brush _criticalBorder;
        private Brush _customFill;
        private Brush _customBorder;
        private Brush _summaryFill;
        private Brush _normalRemain;
        private Brush _criticalRemain;
        private Brush _customRemain;
        private Brush _workforceUnderFill;
        private Brush _workforceOverFill;
        private Brush _workforceUnderLine;
        private Brush _workforceOverLine;

        /// <summary>
        /// Runs ComputeLayout once, so every page, PageCount and BuildAllPages work from the same
        /// measured layout.
        /// </summary>
        public SchedulePrintRenderer(SchedulingModel scheduling, SchedulePrintOptions options)
        {
            _scheduling = scheduling;
            _options = options;
            ComputeLayout();
        }

        /// <inheritdoc />
        public Size PageSize => PrintPageMetrics.PageSizeOf(_options.Paper, _options.Orientation);

        /// <inheritdoc />
        public double ExportDpi => PrintPageMetrics.ExportDpiOf(_options.Paper);

        /// <inheritdoc />
        public int PageCount => Math.Max(_windowStarts.Count * _bandCount, 1);

        /// <summary>Изгражда всички страници на печатната задача.</summary>
        public List<Canvas> BuildAllPages()
        {
            // Builds pages in page index order; each page is built on its own from the shared
            // layout fields.
            List<Canvas> pages = new List<Canvas>();
            for (int pageIndex = 0; pageIndex <= PageCount - 1; pageIndex++)
            {
                pages.Add(BuildPage(pageIndex));
            }
            return pages;
        }

        /// <summary>
        /// Fills the layout fields in a fixed order: rows and calendar offsets, workforce profile,
        /// scale and table width, header height, pixels per day, time windows, row bands, the
        /// optional workforce band, tier cells, then brushes. Later steps read earlier results; for
        /// example, the windows and ResolveTierUnits both need _ppd, so the steps cannot be
        /// reordered freely.
        /// </summary>
        private void ComputeLayout()
        {
            SchedulingView.AppendVisibleRows(_scheduling.Activities, _rows);
            // Keeps at least one schedule day, so the offsets array and the axis are never empty;
            // a duration of 12.3 days gives 13.
            _totalScheduleDays = Math.Max(SchedulingCalculator.CeilingDays(_scheduling.TotalDurationDays), 1);
            _offsets = SchedulingView.BuildCalendarOffsets(_scheduling, _totalScheduleDays);
            // Example: if the last schedule day sits at calendar offset 17, the axis has 17 + 1 +
            // 2 = 20 days.
            _totalCalendarDays = _offsets[_totalScheduleDays] + 1 + 2;

            if (_options.IncludeWorkforce)
            {
                // The profile holds one worker count per schedule day, and DrawWorkforceBand reads
                // index i as day i + 1. The statistics supply the peak, average, K1 and K2 used in
                // the chart and the table.
                _workforce = SchedulingCalculator.BuildWorkforceProfile(_scheduling);
                _workforceStatistics = SchedulingCalculator.CalculateWorkforceStatistics(_workforce);
                _peakWorkers = _workforceStatistics.Peak;
            }

            // The chart is skipped when the option is off, the profile is empty or the peak is
            // zero, since a zero peak gives no height scale.
            bool drawsWorkforce = _options.IncludeWorkforce && _workforce.Count > 0 && _peakWorkers > 0;

            // Fixed chart height per paper format, in unscaled content units; any other format
            // uses 140.
            switch (_options.Paper)
            {
                case PrintPaperFormat.A0:
                    _workforceBandHeight = 420;
                    break;
                case PrintPaperFormat.A1:
                    _workforceBandHeight = 320;
                    break;
                case PrintPaperFormat.A2:
                    _workforceBandHeight = 240;
                    break;
                case PrintPaperFormat.A3:
                    _workforceBandHeight = 180;
                    break;
                default:
                    _workforceBandHeight = 140;
                    break;
            }

            // The percentage becomes a factor kept between 0.1 and 2, so 5% gives 0.1 and 250%
            // gives 2.
            _scale = _options.ScalePercent / 100.0;
            if (_scale < 0.1) { _scale = 0.1; }
            if (_scale > 2) { _scale = 2; }

            Size page = PageSize;
            double pageWidth = page.Width - MarginSize * 2;
            // Usable height leaves out both margins, the title zone and the footer zone. Dividing
            // by _scale below gives the size in content units, so 720 units at 50% become 1440.
            double pageHeight = page.Height - MarginSize * 2 - TitleZone - FooterZone;
            double contentWidth = pageWidth / _scale;
            double contentHeight = pageHeight / _scale;

            _tableWidth = 0;
            if (_options.IncludeTable && _options.Columns.Count > 0)
            {
                double raw = 0;
                foreach (PrintColumn column in _options.Columns)
                {
                    raw += column.Width;
                }
                // The table's share of the width is clamped to 10–70 percent. Example: columns
                // summing to 300, a content width of 1000 and TablePercent 45 give a target of
                // 450, a factor of 1.5 and a table width of 450. A TablePercent of 90 acts as 70.
                double ratio = Math.Max(Math.Min(_options.TablePercent, 70), 10);
                double target = contentWidth * ratio / 100.0;
                // A zero total column width leaves the factor at 1.
                _columnFactor = raw > 0 ? target / raw : 1;
                _tableWidth = Math.Round(raw * _columnFactor);
            }

            // The header is at least ScaleHeight tall. It grows to fit the tallest wrapped column
            // header, measured semi-bold at the column width minus 6 (never below 20), plus 6 of
            // padding.
            _headerHeight = ScaleHeight;
            if (_options.IncludeTable)
            {
                foreach (PrintColumn column in _options.Columns)
                {
                    if (string.IsNullOrEmpty(column.Header)) { continue; }
                    double cellWidth = Math.Max(column.Width * _columnFactor - 6, 20);
                    double fitted = MeasureTextHeight(column.Header, cellWidth, true) + 6;
                    if (fitted > _headerHeight) { _headerHeight = fitted; }
                }
            }

            // Gantt width on the first page, which also holds the table. It is never below 100, so
            // a wide table cannot push pixels per day toward zero.
            double ganttWidth = Math.Max(contentWidth - _tableWidth, 100);
            // A fixed time scale uses its preset density. Otherwise the whole axis is fitted into
            // the first page's gantt width and clamped to 0.2–24 per day; 700 units over 350 days
            // gives 2.
            if (_options.Scale.HasValue)
            {
                _ppd = PixelsPerDayOf(_options.Scale.Value);
            }
            else
            {
                _ppd = ganttWidth / Math.Max(_totalCalendarDays, 1);
                if (_ppd > 24) { _ppd = 24; }
                if (_ppd < 0.2) { _ppd = 0.2; }
            }

            _windowStarts = new List<int>();
            _windowDays = new List<int>();
            // The first window fills the gantt area beside the table, and later windows have no
            // table so they use the full content width. Example: gantt 700, content 1000, 2 per
            // day and 1000 axis days give windows starting at 0, 350 and 850. These hold 350, 500
            // and 500 days, so _axisDays becomes 1350.
            int firstWindowDays = Math.Max((int)Math.Floor(ganttWidth / _ppd), 1);
            int continuationDays = Math.Max((int)Math.Floor(contentWidth / _ppd), 1);
            int dayIndex = 0;
            while (dayIndex < _totalCalendarDays)
            {
                int nextDays = _windowStarts.Count == 0 ? firstWindowDays : continuationDays;
                _windowStarts.Add(dayIndex);
                _windowDays.Add(nextDays);
                dayIndex += nextDays;
            }
            // Guarantees at least one window, so later indexing by window index has an entry.
            if (_windowStarts.Count == 0)
            {
                _windowStarts.Add(0);
                _windowDays.Add(firstWindowDays);
            }
            int lastWindowEnd = _windowStarts[_windowStarts.Count - 1] + _windowDays[_windowDays.Count - 1];
            _axisDays = Math.Max(_totalCalendarDays, lastWindowEnd);

            // Row space on one page is what is left under the header. Bands are filled greedily:
            // rows are added while they fit. The first row of a band is always taken even if it is
            // taller than the page, so the outer loop always advances.
            double rowsHeight = contentHeight - _headerHeight;
            MeasureRows();
            _bandFirstRows = new List<int>();
            _bandRowCounts = new List<int>();
            int rowIndex = 0;
            while (rowIndex < _rows.Count)
            {
                int take = 0;
                double used = 0;
                while (rowIndex + take < _rows.Count)
                {
                    double height = _rowHeights[rowIndex + take];
                    if (take > 0 && used + height > rowsHeight)
                    {
                        break;
                    }
                    used += height;
                    take++;
                }
                _bandFirstRows.Add(rowIndex);
                _bandRowCounts.Add(take);
                rowIndex += take;
            }
            // With no rows, a single empty band still exists, so PageCount and BuildPage have a
            // band to address.
            if (_bandFirstRows.Count == 0)
            {
                _bandFirstRows.Add(0);
                _bandRowCounts.Add(0);
            }
            _bandCount = _bandFirstRows.Count;

            if (drawsWorkforce)
            {
                // Free space below the last band's rows after the gap. If the chart fits there, it
                // shares that band. Otherwise an extra band with no rows, starting after the last
                // row, is appended just for the chart, which adds one page per window.
                double lastBottom = rowsHeight - BandPixelHeight(_bandCount - 1) - WorkforceGap;
                if (lastBottom >= _workforceBandHeight)
                {
                    _workforceBandIndex = _bandCount - 1;
                }
                else
                {
                    _bandFirstRows.Add(_rows.Count);
                    _bandRowCounts.Add(0);
                    _workforceBandIndex = _bandCount;
                    _bandCount += 1;
                }
            }

            // Tier units depend on _ppd, so this runs after it is fixed. Cells are built over
            // _axisDays so the last window is labelled to its end.
            ResolveTierUnits();
            DateTime startDate = _scheduling.StartDate;
            bool tableShowsFinishDates = false;
            // Any start or finish date column, early or late, selects BuildTierCells for both
            // tiers. Otherwise BuildTheoreticalTierCells, which also receives the schedule, is
            // used.
            foreach (PrintColumn tableColumn in _options.Columns)
            {
                if (tableColumn.UniqueName == "StartDateDisplay" || tableColumn.UniqueName == "FinishDateDisplay"
                    || tableColumn.UniqueName == "LateStartDateDisplay" || tableColumn.UniqueName == "LateFinishDateDisplay")
                {
                    tableShowsFinishDates = true;
                }
            }
            _bottomCells = tableShowsFinishDates
                ? SchedulingView.BuildTierCells(startDate, _axisDays, _bottomUnit)
                : SchedulingView.BuildTheoreticalTierCells(startDate, _axisDays, _scheduling, _bottomUnit);
            _topCells = _hasTopTier
                ? (tableShowsFinishDates ? SchedulingView.BuildTierCells(startDate, _axisDays, _topUnit) : SchedulingView.BuildTheoreticalTierCells(startDate, _axisDays, _scheduling, _topUnit))
                : new List<SchedulingView.TierCell>();
            // Collected only after the top cells exist; stays empty when there is no top tier.
            HashSet<int> boundaries = new HashSet<int>();
            foreach (SchedulingView.TierCell topCell in _topCells)
            {
                boundaries.Add(topCell.StartDay);
            }
            _topBoundaryDays = boundaries;

            // Bar colours come from the schedule. Each kind gets a fill and a border, summaries
            // get a solid fill, and the Remain brushes lighten the colour by 0.62.
            Color normalColor = SchedulingView.BarColorOf(_scheduling, ScheduleBarKind.Normal);
            Color criticalColor = SchedulingView.BarColorOf(_scheduling, ScheduleBarKind.Critical);
            Color customColor = SchedulingView.BarColorOf(_scheduling, ScheduleBarKind.Custom);
            _normalFill = SchedulingView.CreateBarFill(normalColor);
            _normalBorder = SchedulingView.CreateBarBorder(normalColor);
            _criticalFill = SchedulingView.CreateBarFill(criticalColor);
            _criticalBorder = SchedulingView.CreateBarBorder(criticalColor);
            _customFill = SchedulingView.CreateBarFill(customColor);
            _customBorder = SchedulingView.CreateBarBorder(customColor);
            _summaryFill = SchedulingView.CreateBarSolid(SchedulingView.BarColorOf(_scheduling, ScheduleBarKind.Summary));
            _normalRemain = SchedulingView.CreateBarSolid(SchedulingView.Lighten(normalColor, 0.62));
            _criticalRemain = SchedulingView.CreateBarSolid(SchedulingView.Lighten(criticalColor, 0.62));
            _customRemain = SchedulingView.CreateBarSolid(SchedulingView.Lighten(customColor, 0.62));
            // Workforce brushes come in two variants: one for levels at or under the average, one
            // for levels over it.
            _workforceUnderFill = SchedulingView.WorkforceFillOf(_scheduling, false);
            _workforceOverFill = SchedulingView.WorkforceFillOf(_scheduling, true);
            _workforceUnderLine = SchedulingView.WorkforceLineOf(_scheduling, false);
            _workforceOverLine = SchedulingView.WorkforceLineOf(_scheduling, true);
        }

        /// <summary>
        /// Preset pixels per calendar day for each fixed time scale. The default branch returns 24,
        /// the same as the upper clamp of the fitted density.
        /// </summary>
        private static double PixelsPerDayOf(GanttTimeScaleType scale)
        {
            switch (scale)
            {
                case GanttTimeScaleType.Weeks:
                    return 6;
                case GanttTimeScaleType.TenDays:
                    return 4;
                case GanttTimeScaleType.Months:
                    return 2;
                case GanttTimeScaleType.Quarters:
                    return 0.8;
                case GanttTimeScaleType.Years:
                    return 0.3;
                default:
                    return 24;
            }
        }

        /// <summary>
        /// Picks the bottom and top tier units. A fixed scale maps directly. Otherwise thresholds
        /// on _ppd choose finer units when days are wider: 4 per day gives ten-day cells under
        /// months, and 0.3 gives years only. A year bottom tier has no top tier, which leaves
        /// _topCells empty and gives the bottom tier the whole header.
        /// </summary>
        private void ResolveTierUnits()
        {
            _hasTopTier = true;
            if (_options.Scale.HasValue)
            {
                switch (_options.Scale.Value)
                {
                    case GanttTimeScaleType.Weeks:
                        _bottomUnit = SchedulingView.TierUnitType.Week;
                        _topUnit = SchedulingView.TierUnitType.Month;
                        break;
                    case GanttTimeScaleType.TenDays:
                        _bottomUnit = SchedulingView.TierUnitType.TenDay;
                        _topUnit = SchedulingView.TierUnitType.Month;
                        break;
                    case GanttTimeScaleType.Months:
                        _bottomUnit = SchedulingView.TierUnitType.Month;
                        _topUnit = SchedulingView.TierUnitType.Year;
                        break;
                    case GanttTimeScaleType.Quarters:
                        _bottomUnit = SchedulingView.TierUnitType.Quarter;
                        _topUnit = SchedulingView.TierUnitType.Year;
                        break;
                    case GanttTimeScaleType.Years:
                        _bottomUnit = SchedulingView.TierUnitType.Year;
                        _hasTopTier = false;
                        break;
                    default:
                        _bottomUnit = SchedulingView.TierUnitType.Day;
                        _topUnit = SchedulingView.TierUnitType.Week;
                        break;
                }
            }
            else if (_ppd >= 14)
            {
                _bottomUnit = SchedulingView.TierUnitType.Day;
                _topUnit = SchedulingView.TierUnitType.Week;
            }
            else if (_ppd >= 5)
            {
                _bottomUnit = SchedulingView.TierUnitType.Week;
                _topUnit = SchedulingView.TierUnitType.Month;
            }
            else if (_ppd >= 3)
            {
                _bottomUnit = SchedulingView.TierUnitType.TenDay;
                _topUnit = SchedulingView.TierUnitType.Month;
            }
            else if (_ppd >= 1.2)
            {
                _bottomUnit = SchedulingView.TierUnitType.Month;
                _topUnit = SchedulingView.TierUnitType.Year;
            }
            else if (_ppd >= 0.5)
            {
                _bottomUnit = SchedulingView.TierUnitType.Quarter;
                _topUnit = SchedulingView.TierUnitType.Year;
            }
            else
            {
                _bottomUnit = SchedulingView.TierUnitType.Year;
                _hasTopTier = false;
            }
        }

        /// <summary>
        /// Out-of-range bands count as empty, so callers get a safe row count for any index.
        /// </summary>
        private int RowsInBand(int bandIndex)
        {
            if (bandIndex < 0 || bandIndex >= _bandRowCounts.Count)
            {
                return 0;
            }
            return _bandRowCounts[bandIndex];
        }

        /// <summary>
        /// Out-of-range bands start at row 0; together with RowsInBand returning 0, this yields an
        /// empty band.
        /// </summary>
        private int FirstRowOfBand(int bandIndex)
        {
            if (bandIndex < 0 || bandIndex >= _bandFirstRows.Count)
            {
                return 0;
            }
            return _bandFirstRows[bandIndex];
        }

        /// <summary>
        /// Height of a band's rows taken from the prefix sums. It is zero before MeasureRows has
        /// run and for a band with no rows, such as one holding only the workforce chart.
        /// </summary>
        private double BandPixelHeight(int bandIndex)
        {
            int first = FirstRowOfBand(bandIndex);
            int count = RowsInBand(bandIndex);
            if (_rowTops == null || count == 0)
            {
                return 0;
            }
            return _rowTops[first + count] - _rowTops[first];
        }

        /// <summary>
        /// Builds the prefix sums. Example: heights 26, 40 and 26 give tops 0, 26 and 66, and a
        /// final entry of 92.
        /// </summary>
        private void MeasureRows()
        {
            _rowTops = new double[_rows.Count + 1];
            _rowHeights = new double[_rows.Count];
            double running = 0;
            for (int i = 0; i <= _rows.Count - 1; i++)
            {
                double height = MeasureRowHeight(_rows[i]);
                _rowTops[i] = running;
                _rowHeights[i] = height;
                running += height;
            }
            _rowTops[_rows.Count] = running;
        }

        /// <summary>
        /// Row height is the larger of RowHeight and each non-empty cell's wrapped text height plus
        /// 10, rounded up. Without a visible table, every row keeps RowHeight. Branch rows are
        /// measured semi-bold, as DrawTable draws them.
        /// </summary>
        private double MeasureRowHeight(ScheduleActivityModel activity)
        {
            double height = RowHeight;
            if (!_options.IncludeTable || _tableWidth <= 0)
            {
                return height;
            }
            foreach (PrintColumn column in _options.Columns)
            {
                string text = column.Value != null ? column.Value(activity) : null;
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                // Column width minus 6 of padding, never below 20.
                double cellWidth = column.Width * _columnFactor - 6;
                if (cellWidth < 20) { cellWidth = 20; }
                double measured = MeasureTextHeight(text, cellWidth, activity.IsBranch);
                if (measured + 10 > height)
                {
                    height = measured + 10;
                }
            }
            return Math.Ceiling(height);
        }

        /// <summary>
        /// Measures the wrapped height at size 9 in the system message font. Trimming is off so
        /// every wrapped line counts.
        /// </summary>
        private static double MeasureTextHeight(string text, double width, bool isSemiBold)
        {
            FormattedText formatted = new FormattedText(
                text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, isSemiBold ? FontWeights.SemiBold : FontWeights.Normal, FontStretches.Normal),
                9,
                Brushes.Black,
                1.0);
            formatted.MaxTextWidth = width;
            formatted.Trimming = TextTrimming.None;
            return formatted.Height;
        }

        /// <summary>
        /// Turns a page index into a window (index / band count) and a band (index % band count),
        /// so pages run through all bands of one time window before the next window. Example: 3
        /// windows and 2 bands give 6 pages, and page index 3 is window 1, band 1.
        /// </summary>
        public Canvas BuildPage(int pageIndex)
        {
            Size page = PageSize;
            Canvas root = new Canvas();
            root.Width = page.Width;
            root.Height = page.Height;
            root.Background = Brushes.White;
            root.ClipToBounds = true;

            int windowIndex = _bandCount > 0 ? pageIndex / _bandCount : 0;
            int bandIndex = _bandCount > 0 ? pageIndex % _bandCount : 0;
            // Keeps the window index in range for an index past the last page.
            if (windowIndex >= _windowStarts.Count)
            {
                windowIndex = _windowStarts.Count - 1;
            }

            DrawTitle(root);
            DrawFooter(root, pageIndex, page);

            // An empty schedule still yields one page, with title, footer and a notice instead of
            // the chart.
            if (_rows.Count == 0)
            {
                root.Children.Add(SchedulingView.CreateText("Графикът е празен — няма дейности за печат.", MarginSize, 96, SchedulingView.MutedTextBrush, 11, FontWeights.Normal));
                return root;
            }

            DrawContent(root, windowIndex, bandIndex, page);
            return root;
        }

        /// <summary>
        /// The title sits at the left margin. The subtitle shows the start date, calendar kind and
        /// total duration, with the unit label chosen by the calendar type.
        /// </summary>
        private void DrawTitle(Canvas page)
        {
            page.Children.Add(SchedulingView.CreateText(_options.Title, MarginSize, ScaleHeight, SchedulingView.TextBrush, 16, FontWeights.SemiBold));

            string calendarLabel = _scheduling.CalendarType == ScheduleCalendarType.WorkingDays ? "работни дни" : "календарни дни";
            string subtitle = string.Format("Начало: {0:yyyy-MM-dd}   ·   Календар: {1}   ·   Продължителност: {2} {3}", _scheduling.StartDate, calendarLabel, SchedulingView.FormatDays(_scheduling.TotalDurationDays), calendarLabel);
            page.Children.Add(SchedulingView.CreateText(subtitle, MarginSize, 62, SchedulingView.MutedTextBrush, 10, FontWeights.Normal));
        }

        /// <summary>
        /// The footer sits above the bottom margin. The page label is measured first so its right
        /// edge can be placed at the right margin.
        /// </summary>
        private void DrawFooter(Canvas page, int pageIndex, Size pageSize)
        {
            double top = pageSize.Height - MarginSize - WorkforceGap;
            page.Children.Add(SchedulingView.CreateText(string.Format("Отпечатано на {0:yyyy-MM-dd}", DateTime.Today), MarginSize, top, SchedulingView.MutedTextBrush, 9, FontWeights.Normal));

            TextBlock pageLabel = new TextBlock();
            pageLabel.Text = string.Format("стр. {0} от {1}", pageIndex + 1, PageCount);
            pageLabel.Foreground = SchedulingView.MutedTextBrush;
            pageLabel.FontSize = 9;
            pageLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(pageLabel, pageSize.Width - MarginSize - pageLabel.DesiredSize.Width);
            Canvas.SetTop(pageLabel, top);
            page.Children.Add(pageLabel);
        }

        /// <summary>
        /// Draws the framed body of one page. Only window 0 holds the table; other windows start
        /// the gantt at x 0 and use the whole content width.
        /// </summary>
        private void DrawContent(Canvas page, int windowIndex, int bandIndex, Size pageSize)
        {
            double pageWidth = pageSize.Width - MarginSize * 2;
            double contentWidth = pageWidth / _scale;

            bool startsHere = windowIndex == 0;
            double tableX = startsHere ? _tableWidth : 0;
            double ganttX = tableX;
            double ganttDrawWidth = contentWidth - tableX;

            int windowStart = _windowStarts[windowIndex];
            // A window may draw more days than it owns when the gantt area is wider than its day
            // count, but never past _axisDays.
            int drawDays = Math.Max(_windowDays[windowIndex], (int)Math.Floor(ganttDrawWidth / _ppd));
            if (windowStart + drawDays > _axisDays)
            {
                drawDays = _axisDays - windowStart;
            }

            int bandRows = RowsInBand(bandIndex);
            int firstRow = FirstRowOfBand(bandIndex);
            bool hasWorkforceHere = bandIndex == _workforceBandIndex;
            double rowsHeight = BandPixelHeight(bandIndex);
            // Body height is the header plus this band's rows. On the workforce band, the gap and
            // the chart height are added.
            double contentBodyHeight = _headerHeight + rowsHeight + (hasWorkforceHere ? WorkforceGap + _workforceBandHeight : 0);

            Canvas content = new Canvas();
            content.Width = contentWidth;
            content.Height = contentBodyHeight;
            content.ClipToBounds = true;
            content.Background = Brushes.Transparent;
            Canvas.SetLeft(content, MarginSize);
            // The content canvas sits at the left margin, 86 units from the top, below the title
            // and subtitle. Its ScaleTransform scales from its top-left corner, and clipping keeps
            // bars and text inside the body.
            Canvas.SetTop(content, ScaleHeight + 50);
            if (_scale != 1)
            {
                content.RenderTransform = new ScaleTransform(_scale, _scale);
            }
            page.Children.Add(content);

            // Light background behind the whole header strip, covering the table headers and the
            // time scale alike.
            Rectangle scaleBand = new Rectangle();
            scaleBand.Width = contentWidth;
            scaleBand.Height = _headerHeight;
            scaleBand.Fill = new SolidColorBrush(Color.FromRgb(250, 250, 250));
            Canvas.SetLeft(scaleBand, 0);
            Canvas.SetTop(scaleBand, 0);
            content.Children.Add(scaleBand);

            if (tableX > 0)
            {
                DrawTable(content, bandRows, firstRow, hasWorkforceHere);
            }

            Canvas gantt = new Canvas();
            gantt.Width = ganttDrawWidth;
            gantt.Height = contentBodyHeight;
            gantt.ClipToBounds = true;
            gantt.Background = Brushes.Transparent;
            Canvas.SetLeft(gantt, ganttX);
            Canvas.SetTop(gantt, 0);
            content.Children.Add(gantt);

            DrawGanttWindow(gantt, windowStart, drawDays, bandRows, firstRow, rowsHeight, hasWorkforceHere);

            // The header rule, table divider and frame are added after the gantt so they draw over
            // its content.
            content.Children.Add(SchedulingView.CreateLine(0, _headerHeight - 0.5, contentWidth, _headerHeight - 0.5, SchedulingView.AxisBrush, 1));
            if (tableX > 0)
            {
                content.Children.Add(SchedulingView.CreateLine(ganttX - 0.5, 0, ganttX - 0.5, contentBodyHeight, SchedulingView.GridLineStrongBrush, 1));
            }
            Rectangle frame = new Rectangle();
            frame.Width = contentWidth;
            frame.Height = contentBodyHeight;
            frame.Stroke = SchedulingView.AxisBrush;
            frame.StrokeThickness = 1;
            Canvas.SetLeft(frame, 0);
            Canvas.SetTop(frame, 0);
            content.Children.Add(frame);
        }

        /// <summary>
        /// Draws the table for one band: row shading, bottom-aligned column headers, wrapped cell
        /// text, column lines and row separators. It adds the workforce statistics when the chart
        /// is on this band. All y values are relative to the band's first row, so each band starts
        /// right under the header.
        /// </summary>
        private void DrawTable(Canvas content, int bandRows, int firstRow, bool hasWorkforceHere)
        {
            SolidColorBrush branchFill = new SolidColorBrush(Color.FromRgb(241, 241, 241));
            SolidColorBrush customFill = new SolidColorBrush(Color.FromRgb(255, 246, 231));
            double rowsTop = bandRows > 0 ? _rowTops[firstRow] : 0;
            double rowsHeight = bandRows > 0 ? _rowTops[firstRow + bandRows] - rowsTop : 0;

            for (int i = 0; i <= bandRows - 1; i++)
            {
                ScheduleActivityModel activity = _rows[firstRow + i];
                // Only branch rows and custom rows are shaded, each with its own fill across the
                // full table width.
                if (!(activity.IsBranch || activity.ShowsAsCustom))
                {
                    continue;
                }
                Rectangle shading = new Rectangle();
                shading.Width = _tableWidth;
                shading.Height = _rowHeights[firstRow + i];
                shading.Fill = activity.IsBranch ? branchFill : customFill;
                Canvas.SetLeft(shading, 0);
                Canvas.SetTop(shading, _headerHeight + _rowTops[firstRow + i] - rowsTop);
                content.Children.Add(shading);
            }

            double x = 0;
            foreach (PrintColumn column in _options.Columns)
            {
                double width = column.Width * _columnFactor;
                string header = column.Header ?? string.Empty;
                double cellWidth = Math.Max(width - 6, 20);
                // The header is bottom-aligned: its top is the header height minus its measured
                // height minus 3. Only the EditableName column header is left-aligned.
                double headerHeight = MeasureTextHeight(header, cellWidth, true);

                TextBlock headerText = new TextBlock();
                headerText.Text = header;
                headerText.Foreground = SchedulingView.TextBrush;
                headerText.FontSize = 9;
                headerText.FontWeight = FontWeights.SemiBold;
                headerText.Width = Math.Max(width - 6, 4);
                headerText.TextWrapping = TextWrapping.Wrap;
                headerText.TextAlignment = column.UniqueName == "EditableName" ? TextAlignment.Left : TextAlignment.Center;
                Canvas.SetLeft(headerText, x + 3);
                Canvas.SetTop(headerText, _headerHeight - headerHeight - 3);
                content.Children.Add(headerText);

                for (int i = 0; i <= bandRows - 1; i++)
                {
                    ScheduleActivityModel activity = _rows[firstRow + i];
                    string value = column.Value != null ? column.Value(activity) : null;
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    TextBlock cell = new TextBlock();
                    cell.Text = value;
                    cell.Foreground = SchedulingView.TextBrush;
                    cell.FontSize = 9;
                    cell.FontWeight = activity.IsBranch ? FontWeights.SemiBold : FontWeights.Normal;
                    cell.Width = Math.Max(width - 6, 4);
                    cell.TextWrapping = TextWrapping.Wrap;
                    cell.TextAlignment = column.Alignment;
                    Canvas.SetLeft(cell, x + 3);
                    // Cell text starts 5 below the row top, inside the 10 of padding that
                    // MeasureRowHeight added.
                    Canvas.SetTop(cell, _headerHeight + _rowTops[firstRow + i] - rowsTop + 5);
                    content.Children.Add(cell);
                }

                x += width;
                // The column's right edge line spans only the rows, not the header.
                content.Children.Add(SchedulingView.CreateLine(x - 0.5, _headerHeight, x - 0.5, _headerHeight + rowsHeight, SchedulingView.GridLineBrush, 1));
            }

            // A separator goes under each row of the band, all gathered into one geometry so the
            // band costs a single path.
            StreamGeometry rowSeparators = new StreamGeometry();
            using (StreamGeometryContext context = rowSeparators.Open())
            {
                for (int i = 1; i <= bandRows; i++)
                {
                    SchedulingView.AddLine(context, 0, _headerHeight + _rowTops[firstRow + i] - rowsTop, _tableWidth, _headerHeight + _rowTops[firstRow + i] - rowsTop);
                }
            }
            content.Children.Add(SchedulingView.CreateGeometryPath(rowSeparators, SchedulingView.RowLineBrush, 1));

            // The statistics sit under the table, beside the chart. Since the table is drawn only
            // on window 0, they appear only there.
            if (hasWorkforceHere)
            {
                double workforceTop = _headerHeight + rowsHeight + WorkforceGap + 6;
                content.Children.Add(SchedulingView.CreateText("Диаграма на работната ръка", 4, workforceTop, SchedulingView.TextBrush, 10, FontWeights.SemiBold));
                content.Children.Add(SchedulingView.CreateText(string.Format("Рср = {0:0.##}   ·   Рмакс = {1}", _workforceStatistics.Average, _workforceStatistics.Peak), 4, workforceTop + 18, SchedulingView.MutedTextBrush, 9, FontWeights.Normal));
                content.Children.Add(SchedulingView.CreateText(string.Format("К1 = {0:0.00}   ·   К2 = {1:0.00}   (препор. ≥ 0,60)", _workforceStatistics.K1, _workforceStatistics.K2), 4, workforceTop + 32, SchedulingView.MutedTextBrush, 9, FontWeights.Normal));
            }
        }

        /// <summary>
        /// Draws one window of the gantt for one band. Here x is (calendar day - windowStart) *
        /// _ppd and y is relative to the band's first row. The order sets stacking: shading, grid
        /// and scale, start line, progress markers, bars with texts, links, then the workforce
        /// chart.
        /// </summary>
        private void DrawGanttWindow(Canvas gantt, int windowStart, int drawDays, int bandRows, int firstRow, double rowsHeight, bool hasWorkforceHere)
        {
            DateTime originDate = _scheduling.StartDate;
            double ganttHeight = gantt.Height;
            int windowEnd = windowStart + drawDays;
            ScheduleBarTextType taskLeftText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Normal, false);
            ScheduleBarTextType taskRightText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Normal, true);
            ScheduleBarTextType criticalLeftText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Critical, false);
            ScheduleBarTextType criticalRightText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Critical, true);
            ScheduleBarTextType customLeftText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Custom, false);
            ScheduleBarTextType customRightText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Custom, true);
            ScheduleBarTextType summaryLeftText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Summary, false);
            ScheduleBarTextType summaryRightText = SchedulingView.BarTextTypeOf(_scheduling, ScheduleBarKind.Summary, true);

            // Weekend days are shaded only on a working-days calendar and when a day is at least 3
            // wide. Each weekend day gets one rectangle in the body and one in the header strip.
            if (_scheduling.CalendarType == ScheduleCalendarType.WorkingDays && _ppd >= 3)
            {
                GeometryGroup saturdays = new GeometryGroup();
                GeometryGroup sundays = new GeometryGroup();
                for (int i = windowStart; i <= windowEnd - 1; i++)
                {
                    DateTime date = originDate.AddDays(i);
                    if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                    {
                        continue;
                    }
                    double x = (i - windowStart) * _ppd;
                    saturdays.Children.Add(new RectangleGeometry(new Rect(x, _headerHeight, _ppd, ganttHeight - _headerHeight)));
                    sundays.Children.Add(new RectangleGeometry(new Rect(x, 0, _ppd, _headerHeight)));
                }
                gantt.Children.Add(new Path { Data = sundays, Fill = SchedulingView.WeekendBrush });
                gantt.Children.Add(new Path { Data = saturdays, Fill = SchedulingView.WeekendBrush });
            }

            // Branch rows are shaded across the drawn width. The path is added only when at least
            // one branch row is in the band.
            GeometryGroup shadedRows = new GeometryGroup();
            double rowsGlobalTop = bandRows > 0 ? _rowTops[firstRow] : 0;
            for (int i = 0; i <= bandRows - 1; i++)
            {
                if (_rows[firstRow + i].IsBranch)
                {
                    shadedRows.Children.Add(new RectangleGeometry(new Rect(0, _headerHeight + _rowTops[firstRow + i] - rowsGlobalTop, drawDays * _ppd, _rowHeights[firstRow + i])));
                }
            }
            if (shadedRows.Children.Count > 0)
            {
                gantt.Children.Add(new Path { Data = shadedRows, Fill = SchedulingView.BranchRowBrush });
            }

            StreamGeometry innerGridLines = new StreamGeometry();
            StreamGeometry outerGridLines = new StreamGeometry();
            StreamGeometry bottomTicks = new StreamGeometry();
            StreamGeometry topTicks = new StreamGeometry();
            StreamGeometry rowSeparators = new StreamGeometry();
            // With a top tier, the header splits in half: top labels above, bottom ticks and
            // labels below. Without one, the bottom tier takes the whole header.
            double topTierBottom = _hasTopTier ? _headerHeight / 2.0 : 0;

            using (StreamGeometryContext bottomCtx = innerGridLines.Open())
            using (StreamGeometryContext topCtx = outerGridLines.Open())
            using (StreamGeometryContext bottomTickCtx = bottomTicks.Open())
            using (StreamGeometryContext topTickCtx = topTicks.Open())
            using (StreamGeometryContext separatorCtx = rowSeparators.Open())
            {
                // Bottom cells are handled only when they start inside the window, ends included.
                // Each gets a tick in its half of the header, plus a thin body line unless a top
                // tier boundary falls on the same day.
                foreach (SchedulingView.TierCell cell in _bottomCells)
                {
                    if (cell.StartDay < windowStart || cell.StartDay > windowEnd)
                    {
                        continue;
                    }
                    double x = (cell.StartDay - windowStart) * _ppd;
                    SchedulingView.AddLine(bottomTickCtx, x, topTierBottom, x, _headerHeight);
                    if (!_topBoundaryDays.Contains(cell.StartDay))
                    {
                        SchedulingView.AddLine(bottomCtx, x, _headerHeight, x, ganttHeight);
                    }
                    double segmentStart = Math.Max(cell.StartDay, windowStart);
                    double segmentEnd = Math.Min(cell.EndDay, windowEnd);
                    double cellWidth = (segmentEnd - segmentStart) * _ppd;
                    string labelText = cell.Label;
                    // The label is drawn only when the cell's width covers the estimated text
                    // width plus 4, and it is centred in the cell.
                    if (cellWidth >= SchedulingView.EstimateTextWidth(labelText, 9) + 4)
                    {
                        gantt.Children.Add(SchedulingView.CreateCenteredText(labelText, x + (segmentStart - cell.StartDay) * _ppd / 2.0 + cellWidth / 2.0, topTierBottom + (_headerHeight - topTierBottom) / 2.0, SchedulingView.TextBrush, 9, FontWeights.Normal));
                    }
                }

                if (_hasTopTier)
                {
                    foreach (SchedulingView.TierCell topCell in _topCells)
                    {
                        // Top cells that overlap the window are labelled over their visible part
                        // when that part fits the text plus 6. Their tick and strong body line are
                        // drawn only when the cell starts inside the window, so a cell carried
                        // over from the previous page has no line at x 0.
                        if (topCell.EndDay <= windowStart || topCell.StartDay >= windowEnd)
                        {
                            continue;
                        }
                        if (topCell.StartDay >= windowStart)
                        {
                            double x = (topCell.StartDay - windowStart) * _ppd;
                            SchedulingView.AddLine(topTickCtx, x, 0, x, _headerHeight);
                            SchedulingView.AddLine(topCtx, x, _headerHeight, x, ganttHeight);
                        }
                        double segmentStart = Math.Max(topCell.StartDay, windowStart);
                        double cellWidth = (Math.Min(topCell.EndDay, windowEnd) - segmentStart) * _ppd;
                        string labelText = topCell.Label;
                        if (cellWidth >= SchedulingView.EstimateTextWidth(labelText, 9) + 6)
                        {
                            gantt.Children.Add(SchedulingView.CreateCenteredText(labelText, (segmentStart - windowStart) * _ppd + cellWidth / 2.0, topTierBottom / 2.0 + 1, SchedulingView.TextBrush, 9, FontWeights.SemiBold));
                        }
                    }
                }

                // Separators run across the drawn width under each row of the band.
                double rowGlobalTop = bandRows > 0 ? _rowTops[firstRow] : 0;
                for (int i = 1; i <= bandRows; i++)
                {
                    SchedulingView.AddLine(separatorCtx, 0, _headerHeight + _rowTops[firstRow + i] - rowGlobalTop, drawDays * _ppd, _headerHeight + _rowTops[firstRow + i] - rowGlobalTop);
                }
            }

            // Adding order keeps row separators lowest, then thin and strong grid lines, then
            // ticks on top.
            gantt.Children.Add(SchedulingView.CreateGeometryPath(rowSeparators, SchedulingView.RowLineBrush, 1));
            gantt.Children.Add(SchedulingView.CreateGeometryPath(innerGridLines, SchedulingView.GridLineBrush, 1));
            gantt.Children.Add(SchedulingView.CreateGeometryPath(outerGridLines, SchedulingView.GridLineStrongBrush, 1));
            gantt.Children.Add(SchedulingView.CreateGeometryPath(bottomTicks, SchedulingView.AxisBrush, 0.7));
            gantt.Children.Add(SchedulingView.CreateGeometryPath(topTicks, SchedulingView.AxisBrush, 1));

            // Dashed line at the calendar offset of schedule day 1, drawn only when it lies within
            // the window, with one unit of slack on each side.
            double startDateX = (_offsets[1] - windowStart) * _ppd;
            if (startDateX >= -1 && startDateX <= drawDays * _ppd + 1)
            {
                Line startLine = SchedulingView.CreateLine(startDateX, _headerHeight, startDateX, ganttHeight, SchedulingView.StartLineBrush, 1.4);
                startLine.StrokeDashArray = new DoubleCollection { 4, 3 };
                gantt.Children.Add(startLine);
            }

            SchedulingView.GanttProgressKind progressKind = _options.ProgressKind;
            if (progressKind != SchedulingView.GanttProgressKind.None)
            {
                // Marker dates become x from the whole days since the start date, plus one, less
                // windowStart. A date 10 days after the start, in a window from day 0 at 4 per
                // day, gives 44.
                SchedulingView.DrawProgressMarkers(gantt, _options.ProgressMarkers, delegate(DateTime date) {
                    return ((date.Date - originDate.Date).TotalDays + 1 - windowStart) * _ppd;
                }, _headerHeight, ganttHeight, drawDays * _ppd);
            }

            // Bar bounds are stored by activity Guid for routing links afterwards. Only rows of
            // this band are recorded, so links to activities in other bands are not drawn.
            Dictionary<string, Rect> barRectTable = new Dictionary<string, Rect>();
            double bandGlobalTop = bandRows > 0 ? _rowTops[firstRow] : 0;
            for (int i = 0; i <= bandRows - 1; i++)
            {
                ScheduleActivityModel activity = _rows[firstRow + i];
                // Skips activities whose day numbers fall outside 1 to _totalScheduleDays, since
                // those numbers index _offsets.
                if (activity.StartDayNumber <= 0 || activity.StartDayNumber > _totalScheduleDays || activity.FinishDayNumber > _totalScheduleDays)
                {
                    continue;
                }
                // The bar spans from the start day's offset to one day past the finish day's
                // offset, and is at least 2 wide. Offsets 4 and 8, windowStart 0 and 6 per day
                // give x 24 and width 30.
                double barX = (_offsets[activity.StartDayNumber] - windowStart) * _ppd;
                double barWidth = Math.Max((_offsets[activity.FinishDayNumber] + 1 - windowStart) * _ppd - barX, 2);
                double rowTop = _headerHeight + _rowTops[firstRow + i] - bandGlobalTop;
                double rowHeight = _rowHeights[firstRow + i];
                double rowCenter = rowTop + rowHeight / 2.0;
                // Recorded before the visibility test, so a link can still reach a bar that lies
                // outside this window.
                barRectTable[activity.Guid] = new Rect(barX, rowTop, barWidth, rowHeight);

                if (barX + barWidth < 0 || barX > drawDays * _ppd)
                {
                    continue;
                }

                // Branch rows draw a summary bar, its progress and texts, then skip the task bar
                // steps. With progress shown, the right text becomes the progress type and the
                // percentage is drawn at the bar end. Texts need at least 6 per day.
                if (activity.IsBranch)
                {
                    DrawSummaryBar(gantt, barX, rowCenter, barWidth);
                    if (progressKind != SchedulingView.GanttProgressKind.None)
                    {
                        double summaryProgress = SchedulingView.ProgressPercentOf(activity, progressKind);
                        Rectangle summaryProgressShape = SchedulingView.CreateSummaryProgress(barX, barWidth, summaryProgress, rowCenter);
                        if (summaryProgressShape != null)
                        {
                            gantt.Children.Add(summaryProgressShape);
                        }
                        if (_ppd >= 6)
                        {
                            DrawBarTexts(gantt, activity, summaryLeftText, ScheduleBarTextType.None, barX, barWidth, rowCenter);
                        }
                        SchedulingView.DrawProgressText(gantt, summaryProgress, barX + barWidth, rowCenter);
                    }
                    else if (_ppd >= 6)
                    {
                        DrawBarTexts(gantt, activity, summaryLeftText, summaryRightText, barX, barWidth, rowCenter);
                    }
                    continue;
                }

                // Critical colours win over custom, and custom over normal. When progress is
                // shown, the bar body takes the lighter remain brush and the original fill paints
                // the done part.
                Brush barFill = activity.IsCritical ? _criticalFill : (activity.ShowsAsCustom ? _customFill : _normalFill);
                Brush barBorder = activity.IsCritical ? _criticalBorder : (activity.ShowsAsCustom ? _customBorder : _normalBorder);
                Brush doneFill = barFill;

                double progressPercent = SchedulingView.ProgressPercentOf(activity, progressKind);
                if (progressKind != SchedulingView.GanttProgressKind.None)
                {
                    barFill = activity.IsCritical ? _criticalRemain : (activity.ShowsAsCustom ? _customRemain : _normalRemain);
                }

                if (activity.IsMilestone)
                {
                    // A milestone is a diamond of half-width 8 at MilestoneX of its early finish.
                    // It gets the done fill only when progress is shown and at 100 percent. Its
                    // rect, barX and barWidth become the diamond bounds, so links and texts attach
                    // to the diamond.
                    double diamondX = SchedulingView.MilestoneX(activity.EarlyFinish, _offsets, -windowStart, _ppd);
                    double diamondHalf = 8;
                    gantt.Children.Add(SchedulingView.CreateMilestoneDiamond(diamondX, rowCenter, diamondHalf, progressKind != SchedulingView.GanttProgressKind.None && progressPercent >= 100 ? doneFill : barFill, barBorder));
                    barRectTable[activity.Guid] = new Rect(diamondX - diamondHalf, rowTop, diamondHalf * 2, rowHeight);
                    barX = diamondX - diamondHalf;
                    barWidth = diamondHalf * 2;
                }
                else
                {
                    // Each segment is drawn as its own bar; NaN means no segment has been drawn
                    // yet for this activity.
                    double segmentTimelineEnd = double.NaN;
                    // Two running amounts in days: progressRemaining comes from PercentComplete
                    // for the plain overlay, and doneRemaining from the selected progress kind.
                    // Each is passed by reference, so one amount is shared across all segments of
                    // the activity.
                    double progressRemaining = activity.DurationDays * activity.PercentComplete / 100.0;
                    double doneRemaining = activity.DurationDays * progressPercent / 100.0;
                    foreach (ScheduleSegment segment in activity.GetSegments())
                    {
                        // Segment bounds are fractional days from the activity start; the tiny
                        // addition keeps a value such as 2.9999999999 from flooring to 2. The end
                        // day covers at least one day, and both days are clamped into the
                        // schedule. Start day 10 with a segment from 0 to 2.5 gives days 10 to 12.
                        int absStart = (int)Math.Floor(segment.Start + 0.000000001);
                        int segmentStartDay = activity.StartDayNumber + absStart;
                        int segmentEndDay = activity.StartDayNumber + Math.Max(SchedulingCalculator.CeilingDays(segment.Finish), absStart + 1) - 1;
                        segmentStartDay = Math.Min(Math.Max(segmentStartDay, 1), _totalScheduleDays);
                        segmentEndDay = Math.Min(Math.Max(segmentEndDay, segmentStartDay), _totalScheduleDays);
                        double segmentX = (_offsets[segmentStartDay] - windowStart) * _ppd;
                        double segmentWidth = Math.Max((_offsets[segmentEndDay] + 1 - windowStart) * _ppd - segmentX, 2);

                        // A gap between two segments is bridged by a dotted line in the border
                        // colour at the row centre.
                        if (!double.IsNaN(segmentTimelineEnd) && segmentX > segmentTimelineEnd)
                        {
                            Line timelineGap = new Line();
                            timelineGap.X1 = segmentTimelineEnd;
                            timelineGap.Y1 = rowCenter;
                            timelineGap.X2 = segmentX;
                            timelineGap.Y2 = rowCenter;
                            timelineGap.Stroke = barBorder;
                            timelineGap.StrokeThickness = 1.2;
                            timelineGap.StrokeDashArray = new DoubleCollection(new double[] { 1.5, 2.0 });
                            gantt.Children.Add(timelineGap);
                        }

                        gantt.Children.Add(SchedulingView.CreateTaskBar(segmentX, segmentWidth, rowCenter, barFill, barBorder));
                        Rectangle doneShape = progressKind != SchedulingView.GanttProgressKind.None ? SchedulingView.CreateProgressDone(segmentX, segmentWidth, segment.Length, ref doneRemaining, rowCenter, doneFill, barBorder) : SchedulingView.CreateProgressOverlay(segmentX, segmentWidth, segment.Length, ref progressRemaining, rowCenter);
                        if (doneShape != null)
                        {
                            gantt.Children.Add(doneShape);
                        }

                        segmentTimelineEnd = segmentX + segmentWidth;
                    }
                }

                // Texts need at least 6 per day. With progress shown, the right text is replaced
                // by the progress type.
                if (_ppd >= 6)
                {
                    ScheduleBarTextType leftText = activity.IsCritical ? criticalLeftText : (activity.ShowsAsCustom ? customLeftText : taskLeftText);
                    ScheduleBarTextType rightText = activity.IsCritical ? criticalRightText : (activity.ShowsAsCustom ? customRightText : taskRightText);
                    DrawBarTexts(gantt, activity, leftText, progressKind != SchedulingView.GanttProgressKind.None ? ScheduleBarTextType.None : rightText, barX, barWidth, rowCenter);
                }

                if (progressKind != SchedulingView.GanttProgressKind.None)
                {
                    SchedulingView.DrawProgressText(gantt, progressPercent, barX + barWidth, rowCenter);
                }

                // In execution mode, a delayed activity with a known progress end gets a line from
                // that end to the status offset. The start is clamped to the window's left edge
                // and the end to its right edge.
                if (progressKind == SchedulingView.GanttProgressKind.Execution && activity.DelayDays > 0 && activity.ProgressEndOffset.HasValue)
                {
                    Line delayLine = SchedulingView.CreateDelayLine(Math.Max((activity.ProgressEndOffset.Value - windowStart) * _ppd, 0), Math.Min((_scheduling.StatusOffset - windowStart) * _ppd, drawDays * _ppd), rowCenter);
                    if (delayLine != null)
                    {
                        gantt.Children.Add(delayLine);
                    }
                }
            }

            // Links are read from each successor row in the band, and each link names its
            // predecessor by Guid. A link is drawn only when both ends have recorded rects, and it
            // counts as critical only when both activities are critical.
            for (int i = 0; i <= bandRows - 1; i++)
            {
                ScheduleActivityModel link = _rows[firstRow + i];
                Rect toRect;
                if (!barRectTable.TryGetValue(link.Guid, out toRect))
                {
                    continue;
                }
                foreach (ScheduleLinkModel outgoing in link.Links)
                {
                    Rect fromRect;
                    if (!barRectTable.TryGetValue(outgoing.PredecessorGuid, out fromRect))
                    {
                        continue;
                    }
                    ScheduleActivityModel pred = _scheduling.FindActivity(outgoing.PredecessorGuid);
                    bool criticalLink = pred != null && pred.IsCritical && link.IsCritical;
                    DrawLink(gantt, fromRect, toRect, outgoing.LinkType, criticalLink, outgoing.IsOrganizational);
                }
            }

            // The chart starts after the band's rows and the gap, and covers this window's days.
            if (hasWorkforceHere)
            {
                DrawWorkforceBand(gantt, windowStart, drawDays, _headerHeight + rowsHeight + WorkforceGap);
            }
        }

        /// <summary>Изчертава леви/десни текст според типа.</summary>
        private void DrawBarTexts(Canvas gantt, ScheduleActivityModel activity, ScheduleBarTextType leftType, ScheduleBarTextType rightType, double barX, double barWidth, double rowCenter)
        {
            // Left text is right-aligned 5 units before the bar, and right text starts 4 after its
            // end, both 7 above the row centre.
            string left = SchedulingView.BarTextValue(activity, leftType);
            if (!string.IsNullOrEmpty(left))
            {
                gantt.Children.Add(SchedulingView.CreateRightText(left, barX - 5, rowCenter - 7, SchedulingView.MutedTextBrush, 9, FontWeights.Normal));
            }
            string right = SchedulingView.BarTextValue(activity, rightType);
            if (!string.IsNullOrEmpty(right))
            {
                gantt.Children.Add(SchedulingView.CreateText(right, barX + barWidth + 4, rowCenter - 7, SchedulingView.MutedTextBrush, 9, FontWeights.Normal));
            }
        }

        /// <summary>Изчертава обобщаващ ред.</summary>
        private void DrawSummaryBar(Canvas gantt, double barX, double rowCenter, double barWidth)
        {
            gantt.Children.Add(SchedulingView.CreateSummaryBar(barX, rowCenter, barWidth, _summaryFill));
        }

        private void DrawLink(Canvas gantt, Rect from, Rect to, ScheduleLinkType linkType, bool isCritical, bool organizational)
        {
            SchedulingView.AddLink(gantt, from, to, linkType, isCritical, organizational);
        }

        /// <summary>Диаграма на работната ръка под видимия участък от графика.</summary>
        private void DrawWorkforceBand(Canvas gantt, int windowStart, int drawDays, double bandTop)
        {
            // The chart leaves 12 units at its top and bottom, and one worker is unit high, so the
            // peak reaches the top. Example: chart height 200 gives bottom 188 and top 12; a peak
            // of 8 gives unit 22, and an average of 4 gives averageY 100.
            double bottom = bandTop + _workforceBandHeight - 12;
            double top = bandTop + 12;
            double unit = (bottom - top) / Math.Max(_peakWorkers, 1);
            double averageY = bottom - _workforceStatistics.Average * unit;
            double windowEnd = drawDays * _ppd;

            StreamGeometry underLevel = new StreamGeometry();
            StreamGeometry overLevel = new StreamGeometry();
            using (StreamGeometryContext ctx = underLevel.Open())
            using (StreamGeometryContext ctxOver = overLevel.Open())
            {
                // Outline state: runX holds the y level the outline last reached, starting at the
                // baseline. runEnd is the calendar day right after the last drawn day, and runOver
                // is that day's colour choice. Profile index i belongs to schedule day i + 1.
                double runX = bottom;
                int runEnd = -1;
                bool runOver = false;
                for (int i = 0; i <= _workforce.Count - 1; i++)
                {
                    if (i + 1 > _totalScheduleDays)
                    {
                        break;
                    }
                    int segmentEnd = _offsets[i + 1];
                    double x = (segmentEnd - windowStart) * _ppd;
                    // Days outside the window are skipped and reset the run, so the outline
                    // restarts from the baseline.
                    if (x + _ppd < 0 || x > windowEnd)
                    {
                        runX = bottom;
                        runEnd = segmentEnd + 1;
                        runOver = false;
                        continue;
                    }
                    int workers = _workforce[i];
                    double levelY = bottom - workers * unit;
                    bool over = levelY < averageY - 0.01;
                    // The lower part is drawn from the baseline up to the average or the level,
                    // whichever is lower. Any part above the average gets the over fill. With the
                    // numbers above, 6 workers give levelY 56, a lower rect from 100 to 188 and an
                    // over rect from 56 to 100.
                    if (workers > 0)
                    {
                        double cellTop = Math.Max(levelY, averageY);
                        Rectangle bar = new Rectangle();
                        bar.Width = _ppd;
                        bar.Height = Math.Max(bottom - cellTop, 0);
                        bar.Fill = _workforceUnderFill;
                        Canvas.SetLeft(bar, x);
                        Canvas.SetTop(bar, cellTop);
                        gantt.Children.Add(bar);
                        if (over)
                        {
                            Rectangle over2 = new Rectangle();
                            over2.Width = _ppd;
                            over2.Height = averageY - levelY;
                            over2.Fill = _workforceOverFill;
                            Canvas.SetLeft(over2, x);
                            Canvas.SetTop(over2, levelY);
                            gantt.Children.Add(over2);
                        }
                    }
                    // When this day does not directly follow the last drawn calendar day, because
                    // the offsets jump, the previous run closes with a drop to the baseline and
                    // the new one rises from it.
                    if (segmentEnd != runEnd)
                    {
                        if (runEnd >= 0)
                        {
                            SchedulingView.AddLine(runOver ? ctxOver : ctx, (runEnd - windowStart) * _ppd, runX, (runEnd - windowStart) * _ppd, bottom);
                        }
                        runX = bottom;
                    }
                    // Each day adds a vertical step from the previous level and a horizontal line
                    // across the day, coloured by whether this day is over the average.
                    SchedulingView.AddLine(over ? ctxOver : ctx, x, runX, x, levelY);
                    SchedulingView.AddLine(over ? ctxOver : ctx, x, levelY, x + _ppd, levelY);
                    runX = levelY;
                    runEnd = segmentEnd + 1;
                    runOver = over;
                }
                // Closes the last run with a drop to the baseline.
                if (runEnd >= 0)
                {
                    SchedulingView.AddLine(runOver ? ctxOver : ctx, (runEnd - windowStart) * _ppd, runX, (runEnd - windowStart) * _ppd, bottom);
                }
            }
            gantt.Children.Add(SchedulingView.CreateGeometryPath(underLevel, _workforceUnderLine, 1.2));
            gantt.Children.Add(SchedulingView.CreateGeometryPath(overLevel, _workforceOverLine, 1.2));
            // Baseline, average line and label, then a dashed peak line with its label in the over
            // colour.
            gantt.Children.Add(SchedulingView.CreateLine(0, bottom, windowEnd, bottom, SchedulingView.AxisBrush, 1));
            gantt.Children.Add(SchedulingView.CreateLine(0, averageY, windowEnd, averageY, SchedulingView.AverageLineBrush, 1.2));
            gantt.Children.Add(SchedulingView.CreateText(string.Format("Рср = {0:0.##}", _workforceStatistics.Average), 3, averageY + 2, SchedulingView.AverageLineBrush, 8, FontWeights.SemiBold));
            if (_peakWorkers > 0)
            {
                double peakY = bottom - _peakWorkers * unit;
                Line peakLine = SchedulingView.CreateLine(0, peakY, windowEnd, peakY, _workforceOverLine, 1);
                peakLine.StrokeDashArray = new DoubleCollection { 3, 3 };
                gantt.Children.Add(peakLine);
                gantt.Children.Add(SchedulingView.CreateText(string.Format("Рмакс = {0}", _peakWorkers), 3, peakY - 12, _workforceOverLine, 8, FontWeights.SemiBold));
            }
            // Labels each run of equal consecutive counts once, centred 8 above its level, when
            // the run overlaps the window and is wide enough for the text plus 6. Counts 0, 3, 3,
            // 3, 5 give a run at indexes 1 to 3, spanning offsets[2] to offsets[4] + 1. Counts
            // above the average use the over colour.
            int runStart = 0;
            for (int i = 1; i <= _workforce.Count; i++)
            {
                if (i != _workforce.Count && _workforce[i] == _workforce[runStart])
                {
                    continue;
                }
                int workers = _workforce[runStart];
                if (workers > 0 && runStart + 1 <= _totalScheduleDays)
                {
                    int clampedEnd = Math.Min(i, _totalScheduleDays);
                    double runX = (_offsets[runStart + 1] - windowStart) * _ppd;
                    double runEndX = (_offsets[clampedEnd] + 1 - windowStart) * _ppd;
                    string text = workers.ToString();
                    if (runEndX > 0 && runX < windowEnd && runEndX - runX >= SchedulingView.EstimateTextWidth(text, 9) + 6)
                    {
                        gantt.Children.Add(SchedulingView.CreateCenteredText(text, (runX + runEndX) / 2.0, bottom - workers * unit - 8, workers > _workforceStatistics.Average ? _workforceOverLine : _workforceUnderLine, 9, FontWeights.SemiBold));
                    }
                }
                runStart = i;
            }
        }
    }
}
