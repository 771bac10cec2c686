/*
 * Help page giving the overview of acting against the contract. Search reads its summary, keywords
 * and title through ISearchable, and construction only loads the XAML content.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab {
    public partial class ActingOverviewHelpPage : Page, ISearchable {
        public string ShortDescription => "Актуване на изпълнението по договора.\n\n» Актове с номер и дата\n» Редове от сметката и непредвидени работи\n» Справки, обобщение и експорти";

        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "актуване", "акт", "изпълнение", "договор" };

        /// <summary>
        /// Explicit implementation that hands search the Page's own Title value.
        /// </summary>
        string ISearchable.Title { get { return this.Title; } }

        public ActingOverviewHelpPage() {
            InitializeComponent();
        }
    }
}
