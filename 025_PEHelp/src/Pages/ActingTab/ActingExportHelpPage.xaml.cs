/*
 * Help page on exporting acts that offers search a Bulgarian summary, keywords and title through
 * ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab {
    public partial class ActingExportHelpPage : Page, ISearchable {
        public string ShortDescription => "Експортиране на актовете:\n\n» Групов експорт в един файл\n» Единичен акт и обобщение\n» Excel или PDF с фирмена бланка";

        /// <summary>
        /// Returns the same list instance on every call, so edits made by a caller change this
        /// page's keywords.
        /// </summary>
        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "експорт", "акт", "обобщение", "pdf" };

        string ISearchable.Title { get { return this.Title; } }

        public ActingExportHelpPage() {
            InitializeComponent();
        }
    }
}
