/*
 * Code-behind for the act export ribbon tab. Each time the act menu or any of the four resource
 * report menus opens, it asks the tab's view model to refresh the matching entries, and does
 * nothing when the DataContext is another type.
 */
using PETheme.Controls;
using System.Windows;

namespace PEExportView
{
    public partial class ActingExportTabView : RibbonTab
    {
        public ActingExportTabView()
        {
            InitializeComponent();
        }

        private void ActsMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (DataContext is ActingExportTabViewModel vm)
                vm.RefreshActsForExport();
        }

        private void ResourceMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (DataContext is ActingExportTabViewModel vm)
                vm.RefreshResourceExportOptions();
        }
    }
}
