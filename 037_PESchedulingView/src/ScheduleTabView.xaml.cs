/*
 * Fills the financial-period drop-down each time it opens, building checkable items from the view
 * model's options with the current period checked. It writes the period of the clicked item back
 * to the view model.
 */
using PEModel;
using System;
using System.Windows;

namespace PESchedulingView
{
    public partial class ScheduleTabView
    {
        public ScheduleTabView()
        {
            InitializeComponent();
        }

        private SchedulingViewModel ViewModel => DataContext as SchedulingViewModel;

        private void FinancialPeriodButton_DropDownOpened(object sender, EventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Cleared first because the menu is rebuilt on every opening; otherwise the items
            // would pile up.
            FinancialPeriodMenu.Items.Clear();
            foreach (var option in viewModel.FinancialPeriodOptions)
            {
                var menuItem = new System.Windows.Controls.MenuItem
                {
                    Header = option.Text,
                    IsCheckable = true,
                    IsChecked = option.Period == viewModel.FinancialPeriod,
                    Tag = option.Period
                };
                menuItem.Click += OnFinancialPeriodMenuItemClick;
                FinancialPeriodMenu.Items.Add(menuItem);
            }
        }

        private void OnFinancialPeriodMenuItemClick(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            // The period travels in Tag, so items whose tag is not a FinancialPeriodType are
            // ignored, as are clicks when the DataContext is not a SchedulingViewModel.
            if (viewModel == null || !(sender is System.Windows.Controls.MenuItem menuItem)
                || !(menuItem.Tag is FinancialPeriodType period))
            {
                return;
            }
            viewModel.FinancialPeriod = period;
        }
    }
}
