/*
 * Help page that can be searched through ISearchable under keywords for deleting, removing and
 * clearing an analysis or row. Its description is a single paragraph, and its title is the Page's
 * own Title.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Editing
{
    /// <summary>
    /// Interaction logic for RemoveAnalysisHelpPage.xaml
    /// </summary>
    public partial class RemoveAnalysisHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
@"Командата служи за създаване на нов клон в сметката или подклон, ако сме избрали вмъкването да бъде в новия клон.";
            }
        }
        List<string> hints = new List<string>() { "изтриване", "премахване", "изчистване", "анализ", "ред"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public RemoveAnalysisHelpPage()
        {
            // Loads RemoveAnalysisHelpPage.xaml before the page is used.
            InitializeComponent();
        }
    }
}
