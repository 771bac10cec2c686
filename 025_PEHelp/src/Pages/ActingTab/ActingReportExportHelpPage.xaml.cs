/*
 * Help page on exporting resource reports for acted quantities, exposed to search by summary,
 * keywords and title.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab {
    public partial class ActingReportExportHelpPage : Page, ISearchable {
        /// <summary>
        /// The text after the blank line names the four resource groups on one line.
        /// </summary>
        public string ShortDescription => "Експорт на ресурсните справки по актувани количества.\n\n» Труд, Материали, Механизация, Услуги";

        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "експорт", "справки", "актувани" };

        string ISearchable.Title { get { return this.Title; } }

        public ActingReportExportHelpPage() {
            InitializeComponent();
        }
    }
}
