/*
 * The search box in the title bar while the technologies page is open. It shares the page's
 * TechnologiesViewModel: typing sets Query, which brings up the suggestions; the arrow keys move
 * through them, Enter opens the chosen one or the results page, and Escape closes the suggestions
 * or else clears the text.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace PEFiles
{
    public partial class TechSearchBox : UserControl
    {
        public TechSearchBox()
        {
            InitializeComponent();
        }

        private void QueryBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as TechnologiesViewModel;
            if (viewModel == null)
                return;

            switch (e.Key)
            {
                case Key.Down:
                    viewModel.MoveSuggestion(1);
                    break;
                case Key.Up:
                    viewModel.MoveSuggestion(-1);
                    break;
                case Key.Enter:
                    viewModel.Submit();
                    break;
                case Key.Escape:
                    if (viewModel.IsSuggestOpen)
                        viewModel.IsSuggestOpen = false;
                    else
                        viewModel.Query = string.Empty;
                    break;
                default:
                    return;
            }

            e.Handled = true;
        }
    }
}
