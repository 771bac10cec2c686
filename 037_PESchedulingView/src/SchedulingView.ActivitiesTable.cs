/*
 * Drives the activities table of the scheduling screen: it opens the edit dialog and the print
 * preview, reorders custom activities by drag and drop, and manages which table columns are shown,
 * in what order and at what width. Column layout comes from three sources: the layout saved in the
 * scheduling, default states captured from the grid the first time it loads, and fixed presets in
 * TablePresets. While a progress mode is active, the table switches to a progress preset and keeps
 * a snapshot of the earlier layout so it can restore it afterwards. Column width and visibility
 * changes trigger RedrawDiagrams, and the hierarchy column index follows the EditableName column.
 */
using PECore;
using PEModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PETheme.Controls;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace PESchedulingView
{
	public partial class SchedulingView : UserControl
	{
		void OnEditActivityRequested()
		{
			if (_viewModel == null) return;
			ScheduleActivityModel activity = _viewModel.SelectedActivity;
			// Branch rows are never edited; the view model's OnSchedulingChanged runs only when
			// the dialog ends with DialogResult true, so a cancelled dialog leaves the scheduling
			// untouched.
			if (activity == null || activity.IsBranch) return;
			ActivityEditView editView = new ActivityEditView(activity, _viewModel.Scheduling);
			editView.ShowDialog();
			if (editView.DialogResult == true)
				_viewModel.OnSchedulingChanged();
		}

		void ActivitiesTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_viewModel != null)
				_viewModel.SelectedActivities = ActivitiesTable.SelectedItems.OfType<ScheduleActivityModel>().ToList();
		}

		void ActivitiesTable_RowsDropping(object sender, RowsDroppedEventArgs e)
		{
			// The drop is cancelled unless it lands on an activity and at least one dragged item
			// is custom; a drag of only non-custom rows is refused here, before RowsDropped is
			// raised.
			if (_viewModel == null || e.Items == null || !(e.Target is ScheduleActivityModel)
				|| !e.Items.OfType<ScheduleActivityModel>().Any(activity => activity.IsCustom))
				e.Cancel = true;
		}

		void ActivitiesTable_RowsDropped(object sender, RowsDroppedEventArgs e)
		{
			if (!(e.Target is ScheduleActivityModel target) || _viewModel == null || e.Items == null) return;
			List<ScheduleActivityModel> items = e.Items.OfType<ScheduleActivityModel>().ToList();
			// When DropActivities reports false, the selection is left as it was.
			if (!_viewModel.DropActivities(items, target, ToDropPlace(e.Position))) return;
			// Reselection is posted at Background priority so it runs after the grid has handled
			// the reorder. Only the custom items from the drop are selected again, and the table
			// takes focus.
			Dispatcher.BeginInvoke(new Action(() =>
				{
					ActivitiesTable.SelectedItems.Clear();
					foreach (ScheduleActivityModel activity in items)
					{
						if (activity.IsCustom)
							ActivitiesTable.SelectedItems.Add(activity);
					}
					ActivitiesTable.Focus();
				}), System.Windows.Threading.DispatcherPriority.Background);
		}

		static RowDropPlace ToDropPlace(RowDropPosition position)
		{
			// Before and After map one to one; every other position, including Inside, becomes
			// Inside.
			switch (position)
			{
				case RowDropPosition.Before: return RowDropPlace.Before;
				case RowDropPosition.After: return RowDropPlace.After;
				default: return RowDropPlace.Inside;
			}
		}

		void ActivitiesTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			DependencyObject source = e.OriginalSource as DependencyObject;
			// ContainerFromElement walks up from the clicked element to its row, so a double-click
			// on a header or on empty space gives null and is ignored.
			DataGridRow row = source == null ? null : System.Windows.Controls.ItemsControl.ContainerFromElement(ActivitiesTable, source) as DataGridRow;
			// A double-click on a ToggleButton inside the row does not open the dialog.
			if (row == null || IsInside<ToggleButton>(source, row)) return;
			ScheduleActivityModel activity = row.Item as ScheduleActivityModel;
			if (activity == null || activity.IsBranch || _viewModel == null) return;
			ActivitiesTable.CancelEdit();
			_viewModel.SelectedActivity = activity;
			OnEditActivityRequested();
		}

		void OnPrintPreviewRequested()
		{
			if (_viewModel == null) return;
			// The first true mode flag in this chain wins, and Gantt is used when none is set; for
			// example, network mode together with financial mode prints as Network.
			SchedulePrintMode mode = SchedulePrintMode.Gantt;
			if (_viewModel.IsNetworkMode) mode = SchedulePrintMode.Network;
			else if (_viewModel.IsWorkforceMode) mode = SchedulePrintMode.Workforce;
			else if (_viewModel.IsMachineScheduleMode) mode = SchedulePrintMode.MachineSchedule;
			else if (_viewModel.IsMachineDiagramsMode) mode = SchedulePrintMode.MachineDiagrams;
			else if (_viewModel.IsMaterialDiagramsMode) mode = SchedulePrintMode.MaterialDiagrams;
			else if (_viewModel.IsFinancialMode) mode = SchedulePrintMode.Financial;
			else if (_viewModel.IsExecutionProgressMode) mode = SchedulePrintMode.ExecutionProgress;
			else if (_viewModel.IsActingProgressMode) mode = SchedulePrintMode.ActingProgress;
			GanttProgressKind progressKind = CurrentProgressKind();
			SchedulePrintPreviewView preview = new SchedulePrintPreviewView(_viewModel.Scheduling,
				BuildPrintColumns(), mode, AreDateColumnsVisible(), _viewModel.FinancialPeriod,
				progressKind, BuildProgressMarkers(_viewModel.Scheduling, _viewModel.EstimatingModel, progressKind));
			preview.ShowDialog();
		}

		List<PrintColumn> BuildPrintColumns()
		{
			List<PrintColumn> result = new List<PrintColumn>();
			// Only visible columns are printed, in their on-screen order (DisplayIndex) rather
			// than their order in the Columns collection.
			foreach (GridColumn column in ActivitiesTable.Columns.OfType<GridColumn>()
				.Where(column => column.IsVisible).OrderBy(column => column.DisplayIndex).ToList())
			{
				Func<ScheduleActivityModel, string> valueFunc = PrintValueOf(column.UniqueName);
				// Columns with no print formatter are left out of the printout.
				if (valueFunc == null) continue;
				// A column that is not yet measured reports ActualWidth 0; any width of 10 or less
				// falls back to NetworkMargin.
				double width = column.ActualWidth > 10 ? column.ActualWidth : NetworkMargin;
				result.Add(new PrintColumn
				{
					UniqueName = column.UniqueName,
					Header = (column.Header as string) ?? column.UniqueName,
					Width = width,
					Alignment = column.TextAlignment,
					Value = valueFunc
				});
			}
			return result;
		}

		Func<ScheduleActivityModel, string> PrintValueOf(string uniqueName)
		{
			switch (uniqueName)
			{
				// Each visible column name maps to a formatter. Nullable values print as null when
				// empty. "0.##" trims trailing zeros, so 2.50 prints as "2.5" and 3 as "3"; "N2"
				// gives two decimals with group separators.
				case "Number": return activity => activity.Number.ToString();
				case "Code": return activity => activity.Code;
				case "EditableName": return activity => activity.EditableName;
				case "EditableQuantity": return activity => activity.EditableQuantity == null ? null : activity.EditableQuantity.Value.ToString("0.##");
				case "RowDimension": return activity => activity.RowDimension;
				case "LaborNormDisplay": return activity => activity.LaborNormDisplay == null ? null : activity.LaborNormDisplay.Value.ToString("0.####");
				case "LaborHoursDisplay": return activity => activity.LaborHoursDisplay == null ? null : activity.LaborHoursDisplay.Value.ToString("0.##");
				case "LaborManDaysDisplay": return activity => activity.LaborManDaysDisplay == null ? null : activity.LaborManDaysDisplay.Value.ToString("0.##");
				case "WorkersDisplay": return activity => activity.WorkersDisplay == null ? null : activity.WorkersDisplay.Value.ToString();
				case "MachinesText": return activity => activity.MachinesText;
				case "MachineNormsText": return activity => activity.MachineNormsText;
				case "LaborDurationDisplay": return activity => activity.LaborDurationDisplay == null ? null : FormatDays(activity.LaborDurationDisplay.Value);
				case "MechanizationDurationDisplay": return activity => activity.MechanizationDurationDisplay == null ? null : FormatDays(activity.MechanizationDurationDisplay.Value);
				case "DurationSource": return activity => activity.IsBranch ? null : DurationSourceText(activity.DurationSource);
				case "DurationDisplay": return activity => activity.DurationDisplay == null ? null : FormatDays(activity.DurationDisplay.Value);
				case "PredecessorsText": return activity => activity.PredecessorsText;
				case "StartDayDisplay": return activity => activity.StartDayDisplay == null ? null : activity.StartDayDisplay.Value.ToString();
				case "FinishDayDisplay": return activity => activity.FinishDayDisplay == null ? null : activity.FinishDayDisplay.Value.ToString();
				case "StartDateDisplay": return activity => activity.StartDateDisplay == null ? null : activity.StartDateDisplay.Value.ToString("yyyy-MM-dd");
				case "FinishDateDisplay": return activity => activity.FinishDateDisplay == null ? null : activity.FinishDateDisplay.Value.ToString("yyyy-MM-dd");
				case "FloatDisplay": return activity => activity.FloatDisplay == null ? null : FormatDays(activity.FloatDisplay.Value);
				case "FreeFloatDisplay": return activity => activity.FreeFloatDisplay == null ? null : FormatDays(activity.FreeFloatDisplay.Value);
				case "LateStartDayDisplay": return activity => activity.LateStartDayDisplay == null ? null : activity.LateStartDayDisplay.Value.ToString();
				case "LateStartDateDisplay": return activity => activity.LateStartDateDisplay == null ? null : activity.LateStartDateDisplay.Value.ToString("yyyy-MM-dd");
				case "LateFinishDayDisplay": return activity => activity.LateFinishDayDisplay == null ? null : activity.LateFinishDayDisplay.Value.ToString();
				case "LateFinishDateDisplay": return activity => activity.LateFinishDateDisplay == null ? null : activity.LateFinishDateDisplay.Value.ToString("yyyy-MM-dd");
				case "EditableUnitPrice": return activity => activity.EditableUnitPrice == null ? null : activity.EditableUnitPrice.Value.ToString("N2");
				case "ValueDisplay": return activity => activity.ValueDisplay == null ? null : activity.ValueDisplay.Value.ToString("N2");
				case "PlannedPercent": return activity => activity.PlannedPercent.ToString("0.##");
				case "ExecutedPercentDisplay": return activity => activity.ExecutedPercentDisplay.ToString("0.##");
				// The three-section format puts an explicit sign on non-zero values: 4.5 prints as
				// "+4.5", -2 as "-2" and 0 as "0".
				case "ScheduleVariancePercent": return activity => activity.ScheduleVariancePercent.ToString("+0.##;-0.##;0");
				case "DelayDays": return activity => activity.DelayDays == null ? null : activity.DelayDays.Value.ToString("0.#");
				case "ExecutedValue": return activity => activity.ExecutedValue.ToString("N2");
				case "RemainingExecutionValue": return activity => activity.RemainingExecutionValue.ToString("N2");
				case "ActedQuantity": return activity => activity.ActedQuantity == null ? null : activity.ActedQuantity.Value.ToString("0.##");
				case "ActedPercent": return activity => activity.ActedPercent.ToString("0.##");
				case "ActedValue": return activity => activity.ActedValue.ToString("N2");
				case "RemainingActingValue": return activity => activity.RemainingActingValue.ToString("N2");
				case "ExecutedNotActedValue": return activity => activity.ExecutedNotActedValue.ToString("N2");
			}
			// Unknown column names give null, which BuildPrintColumns uses to skip the column.
			return null;
		}

		string DurationSourceText(DurationSourceType source)
		{
			// Returns the text of the first option whose Source matches, and null when there is no
			// view model or no match.
			if (_viewModel != null)
				foreach (DurationSourceOption option in _viewModel.DurationSourceOptions)
					if (option.Source == source) return option.Text;
			return null;
		}

		void ActivitiesTable_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again each time the control is put back into the visual tree, so the
			// scroll handler and the column hooks are attached only the first time.
			if (_tableScrollViewer == null)
			{
				_tableScrollViewer = FindDescendant<ScrollViewer>(ActivitiesTable);
				if (_tableScrollViewer != null)
					_tableScrollViewer.ScrollChanged += OnTableScrollChanged;
			}
			if (!_tableColumnsHooked)
			{
				_tableColumnsHooked = true;
				foreach (GridColumn column in ActivitiesTable.Columns.OfType<GridColumn>())
					HookColumn(column);
				// The defaults are captured before ApplyColumnStates runs, so they record the
				// layout the grid had before any saved states were applied.
				_defaultColumnStates = ActivitiesTable.Columns.OfType<GridColumn>().Select(column => new ScheduleColumnStateModel
				{
					UniqueName = column.UniqueName,
					IsVisible = column.IsVisible,
					DisplayIndex = column.DisplayIndex,
					Width = column.Width.Value
				}).ToList();
				ActivitiesTable.ColumnReordered += (s, args) => OnUserColumnsChanged();
				// Saved states are applied only after the defaults exist, because
				// ApplyColumnStates falls back to them when the scheduling has no saved layout.
				ApplyColumnStates();
				UpdateHierarchyColumn();
			}
			RedrawDiagrams();
		}

		void HookColumn(GridColumn column)
		{
			DependencyPropertyDescriptor widthDescriptor = DependencyPropertyDescriptor.FromProperty(System.Windows.Controls.DataGridColumn.ActualWidthProperty, typeof(System.Windows.Controls.DataGridColumn));
			// Each column gets value-changed listeners on ActualWidth, Visibility and
			// DisplayIndex; the visibility listener reports itself as "IsVisible" to
			// OnTableColumnChanged.
			widthDescriptor.AddValueChanged(column, (s, e) => OnTableColumnChanged("ActualWidth"));
			DependencyPropertyDescriptor visibilityDescriptor = DependencyPropertyDescriptor.FromProperty(System.Windows.Controls.DataGridColumn.VisibilityProperty, typeof(System.Windows.Controls.DataGridColumn));
			visibilityDescriptor.AddValueChanged(column, (s, e) => OnTableColumnChanged("IsVisible"));
			DependencyPropertyDescriptor indexDescriptor = DependencyPropertyDescriptor.FromProperty(System.Windows.Controls.DataGridColumn.DisplayIndexProperty, typeof(System.Windows.Controls.DataGridColumn));
			indexDescriptor.AddValueChanged(column, (s, e) => OnTableColumnChanged("DisplayIndex"));
		}

		void OnTableColumnChanged(string propertyName)
		{
			// Width and visibility changes redraw the diagrams, while a DisplayIndex change alone
			// does not.
			if (propertyName == "ActualWidth" || propertyName == "IsVisible")
				RedrawDiagrams();
		}

		void ActivitiesTable_ThumbDragCompleted(object sender, DragCompletedEventArgs e)
		{
			Thumb thumb = e.OriginalSource as Thumb;
			// Only thumbs templated inside a column header count, so finishing a column resize
			// records the layout, while other thumb drags in the grid are ignored.
			if (thumb != null && thumb.TemplatedParent is DataGridColumnHeader)
				OnUserColumnsChanged();
		}

		bool AreDateColumnsVisible()
		{
			// Returns true as soon as any one of DateColumnNames is found and visible.
			foreach (string name in DateColumnNames)
			{
				GridColumn column = ColumnByName(name);
				if (column != null && column.IsVisible) return true;
			}
			return false;
		}

		void UpdateHierarchyColumn()
		{
			GridColumn column = ColumnByName("EditableName");
			// The index used is the column's position in the Columns collection, not its
			// DisplayIndex, so dragging the name column to another place does not change it. The
			// property is written only when it differs.
			int index = column == null ? -1 : ActivitiesTable.Columns.IndexOf(column);
			if (index >= 0 && ActivitiesTable.HierarchyColumnIndex != index)
				ActivitiesTable.HierarchyColumnIndex = index;
		}

		void ApplyProgressColumns()
		{
			if (_viewModel == null) return;
			// Execution progress takes precedence over acting progress; any other mode gives null,
			// meaning no progress preset applies.
			string preset = _viewModel.IsExecutionProgressMode ? "executionprogress"
				: _viewModel.IsActingProgressMode ? "actingprogress" : null;
			// Nothing is done when the mode's preset is already the active one.
			if (preset == _progressPreset) return;
			List<GridColumn> columns = ActivitiesTable.Columns.OfType<GridColumn>().ToList();
			// The snapshot is taken only when entering progress from a normal layout, so switching
			// from execution to acting progress keeps the first snapshot.
			if (_progressPreset == null)
				_columnsBeforeProgress = columns.Select(column => new ScheduleColumnStateModel
				{
					UniqueName = column.UniqueName,
					IsVisible = column.IsVisible,
					DisplayIndex = column.DisplayIndex,
					Width = column.ActualWidth
				}).ToList();
			_progressPreset = preset;
			_applyingColumnStates = true;
			try
			{
				if (preset != null)
				{
					// Preset columns are shown and given DisplayIndex values in list order; names
					// the grid lacks are skipped, so for {"Number","Missing","Code"} Number gets 0
					// and Code gets 2.
					string[] order = TablePresets[preset];
					for (int i = 0; i < order.Length; i++)
					{
						GridColumn column = ColumnByName(order[i]);
						if (column == null) continue;
						column.IsVisible = true;
						column.DisplayIndex = i;
					}
					// Every column not named in the preset is hidden.
					foreach (GridColumn column in columns)
						if (Array.IndexOf(order, column.UniqueName) < 0) column.IsVisible = false;
				}
				else if (_viewModel.Scheduling.ColumnStates.Count == 0 && _columnsBeforeProgress != null)
				{
					// The snapshot is restored, lowest DisplayIndex first, only when the
					// scheduling has no saved layout; it restores visibility and order.
					foreach (ScheduleColumnStateModel state in _columnsBeforeProgress.OrderBy(state => state.DisplayIndex))
					{
						GridColumn column = ColumnByName(state.UniqueName);
						if (column == null) continue;
						column.IsVisible = state.IsVisible;
						column.DisplayIndex = state.DisplayIndex;
					}
				}
				SyncColumnOptions();
			}
			finally
			{
				_applyingColumnStates = false;
			}
			// Leaving progress mode drops the snapshot and then re-applies the saved or default
			// states over the restored layout.
			if (preset == null) { _columnsBeforeProgress = null; ApplyColumnStates(); }
			UpdateHierarchyColumn();
			RedrawDiagrams();
		}

		void SyncColumnOptions()
		{
			// Copies the grid's visibility into each column option that has a matching column;
			// options without one are left unchanged.
			foreach (ColumnOption option in _viewModel.ColumnOptions)
			{
				GridColumn column = ColumnByName(option.UniqueName);
				if (column != null) option.IsVisible = column.IsVisible;
			}
		}

		void ApplyTablePreset(string presetKey)
		{
			// Clearing the progress state means a later switch into a progress mode takes a fresh
			// snapshot of the layout set here.
			_progressPreset = null;
			_columnsBeforeProgress = null;
			_applyingColumnStates = true;
			try
			{
				List<GridColumn> columns = ActivitiesTable.Columns.OfType<GridColumn>().ToList();
				if (presetKey == "all")
				{
					// "all" shows every column except those IsUnavailableColumn excludes and
					// leaves the column order unchanged.
					foreach (GridColumn column in columns)
						column.IsVisible = !IsUnavailableColumn(column.UniqueName);
				}
				else
				{
					string[] order;
					// An unknown preset key returns at once; the finally block still clears the
					// flag, but the hierarchy, capture and redraw steps below are skipped.
					if (!TablePresets.TryGetValue(presetKey, out order)) return;
					for (int i = 0; i < order.Length; i++)
					{
						GridColumn column = ColumnByName(order[i]);
						if (column == null) continue;
						column.IsVisible = true;
						column.DisplayIndex = i;
					}
					foreach (GridColumn column in columns)
						if (Array.IndexOf(order, column.UniqueName) < 0) column.IsVisible = false;
				}
				if (_viewModel != null)
				{
					foreach (ColumnOption option in _viewModel.ColumnOptions)
					{
						GridColumn column = ColumnByName(option.UniqueName);
						if (column != null) option.IsVisible = column.IsVisible;
					}
				}
			}
			finally
			{
				_applyingColumnStates = false;
			}
			UpdateHierarchyColumn();
			// The new layout is captured only after the flag is cleared and the hierarchy column
			// is updated.
			CaptureColumnStates();
			RedrawDiagrams();
		}

		void ApplyColumnStates()
		{
			if (_viewModel == null) return;
			ObservableCollection<ScheduleColumnStateModel> states = _viewModel.Scheduling.ColumnStates;
			// The scheduling's saved states take precedence; the captured defaults are used only
			// when none are saved, and nothing changes when neither exists.
			if (states == null || states.Count == 0)
				states = _defaultColumnStates == null ? null : new ObservableCollection<ScheduleColumnStateModel>(_defaultColumnStates);
			if (states == null || states.Count == 0) return;
			_applyingColumnStates = true;
			try
			{
				foreach (ScheduleColumnStateModel state in states)
				{
					GridColumn column = ColumnByName(state.UniqueName);
					if (column == null) continue;
					// A column stays hidden when IsUnavailableColumn excludes it, even if the
					// saved state marks it visible.
					column.IsVisible = state.IsVisible && !IsUnavailableColumn(state.UniqueName);
					// DisplayIndex is set only within 0 to Count-1, because WPF throws for an
					// out-of-range DisplayIndex on a column in a grid.
					if (state.DisplayIndex >= 0 && state.DisplayIndex < ActivitiesTable.Columns.Count)
						column.DisplayIndex = state.DisplayIndex;
					// Saved widths of 20 or less, for example 0, leave the column's current width
					// unchanged.
					if (state.Width > 20) column.Width = new DataGridLength(state.Width);
				}
				// Columns missing from the saved states, such as those added after the layout was
				// saved, take their default visibility, while their order and width are left
				// unchanged.
				if (_defaultColumnStates != null)
					foreach (ScheduleColumnStateModel defaultState in _defaultColumnStates)
						if (!states.Any(state => state.UniqueName == defaultState.UniqueName))
						{
							GridColumn column = ColumnByName(defaultState.UniqueName);
							if (column != null) column.IsVisible = defaultState.IsVisible && !IsUnavailableColumn(defaultState.UniqueName);
						}
				// The view model's column options are synced last, so they match what the grid now
				// shows.
				foreach (ColumnOption option in _viewModel.ColumnOptions)
				{
					GridColumn column = ColumnByName(option.UniqueName);
					if (column != null) option.IsVisible = column.IsVisible;
				}
			}
			finally
			{
				_applyingColumnStates = false;
			}
			UpdateHierarchyColumn();
		}
	}
}
