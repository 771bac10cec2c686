/*
 * Connects a help window's commands to a WPF NavigationService. Home and search go to pages that
 * are built once in the constructor, and back and forward use the service's journal. Every
 * Navigated event re-queries back and forward, and every real change to SearchString re-queries
 * search. The constructor requests the home page before it returns.
 */
using System.Windows.Controls;
using System.Windows.Navigation;

using PECore;
using PEHelp.DocumentationHomePage;

namespace PEHelp
{
    public class HelpViewModel : ViewModelBase
    {
        private Page _homePage;
        private Page _searchPage;
        private NavigationService _navigationService;

        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Refreshes search only when SetProperty returns true, because SearchCanExecute
                // reads this property and not its argument.
                if (SetProperty(ref _searchString, value)) SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public HomeCommand GoHomeCommand { get; set; }
        public HomeCommand BackCommand { get; set; }
        public HomeCommand NextCommand { get; set; }

        public HomeCommand<string> SearchCommand { get; set; }
        
        public HelpViewModel(NavigationService navigationService)
        {
            _navigationService = navigationService;
            // Subscribed before the first navigation, so the home navigation in the constructor
            // also refreshes back and forward.
            _navigationService.Navigated += OnNavigated;

            _homePage = new DocumentationHomeView();
            _searchPage = new SearchView(_navigationService);

            GoHomeCommand = new HomeCommand(GoHomeExecute);
            BackCommand = new HomeCommand(BackExecute, BackCanExecute);
            NextCommand = new HomeCommand(NextExecute, NextCanExecute);
            SearchCommand = new HomeCommand<string>(SearchExecute, SearchCanExecute);

            GoHomeExecute();
        }

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            // CanGoBack and CanGoForward change with each navigation, so bound controls must
            // re-query them here.
            BackCommand.RaiseCanExecuteChanged();
            NextCommand.RaiseCanExecuteChanged();
        }

        private void GoHomeExecute()
        {
            _navigationService.Navigate(_homePage);
        }

        private void BackExecute()
        {
            _navigationService.GoBack();
        }

        private bool BackCanExecute()
        {
            return _navigationService.CanGoBack;
        }

        private void NextExecute()
        {
            _navigationService.GoForward();
        }

        private bool NextCanExecute()
        {
            return _navigationService.CanGoForward;
        }

        private void SearchExecute(string searchString)
        {
            // The text is passed as navigation extra data, and the same SearchView instance is
            // reused for every search.
            _navigationService.Navigate(_searchPage, searchString);
        }

        private bool SearchCanExecute(string arg)
        {
            // Ignores arg, so a command parameter alone cannot enable search.
            return !string.IsNullOrEmpty(SearchString);
        }
    }
}
