/*
 * Rebuilds the view tab's three drop-down menus each time they open, from the SchedulingViewModel
 * in DataContext: collapse levels, time scale and visible columns. Level items call the view
 * model's commands directly. Time scale items write the chosen scale back on click, and column
 * items toggle the ColumnOption they carry in Tag. Each handler does nothing when DataContext is
 * not a SchedulingViewModel.
 */
using PEModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PESchedulingView
{
    public partial class ScheduleViewTabView
    {
        public ScheduleViewTabView()
        {
            InitializeComponent();
        }

        private SchedulingViewModel ViewModel => DataContext as SchedulingViewModel;

        private void CollapseToLevelButton_DropDownOpened(object sender, EventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Rebuilt on every opening so the items match the current structure; for example,
            // levels 1, 2 and 3 give three items plus the separator and the expand-all entry.
            LevelsMenu.Items.Clear();
            var levels = viewModel.AvailableLevels;
            if (levels != null && levels.Count > 0)
            {
                foreach (var level in levels)
                {
                    LevelsMenu.Items.Add(new MenuItem
                    {
                        Header = string.Format("Ниво {0}", level),
                        Command = viewModel.CollapseToLevelCommand,
                        CommandParameter = level
                    });
                }
            }
            else
            {
                // A disabled placeholder stands in when the level list is null or empty.
                LevelsMenu.Items.Add(new MenuItem { Header = "Няма клонове в структурата", IsEnabled = false });
            }

            // The separator and the expand-all entry are always appended, even when there are no
            // levels.
            LevelsMenu.Items.Add(new Separator());
            LevelsMenu.Items.Add(new MenuItem
            {
                Header = "Отвори всички",
                Command = viewModel.ExpandAllCommand
            });
        }

        private void TimeScaleButton_DropDownOpened(object sender, EventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            TimeScaleMenu.Items.Clear();
            foreach (var option in viewModel.TimeScaleOptions)
            {
                // Only the item matching the current scale starts checked; a click sets TimeScale,
                // and the next opening rebuilds the checks.
                var menuItem = new System.Windows.Controls.MenuItem
                {
                    Header = option.Text,
                    IsCheckable = true,
                    IsChecked = option.Scale == viewModel.TimeScale,
                    Tag = option.Scale
                };
                menuItem.Click += OnTimeScaleMenuItemClick;
                TimeScaleMenu.Items.Add(menuItem);
            }
        }

        private void OnTimeScaleMenuItemClick(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null || !(sender is System.Windows.Controls.MenuItem menuItem)
                || !(menuItem.Tag is GanttTimeScaleType scale))
            {
                return;
            }
            viewModel.TimeScale = scale;
        }

        private void ColumnsButton_DropDownOpened(object sender, EventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            ColumnsMenu.Items.Clear();
            foreach (var option in viewModel.ColumnOptions)
            {
                // StaysOpenOnClick lets several columns be toggled during one opening of the menu.
                var menuItem = new System.Windows.Controls.MenuItem
                {
                    Header = option.Header,
                    IsCheckable = true,
                    IsChecked = option.IsVisible,
                    StaysOpenOnClick = true,
                    Tag = option
                };
                menuItem.Click += OnColumnMenuItemClick;
                ColumnsMenu.Items.Add(menuItem);
            }
        }

        private void OnColumnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.MenuItem menuItem))
            {
                return;
            }
            var option = menuItem.Tag as ColumnOption;
            if (option == null)
            {
                return;
            }
            // A checkable MenuItem has already flipped IsChecked by the time Click fires, so the
            // new state is copied straight to the option.
            option.IsVisible = menuItem.IsChecked;
        }
    }
}
