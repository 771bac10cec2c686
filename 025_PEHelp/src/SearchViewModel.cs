/*
 * Filters all registered help pages by a search string. It takes one snapshot of the registry when
 * it is constructed.
 */
using PECore;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEHelp
{
    public class SearchViewModel : ViewModelBase
    {
        private string searchParameter = string.Empty;
        public string SearchParameter
        {
            get => searchParameter; set
            {
                SetProperty(ref searchParameter, value);
                // SearchResults and the summary string are computed from the parameter, so
                // bindings are told to read them again.
                OnPropertyChanged(nameof(SearchResults));
                OnPropertyChanged(nameof(SearcheResultString));
            }
        }

        private ObservableCollection<PageDeclarationViewModel> searchBase;

        public ObservableCollection<PageDeclarationViewModel> SearchBase
        {
            get => searchBase;
            set => searchBase = value;
        }

        /// <summary>
        /// Each read runs the whole search again through SearchResults.
        /// </summary>
        public string SearcheResultString => string
            .Format("{0} резултата за \"{1}\""
            , SearchResults.Count()
            , SearchParameter);

        public ObservableCollection<PageDeclarationViewModel> SearchResults
        {
            get
            {
                // Matching is a current-culture case-insensitive substring test on trimmed input.
                // For example, "  Smeta " becomes "smeta" and matches any title, description or
                // hint containing it.
                var searchParam = (searchParameter ?? string.Empty).Trim().ToLower();
                if (searchParam.Length == 0)
                {
                    // Blank or whitespace input gives no results rather than every page.
                    return new ObservableCollection<PageDeclarationViewModel>();
                }

                return new ObservableCollection<PageDeclarationViewModel>(SearchBase.Where(sb =>
                {
                    if (sb.Title != null && sb.Title.ToLower().Contains(searchParam))
                        return true;
                    if (sb.Description != null && sb.Description.ToLower().Contains(searchParam))
                        return true;
                    // Each entry is expected to have a non-null Hints list here, since Any is
                    // called on it directly.
                    if (sb.Hints.Any(hint => hint.ToLower().Contains(searchParam)))
                        return true;
                    return false;
                }));
            }
        }

        private PageDeclarationViewModel _selectedResult;
        public HomeCommand<string> OpenPageCommand { get; set; }

        public SearchViewModel()
        {
            InitSearchResults();
            OpenPageCommand = new HomeCommand<string>(OpenPageExecute);
        }

        /// <summary>
        /// The parameter is the page address of the chosen result.
        /// </summary>
        private void OpenPageExecute(string pageAddress)
        {
            HelpService.Show(SearchBase.First(sb => sb.PageAddress == pageAddress));
        }

        private void InitSearchResults()
        {
            SearchBase = HelpService.GetObservableCollectionOfPageDeclarationViewModel();
        }
    }
}
