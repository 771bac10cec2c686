/*
 * Help page on the table of all acts with accumulated progress, giving search its summary,
 * keywords and title.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab {
    public partial class ActingSummaryHelpPage : Page, ISearchable {
        public string ShortDescription => "Таблица с всички актове и натрупаното изпълнение.\n\n» Договорено, актувано по актове, остатък\n» Бърза проверка преди нов акт";

        public List<string> Hints => hints;
        /// <summary>
        /// The field initializer builds the list once per page instance, and Hints exposes it
        /// directly.
        /// </summary>
        private List<string> hints = new List<string> { "обобщение", "натрупване", "остатък" };

        string ISearchable.Title { get { return this.Title; } }

        public ActingSummaryHelpPage() {
            InitializeComponent();
        }
    }
}
