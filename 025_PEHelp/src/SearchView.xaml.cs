/*
 * Search page that creates its own SearchViewModel and takes its initial search text from the
 * navigation that loads it.
 */
using System.Windows.Controls;
using System.Windows.Navigation;

namespace PEHelp
{
    public partial class SearchView : Page
    {
        public SearchViewModel ViewModel
        {
            get
            {
                return (SearchViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public SearchView(NavigationService navigationService)
        {
            InitializeComponent();
            ViewModel = new SearchViewModel();
            if (navigationService != null)
            {
                // The handler runs on every completed load of this navigation service. Any load
                // that carries extra data sets the search text, and that data must be a string or
                // the cast throws.
                navigationService.LoadCompleted += LoadedCompleted;
            }
        }

        private void LoadedCompleted(object sender, NavigationEventArgs e)
        {
            if (ViewModel != null && e.ExtraData != null)
            {
                ViewModel.SearchParameter = (string)e.ExtraData;
            }
        }
    }
}
