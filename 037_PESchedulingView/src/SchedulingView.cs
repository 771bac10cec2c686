/*
 * Keeps an activities grid and a diagram panel scrolling in step, saves the grid's column layout
 * into the view model, limits which cells may be edited, sizes rows to fit wrapped text and builds
 * the calendar header cells for the time axis. ComputeRowLayout fills _rowTops and _rowHeights,
 * and the offset conversions use them to translate between the grid's scroll offset, which may
 * count rows, and the diagram's pixel offset. The shared scroll bar, the grid's ScrollViewer and
 * GanttScroll each pass their movements through these conversions. BeginningEdit checks the rules
 * for the cell and stores the old bound value, and CellEditEnding compares it once the binding has
 * written, to decide whether to notify the view model. Redraw requests are merged into one
 * background dispatcher pass that picks a diagram by the view model's mode and then refreshes the
 * scroll bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PEModel;

namespace PESchedulingView
{
	/// <summary>
	/// Scheduling view — activities grid on the left, diagram on the right.
	/// The grid and the diagram scroll together (a shared vertical ScrollBar).
	/// </summary>
	public partial class SchedulingView : UserControl
	{
		/// <summary>
		/// Builds a snapshot of each GridColumn's name, visibility, display index and width rounded
		/// to one decimal. The view model's ColumnStates are replaced, and the change is reported,
		/// only when the layout really differs.
		/// </summary>
		private void CaptureColumnStates()
		{
			if (_viewModel == null)
				return;

			var models = _viewModel.Scheduling.ColumnStates;
			var snapshot = ActivitiesTable.Columns.OfType<PETheme.Controls.GridColumn>()
				.Select(column => new ScheduleColumnStateModel
				{
					UniqueName = column.UniqueName,
					IsVisible = column.IsVisible,
					DisplayIndex = column.DisplayIndex,
					Width = Math.Round(column.ActualWidth, 1)
				}).ToList();

			// Width difference smaller than 1 px is measurement noise
			if (SameColumnStates(models, snapshot))
				return;

			// An empty collection whose layout equals the default one is left empty
			if (models.Count == 0 && SameColumnStates(_defaultColumnStates, snapshot))
				return;

			// The collection is cleared and refilled in place, so the view model keeps the same
			// list instance.
			models.Clear();
			foreach (var state in snapshot)
				models.Add(state);

			_viewModel.NotifyViewChanged();
		}

		/// <summary>
		/// Matches entries by UniqueName, not by position, so list order does not matter. A null
		/// list, differing counts or two empty lists count as different, which is why the caller
		/// makes a separate check against the default layout. Widths 120.0 and 120.9 match, but
		/// 120.0 and 121.0 do not.
		/// </summary>
		private static bool SameColumnStates(IList<ScheduleColumnStateModel> first, IList<ScheduleColumnStateModel> second)
		{
			if (first == null || second == null || first.Count != second.Count || first.Count == 0)
				return false;

			foreach (var state in first)
			{
				// If names repeat, only the first entry with that name is compared.
				var other = second.FirstOrDefault(candidate => candidate.UniqueName == state.UniqueName);
				if (other == null || other.IsVisible != state.IsVisible
					|| other.DisplayIndex != state.DisplayIndex || Math.Abs(other.Width - state.Width) >= 1d)
					return false;
			}
			return true;
		}

		private void ActivitiesTable_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Size events can arrive in bursts, and RedrawDiagrams merges them into one background
			// redraw.
			RedrawDiagrams();
		}

		// Table -> pixels: the table offset is in rows (the scroll extent counts rows), so map it
		// to the cumulative row height; pixel offsets from the scroll-bar pass through unchanged.
		private bool IsTableOffsetInRows()
		{
			// Without a row layout or visible rows there is nothing to map, so offsets are treated
			// as pixels.
			if (_tableScrollViewer == null || _rowTops == null || _visibleRowCount == 0)
				return false;
			double extent = _tableScrollViewer.ExtentHeight;
			if (extent <= 0)
				return false;
			// An extent below half the summed row heights can only be a row count. With 40 rows of
			// 24 px the total is 960, and an extent of 40 is far below 480, so offsets are read as
			// rows.
			return extent < _rowTops[_visibleRowCount] / 2.0;
		}

		/// <summary>
		/// A fractional row offset is interpolated inside that row's height. With tops [0, 24, 60]
		/// and heights [24, 36], offset 1.5 gives row 1 and fraction 0.5, so 24 + 0.5 * 36 = 42 px.
		/// </summary>
		private double TableOffsetToPixels(double offset)
		{
			if (!IsTableOffsetInRows())
				return offset;

			int row = (int)Math.Floor(offset);
			double fraction = offset - row;

			// Offsets above the range clamp to _rowTops[_visibleRowCount], the extra slot that
			// holds the total height.
			if (row < 0)
				return 0;
			if (row >= _visibleRowCount)
				return _rowTops[_visibleRowCount];

			return _rowTops[row] + fraction * _rowHeights[row];
		}

		/// <summary>
		/// Inverse of TableOffsetToPixels, clamped to 0 and to the row count.
		/// </summary>
		private double PixelsToTableOffset(double pixels)
		{
			if (!IsTableOffsetInRows())
				return pixels;

			if (pixels <= 0)
				return 0;
			if (pixels >= _rowTops[_visibleRowCount])
				return _visibleRowCount;

			// Binary search: the largest row whose top is not beyond the requested pixel position
			int lo = 0, hi = _visibleRowCount - 1;
			// mid rounds up so that lo = mid always moves forward and the loop ends.
			while (lo < hi)
			{
				int mid = (lo + hi + 1) / 2;
				if (_rowTops[mid] <= pixels)
					lo = mid;
				else
					hi = mid - 1;
			}
			// With the same tops and heights, 42 px gives lo = 1 and 1 + (42 - 24) / 36 = 1.5,
			// matching the forward conversion.
			return lo + (pixels - _rowTops[lo]) / _rowHeights[lo];
		}

		// Everything scrolls together: the table's vertical offset drives the Gantt
		private void OnTableScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Only vertical moves are forwarded. GanttScroll then raises its own ScrollChanged and
			// writes the converted offset back to the grid, so both conversions must stay inverses
			// of each other.
			if (e.VerticalChange != 0)
				GanttScroll.ScrollToVerticalOffset(TableOffsetToPixels(e.VerticalOffset));
			// Runs on every change, including extent and viewport changes, and not only on
			// vertical moves.
			UpdateSharedScrollBar();
		}

		private void GanttScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// The time-scale header follows the diagram only horizontally.
			if (e.HorizontalChange != 0)
				TimeScaleScroll.ScrollToHorizontalOffset(e.HorizontalOffset);

			if (e.VerticalChange != 0 && _tableScrollViewer != null)
				_tableScrollViewer.ScrollToVerticalOffset(PixelsToTableOffset(e.VerticalOffset));
		}

		/// <summary>
		/// The scroll bar value is always in pixels. The grid receives it converted, and the Gantt
		/// receives it unchanged.
		/// </summary>
		private void SharedScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
		{
			if (_tableScrollViewer != null)
				_tableScrollViewer.ScrollToVerticalOffset(PixelsToTableOffset(e.NewValue));
			GanttScroll.ScrollToVerticalOffset(e.NewValue);
		}

		/// <summary>
		/// Sets the scroll bar range in pixels. In row mode the extent is the total row height and
		/// the viewport is the Gantt's, or the grid height less 30 before the Gantt is measured.
		/// Otherwise the grid's own values are used.
		/// </summary>
		private void UpdateSharedScrollBar()
		{
			if (SharedScrollBar == null || _tableScrollViewer == null)
				return;

			double extent;
			double viewport;
			if (IsTableOffsetInRows())
			{
				extent = _rowTops[_visibleRowCount];
				viewport = GanttScroll.ViewportHeight > 0
					? GanttScroll.ViewportHeight
					: Math.Max(ActivitiesTable.ActualHeight - 30, 0);
			}
			else
			{
				extent = _tableScrollViewer.ExtentHeight;
				viewport = _tableScrollViewer.ViewportHeight;
			}

			// Example: extent 960 and viewport 500 give a maximum of 460.
			double maximum = Math.Max(extent - viewport, 0);
			SharedScrollBar.Maximum = maximum;
			// ViewportSize is kept at 1 or more, and LargeChange is one viewport less a row but
			// never below one row.
			SharedScrollBar.ViewportSize = Math.Max(viewport, 1);
			SharedScrollBar.SmallChange = RowHeight;
			SharedScrollBar.LargeChange = Math.Max(viewport - RowHeight, RowHeight);
			SharedScrollBar.Value = TableOffsetToPixels(_tableScrollViewer.VerticalOffset);
			// The bar is hidden when less than half a pixel remains to scroll.
			SharedScrollBar.Visibility = maximum > 0.5 ? Visibility.Visible : Visibility.Collapsed;
		}

		private void GanttScroll_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			RedrawDiagrams();
		}

		private void ActivitiesTable_BeginningEdit(object sender, System.Windows.Controls.DataGridBeginningEditEventArgs e)
		{
			// Runs before any cancel decision, so state left from a previous edit is always reset,
			// even for rows that are not activities.
			var activity = e.Row.Item as ScheduleActivityModel;
			RememberEditedValue(activity, e.Column as PETheme.Controls.GridColumn);
			if (activity == null)
				return;

			if (activity.IsBranch)
			{
				// Branch rows: custom ones may change only name and code, the others are read-only
				if (activity.IsCustom)
				{
					// A column that is not a GridColumn yields null here and is therefore
					// cancelled.
					string branchColumn = UniqueNameOf(e.Column);
					if (branchColumn != "EditableName" && branchColumn != "Code")
						e.Cancel = true;
				}
				else
					e.Cancel = true;
				return;
			}

			// Custom rows are fully editable; model rows keep their code, dimension, labor norm and unit price.
			if (activity.IsCustom)
				return;

			// Non-custom leaf rows: a column without a UniqueName yields null and stays editable.
			string columnName = UniqueNameOf(e.Column);
			if (columnName == "Code"
				|| columnName == "RowDimension"
				|| columnName == "LaborNormDisplay"
				|| columnName == "EditableUnitPrice")
				e.Cancel = true;
		}

		/// <summary>
		/// Any committed row edit notifies, whether or not a value changed. Cancelled row edits do
		/// not notify.
		/// </summary>
		private void ActivitiesTable_RowEditEnded(object sender, PETheme.Controls.GridRowEditEndedEventArgs e)
		{
			if (e.EditAction == DataGridEditAction.Cancel)
				return;

			if (_viewModel != null)
				_viewModel.OnSchedulingChanged();
		}

		/// <summary>
		/// Finds the bound property by the binding path's literal text on the row's runtime type. A
		/// nested or indexed path finds no property, so _editedProperty stays null, the later
		/// comparison is skipped and the edit counts as a change.
		/// </summary>
		private void RememberEditedValue(ScheduleActivityModel activity, PETheme.Controls.GridColumn column)
		{
			_editedActivity = activity;
			_editedProperty = null;
			_editedOldValue = null;

			var binding = column != null ? column.DataMemberBinding as System.Windows.Data.Binding : null;
			if (activity == null || binding == null || binding.Path == null || string.IsNullOrEmpty(binding.Path.Path))
				return;

			_editedProperty = activity.GetType().GetProperty(binding.Path.Path);
			if (_editedProperty != null)
				_editedOldValue = _editedProperty.GetValue(activity, null);
		}

		private void ActivitiesTable_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
		{
			if (e.EditAction == DataGridEditAction.Cancel || _viewModel == null || _editedActivity == null)
				return;

			// The shared fields are copied before the callback is queued, so a following
			// BeginningEdit cannot change what the callback compares.
			var activity = _editedActivity;
			var property = _editedProperty;
			var oldValue = _editedOldValue;
			// Clearing the activity makes a repeated CellEditEnding for the same edit return
			// early.
			_editedActivity = null;

			// The binding updates the model property after the DataGrid's
			// CellEditEnding event. A low priority callback must run after
			// that binding update.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (_viewModel == null)
					return;

				// Equal old and new values mean the edit changed nothing, so nothing is reported.
				// object.Equals handles nulls and boxed values.
				if (property != null && object.Equals(oldValue, property.GetValue(activity, null)))
					return;

				_viewModel.OnSchedulingChanged();
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		private static string UniqueNameOf(System.Windows.Controls.DataGridColumn column)
		{
			var gridColumn = column as PETheme.Controls.GridColumn;
			return gridColumn == null ? null : gridColumn.UniqueName;
		}

		/// <summary>
		/// Returns null when no column has the name, and the first match when names repeat.
		/// </summary>
		private PETheme.Controls.GridColumn ColumnByName(string uniqueName)
		{
			return ActivitiesTable.Columns.OfType<PETheme.Controls.GridColumn>()
				.FirstOrDefault(column => column.UniqueName == uniqueName);
		}

		// Walks the visual tree from an element up to (not including) the given root.
		private static bool IsInside<T>(DependencyObject element, DependencyObject stop) where T : DependencyObject
		{
			// The stop element itself is never tested. Reaching a null parent returns false.
			while (element != null && element != stop)
			{
				if (element is T)
					return true;

				// VisualTreeHelper.GetParent accepts only Visual and Visual3D, so other elements
				// step up through the logical tree instead.
				element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
					? VisualTreeHelper.GetParent(element)
					: LogicalTreeHelper.GetParent(element);
			}
			return false;
		}

		/// <summary>
		/// The _redrawPending flag turns many requests made in one dispatcher turn into a single
		/// DoRedraw at Background priority, which runs after layout.
		/// </summary>
		private void RedrawDiagrams()
		{
			if (_redrawPending)
				return;

			_redrawPending = true;
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// The flag is cleared before drawing, so a request raised during the draw queues a
				// new pass.
				_redrawPending = false;
				DoRedraw();
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		private void DoRedraw()
		{
			// A hidden view draws nothing. The checks below run in order, so the Gantt layout wins
			// over every mode and the workforce diagram is the fallback.
			if (_viewModel == null || !IsVisible)
				return;

			if (_viewModel.IsGanttLayout)
				DrawGantt();
			else if (_viewModel.IsNetworkMode)
				DrawNetworkDiagram();
			else if (_viewModel.IsMachineScheduleMode)
				DrawMachineSchedule();
			else if (_viewModel.IsMachineDiagramsMode)
				DrawMachineDiagrams();
			else if (_viewModel.IsMaterialDiagramsMode)
				DrawMaterialDiagrams();
			else if (_viewModel.IsFinancialMode)
				DrawFinancialSchedule();
			else
				DrawWorkforceDiagram();

			// Runs after drawing, so the scroll range reflects the state that was just drawn.
			UpdateSharedScrollBar();
		}

		/// <summary>
		/// Depth-first search in preorder that returns the first match. The root itself is not
		/// tested, and null is returned when nothing matches.
		/// </summary>
		private static T FindDescendant<T>(DependencyObject root) where T : DependencyObject
		{
			if (root == null)
				return null;

			int count = VisualTreeHelper.GetChildrenCount(root);
			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(root, i);
				var typed = child as T;
				if (typed != null)
					return typed;

				var nested = FindDescendant<T>(child);
				if (nested != null)
					return nested;
			}
			return null;
		}

		internal static Line CreateLine(double x1, double y1, double x2, double y2, Brush stroke, double thickness)
		{
			return new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = stroke, StrokeThickness = thickness };
		}

		internal static TextBlock CreateText(string text, double x, double y, Brush brush, double size, System.Windows.FontWeight weight)
		{
			var tb = new TextBlock { Text = text, Foreground = brush, FontSize = size, FontWeight = weight };
			Canvas.SetLeft(tb, x);
			Canvas.SetTop(tb, y);
			return tb;
		}

		/// <summary>
		/// Measures at unlimited size to get the natural text size, then shifts by half of it. A 40
		/// by 16 text centred on (100, 50) is placed at left 80, top 42.
		/// </summary>
		internal static TextBlock CreateCenteredText(string text, double centerX, double centerY, Brush brush, double size, System.Windows.FontWeight weight)
		{
			var tb = new TextBlock { Text = text, Foreground = brush, FontSize = size, FontWeight = weight };
			tb.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
			Canvas.SetLeft(tb, centerX - tb.DesiredSize.Width / 2.0);
			Canvas.SetTop(tb, centerY - tb.DesiredSize.Height / 2.0);
			return tb;
		}

		/// <summary>
		/// Whole numbers print with no decimals, and others with at most one in the current
		/// culture: 3.0 gives "3", 2.5 gives "2.5" and 2.04 gives "2".
		/// </summary>
		internal static string FormatDays(double days)
		{
			return days == Math.Floor(days) ? ((int)days).ToString() : days.ToString("0.#");
		}

		private static DateTime DateOfScheduleDay(SchedulingModel scheduling, int dayNumber)
		{
			return SchedulingCalculator.DateOfScheduleDay(scheduling, dayNumber);
		}

		/// <summary>
		/// Column offset of each model day on the Gantt axis: calendar day offsets[scheduleDay-1]
		/// .. offsets[scheduleDay] are that day's work time.
		/// </summary>
		internal static int[] BuildCalendarOffsets(SchedulingModel scheduling, int totalScheduleDays)
		{
			// Index 0 is never written and stays 0. CalendarDays maps day n to n - 1, and every
			// other calendar type places days on weekdays only.
			var offsets = new int[totalScheduleDays + 1];
			if (scheduling.CalendarType == PECore.ScheduleCalendarType.CalendarDays)
			{
				for (int day = 1; day <= totalScheduleDays; day++)
					offsets[day] = day - 1;
				return offsets;
			}

			// Working days only: Saturdays and Sundays are skipped
			DateTime date = scheduling.StartDate;
			while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
				date = date.AddDays(1);

			for (int day = 1; day <= totalScheduleDays; day++)
			{
				// Counted from StartDate itself, not from the first weekday. A Saturday start
				// therefore gives day 1 offset 2 (Monday), day 5 offset 6 (Friday) and day 6
				// offset 9.
				offsets[day] = (int)(date - scheduling.StartDate).TotalDays;
				date = date.AddDays(1);
				while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
					date = date.AddDays(1);
			}
			return offsets;
		}

		private List<ScheduleActivityModel> BuildVisibleRows()
		{
			var rows = new List<ScheduleActivityModel>();
			if (_viewModel != null)
				AppendVisibleRows(_viewModel.Activities, rows);
			return rows;
		}

		/// <summary>
		/// Adds rows in preorder, each parent before its children. A collapsed branch hides its
		/// whole subtree.
		/// </summary>
		internal static void AppendVisibleRows(IList<ScheduleActivityModel> items, List<ScheduleActivityModel> rows)
		{
			foreach (var item in items)
			{
				rows.Add(item);
				if (item.IsBranch && item.IsExpanded)
					AppendVisibleRows(item.Items, rows);
			}
		}

		/// <summary>
		/// _rowTops has one slot more than there are rows, and that last slot holds the total
		/// height, which the offset conversions rely on. Each activity also receives its measured
		/// height as RowHeightHint.
		/// </summary>
		private void ComputeRowLayout(List<ScheduleActivityModel> rows)
		{
			_rowTops = new double[rows.Count + 1];
			_rowHeights = new double[rows.Count];

			// The DPI scale is passed to FormattedText so that measured heights match the rendered
			// text.
			double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

			// Only the columns that display text constrain the row height
			var measureColumns = new List<MeasureColumn>();
			foreach (var column in ActivitiesTable.Columns.OfType<PETheme.Controls.GridColumn>())
			{
				// Hidden columns, and columns not yet measured, cannot wrap text and are skipped.
				if (!column.IsVisible || column.ActualWidth <= 0)
					continue;

				// Columns for which PrintValueOf returns null do not take part in height
				// measuring.
				var valueOf = PrintValueOf(column.UniqueName);
				if (valueOf != null)
					measureColumns.Add(new MeasureColumn { UniqueName = column.UniqueName, Width = column.ActualWidth, Value = valueOf });
			}

			double top = 0d;
			for (int i = 0; i < rows.Count; i++)
			{
				double height = MeasureRowHeight(rows[i], measureColumns, pixelsPerDip);
				rows[i].RowHeightHint = height;

				_rowTops[i] = top;
				_rowHeights[i] = height;
				top += height;
			}
			_rowTops[rows.Count] = top;
		}

		/// <summary>
		/// The height starts at RowHeight, so a row never gets shorter than that. Each text column
		/// can only raise it, and the result is rounded up to a whole number.
		/// </summary>
		private double MeasureRowHeight(ScheduleActivityModel activity, List<MeasureColumn> measureColumns, double pixelsPerDip)
		{
			// The diagram row height must match the grid row height
			double height = RowHeight;
			var cellPadding = PETheme.Controls.PEDataGrid.GetCellPadding(ActivitiesTable);

			foreach (var measure in measureColumns)
			{
				string text = measure.Value(activity);
				if (string.IsNullOrEmpty(text))
					continue;

				// Column width minus cell padding, borders and the text offset
				double maxWidth = measure.Width - cellPadding.Left - cellPadding.Right - 1;
				// In the name column the indent and one DayWidth are also taken off. Width 200,
				// padding 4 + 4, level 2, indent 16 and DayWidth 24 give 191 - (32 + 24) = 135.
				if (measure.UniqueName == "EditableName")
					maxWidth -= HierarchyLevelOf(activity) * ActivitiesTable.HierarchyIndent + DayWidth;
				// Very narrow columns are still measured at DayWidth, so the wrap width stays
				// positive.
				if (maxWidth < DayWidth)
					maxWidth = DayWidth;

				// Branch rows are measured in semibold.
				double textHeight = MeasureTextHeight(text, maxWidth, activity.IsBranch, pixelsPerDip);
				if (textHeight + cellPadding.Top + cellPadding.Bottom + 1 > height)
					height = textHeight + cellPadding.Top + cellPadding.Bottom + 1;
			}

			return Math.Ceiling(height);
		}

		private static int HierarchyLevelOf(ScheduleActivityModel activity)
		{
			// Counts ancestors, so a top-level activity has level 0.
			int level = 0;
			var parent = activity.Parent;
			while (parent != null)
			{
				level++;
				parent = parent.Parent;
			}
			return level;
		}

		private double MeasureTextHeight(string text, double width, bool isSemiBold, double pixelsPerDip)
		{
			var typeface = new Typeface(ActivitiesTable.FontFamily, FontStyles.Normal,
				isSemiBold ? FontWeights.SemiBold : FontWeights.Normal, FontStretches.Normal);

			// With MaxTextWidth set and no trimming the text wraps, so Height covers every line.
			var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
				typeface, ActivitiesTable.FontSize, TextBrush, pixelsPerDip)
			{
				MaxTextWidth = width,
				Trimming = TextTrimming.None
			};
			return formattedText.Height;
		}

		/// <summary>
		/// Coarser scales give fewer pixels per day. On the Months scale a 30-day month is 60 px
		/// wide.
		/// </summary>
		private double PixelsPerDay()
		{
			if (_viewModel == null)
				return DayWidth;

			switch (_viewModel.TimeScale)
			{
				case GanttTimeScaleType.Weeks:    return 6;
				case GanttTimeScaleType.TenDays:  return 4;
				case GanttTimeScaleType.Months:   return 2;
				case GanttTimeScaleType.Quarters: return 0.8;
				case GanttTimeScaleType.Years:    return 0.3;
				default:                          return DayWidth;
			}
		}

		/// <summary>
		/// The returned day count grows with the scale: two weeks, 20 days, 62 days, a quarter of
		/// 92 days, or 366 days.
		/// </summary>
		private int LeadCalendarDays()
		{
			if (_viewModel == null)
				return 7;

			switch (_viewModel.TimeScale)
			{
				case GanttTimeScaleType.Weeks:    return 14;
				case GanttTimeScaleType.TenDays:  return 20;
				case GanttTimeScaleType.Months:   return 62;
				case GanttTimeScaleType.Quarters: return 92;
				case GanttTimeScaleType.Years:    return 366;
				default:                          return 7;
			}
		}

		/// <summary>Cells of a time-scale tier, one per calendar period.</summary>
		internal static List<TierCell> BuildTierCells(DateTime startDate, int totalCalendarDays, TierUnitType unit)
		{
			// Each cell runs from its start up to the next period boundary, so the first cell can
			// be partial. On a Month tier that starts on day 20 of a 31-day month, the first cell
			// covers days 0 to 12.
			var cells = new List<TierCell>();
			for (int start = 0; start < totalCalendarDays;)
			{
				DateTime date = startDate.AddDays(start);
				int end = (int)(NextPeriodStart(date, unit) - startDate).TotalDays;
				// The last cell is clipped to the length of the axis.
				if (end > totalCalendarDays)
					end = totalCalendarDays;

				cells.Add(new TierCell { StartDay = start, EndDay = end, Label = TierLabel(date, unit) });
				start = end;
			}
			return cells;
		}

		internal static DateTime NextPeriodStart(DateTime date, TierUnitType unit)
		{
			switch (unit)
			{
				case TierUnitType.Week:
					// Finds the next Monday strictly after the date. Sunday gives (8 - 0) % 7 = 1,
					// Saturday gives 2, and Monday gives 0, which becomes 7.
					int daysToMonday = (8 - (int)date.DayOfWeek) % 7;
					if (daysToMonday == 0)
						daysToMonday = 7;
					return date.Date.AddDays(daysToMonday);
				case TierUnitType.TenDay:
					// Ten-day periods begin on days 1, 11 and 21, so the third period lasts from 8
					// to 11 days, depending on the month.
					if (date.Day < 11)
						return new DateTime(date.Year, date.Month, 11);
					if (date.Day < 21)
						return new DateTime(date.Year, date.Month, 21);
					return new DateTime(date.Year, date.Month, 1).AddMonths(1);
				case TierUnitType.Month:
					return new DateTime(date.Year, date.Month, 1).AddMonths(1);
				case TierUnitType.Quarter:
					// Month 2 gives quarter start month 1, and adding three months gives the first
					// day of month 4.
					int quarterStartMonth = ((date.Month - 1) / 3) * 3 + 1;
					return new DateTime(date.Year, quarterStartMonth, 1).AddMonths(3);
				case TierUnitType.Year:
					return new DateTime(date.Year + 1, 1, 1);
				default: // Day
					return date.Date.AddDays(1);
			}
		}

		internal static string TierLabel(DateTime cellStart, TierUnitType unit)
		{
			// The Month label uses BgCulture. The Quarter label is Q1 to Q4, taken from the month.
			// Day, and any other unit, falls back to the day of the month.
			switch (unit)
			{
				case TierUnitType.Week:    return cellStart.ToString("dd.MM");
				case TierUnitType.TenDay:  return cellStart.Day.ToString();
				case TierUnitType.Month:   return cellStart.ToString("MMM", BgCulture);
				case TierUnitType.Quarter: return "Q" + (((cellStart.Month - 1) / 3) + 1);
				case TierUnitType.Year:    return cellStart.Year.ToString();
			}
			return cellStart.Day.ToString();
		}

		internal static string TheoreticalLabel(int ordinal, TierUnitType unit)
		{
			// One prefix letter per unit followed by the ordinal. Day, and any other unit, gets
			// the bare ordinal.
			switch (unit)
			{
				case TierUnitType.Week:    return "С" + ordinal.ToString();
				case TierUnitType.TenDay:  return "Д" + ordinal.ToString();
				case TierUnitType.Month:   return "М" + ordinal.ToString();
				case TierUnitType.Quarter: return "Т" + ordinal.ToString();
				case TierUnitType.Year:    return "Г" + ordinal.ToString();
			}
			return ordinal.ToString();
		}

		// Theoretical periods start at the first model day (calendar and model differ when the order
		// start falls on a non-working day). Numbering starts at that first period.
		internal static List<TierCell> BuildTheoreticalTierCells(DateTime axisOrigin, int totalCalendarDays, SchedulingModel scheduling, TierUnitType unit)
		{
			// The axis begins at axisOrigin, but numbering begins at theoryOrigin, so earlier
			// cells get empty labels.
			var cells = new List<TierCell>();
			DateTime theoryOrigin = PEModel.SchedulingCalculator.DateOfScheduleDay(scheduling, 1).Date;

			// One cell per calendar day. Weekends are left out of the numbering only for
			// WorkingDays, and they still get an empty cell so columns stay aligned.
			if (unit == TierUnitType.Day)
			{
				int workingDayNumber = 0;
				for (int calendar = 0; calendar < totalCalendarDays; calendar++)
				{
					DateTime date = axisOrigin.AddDays(calendar).Date;
					string label = string.Empty;
					bool isWeekend = scheduling.CalendarType == PECore.ScheduleCalendarType.WorkingDays
						&& (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday);
					if (date >= theoryOrigin && !isWeekend)
					{
						workingDayNumber++;
						label = workingDayNumber.ToString();
					}
					cells.Add(new TierCell { StartDay = calendar, EndDay = calendar + 1, Label = label });
				}
				return cells;
			}

			// Day is handled above, and any unit not listed maps to Month.
			PEModel.FinancialPeriodType periodType = unit == TierUnitType.Week ? PEModel.FinancialPeriodType.Week
				: unit == TierUnitType.TenDay ? PEModel.FinancialPeriodType.TenDay
				: unit == TierUnitType.Quarter ? PEModel.FinancialPeriodType.Quarter
				: unit == TierUnitType.Year ? PEModel.FinancialPeriodType.Year
				: PEModel.FinancialPeriodType.Month;

			// Consecutive days with the same period index merge by extending EndDay. Because
			// current starts as null, the first day always opens a cell.
			TierCell current = null;
			int currentIndex = int.MinValue;
			for (int calendar = 0; calendar < totalCalendarDays; calendar++)
			{
				DateTime date = axisOrigin.AddDays(calendar);
				int index = PEModel.SchedulingCalculator.TheoreticalPeriodIndex(date, theoryOrigin, periodType);
				if (current != null && index == currentIndex)
				{
					current.EndDay = calendar + 1;
					continue;
				}
				// A negative index gets an empty label. Otherwise the labels count from 1, so
				// index 0 is shown as ordinal 1.
				current = new TierCell { StartDay = calendar, EndDay = calendar + 1, Label = index >= 0 ? TheoreticalLabel(index + 1, unit) : string.Empty };
				currentIndex = index;
				cells.Add(current);
			}
			return cells;
		}

		internal static string TopTierLabel(DateTime cellStart, TierUnitType unit)
		{
			// Months get the full month name with the year in BgCulture. Week and Year match
			// TierLabel, and all other units defer to it.
			switch (unit)
			{
				case TierUnitType.Week:  return cellStart.ToString("dd.MM");
				case TierUnitType.Month: return cellStart.ToString("MMMM yyyy", BgCulture);
				case TierUnitType.Year:  return cellStart.Year.ToString();
			}
			return TierLabel(cellStart, unit);
		}

		internal static double EstimateTextWidth(string text, double fontSize)
		{
			// A rough estimate without measuring text: 0.62 of the font size per character, so 10
			// characters at size 12 give 74.4.
			return text.Length * fontSize * 0.62;
		}

		// Geometries are batched per pen so that time-scale and table-grid lines use one path node
		// per stroke family instead of one Line for every row or day boundary.
		internal static void AddLine(StreamGeometryContext context, double x1, double y1, double x2, double y2)
		{
			// Each segment is its own unfilled, open figure, stroked and without a smooth join.
			context.BeginFigure(new System.Windows.Point(x1, y1), false, false);
			context.LineTo(new System.Windows.Point(x2, y2), true, false);
		}

		internal static System.Windows.Shapes.Path CreateGeometryPath(StreamGeometry geometry, Brush stroke, double thickness)
		{
			// Freezing makes the geometry read-only, so every line must be added before this call.
			geometry.Freeze();
			return new System.Windows.Shapes.Path { Data = geometry, Stroke = stroke, StrokeThickness = thickness };
		}

		/// <summary>Period of one time-scale tier.</summary>
		internal enum TierUnitType
		{
			Day,
			Week,
			TenDay,
			Month,
			Quarter,
			Year
		}

		/// <summary>One cell of a tier: the calendar days [StartDay, EndDay) of the axis and its label.</summary>
		internal class TierCell
		{
			public int StartDay { get; set; }
			public int EndDay { get; set; }
			public string Label { get; set; }
		}

		/// <summary>A visible text column that takes part in measuring the row heights.</summary>
		private class MeasureColumn
		{
			public string UniqueName { get; set; }
			public double Width { get; set; }
			public Func<ScheduleActivityModel, string> Value { get; set; }
		}
	}
}
