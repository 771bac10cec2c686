/*
 * Help page for the button that groups or ungroups resources in the analysis, exposing a Bulgarian
 * summary, keywords and title to search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.AnalysisPanel {
    public partial class AnalysisGroupingHelpPage : Page, ISearchable {
        /// <summary>
        /// The summary names four resource groups, one per line, and ends with a paragraph on
        /// direct costs per group; typographic quotes surround the button name.
        /// </summary>
        public string ShortDescription => "С бутона ‘Групиране’ се групират или дегрупират ресурсите в анализа." +
                                          "\r\n\r\nСтандартно те не са групирани с цел спестяване на място." +
                                          "\r\n\r\nС избора на тази команда обаче те могат да се групират по типове, като:" +
                                          "\r\n- Труд" +
                                          "\r\n- Материали" +
                                          "\r\n- Механиация" +
                                          "\r\n- Други" +
                                          "\r\n\r\nСъответно след като са групирани могат да се видят преките разходи за отделните групи.";

        public List<string> Hints => hints;
        /// <summary>
        /// Identical to the analysis panel group page's keywords, except that the filter terms are
        /// left out.
        /// </summary>
        private List<string> hints = new List<string> { "панел", "помощен", "анализ", "анализи", "показване", "покажи",
                                                        "скриване", "скрий", "групиране", "групирай" };

        string ISearchable.Title { get { return this.Title; } }

        public AnalysisGroupingHelpPage() {
            InitializeComponent();
        }
    }
}
