/*
 * Checks that setting SearchViewModel.SearchParameter filters SearchBase into SearchResults and
 * updates the summary text. Topic is a bare ISearchable, so each page here can be matched through
 * just one of title, short description or hints.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PECore;
using PEHelp;
using Xunit;

namespace ProjectEstimator.Tests.PEHelp
{
    public class SearchViewModelTests
    {
        private sealed class Topic : ISearchable
        {
            public Topic(string title, string description, params string[] hints)
            {
                Title = title;
                ShortDescription = description;
                Hints = hints.ToList();
            }

            public string Title { get; }
            public string ShortDescription { get; }
            public List<string> Hints { get; }
        }

        [Fact]
        public void Search_FindsTitlesDescriptionsAndHints_IgnoringCaseAndOuterSpaces()
        {
            var byTitle = new PageDeclarationViewModel("title", new Topic("Клипборд", "Копиране на редове"));
            var byDescription = new PageDeclarationViewModel("description", new Topic("Генератори", "Анализ по КЛИПБОРДА"));
            var byHint = new PageDeclarationViewModel("hint", new Topic("Печалба", "Процент", "клипборд"));
            var other = new PageDeclarationViewModel("other", new Topic("Актове", "Нов акт", "акт"));
            var viewModel = new SearchViewModel();
            viewModel.SearchBase = new ObservableCollection<PageDeclarationViewModel> { byTitle, byDescription, byHint, other };

            // The parameter is trimmed and compared without case, and it may be part of a longer
            // word, as in byDescription's text.
            viewModel.SearchParameter = "  Клипборд ";

            // Results keep SearchBase order, and the summary quotes the parameter as typed, outer
            // spaces included.
            Assert.Equal(new[] { byTitle, byDescription, byHint }, viewModel.SearchResults);
            Assert.Equal("3 резултата за \"  Клипборд \"", viewModel.SearcheResultString);

            // A parameter of spaces trims to nothing and finds no pages.
            viewModel.SearchParameter = "   ";
            Assert.Empty(viewModel.SearchResults);
        }
    }
}
