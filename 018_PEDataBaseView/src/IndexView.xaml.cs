/*
 * Code-behind for the index search window: it creates its own IndexViewModel, keeps the five view
 * radio buttons in step with the view model's SelectedIndex, and forwards Enter in the search box
 * and the related-analyses menu to view-model calls. ShowSearch lets another caller drive the
 * window: it switches to the analyses view, refreshes the groups, applies group filters, runs the
 * query and selects a given analysis.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PEDataBaseModel;
using PEDimesionService;
using PEModel;
using PETheme.Controls;

namespace PEDataBaseView;

public partial class IndexView : DialogWindow
{
	public IndexViewModel ViewModel
	{
		get
		{
			return (IndexViewModel)base.DataContext;
		}
		set
		{
			base.DataContext = value;
		}
	}

	public IndexView(EstimatingModel estimatingModel, Func<GroupsModel> getGroups, DimensionService dimensionService)
	{
		InitializeComponent();
		ViewModel = new IndexViewModel(estimatingModel, getGroups, dimensionService);
		// The TabControl binds SelectedIndex one way, so the radio buttons are set here: index 2
		// checks only the materials button, and a value outside 0–4 leaves all of them unchecked.
		ViewModel.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedIndex")
			{
				CMPDataBaseRadioButton.IsChecked = ViewModel.SelectedIndex == 0;
				WorkDataBaseRadioButton.IsChecked = ViewModel.SelectedIndex == 1;
				MaterialDataBaseRadioButton.IsChecked = ViewModel.SelectedIndex == 2;
				MechanizationDataBaseRadioButton.IsChecked = ViewModel.SelectedIndex == 3;
				OtherDataBaseRadioButton.IsChecked = ViewModel.SelectedIndex == 4;
			}
		};
		base.Loaded += delegate
		{
			SearchTextBox.Focus();
		};
		base.PreviewKeyDown += delegate(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		};
		base.Closed += delegate
		{
			// These collections run on the UI thread as the window closes, so closing waits for
			// them and for pending finalizers.
			GC.Collect();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		};
	}

	private void RelatedMenu_Click(object sender, RoutedEventArgs e)
	{
		// Walks from the clicked item up to the context menu's owning grid, so one handler serves
		// all four resource grids; any missing link gives null and the click is ignored.
		System.Windows.Controls.DataGrid dataGrid = ((sender as System.Windows.Controls.MenuItem)?.Parent as System.Windows.Controls.ContextMenu)?.PlacementTarget as System.Windows.Controls.DataGrid;
		if (dataGrid != null && ViewModel != null)
		{
			ViewModel.ShowRelatedAnalyses(dataGrid.SelectedItem);
		}
	}

	public void ShowSearch(string query, ICollection<string> unselectedGroupKeys, IndexedCMPModel select)
	{
		if (ViewModel != null)
		{
			// The analyses view is selected and groups are synced before filters are applied, so
			// the filter loop works on the current group list.
			ViewModel.SelectViewCommand.Execute("0");
			ViewModel.SyncGroups();
			if (unselectedGroupKeys != null)
			{
				foreach (IndexSearchGroup searchGroup in ViewModel.SearchGroups)
				{
					// Every group whose key, built by IndexSearchGroup.MakeKey, is not in the set
					// becomes selected, so each call replaces earlier choices; a null set leaves
					// current selections as they are.
					searchGroup.IsSelected = !unselectedGroupKeys.Contains(searchGroup.Key);
				}
			}
			SearchTextBox.Text = query ?? string.Empty;
			// The analyses search runs in the background, so the row is selected once IsSearching
			// turns false again, and only if the search returned that same object; a query that
			// excludes it leaves the grid selection unchanged.
			if (select != null)
			{
				System.ComponentModel.PropertyChangedEventHandler selectFound = null;
				selectFound = delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
				{
					if (e.PropertyName == "IsSearching" && !ViewModel.IsSearching)
					{
						ViewModel.PropertyChanged -= selectFound;
						// Queued below data binding, so the grid already shows the new results.
						Dispatcher.BeginInvoke((Action)delegate
						{
							if (ViewModel.SearchedCMP.Contains(select))
							{
								CMPGridView.SelectedItem = select;
								CMPGridView.ScrollIntoView(select);
							}
						}, System.Windows.Threading.DispatcherPriority.Background);
					}
				};
				ViewModel.PropertyChanged += selectFound;
			}
			ViewModel.SearchCommand.Execute(SearchTextBox.Text);
		}
	}

	private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Return && ViewModel != null)
		{
			ViewModel.SearchCommand.Execute(SearchTextBox.Text);
		}
	}
}
