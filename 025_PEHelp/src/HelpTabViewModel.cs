/*
 * Exposes ribbon commands that open help pages by key through HelpService, plus a command that
 * calls HelpService.ShowSearch.
 */
using PECore;
using System.Windows;

namespace PEHelp
{
    public class HelpTabViewModel : ViewModelBase
    {
        public HomeCommand<string> DocumentationPageCommand { get; set; }
        public HomeCommand OpenSearchCommand { get; set; }
        public HelpTabViewModel()
        {
            OpenSearchCommand = new HomeCommand(OpenSearchExecute);
            // The can-execute check asks the registry, so a button whose key is empty or
            // unregistered stays disabled.
            DocumentationPageCommand = new HomeCommand<string>(DocumentationPageExecute, DocumentationPageCanExecute);
        }

        private void OpenSearchExecute()
        {
            HelpService.ShowSearch();
        }

        private void DocumentationPageExecute(string pageKey)
        {
            HelpService.Show(pageKey);
        }

        private bool DocumentationPageCanExecute(string pageKey)
        {
            return HelpService.IsKeyRegistred(pageKey);
        }
    }
}
