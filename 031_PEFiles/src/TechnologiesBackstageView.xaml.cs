/*
 * The technologies page of the Backstage over a TechnologiesViewModel that the main window sets as
 * its data context. The library is loaded the first time the page is shown. Escape steps back in
 * the drawer or closes it while it is open, and scrolling to the end of the results pages in the
 * next results.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PETheme.Controls;

namespace PEFiles
{
    public partial class TechnologiesBackstageView : BackstageItem
    {
        public TechnologiesBackstageView()
        {
            InitializeComponent();

            Root.IsVisibleChanged += (sender, e) =>
            {
                var viewModel = DataContext as TechnologiesViewModel;
                if (Root.IsVisible && viewModel != null)
                    viewModel.EnsureLoaded();
            };
        }

        private void Root_KeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as TechnologiesViewModel;
            if (e.Key != Key.Escape || viewModel == null || !viewModel.IsCardOpen)
                return;

            viewModel.Escape();
            e.Handled = true;
        }

        private void Results_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var viewModel = DataContext as TechnologiesViewModel;
            var scrollViewer = (ScrollViewer)sender;

            // Близо до края на списъка се зарежда следващата страница резултати.
            if (viewModel != null && scrollViewer.ScrollableHeight > 0 && scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 40)
                viewModel.LoadMoreResults();
        }
    }
}
