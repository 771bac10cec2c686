/*
 * Holds the registry of help pages keyed by string and the single help window that shows them.
 * Every public method first loads the registry through HelpServiceInit if it has not been loaded
 * yet. Show looks up a key and navigates the window to that page's content. The window is created
 * on first use and dropped when it closes.
 */
using PETheme.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEHelp
{
    public static class HelpService
    {
        #region fields

        private static HelpView helpView = null;

        private static Dictionary<string, PageDeclarationViewModel> helpBase;

        /// <summary>
        /// Creates the window lazily and keeps reusing it until it closes, so a later Show after
        /// closing builds a fresh window.
        /// </summary>
        private static HelpView HelpWindow
        {
            get
            {
                if (helpView == null)
                {
                    var window = new HelpView();
                    window.Closed += (object d, WindowClosedEventArgs e) =>
                    {
                        // The identity check stops the closing of an older window from clearing a
                        // newer one.
                        if (helpView == window)
                        {
                            helpView = null;
                        }
                    };
                    helpView = window;
                }
                return helpView;
            }
        }
        #endregion

        public static void Show(string key)
        {
            InitHelpBaseIfItsNeeded();
            // Unknown keys are ignored and no window is opened.
            if (!helpBase.ContainsKey(key))
            {
                return;
            }

            HelpWindow.Show();
            HelpWindow.Navigate(helpBase[key].Page);
        }

        /// <summary>
        /// Opens the window on a page found by the search.
        /// </summary>
        public static void Show(PageDeclarationViewModel pageDeclaration)
        {
            HelpWindow.Show();
            HelpWindow.Navigate(pageDeclaration.Page);
        }

        public static void ShowSearch()
        {
            HelpWindow.Show();
            GoToSearch();
        }

        public static void GoToSearch()
        {
            // Without a navigation service the search page takes its text from its own box only.
            HelpWindow.Navigate(new SearchView(null));
        }

        public static bool IsKeyRegistred(string key)
        {
            InitHelpBaseIfItsNeeded();
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // This guards against the initializer returning null.
            if (helpBase == null)
            {
                return false;
            }

            return helpBase.ContainsKey(key);
        }

        public static PageDeclarationViewModel GetPageDeclaration(string key)
        {
            InitHelpBaseIfItsNeeded();
            if (!helpBase.ContainsKey(key))
            {
                return null;
            }

            return helpBase[key];
        }

        /// <summary>
        /// Returns a new collection on every call, in the dictionary's enumeration order.
        /// </summary>
        public static ObservableCollection<PageDeclarationViewModel> GetObservableCollectionOfPageDeclarationViewModel()
        {
            InitHelpBaseIfItsNeeded();
            return new ObservableCollection<PageDeclarationViewModel>(helpBase.Select(entry => entry.Value));
        }

        private static void InitHelpBaseIfItsNeeded()
        {
            if (helpBase is null)
            {
                helpBase = HelpServiceInit.Init();
            }
        }
    }
}
